/*
 * Drives one tappable sprite object that can be switched off and re-armed for reuse, with its
 * lifetime advanced by an outside caller through DoUpdate instead of a Unity Update method.
 * SetupPrefab must run first: it caches the collider and sprite and builds the punch-scale tweener
 * that DoUpdate reads on every tick. CloneAndReset and SetIsEnabled reset the counters and switch
 * rendering, collision and physics on or off. Each tick grows the object in, holds it, then
 * shrinks it, and red objects past their blink time flicker between two colours while jittering in
 * scale and position. Start links the named iTweenEvent components used by the spawn and tap
 * animations.
 */
using UnityEngine;

public class BallObject : MonoBehaviour {
	// ===============  Public Settings
	public string displayNameBase = "ObjTappable"; 
	[HideInInspector]
	public int numTapsToSmash = 1; 
	[HideInInspector]
	public int numToSpawnFromPresent = 3; 
	[HideInInspector]
	public float timeMaxLife = 3.0f;
	[HideInInspector]
	public float timeForBounceIn = 0.4f;
	[HideInInspector]
	public float timeToStartShrinking = 0.5f;
	[HideInInspector]
	public float targetScale = 1.0f;
	[HideInInspector]
	public float timeToStartBlinking = 999.0f;
	[HideInInspector]
	public bool isCyclingTowardBlinkColor = true;
	/// <summary>
	/// Length of one half of a blink cycle: every 0.1 seconds the colour fade reverses direction
	/// and the scale and position are jittered again.
	/// </summary>
	private float timeMaxCycleTime = 0.1f;
	public Color myColor = Color.white;
	public Color myBlinkColor = new Color(1.0f, 0.4f, 0.4f);

	public string startTweenName = "Start Tween";
	public string tappedTweenName = "Tapped Tween";
	public string startTweenName2 = "Start Tween 2";
	public float explodeValue = 1.0f;
	public float targetSize = 1.0f;

	// =============== Public statistics
	private bool m_isEnabled = false;
	/// <summary>
	/// Setting this property runs SetIsEnabled, so it also switches the renderer, collider and
	/// rigidbody and resets timers, not just the flag.
	/// </summary>
	public bool isEnabled
	{
		get { return m_isEnabled; }
		set{ SetIsEnabled( value ); }
	}
	[HideInInspector]
	public bool isDead = false;
	[HideInInspector]
	public bool isDying = false;
	[HideInInspector]
	public bool isLevelStartObject = false; // spawned as a starting object for a level or higher
	[HideInInspector]
	public int numHitsSoFar = 0; 
	[HideInInspector]
	public bool isRed = false;
	[HideInInspector]
	public bool isPresent = false;
	// ===============  Private objects
	private CircleCollider2D myCollider = null;
	[HideInInspector]
	public float timeAlive = 0.0f; // time since spawned
	[HideInInspector]
	public bool timeNeverDie = false; // start time never dies?

	[HideInInspector]
	public float timeCyclingSoFar = 0.0f;

	public SpriteRenderer mySprite = null;
	public SpriteRenderer mySpriteHighlight = null;
	[HideInInspector]
	public iTweenEvent tweenSpawned = null;
	[HideInInspector]
	public iTweenEvent tweenSpawned2 = null;
	[HideInInspector]
	public iTweenEvent tweenTapped = null;
	private GardavioUITweener tweenPunchScale = null;

	// =============  Start
	private void Start() {
		iTweenEvent[] allTweens = GetComponents<iTweenEvent>();
		foreach( iTweenEvent tempTween in allTweens) {
			if( tempTween.tweenName == startTweenName )
				tweenSpawned = tempTween;
			else if( tempTween.tweenName == tappedTweenName )
				tweenTapped = tempTween;
			else if( tempTween.tweenName == startTweenName2 )
				tweenSpawned2 = tempTween;
		}
	}

	/// <summary>
	/// Must run before DoUpdate or StartPunchScale, because both use tweenPunchScale without a null
	/// check. The collider starts disabled and is only enabled again by SetIsEnabled(true).
	/// </summary>
	public void SetupPrefab() {
		myCollider = GetComponent<CircleCollider2D>();
		myCollider.enabled = false;
		mySprite = GetComponent<SpriteRenderer>();
		tweenPunchScale = ScriptableObject.CreateInstance<GardavioUITweener>();
		tweenPunchScale.myEasingType = MeEasingType.PulseSmall;
		tweenPunchScale.isAPunch = true;
		tweenPunchScale.Setup( transform, null, null ); // use default start scale always - no reset
		tweenPunchScale.endedTweenDelegate += DoPunchScaleTweenEnded;
	}

	/// <summary>
	/// SetIsEnabled(true) also sets timeAlive to zero, so the object restarts from the bounce-in
	/// phase with the default tap and spawn counts.
	/// </summary>
	public void CloneAndReset( BallObject fromObj ) {
		transform.localScale = Vector3.one * targetSize;
		timeAlive = 0.0f; // was created now
		isCyclingTowardBlinkColor = true;
		
		isLevelStartObject = false;
		timeCyclingSoFar = 0.0f; // was created now
		isDead = false; // is alive
		isDying = false; // is alive
		SetIsEnabled( true );  // on
		numHitsSoFar = 0;
		isPresent = false;
		isRed = false;
		numTapsToSmash = 1;
		numToSpawnFromPresent = 3;
	}

