/*
 * Pools FloatyText labels and tracks the visible ones in a list. DoUpdate ticks each visible text
 * and, once its life is over, disables it and returns it to the pool. ShowFloatyText takes a text
 * from the pool, or instantiates one when the pool is empty, and places it at a random sideways
 * offset. A fixed array of FloatyUpgradeText slots is handled separately. When all slots are busy
 * the oldest one is reused, and each finished slot triggers a UI flash chosen by its type. Awake
 * sets up the slots and LoadPrefsAndConfigure fills the pool.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class FloatyTextManager : MonoBehaviour {
	public Transform poolParentFloatyTexts;
	public FloatyText prefabFloatyText = null;
	[HideInInspector]
	public GameObject tempActive = null;

	[HideInInspector]
	public List< FloatyText > objFloatyTexts = new List<FloatyText >();
	[HideInInspector]
	private List< FloatyText > poolFloatyTexts = new List<FloatyText >();
	public int poolInitialCount = 40;

	public float lengthOfFloatyText = 1.0f;
	public string displayNameBase = "FloatyText ";

	// special texts for upgrading and such
	public FloatyUpgradeText[] myUpgradeTexts = null;
	public Color floatyUpgradeColor = Color.green;
	public float floatyUpgradeAnimTime = 0.8f;

	// =============  Awake
	private void Awake() {
		// The array is read without a null check, so it must be assigned before Awake runs.
		for( int i = 0; i < myUpgradeTexts.Length; i++ ) {
			myUpgradeTexts[i].DoInitialSetup( this );
		}
	}

	public void LoadPrefsAndConfigure() {
		// Fills the pool, so the first taps reuse texts instead of instantiating them.
		for( int i = poolFloatyTexts.Count; i < poolInitialCount; i++ ) {
			FloatyText newObj = InstantiateNewPoolObject();
			// InstantiateNewPoolObject returns an enabled text, so it is switched off and
			// deactivated before it enters the pool. The loop only tops the pool up to
			// poolInitialCount.
			newObj.isEnabled = false;
			newObj.gameObject.SetActive( false );
			poolFloatyTexts.Add( newObj );
		}
	}

	/// <summary>
	/// Ticks the upgrade texts and the "+N" texts; a text whose life is over goes back to the pool.
	/// </summary>
	public void DoUpdate( float deltaTime ) {
		for( int i = 0; i < myUpgradeTexts.Length; i++ ) {
			myUpgradeTexts[i].DoUpdate( deltaTime );
		}
		// Iterates backwards so that RemoveAt does not skip the element that shifts into the freed
		// index.
		for( int i = objFloatyTexts.Count - 1; i >= 0; i-- ) {
			FloatyText curText = objFloatyTexts[i];
			curText.DoUpdate( deltaTime );
			if( curText.timeAlive >= curText.lifeTime ) {
				objFloatyTexts.RemoveAt( i );
				curText.isEnabled = false;
				curText.gameObject.SetActive( false );
				poolFloatyTexts.Add( curText );
			}
		}
	}

	/// <summary>
	/// DOUBLE_SCORE and INFUSION both flash the tapping score. Types not listed cause no flash.
	/// </summary>
	public void HandleUpgradeTextFinished( FloatyUpgradeText whichText ) {
		switch ( whichText.myType ) {
		case FloatyUpgradeText.WhichType.PER_SEC:
			GameManager.Inst().theUI.FlashScorePerSecUpgrading();
			break;
		case FloatyUpgradeText.WhichType.FREEBIE_TOKEN:
			GameManager.Inst().theUI.FlashSpecialMenuButton();
			break;
		case FloatyUpgradeText.WhichType.DOUBLE_SCORE:
			GameManager.Inst().theUI.FlashScoreTapping();
			break;
		case FloatyUpgradeText.WhichType.INFUSION:
			GameManager.Inst().theUI.FlashScoreTapping();
			break;
		}
	}

	public void ShowUpgradeText( string text, Vector3 startLoc, Vector3 endLoc, Sprite newSprite, FloatyUpgradeText.WhichType type ) {
		FloatyUpgradeText oldest = null;
		FloatyUpgradeText active = null;
		
		// find an available upgrade text
		for( int index = 0; index < myUpgradeTexts.Length && active == null; index++ ) {
			FloatyUpgradeText curText = myUpgradeTexts[index];
			if( curText.isEnabled == false ) {  // first take an inactive text
				active = curText;
			} else if( oldest == null || oldest.timeAlive < curText.timeAlive ) {
				oldest = curText;
			}
		}
		if( active == null  && oldest != null) { // reuse whichever is the oldest
			active = oldest;
		} else if( active == null ) {
			UnityEngine.Debug.LogError("ERROR - No Upgrade Texts available to show["+text+"]");
			return;
		}

		active.DoStart( startLoc, endLoc, newSprite, text, floatyUpgradeColor, floatyUpgradeAnimTime, type );
	}

	public void ShowFloatyText( string text, Vector2 suggestedLoc ) {
		// The x offset is random within ±150 of the prefab's anchored position, and y is
		// unchanged.
		FloatyText newFloatyText = CreateNewFloatyText( prefabFloatyText, text , UnityEngine.Random.Range( -150.0f, 150.0f ), 0.0f);
		newFloatyText.PlaySpawnAnim();
	}

	/// <summary>
	/// A pooled text is placed before reactivation. Both paths then go through CloneAndReset, which
	/// moves the text to finalPosition and resets its colour to white.
	/// </summary>
	public FloatyText CreateNewFloatyText( FloatyText prototype, string text, float xOffset, float yOffset ) {
		Vector2 finalPosition = new Vector2( prototype.myTextNew.rectTransform.anchoredPosition.x + xOffset, prototype.myTextNew.rectTransform.anchoredPosition.y + yOffset );
		FloatyText newObj;
		if( poolFloatyTexts.Count > 0 ) {
			newObj = poolFloatyTexts[0];
			poolFloatyTexts.Remove( newObj );
			newObj.myTextNew.rectTransform.anchoredPosition = finalPosition;
			newObj.gameObject.SetActive( true );
		} else {
			newObj = InstantiateNewPoolObject( );
		}

		// set the positions, tweens and colors
		newObj.originalColor = Color.white;
		newObj.originalPosition = finalPosition;
		
		newObj.isEnabled = true;
		newObj.CloneAndReset( prototype );
		newObj.isEnabled = true;
		newObj.myTextNew.text = text;
		newObj.gameObject.name = newObj.displayNameBase + " - ON";

		// life time
		newObj.lifeTime = lengthOfFloatyText;
		
		objFloatyTexts.Add( newObj );

		return newObj;
	}

	private FloatyText InstantiateNewPoolObject() {
		FloatyText newObj = Instantiate(prefabFloatyText, prefabFloatyText.transform.position, Quaternion.identity) as FloatyText;
		newObj.CloneAndReset( prefabFloatyText );
		// The number suffix is the count of active plus pooled texts at creation, for example 5 +
		// 3 gives 8.
		newObj.displayNameBase = displayNameBase + " " + (objFloatyTexts.Count + poolFloatyTexts.Count);
		newObj.transform.parent = poolParentFloatyTexts;
		newObj.originalColor = Color.white;

		// This saved position is only a placeholder, because CreateNewFloatyText overwrites
		// originalPosition before showing the text.
		newObj.originalPosition = newObj.myTextNew.rectTransform.anchoredPosition;
		newObj.myTextNew.color = newObj.originalColor;
		newObj.transform.localScale = Vector3.one;

		return newObj;
	}
	

}
