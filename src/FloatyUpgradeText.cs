/*
 * Shows a floating label on screen as a sprite with text, a sprite alone, or text alone, and moves
 * it from a start to an end position with a position tween. DoInitialSetup must run first: it
 * creates the tweener, stores the manager, hooks TweenerDone to the tween's end, blanks the
 * controls and hides the base object. DoStart turns the label on, picks which controls to show and
 * starts the tween. The owner then calls DoUpdate each frame. When the tween ends, TweenerDone
 * clears and hides the label and reports it to the manager through HandleUpgradeTextFinished.
 */
using UnityEngine;
using UnityEngine.UI;

public class FloatyUpgradeText : MonoBehaviour {

	private bool m_isEnabled;
	[HideInInspector]
	public float timeAlive;
	public string displayNameBase = "FloatyUpText";
	[HideInInspector]
	public float lifeTime = 1.0f;
	public enum WhichType{
		SCORE,
		PER_SEC,
		TOKENS,
		POTIONS,
		FREEBIE_TOKEN,
		DOUBLE_SCORE,
		INFUSION,
	};
	public RectTransform myBaseTransform;
	public string myText = string.Empty;
	public Text myComboTextControl;
	public Image myComboImage;
	public Image mySoloImage;
	public Text mySoloText;
	public Vector3 startPosition;
	public Vector3 endPosition;
	public float myAnimTime = 1.0f;
	public MeEasingType myEasingType = MeEasingType.Cubic;
	public Color myColor;
	public WhichType myType = WhichType.PER_SEC;
	public Sprite mySprite;

	private FloatyTextManager myManager;
	//the control for the starting and ending animation
	public GardavioUITweener myTweener;

	/// <summary>
	/// The setter goes through SetIsEnabled, so the object name and timeAlive change along with the
	/// flag.
	/// </summary>
	public bool isEnabled{get{return m_isEnabled;} set{SetIsEnabled(value);}}

	public void DoInitialSetup(FloatyTextManager newMyManager){
		//create a tweener for this guy
		myTweener = ScriptableObject.CreateInstance<GardavioUITweener>();
		myManager = newMyManager;

		myTweener.myTransform = myBaseTransform;
		myTweener.myEasingType = myEasingType;
		myTweener.isPositionTween = true;
		myTweener.isAPunch = false;

		myTweener.endedTweenDelegate += this.TweenerDone;

		if(myComboTextControl != null){
			myComboTextControl.text = string.Empty;
		}
		if(mySoloText != null){
			mySoloText.text = string.Empty;
		}
		if(myComboImage != null){
			myComboImage.enabled = false;
		}
		if(mySoloImage != null){
			mySoloImage.enabled =false;
		}

		myBaseTransform.gameObject.SetActive(false);
	}

	/// <summary>
	/// Turning on resets timeAlive to 0, and turning off drops the sprite reference; the name
	/// suffix shows the state in the hierarchy.
	/// </summary>
	public void SetIsEnabled(bool value){
		m_isEnabled = value;
		if(value){
			timeAlive = 0;
			gameObject.name = displayNameBase + " - ON";
		}else{
			gameObject.name = displayNameBase + " - off";
			mySprite = null;
		}
	}

	public void DoUpdate(float deltaTime){
		// A disabled label advances neither timeAlive nor its tweener.
		if(!m_isEnabled){return;}
		timeAlive += deltaTime;
		myTweener.DoUpdate(deltaTime);
	}

	public void TweenerDone(){
		
		// Unlike DoInitialSetup, these lines have no null checks, so all four controls must be
		// assigned.
		isEnabled = false;
		myText = string.Empty;
		myComboTextControl.text = string.Empty;
		mySoloText.text = string.Empty;
		myComboImage.enabled = false;
		mySoloImage.enabled =false;
		myBaseTransform.gameObject.SetActive(false);
		myManager.HandleUpgradeTextFinished(this);
	}

	public void DoStart(Vector3 startLoc, Vector3 endLoc, Sprite newSprite, string newText, Color newColor, float animTime, WhichType newType){

		//turn it on!
		isEnabled = true;

		startPosition = startLoc;
		endPosition = endLoc;
		mySprite = newSprite;
		myText = newText;
		myAnimTime = animTime;
		myColor = newColor;
		myType = newType;
		myBaseTransform.gameObject.SetActive(true);

		// A sprite with non-empty text uses the combo controls, and a sprite alone uses the solo
		// image. Anything else falls to the solo text, even when newText is null or empty.
		if(mySprite != null && newText != null && newText != string.Empty){

			myComboImage.overrideSprite = mySprite;
			myComboImage.enabled = true;
			myComboTextControl.text = newText;

			//set the color on the first only...
			myComboTextControl.color = myColor;

			mySoloText.text = string.Empty;
			mySoloImage.enabled = false;


		}else if(mySprite != null){
			mySoloImage.enabled = true;
			mySoloImage.overrideSprite = mySprite;
			mySoloText.text = string.Empty;

			myComboImage.enabled = false;
			myComboTextControl.text = string.Empty;

		}else{
			mySoloText.text = newText;
			mySoloText.color = myColor;

			mySoloImage.enabled = false;
			myComboImage.enabled = false;
			myComboTextControl.text = string.Empty;

		}

		// The label is placed at the start position before the tween runs.
		myBaseTransform.position = startLoc;
		
		myTweener.startValue = startPosition;
		myTweener.endValue = endPosition;
		myTweener.isAPunch = false;
		myTweener.isPositionTween = true;

		myTweener.DoStart(0, myAnimTime);

	}
}