	/// <summary>
	/// While this tween runs, DoUpdate hands scaling to it and skips the bounce, hold and shrink
	/// phases.
	/// </summary>
	public void StartPunchScale( float animTime ) {
		tweenPunchScale.DoStart( 0.0f, animTime );
	}

	public void DoPunchScaleTweenEnded() {
	}

	/// <summary>
	/// myCollider is null until SetupPrefab runs, hence the check. Gravity is zeroed in both
	/// branches, and disabling also clears any velocity and spin so a reused object starts at rest.
	/// </summary>
	public void SetIsEnabled( bool value ) {
		m_isEnabled = value;
		renderer.enabled = value;
		if(myCollider != null)
			myCollider.enabled = value;
		transform.rotation = Quaternion.identity;
		if( value ) {
			rigidbody2D.WakeUp();
			rigidbody2D.gravityScale = 0.0f;
			timeAlive = 0.0f;
		} else {
			rigidbody2D.Sleep();
			rigidbody2D.velocity = Vector2.zero;
			rigidbody2D.angularVelocity = 0.0f;
			rigidbody2D.gravityScale = 0.0f;
		}
		isCyclingTowardBlinkColor = true;
		timeCyclingSoFar = 0.0f;
		if( value ) {
			gameObject.name = displayNameBase + " - ON";
		} else {
			gameObject.name = displayNameBase + " - off";
		}
	}

	/// <summary>
	/// With the defaults (bounce 0.4 s, shrink from 0.5 s, max life 3 s): at 0.2 s the scale is
	/// targetSize times the eased value of 0.5, at 0.45 s it is targetSize, and at 1.75 s the
	/// shrink value is 1 - 1.25/2.5 = 0.5 before easing. After timeMaxLife no branch runs and the
	/// last scale stays in place.
	/// </summary>
	public void DoUpdate( float deltaTime ) {
		if( isDead == true || m_isEnabled == false )
			return;
		
		if( isDying == true) {
			isDead = true;
			return;
		}
		
		timeAlive += deltaTime;
		
		float levelScalePercent = 1.0f; // full size
		if( tweenPunchScale.isInProgress ) {
			tweenPunchScale.DoUpdate( deltaTime );
		} else if( timeAlive < timeForBounceIn ) { // first part - bounce in
			levelScalePercent =  timeAlive / timeForBounceIn;
			levelScalePercent = targetSize * MeEasing.EaseOut(levelScalePercent, MeEasingType.BounceSmall);
			gameObject.transform.localScale = new Vector3(levelScalePercent, levelScalePercent, 1.0f);
		} else if( timeAlive < timeToStartShrinking || timeNeverDie) { // second part - hang
			gameObject.transform.localScale = new Vector3(targetSize, targetSize, 1.0f);
		} else if( timeAlive < timeMaxLife ) { // third part - shrink
			levelScalePercent = 1 - (timeAlive - timeToStartShrinking)/(timeMaxLife - timeToStartShrinking);
			levelScalePercent = targetSize * MeEasing.EaseInOut(levelScalePercent, MeEasingType.Quadratic);
			gameObject.transform.localScale = new Vector3(levelScalePercent, levelScalePercent, 1.0f);
		}
		
		// With the default timeToStartBlinking of 999, blinking only starts once that much time
		// has passed alive.
		if( timeNeverDie == false && isRed == true && timeAlive > timeToStartBlinking ) { // for red pieces, cycle the coloration
			timeCyclingSoFar += deltaTime;
			if( timeCyclingSoFar > timeMaxCycleTime ) {
				timeCyclingSoFar = 0.0f;
				isCyclingTowardBlinkColor = !isCyclingTowardBlinkColor;
				
				// The jitter scales by targetScale rather than targetSize and overwrites the phase
				// scale for that tick. The position offset of up to 0.1 per axis adds up across
				// flips.
				float randScale = UnityEngine.Random.Range(0.9f, 1.1f)*targetScale;
				transform.localScale = Vector3.one * randScale;
				transform.localPosition = transform.localPosition + new Vector3(UnityEngine.Random.Range(-0.1f, 0.1f), UnityEngine.Random.Range(-0.1f, 0.1f), 0.0f);
			}
			
			Color finalColor;
			// Fraction of the current half-cycle, for example 0.05 / 0.1 = 0.5, eased so the
			// colour change slows near each end.
			float percComplete = MeEasing.EaseInOut( timeCyclingSoFar / timeMaxCycleTime, MeEasingType.Quadratic ); 
			if( isCyclingTowardBlinkColor ) {
				finalColor = Color.Lerp( myColor, myBlinkColor, percComplete );
			} else {
				finalColor = Color.Lerp( myBlinkColor, myColor, percComplete );
			}
			mySprite.material.SetColor( "_Color" , finalColor );
		}
	}

	/// <summary>
	/// The scale is zeroed only when a spawn tween exists, so the tween grows the object from
	/// nothing.
	/// </summary>
	public void PlaySpawnAnim() {
		if( tweenSpawned != null ) {
			transform.localScale = Vector3.zero;
			tweenSpawned.Play();
		}
		if( tweenSpawned2 != null ) {
			tweenSpawned2.Play();
		}
	}

	public void PlayTappedAnim() {
		if( tweenTapped != null ) {
			tweenTapped.Play();
		}
	}


}
