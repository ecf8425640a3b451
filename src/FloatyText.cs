/*
 * A pooled UI Text label that fades out over lifeTime while its manager calls DoUpdate every tick.
 * CloneAndReset must come before DoUpdate or PlaySpawnAnim, because it fetches the Text component
 * both of them use.
 */
using UnityEngine;
using UnityEngine.UI;

public class FloatyText : MonoBehaviour {
	// ===============  Public Settings
	public string displayNameBase = "FloatyTextabcdef"; 
	[HideInInspector]
	public float lifeTime = 1.0f; 
	public string startTweenName = "Start Tween";
	public string startTweenName2 = "Start Tween 2";
	public Text myTextNew = null;
	public GUIText myText = null;
	public Vector2 originalPosition = Vector2.zero;
	public Color originalColor;
	[HideInInspector]
	public Color curColor;

	// =============== Public statistics
	private bool m_isEnabled = false;
	public bool isEnabled
	{
		get { return m_isEnabled; }
		set{ SetIsEnabled( value ); }
	}
	[HideInInspector]
	public float timeAlive = 0.0f; // time since spawned
	private iTweenEvent tweenSpawned = null;
	private iTweenEvent tweenSpawned2 = null;

	// =============  Start
	private void Start() {
	}

	/// <summary>
	/// The lookup is skipped once either tween is found. If neither exists, it searches again on
	/// every call.
	/// </summary>
	private void GetTweens() {
		if( tweenSpawned != null || tweenSpawned2 != null )
			return;
		
		iTweenEvent[] allTweens = GetComponents<iTweenEvent>();
		foreach( iTweenEvent tempTween in allTweens) {
			if( tempTween.tweenName == startTweenName )
				tweenSpawned = tempTween;
			else if( tempTween.tweenName == startTweenName2 )
				tweenSpawned2 = tempTween;
		}
	}

	/// <summary>
	/// Restores the anchored position and colour saved in originalPosition and originalColor, and
	/// re-enables the text with timeAlive set to zero.
	/// </summary>
	public void CloneAndReset( FloatyText fromObj ) {
		myTextNew = GetComponent< Text>();
		myTextNew.rectTransform.anchoredPosition = originalPosition;
		transform.localScale = Vector3.one;

		SetIsEnabled( true );  // on
		myTextNew.color = originalColor;

	}

	public void SetIsEnabled( bool value ) {
		m_isEnabled = value;
		transform.rotation = Quaternion.identity;
		if( value ) {
			timeAlive = 0.0f;
		}
		if( value ) {
			gameObject.name = displayNameBase + " - ON";
		} else {
			gameObject.name = displayNameBase + " - off";
		}
	}

	public void DoUpdate( float deltaTime ) {
		if( m_isEnabled == false )
			return;
		
		timeAlive += deltaTime;
		// The square root keeps the text visible longer. For example, with lifeTime 1 and
		// timeAlive 0.75, the alpha of 0.25 becomes 0.5.
		float alpha = Mathf.Clamp(1.0f - timeAlive / lifeTime, 0, 1.0f);
		alpha = Mathf.Pow(alpha, 0.5f);
		curColor = new Color(originalColor.r, originalColor.g, originalColor.b, alpha);
		myTextNew.color = curColor;

	}

	/// <summary>
	/// Resets colour, scale and position before the spawn tween plays, so a reused text does not
	/// start where it ended.
	/// </summary>
	public void PlaySpawnAnim() {
		myTextNew.color = originalColor;
		transform.localScale = Vector3.one;
		myTextNew.rectTransform.anchoredPosition = originalPosition;

		GetTweens();
		if( tweenSpawned != null ) {
			tweenSpawned.Play();
		}
	}
}
