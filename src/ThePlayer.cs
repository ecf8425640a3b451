/*
 * Controls the player's scale, its tap collider and the background highlight. Start caches the
 * collider and bounce tween, builds a punch tweener and hides the player. DoFixedUpdate then
 * resizes the collider from the tap-area upgrade, advances the punch tween and runs the win-game
 * grow or shrink started by DoWinGameShrink and DoWinGameReturnToNormal. The background's
 * _HighlightWeight shader value moves together with the player's scale.
 */
using UnityEngine;

public class ThePlayer : MonoBehaviour 
{
    #region simple vars

    public bool isVisible = true;

    #endregion

    #region complex vars
    #endregion

    #region private vars

    [HideInInspector]
    public float originalCircleColliderRadius = 4.14f;
    float countDownToChangeRadius = 1.01f;
    CircleCollider2D myCollider;
    iTweenEvent happyBounceTween;

    GardavioUITweener tweenPunchMe;
    public float punchMeAnimTime = 2.0f;
    public float punchMeAmplitude = 0.3f;

    bool isWinGameGrowing = false;
    bool isWinGameShrinking = false;
    float winGameShrinkAwayCountdown;
    float winGameShrinkAwayDuration;

    #endregion

    //--------------------------------------------------------------
	// Use this for initialization
	void Start () 
	{
        myCollider = GetComponent<CircleCollider2D>();
        if (happyBounceTween == null)
        {
            happyBounceTween = gameObject.GetComponent<iTweenEvent>();
        }

        // The punch tweener is a ScriptableObject created per player, not a component.
        // DoFixedUpdate advances it by hand.
        tweenPunchMe = ScriptableObject.CreateInstance<GardavioUITweener>();
        tweenPunchMe.myEasingType = MeEasingType.PulseSmall;
        tweenPunchMe.isAPunch = true;
        tweenPunchMe.Setup(transform, null, null);
        tweenPunchMe.amplitudeMultiplier = punchMeAmplitude;


        ResetPlayerToHidden();
    }

    //--------------------------------------------------------------
    void ResetPlayerToHidden()
    {
        // Hidden means zero x and y scale, with z kept at 1 and the background highlight turned
        // off to match.
        transform.localScale = new Vector3(0.0f, 0.0f, 1.0f);
        GameManager gm = GameManager.Inst();
        gm.flatPlaneBackground.renderer.material.SetFloat("_HighlightWeight", 0.0f);
    }

    //--------------------------------------------------------------
    public void DoKarmaResetGame()
    {
        ResetPlayerToHidden();
    }

    //--------------------------------------------------------------
    public void DoFixedUpdate( float deltaTime )
    {
        GameManager gm = GameManager.Inst();

        if ( gm.upgradeTapBiggerArea != null )
        {
            // The radius is refreshed about every 1.01 seconds and always recomputed from the
            // stored original, so it never compounds. An original of 4.14 with an upgrade value of
            // 0.5 gives 6.21.
            countDownToChangeRadius -= deltaTime;
            if ( countDownToChangeRadius < 0.0f )
            {
                countDownToChangeRadius = 1.01f;
                myCollider.radius = originalCircleColliderRadius * (float)(1.0 + gm.upgradeTapBiggerArea.curValue);
            }
        }

        if ( tweenPunchMe.isInProgress )
        {
            tweenPunchMe.DoUpdate(deltaTime);
        }

        if (isWinGameShrinking || isWinGameGrowing)
        {
            winGameShrinkAwayCountdown -= deltaTime;
            // When time is up, the end state is set exactly, so easing leaves no small leftover
            // scale.
            if (winGameShrinkAwayCountdown <= 0.0f)
            {
                if (isWinGameGrowing)
                {
                    transform.localScale = Vector3.one;
                    gm.flatPlaneBackground.renderer.material.SetFloat("_HighlightWeight", gm.flatPlaneOriginalHighlightWeight);
                }
                else
                {
                    transform.localScale = new Vector3( 0.0f, 0.0f, 1.0f );
                    gm.flatPlaneBackground.renderer.material.SetFloat("_HighlightWeight", 0.0f);
                }
                isWinGameShrinking = false;
                isWinGameGrowing = false;
            }
            else
            {
                // The raw ratio falls from 1 to 0 over the duration; halfway through a 2-second
                // run, it is 0.5 before easing. Shrinking uses the eased value as is and growing
                // uses its complement, so scale and highlight run 1 to 0 or 0 to 1.
                float percentage = winGameShrinkAwayCountdown / winGameShrinkAwayDuration;
                percentage = MeEasing.EaseInOut( percentage, MeEasingType.Cubic );

                percentage = isWinGameShrinking ? percentage : 1.0f-percentage;

                gm.flatPlaneBackground.renderer.material.SetFloat("_HighlightWeight", gm.flatPlaneOriginalHighlightWeight * percentage );
                transform.localScale = new Vector3( percentage, percentage, 1.0f );
            }
        }

    }

    //--------------------------------------------------------------
    public void RespondToTap()
    {
        // Full scale is set first so the player shows even if it was hidden, and then the bounce
        // tween plays.
        transform.localScale = Vector3.one;
        happyBounceTween.Play();
    }

    //--------------------------------------------------------------
    public void HandleTouchingCircle( ObjCircle circle )
    {
    }

    //--------------------------------------------------------------
    public void DoBigPunchFromUpgrade()
    {
        tweenPunchMe.DoStart(0.01f, punchMeAnimTime);
    }

    //--------------------------------------------------------------
    public void DoWinGameShrink( float duration )
    {
        isWinGameShrinking = true;
        isWinGameGrowing = false;
        // Both start methods reset the countdown to the full duration, so starting one during the
        // other restarts from its own first frame.
        winGameShrinkAwayCountdown = duration;
        winGameShrinkAwayDuration = duration;
    }

    //--------------------------------------------------------------
    public void DoWinGameReturnToNormal(float duration)
    {
        isWinGameShrinking = false;
        isWinGameGrowing = true;
        winGameShrinkAwayCountdown = duration;
        winGameShrinkAwayDuration = duration;
    }

#region init + save prefs
    //--------------------------------------------------------------
	public void Setup()
	{
	}

    //--------------------------------------------------------------
	public void SavePlayerPrefs()
	{
	}

	//--------------------------------------------------------------
	public void LoadPrefsAndConfigure()
	{
        if (myCollider != null)
        {
            // The radius is read only once Start has cached the collider; otherwise, the stored
            // value stays as the base.
            originalCircleColliderRadius = myCollider.radius;
        }
	}
#endregion
}
