/*
 * Drives the heads-up display and menus of a tapping game with an end-of-round ball game screen:
 * score, per-second and multiplier text, level and XP display, three scrolling upgrade panels, a
 * bottom menu bar, popup text and several tweened entrances. Start builds every GardavioUITweener,
 * finds each menu button's punch iTweenEvents and records resting positions. After that nothing
 * moves unless DoFixedUpdate is called each step with a delta time; it advances every running
 * tween and countdown. Game code starts effects through the Add, Animate, Flash and Show methods,
 * and tween-ended delegates restore colours, hide icons or rebuild panels.
 */
using UnityEngine;
using UnityEngine.UI;
using Gardavio;

/// <summary>
/// Most methods use the Inspector-assigned references directly, with few null checks, so these
/// fields must be set before Start runs. State shared between methods is activePanelType, the three
/// ActiveUpgradeData objects with their lists and saved scroll offsets, and the is...Showing and
/// isAnimating... flags that stop appear animations and button punches from restarting while they
/// run.
/// </summary>
public class UI_2D : MonoBehaviour
{
    public Button ballFullScreenBackground = null;
    public RectTransform ballEndGameWindow = null;
    public Text ballEndGameScore = null;
    public Text ballEndGameScoreHeader = null;
    public Text ballStartBtnText = null;
    public Button ballStartBtn = null;
    public Button ballRateBtn = null;
    public Button ballMoreBtn = null;
    /// <summary>
    /// Seconds the play, rate and more buttons stay hidden after the end window flies in when
    /// GameManager reports it will show an ad. Every other case uses a fixed 1 second (see
    /// AnimateBallMenuFlyingIn).
    /// </summary>
    public float ballTimeToHidePlayWhileWaitingForAd = 5.0f;
    /// <summary>
    /// Counts down in DoFixedUpdate. When it crosses zero, the start, rate and more buttons appear
    /// and the start text bounces. Zero means no countdown is running.
    /// </summary>
    private float ballHidePlayCountdown = 0;
    public float tweenBallStartAnimTime = 0.5f;
    public float tweenBallStartAnimAmplitude = 0.4f;
    public float tweenBallEndMenuAnimTime = 1.0f;
    public float tweenBallEndMenuAnimTimeIn = 0.7f;
    /// <summary>
    /// Created in Start. DoFixedUpdate advances each one only while its isInProgress is true, so a
    /// tween started here does nothing until the next step.
    /// </summary>
    private GardavioUITweener tweenBallStartButtonAppear = null;
    private GardavioUITweener tweenBallEndMenuIn = null;
    private GardavioUITweener tweenBallEndMenuOut = null;
    /// <summary>
    /// Marker transforms for the ball end window. Their world positions become the tween start and
    /// end values, and their anchored positions snap the window exactly into place before and after
    /// each tween.
    /// </summary>
    public RectTransform ballMenuTweenFromRightPosition = null;
    public RectTransform ballMenuTweenCenterPosition = null;
    public RectTransform ballMenuTweenToLeftEndPosition = null;

    /// <summary>
    /// Data for the taps, went-wells and specials upgrade panels: active upgrade list, colours,
    /// button sprite, title, opening sound and saved scroll offsets. Background index 0, 1 and 2 in
    /// SetBackgroundColors also selects from these three.
    /// </summary>
    public ActiveUpgradeData upgradeDataTaps = null;
    public ActiveUpgradeData upgradeDataWentWells = null;
    public ActiveUpgradeData upgradeDataSpecials = null;

    /// <summary>
    /// Number of colour sets CycleBackgroundColors wraps through. It matches the three
    /// ActiveUpgradeData fields that SetBackgroundColors can pick.
    /// </summary>
    private int backgroundMaxNumber = 3;
    /// <summary>
    /// Saved by SavePlayerPrefs and restored by LoadPrefsAndConfigure.
    /// </summary>
    private int backgroundCurIndex = 0;
    public string strTitle = "UI_Title1";
    public string strDesc = "UI_Desc1";
    public string strBtn = "UI_Btn1";
    public string strIcon = "UI_Icon1";

    /// <summary>
    /// Seconds between refreshes of the score, per-second and multiplier text in DoFixedUpdate. At
    /// 0.2 s the text changes at most five times a second, however often DoFixedUpdate runs.
    /// </summary>
    public float timeBetweenScoreUpdates = 0.2f;

    /// <summary>
    /// Set by StartWinTheGame and cleared by EndWinTheGame. While true, the multiplier text stays
    /// blank, the per-second backdrop cannot appear and the link slide is paused.
    /// </summary>
    private bool isWinningTheGame = false;

    public GameObject backdrop = null;

    public AudioClip audioSoundWhenCantAfford = null;
    public AudioClip audioSoundDefaultWhenUpgraded = null;
    public AudioClip audioClosingUpgradeMenus = null;

    /// <summary>
    /// Counts down in DoFixedUpdate and is reset to timeBetweenScoreUpdates on each refresh.
    /// ForceScoreUpdate sets it to zero to ask for an immediate refresh.
    /// </summary>
    [HideInInspector]
    public float countDownToUpdateScores = 0f;

    public Image gardavioLinkParent = null;
    public RectTransform gardavioLinkParentOffsetScreenPos = null;
    public float gardavioLinkAnimTime = 1f;
    /// <summary>
    /// Counts down from gardavioLinkAnimTime to zero while the link panel slides. Zero means no
    /// slide is running.
    /// </summary>
    private float gardavioLinkParentCountdown = 0;
    /// <summary>
    /// The end position is the panel's layout position read in Start. The start position comes from
    /// the offset marker.
    /// </summary>
    private Vector2 gardavioLinkEndPos;
    private Vector2 gardavioLinkStartPos;

    public Canvas canvas = null;
    public Canvas canvasEmptyHidden = null;
    public GameObject upgradesHiddenParent = null;
    public GameObject upgradesMainParent = null;
    public Text scrollingTextControl = null;

    public Text scoreTextNew;
    /// <summary>
    /// Colours read in Start before any flash changes them, so the ended delegates can put them
    /// back.
    /// </summary>
    private Color scoreTextOriginalColor;
    private Color scorePerSecTextOriginalColor;
    private Color numTokensTextOriginalColor;
    private Color numPotionsTextOriginalColor;
    public Text scorePerSecTextNew;
    public Slider blissSlider;
    public Image blissFill;
    public Text miniTempCounter;
    /// <summary>
    /// Set to true by SwitchHappyJuiceUIOn and to false by SwitchHappyJuiceUIOff.
    /// </summary>
    [HideInInspector]
    public bool happyJuiceShouldCurrentlyBeShowing = false;
    public Text numTokensTextNew;
    public Text numBoostsTextNew;
    public Text boostsCountDown;
    public Text multiplyTextNew;
    /// <summary>
    /// Looked up on the multiplier text in Start. HandleMultiplierIncreased checks it for null
    /// before playing.
    /// </summary>
    public iTweenEvent multiplyPunchTween;
    public Button boostButtonNew;
    public Sprite tokensSprite = null;
    public Image numTokensImage = null;
    public Image numTokensImageShadow = null;

    public GameObject test;

    public ScrollRect scrollRect;
    public RectTransform scrollContentArea;

    /// <summary>
    /// Height of one upgrade row in the scroll list. Row positions, scroll content height and
    /// unlock-particle offsets are all computed from it.
    /// </summary>
    public float unitsPerScrollItem = 170f;

    /// <summary>
    /// Fixed pool of row widgets reused by every panel. A panel shows at most upgradePanels.Length
    /// upgrades, and any rows beyond the list length are blanked.
    /// </summary>
    public UI_UpgradePanel[] upgradePanels;

    /// <summary>
    /// The row and upgrade of type SPECIAL_DOUBLE_INSTANT found in the list last built by
    /// ConfigureUpgradeData, or null. Both are cleared whenever a panel is rebuilt, closed or
    /// reset.
    /// </summary>
    public UI_UpgradePanel tempDoubleUpgradePanel = null;
    public Upgrade tempDoubleUpgrade = null;

    public Text upgradeTitleText = null;
    public Image upgradeTitleBackground = null;
    public Image upgradeMainBackground = null;

    public Button upgradeClickOffMenuButton = null;

    public RectTransform zonePanel = null;
    public Image zonePreviousButton = null;
    public Image zoneNextButton = null;
    public Text zoneNumberText = null;

    public Slider mobHealthSlider;
    public Image mobHealthFill;

    public RectTransform menuBottomPanelRoot = null;

    /// <summary>
    /// Names matched against iTweenEvent.tweenName in Start to find each menu button's rotation and
    /// scale punch tweens.
    /// </summary>
    public string tweenNamePunchRotation = "PunchRotation";
    public string tweenNamePunchScale = "PunchScale";
    public string tweenNameAppear = "TweenAppear";
    public string tweenNameHide = "TweenHide";

    /// <summary>
    /// Null when the button has no iTweenEvent with a matching name. Every Play and Stop call on
    /// these fields is null-checked.
    /// </summary>
    private iTweenEvent menuTapsPunchRotationTween = null;
    private iTweenEvent menuTapsPunchScaleTween = null;
    private iTweenEvent menuWWWPunchRotationTween = null;
    private iTweenEvent menuWWWPunchScaleTween = null;
    private iTweenEvent menuSpecialPunchRotationTween = null;
    private iTweenEvent menuSpecialPunchScaleTween = null;
    /// <summary>
    /// True while a menu button's punch is playing. The Force...ToPunch methods set it; opening
    /// that menu or DoResetAll clears it. It stops new upgrades from restarting a punch that is
    /// already running.
    /// </summary>
    private bool isAnimatingTapsButton = false;
    private bool isAnimatingWWWButton = false;
    private bool isAnimatingSpecialsButton = false;

    public Button menuTapsButton = null;
    public Button menuWWWButton = null;
    public Button menuSpecialButton = null;

    /// <summary>
    /// Fully transparent white, used to hide the three tab highlight images whenever the open panel
    /// changes.
    /// </summary>
    [HideInInspector]
    public Color menuHighlightHideColor = new Color(1.0f, 1.0f, 1.0f, 0.0f);
    public Image menuHighlightOne = null;
    public Image menuHighlightTwo = null;
    public Image menuHighlightThree = null;

    public Image backdropTop = null;
    public Image backdropBottom = null;
    public Image backdropScore = null;
    public Image backdropScorePerSec = null;

    /// <summary>
    /// curBackdropColor is copied every DoFixedUpdate onto the backdrops, bliss fill and link
    /// panel. curFlashScoreColor tints the score text during tap and upgrade flashes.
    /// SetBackgroundColors fills both from the selected ActiveUpgradeData.
    /// </summary>
    public Color curActiveBackdropColor = Color.black;
    public Color curBackdropColor;
    public Color curMainAreaColor;
    public Color curFlashScoreColor;

    public RectTransform upgradePanelRoot = null;
    /// <summary>
    /// Off-screen markers. The upgrade panel and the bottom menu tween between these positions and
    /// the layout positions recorded in Start.
    /// </summary>
    public RectTransform upgradePanelTweenStartPosition = null;
    public RectTransform botPanelTweenStartPosition = null;

    public Image levelImage = null;
    public Text levelText = null;
    private Color levelTextOriginalColor;
    public Color levelUpTextColor;
    public Image levelXPFill = null;
    public Image levelXPRoot = null;
    public Image levelXPBackdrop = null;
    public ParticleSystem levelXPParticleSystem = null;
    public ParticleSystem levelUpXPParticleSystem = null;
    public float expAnimDuration = 1.5f;
    public ParticleSystem[] upgradeUnlockParticles = null;
    /// <summary>
    /// Local offset for upgrade unlock particles. ConfigureUpgradeData adds the row's local y and
    /// half a row height to the y component.
    /// </summary>
    public Vector3 upgradeUnlockParticlesOffset = new Vector3(321, -125, -15);

    /// <summary>
    /// Which upgrade panel is open, or NONE when all are closed. Within this class only
    /// DoShowOrHideUpgradePanel changes it, and the fly-end delegates and resort methods branch on
    /// it.
    /// </summary>
    public ActiveUpgradePanel activePanelType = ActiveUpgradePanel.NONE;
    /// <summary>
    /// TAPS, WENTWELLS and PURCHASES correspond to upgradeDataTaps, upgradeDataWentWells and
    /// upgradeDataSpecials throughout this class.
    /// </summary>
    public enum ActiveUpgradePanel
    {
        NONE,
        TAPS,
        WENTWELLS,
        PURCHASES
    }
    /// <summary>
    /// Integer codes, each paired with a name string.
    /// </summary>
    public static readonly int ANIM_DONOTHING = 0;
    public static readonly string ANIM_NAME_DONOTHING = "DoNothing";
    public static readonly int ANIM_ENTER = 1;
    public static readonly string ANIM_NAME_ENTER = "UpgradePanel_Enter";
    public static readonly int ANIM_DISMISS = 2;
    public static readonly string ANIM_NAME_DISMISS = "UpgradePanel_Dismiss";

    public Animator rootPanelAnimator = null;

    public float levelUpAnimTime = 1.5f;
    public float levelUpPreAnimDelay = 0.7f;
    public float levelUpAnimAmplitude = 1f;
	private GardavioUITweener tweenLevelUp = null;

    public float scoreCantAffordAnimTime = 0.7f;
    public float scoreTappingAnimTime = 0.5f;
    public float scoreTappingAnimAmplitude = 0.4f;
    public float scoreUpgradingAnimTime = 0.7f;
    public float scoreUpgradingAnimAmplitude = 0.4f;
    private GardavioUITweener tweenScoreCantAfford = null;
    private GardavioUITweener tweenScoreTapping = null;
    private GardavioUITweener tweenScoreUpgrading = null;

    public float showScoreAnimTime = 1.0f;
    private bool isScoreShowing = false;
    private GardavioUITweener tweenerScore = null;
    public AudioClip audioShowScoreSound = null;
    public float tweenBlissAppearAnimTime = 1.0f;
    private GardavioUITweener tweenBlissAppear = null;

    public float perSecUpgradingAnimTime = 0.7f;
    public float perSecUpgradingAnimAmplitude = 0.4f;
    private GardavioUITweener tweenPerSecUpgrading = null;

    public float showPerSecAnimTime = 1.0f;
    private bool isPerSecShowing = false;
    private GardavioUITweener tweenerPerSec = null;
    public AudioClip audioShowPerSecSound = null;

    public float specialMenuPulseAnimTime = 1.0f;
    public float specialMenuPulseAnimAmplitude = 0.9f;
    private GardavioUITweener tweenSpecialMenuPulse = null;

    public float tweenPotionsTimerAnimTime = 0.14f;
    public float tweenPotionsTimerAmplitude = 0.25f;
    private GardavioUITweener tweenPotionsTimer = null;
    /// <summary>
    /// Public and preset. It is not changed by any method in this class.
    /// </summary>
    public int lastPotionsTimerSeconds = 99;

    public float tweenUpgradeMenuAnimTime = 0.8f;
    private GardavioUITweener tweenUpgradeMenu = null;
    /// <summary>
    /// The upgrade panel's layout (open) position and its off-screen position, both recorded in
    /// Start. AnimateUpgradeMenuRising tweens between them.
    /// </summary>
    private Vector3 upgradeMenuInitialPosition;
    private Vector3 upgradeMenu2ndPosition;

    public float tweenBotMenuAnimTime = 0.8f;
    private GardavioUITweener tweenBotMenu = null;
    private Vector3 botMenuInitialPosition;
    private Vector3 botMenu2ndPosition;
    public Image tweenNewUpgradeTapsImage = null;
    private GardavioUITweener tweenNewUpgradeTapsFlyToBottom = null;
    public float tweenNewUpgradeTapsFlyToBottomAnimTime = 1.2f;
    /// <summary>
    /// Where the flying taps icon lands: the taps menu button's position as recorded in Start.
    /// </summary>
    private Vector3 tweenNewUpgradeTapsEndPosition;
    public Image tweenNewUpgradeAutosImage = null;
    private GardavioUITweener tweenNewUpgradeAutosFlyToBottom = null;
    public float tweenNewUpgradeAutossFlyToBottomAnimTime = 1.2f;
    private Vector3 tweenNewUpgradeAutosEndPosition;

    /// <summary>
    /// Delay counters for text refresh. DoFixedUpdate decrements delayUpdateScoreCountdown and
    /// delayUpdatePerSecCountdown every step. Setting either one positive postpones all timed text
    /// updates until it runs out.
    /// </summary>
    public float delayUpdatePotionsCountdown = 0f;
    public float delayUpdateTokensCountdown = 0f;
    public float delayUpdatePerSecCountdown = 0f;
    public float delayUpdateScoreCountdown = 0f;
    public float delayUpdateLevelCountdown = 0f;

    /// <summary>
    /// Popup flags. DoFixedUpdate clears each one as soon as its tweener is no longer in progress.
    /// </summary>
    private bool isTutorialTextShowing = false;
    public GardavioUITweener tweenerTutorialText = null;
    public AudioClip audioShowTutorialTextSound = null;

    public Text bonusTotalText = null;
    public float showBonusTotalAnimTime = 1.0f;
    /// <summary>
    /// Seconds. These are passed to DoStartWithFadeOut by ShowEndSpecialEventCumScore.
    /// </summary>
    public float showBonusTotalDisplayMaxTime = 6.0f;
    public float fadeOutBonusTotalMaxTime = 0.4f;
    private bool isBonusTotalShowing = false;
    public GardavioUITweener tweenerBonusTotal = null;
    public AudioClip audioShowBonusTotalSound;

    /// <summary>
    /// Lookup used by UpgradeBtnPressedHack, which receives an integer index from a UI event
    /// instead of a panel reference.
    /// </summary>
    public UI_UpgradePanel[] upgradePanelHack;

    /// <summary>
    /// Both values are decremented in DoFixedUpdate and floored at -1.
    /// </summary>
    public float debugLeftCountdown = 0f;
    public float debugRightCountdown = 0f;
    public bool debugPanelIsEnabled = true;
    public Image debugPanelImage = null;
    public Button debugLeftButton = null;
    public Button debugRightButton = null;
    public Text debugText1 = null;
    public Text debugText2 = null;
    /// <summary>
    /// Positive while upgrade rows hold back renderer changes after a level-up. See
    /// HandleUpgradeChangesOccuredFromLeveling.
    /// </summary>
    private float countDownToUnholdRendererChanges = 0f;

    // Use this for initialization
    void Start()
    {
        // Prime the refresh timer so the first text update waits one full interval.
        countDownToUpdateScores = timeBetweenScoreUpdates;
        // Blank every dynamic text so nothing shows until game state fills it in.
        multiplyTextNew.text = string.Empty;
        multiplyPunchTween = multiplyTextNew.gameObject.GetComponent<iTweenEvent>();
        // The upgrade panel starts closed. Later, AnimateUpgradeMenuRising moves it and
        // UpgradeMenuEndedDelegate deactivates it.
        upgradePanelRoot.gameObject.SetActive(false);
        menuHighlightOne.color = menuHighlightHideColor;
        menuHighlightTwo.color = menuHighlightHideColor;
        menuHighlightThree.color = menuHighlightHideColor;
        numBoostsTextNew.text = string.Empty;
        boostsCountDown.text = string.Empty;
        bonusTotalText.text = string.Empty;

        // A menu button can carry several iTweenEvent components. Keep the ones whose tweenName
        // matches the configured rotation and scale names. If none match, the field stays null. If
        // several match, the last one found wins.
        if (menuTapsButton != null)
        {
            iTweenEvent[] tweens = menuTapsButton.GetComponents<iTweenEvent>();
            for (int i = 0; i < tweens.Length; i++)
            {
                if (tweens[i].tweenName == tweenNamePunchRotation)
                {
                    menuTapsPunchRotationTween = tweens[i];
                }
                else if (tweens[i].tweenName == tweenNamePunchScale)
                {
                    menuTapsPunchScaleTween = tweens[i];
                }
            }
        }

        if (menuWWWButton != null)
        {
            iTweenEvent[] tweens = menuWWWButton.GetComponents<iTweenEvent>();
            for (int i = 0; i < tweens.Length; i++)
            {
                if (tweens[i].tweenName == tweenNamePunchRotation)
                {
                    menuWWWPunchRotationTween = tweens[i];
                }
                else if (tweens[i].tweenName == tweenNamePunchScale)
                {
                    menuWWWPunchScaleTween = tweens[i];
                }
            }
        }

        if (menuSpecialButton != null)
        {
            iTweenEvent[] tweens = menuSpecialButton.GetComponents<iTweenEvent>();
            for (int i = 0; i < tweens.Length; i++)
            {
                if (tweens[i].tweenName == tweenNamePunchRotation)
                {
                    menuSpecialPunchRotationTween = tweens[i];
                }
                else if (tweens[i].tweenName == tweenNamePunchScale)
                {
                    menuSpecialPunchScaleTween = tweens[i];
                }
            }
        }

        // Level-up punch: a small pulse on the level text with no sound. Its end delegate restores
        // the text colour.
        tweenLevelUp = GardavioUITweener.CreateInstance<GardavioUITweener>();
        tweenLevelUp.myEasingType = MeEasingType.PulseSmall;
        tweenLevelUp.isAPunch = true;
        tweenLevelUp.Setup(levelText.transform, null, null);
        tweenLevelUp.amplitudeMultiplier = levelUpAnimAmplitude;
        tweenLevelUp.endedTweenDelegate += LevelUpEndedDelegate;

        // Appear tweens that play a sound on the default audio source. In DoStart, the first
        // argument is the sound wait and the second is the animation time, as the inline comments
        // in DoFixedUpdate show.
        tweenerPerSec = GardavioUITweener.CreateInstance<GardavioUITweener>();
        tweenerPerSec.Setup(backdropScorePerSec.transform, audioShowPerSecSound, GameManager.Inst().audioSourceDefault);

        tweenerScore = GardavioUITweener.CreateInstance<GardavioUITweener>();
        tweenerScore.Setup(backdropScore.transform, audioShowScoreSound, GameManager.Inst().audioSourceDefault);

        tweenBlissAppear = GardavioUITweener.CreateInstance<GardavioUITweener>();
        tweenBlissAppear.Setup(blissSlider.transform, audioShowScoreSound, GameManager.Inst().audioSourceDefault);

        tweenerBonusTotal = GardavioUITweener.CreateInstance<GardavioUITweener>();
        tweenerBonusTotal.Setup(bonusTotalText.transform, audioShowBonusTotalSound, GameManager.Inst().audioSourceDefault);

        // Set up on bonusTotalText, the same text as the bonus tweener, so bonus and tutorial
        // popups share one text object and the last label written is the one shown.
        tweenerTutorialText = GardavioUITweener.CreateInstance<GardavioUITweener>();
        tweenerTutorialText.Setup(bonusTotalText.transform, audioShowTutorialTextSound, GameManager.Inst().audioSourceDefault);
        
        // Three score punches. All of them end in FlashScoreEndedDelegate, which restores the
        // original score colour whichever punch finishes.
        tweenScoreCantAfford = GardavioUITweener.CreateInstance<GardavioUITweener>();
        tweenScoreCantAfford.myEasingType = MeEasingType.PulseSmall;
        tweenScoreCantAfford.isAPunch = true;
        tweenScoreCantAfford.Setup(backdropScore.transform, null, null);
        tweenScoreCantAfford.endedTweenDelegate += FlashScoreEndedDelegate;

        tweenScoreTapping = GardavioUITweener.CreateInstance<GardavioUITweener>();
        tweenScoreTapping.myEasingType = MeEasingType.PulseSmall;
        tweenScoreTapping.isAPunch = true;
        tweenScoreTapping.Setup(scoreTextNew.transform, null, null);
        tweenScoreTapping.amplitudeMultiplier = scoreTappingAnimAmplitude;
        tweenScoreTapping.endedTweenDelegate += FlashScoreEndedDelegate;

        tweenScoreUpgrading = GardavioUITweener.CreateInstance<GardavioUITweener>();
        tweenScoreUpgrading.myEasingType = MeEasingType.PulseSmall;
        tweenScoreUpgrading.isAPunch = true;
        tweenScoreUpgrading.Setup(scoreTextNew.transform, null, null);
        tweenScoreUpgrading.amplitudeMultiplier = scoreUpgradingAnimAmplitude;
        tweenScoreUpgrading.endedTweenDelegate += FlashScoreEndedDelegate;

        // Per-second punch. Its end delegate restores the per-second text colour that
        // FlashScorePerSecUpgrading changed.
        tweenPerSecUpgrading = GardavioUITweener.CreateInstance<GardavioUITweener>();
        tweenPerSecUpgrading.myEasingType = MeEasingType.PulseSmall;
        tweenPerSecUpgrading.isAPunch = true;
        tweenPerSecUpgrading.Setup(scorePerSecTextNew.transform, null, null);
        tweenPerSecUpgrading.amplitudeMultiplier = perSecUpgradingAnimAmplitude;
        tweenPerSecUpgrading.endedTweenDelegate += FlashPerSecEndedDelegate;

        tweenSpecialMenuPulse = GardavioUITweener.CreateInstance<GardavioUITweener>();
        tweenSpecialMenuPulse.myEasingType = MeEasingType.PulseSmall;
        tweenSpecialMenuPulse.isAPunch = true;
        tweenSpecialMenuPulse.Setup(menuSpecialButton.transform, null, null);
        tweenSpecialMenuPulse.amplitudeMultiplier = specialMenuPulseAnimAmplitude;
        tweenSpecialMenuPulse.endedTweenDelegate += FlashSpecialMenuPulseEndedDelegate;

        tweenPotionsTimer = GardavioUITweener.CreateInstance<GardavioUITweener>();
        tweenPotionsTimer.myEasingType = MeEasingType.PulseSmall;
        tweenPotionsTimer.isAPunch = true;
        tweenPotionsTimer.Setup(boostsCountDown.transform, null, null);
        tweenPotionsTimer.amplitudeMultiplier = tweenPotionsTimerAmplitude;
        tweenPotionsTimer.endedTweenDelegate += FlashPotionsTimerEndedDelegate;

        // Position tween for the whole upgrade panel. When it ends, UpgradeMenuEndedDelegate
        // deactivates the panel if no panel type is active.
        tweenUpgradeMenu = GardavioUITweener.CreateInstance<GardavioUITweener>();
        tweenUpgradeMenu.Setup(upgradePanelRoot.gameObject.transform, null, null);
        tweenUpgradeMenu.myEasingType = MeEasingType.Cubic;
        tweenUpgradeMenu.isPositionTween = true;
        tweenUpgradeMenu.isAPunch = false;
        tweenUpgradeMenu.endedTweenDelegate += UpgradeMenuEndedDelegate;

        // Same easing for the bottom menu, but with no end delegate; the menu simply stays where
        // the tween leaves it.
        tweenBotMenu = GardavioUITweener.CreateInstance<GardavioUITweener>();
        tweenBotMenu.Setup(menuBottomPanelRoot.gameObject.transform, null, null);
        tweenBotMenu.myEasingType = MeEasingType.Cubic;
        tweenBotMenu.isPositionTween = true;
        tweenBotMenu.isAPunch = false;

        // Record resting positions from the scene layout so later tweens can return exactly to
        // them.
        upgradeMenuInitialPosition = upgradePanelRoot.gameObject.transform.position;
        upgradeMenu2ndPosition = upgradePanelTweenStartPosition.gameObject.transform.position;

        botMenuInitialPosition = menuBottomPanelRoot.gameObject.transform.position;
        botMenu2ndPosition = botPanelTweenStartPosition.gameObject.transform.position;

        // Icon that flies from the level image to the taps button, with scale tweened along with
        // position. It stays disabled until AnimateNewUpgradeTaps, and its end delegate disables
        // it again.
        tweenNewUpgradeTapsFlyToBottom = GardavioUITweener.CreateInstance<GardavioUITweener>();
        tweenNewUpgradeTapsFlyToBottom.Setup(tweenNewUpgradeTapsImage.gameObject.transform, null, null);
        tweenNewUpgradeTapsFlyToBottom.myEasingType = MeEasingType.Cubic;
        tweenNewUpgradeTapsFlyToBottom.isPositionTween = true;
        tweenNewUpgradeTapsFlyToBottom.isPositionTweenAlsoWithScale = true;
        tweenNewUpgradeTapsFlyToBottom.posTweenWithScaleStart = 0.3f;
        tweenNewUpgradeTapsFlyToBottom.isAPunch = false;
        tweenNewUpgradeTapsFlyToBottom.endedTweenDelegate += NewUpgradeTapsFlyEndedDelegate;
        tweenNewUpgradeTapsImage.enabled = false;
        tweenNewUpgradeTapsEndPosition = menuTapsButton.gameObject.transform.position;

        // The same fly-to-button setup for the went-wells ("autos") button.
        tweenNewUpgradeAutosFlyToBottom = GardavioUITweener.CreateInstance<GardavioUITweener>();
        tweenNewUpgradeAutosFlyToBottom.Setup(tweenNewUpgradeAutosImage.gameObject.transform, null, null);
        tweenNewUpgradeAutosFlyToBottom.myEasingType = MeEasingType.Cubic;
        tweenNewUpgradeAutosFlyToBottom.isPositionTween = true;
        tweenNewUpgradeAutosFlyToBottom.isPositionTweenAlsoWithScale = true;
        tweenNewUpgradeAutosFlyToBottom.posTweenWithScaleStart = 0.3f;
        tweenNewUpgradeAutosFlyToBottom.isAPunch = false;
        tweenNewUpgradeAutosFlyToBottom.endedTweenDelegate += NewUpgradeAutosFlyEndedDelegate;
        tweenNewUpgradeAutosImage.enabled = false;
        tweenNewUpgradeAutosEndPosition = menuWWWButton.gameObject.transform.position;

        // Record original colours before any flash can change them.
        scoreTextOriginalColor = scoreTextNew.color;
        scorePerSecTextOriginalColor = scorePerSecTextNew.color;
        numTokensTextOriginalColor = numTokensTextNew.color;
        numPotionsTextOriginalColor = numBoostsTextNew.color;
        levelTextOriginalColor = levelText.color;

        // The debug panel and its two buttons follow debugPanelIsEnabled. The DoTest methods check
        // the same flag.
        if (debugPanelIsEnabled)
        {
            debugPanelImage.gameObject.SetActive(true);
            debugText1.text = string.Empty;
            debugText2.text = string.Empty;
            debugLeftButton.enabled = true;
            debugRightButton.enabled = true;
        }
        else
        {
            debugPanelImage.gameObject.SetActive(false);
            debugLeftButton.enabled = false;
            debugRightButton.enabled = false;
        }

        // The bottom bar, menu buttons, boost button, link panel and top backdrop all start
        // hidden. Unlock, boost and show methods switch them on later.
        menuBottomPanelRoot.gameObject.SetActive(false);
        menuTapsButton.gameObject.SetActive(false);
        menuWWWButton.gameObject.SetActive(false);
        menuSpecialButton.gameObject.SetActive(false);
        upgradeClickOffMenuButton.gameObject.SetActive(false);
        boostButtonNew.gameObject.SetActive(false);
        gardavioLinkParent.gameObject.SetActive(false);
        // The link's layout position is where the slide ends. The offset marker's position is
        // where it starts.
        gardavioLinkEndPos = gardavioLinkParent.rectTransform.anchoredPosition;
        gardavioLinkStartPos = gardavioLinkParentOffsetScreenPos.anchoredPosition;
        backdropTop.gameObject.SetActive(false);

        #region Ball Game
        // Fly-in and fly-out tweens both move ballEndGameWindow. Each end delegate snaps the
        // window to its final marker and switches the screens.
        tweenBallEndMenuIn = GardavioUITweener.CreateInstance<GardavioUITweener>();
        tweenBallEndMenuIn.Setup(ballEndGameWindow.gameObject.transform, null, null);
        tweenBallEndMenuIn.myEasingType = MeEasingType.Cubic;
        tweenBallEndMenuIn.isPositionTween = true;
        tweenBallEndMenuIn.isAPunch = false;
        tweenBallEndMenuIn.endedTweenDelegate = BallEndMenuFlewInEnded;
        
        tweenBallEndMenuOut = GardavioUITweener.CreateInstance<GardavioUITweener>();
        tweenBallEndMenuOut.Setup(ballEndGameWindow.gameObject.transform, null, null);
        tweenBallEndMenuOut.myEasingType = MeEasingType.Cubic;
        tweenBallEndMenuOut.isPositionTween = true;
        tweenBallEndMenuOut.isAPunch = false;
        tweenBallEndMenuOut.endedTweenDelegate = BallEndMenuFlewOutEnded;

        tweenBallStartButtonAppear = GardavioUITweener.CreateInstance<GardavioUITweener>();
        tweenBallStartButtonAppear.myEasingType = MeEasingType.PulseSmall;
        tweenBallStartButtonAppear.isAPunch = true;
        tweenBallStartButtonAppear.Setup(ballStartBtnText.transform, null, null);
        tweenBallStartButtonAppear.amplitudeMultiplier = tweenBallStartAnimAmplitude;
        tweenBallStartButtonAppear.endedTweenDelegate += BounceStartButtonEndedDelegate;

        // The full-screen background and the end window start visible, with the score and the rate
        // and more buttons hidden.
        ballFullScreenBackground.gameObject.SetActive(true);
        ballEndGameWindow.gameObject.SetActive(true);

        ballMoreBtn.gameObject.SetActive(false);
        ballRateBtn.gameObject.SetActive(false);

        ballEndGameScoreHeader.enabled = false;
        ballEndGameScore.enabled = false;
        ballEndGameScore.text = string.Empty;
        #endregion
    }

    /// <summary>
    /// Hides the end-game window. BallEndMenuFlewOutEnded calls it once the window has left.
    /// </summary>
    public void HandleBallGameStart()
    {
        ballEndGameWindow.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows the full-screen background again. BallEndMenuFlewInEnded calls it when the window
    /// arrives.
    /// </summary>
    public void HandleBallGameStop()
    {
        ballFullScreenBackground.gameObject.SetActive(true);
    }

    /// <summary>
    /// Called when a round ends. It counts and saves the finished game, chooses how long the
    /// buttons stay hidden, and then flies the end window in from the right with the final score
    /// and a whoosh sound.
    /// </summary>
    public void AnimateBallMenuFlyingIn()
    {
        GameManager gm = GameManager.Inst();

        // The new count is saved and logged before any popup or ad is considered.
        gm.ballGameNumGamesPlayed++;
        gm.SavePlayerPrefs();
        MeUtils.AnalyticsLog("Finished Game", (float)gm.ballGameNumGamesPlayed);

        // The 10th and 25th finished games show a rate-us popup instead of an ad, and the buttons
        // return after 1 s. For any other count GameManager decides whether to show an ad. If it
        // will, the buttons wait ballTimeToHidePlayWhileWaitingForAd (5 s by default); if not,
        // they wait 1 s.
        if (gm.ballGameNumGamesPlayed == 10)
        {
            AndroidRateUsPopUp popup = AndroidRateUsPopUp.Create("Tis the Season!", "Having fun? Share that holiday spirit by leaving a review. Merry Christmas!", "market://details?id=com.example.christmascrush");
            ballHidePlayCountdown = 1.0f;
        }
        else if (gm.ballGameNumGamesPlayed == 25)
        {
            AndroidRateUsPopUp popup = AndroidRateUsPopUp.Create("Share the Joy!", "It's free, it's christmas, and it's fun. Please rate us!", "market://details?id=com.example.christmascrush");
            ballHidePlayCountdown = 1.0f;
        }
        else
        {
            bool willShowAd = gm.ShowAdIfAppropriate();
            if (willShowAd)
            {
                ballHidePlayCountdown = ballTimeToHidePlayWhileWaitingForAd;
            }
            else
            {
                ballHidePlayCountdown = 1.0f;
            }
        }

        // All three buttons stay hidden until ballHidePlayCountdown runs out in DoFixedUpdate.
        ballStartBtn.gameObject.SetActive(false);
        ballMoreBtn.gameObject.SetActive(false);
        ballRateBtn.gameObject.SetActive(false);
        tweenBallEndMenuIn.startValue = ballMenuTweenFromRightPosition.gameObject.transform.position;
        tweenBallEndMenuIn.endValue = ballMenuTweenCenterPosition.gameObject.transform.position;
        tweenBallEndMenuIn.isAPunch = false;
        tweenBallEndMenuIn.isPositionTween = true;
        tweenBallEndMenuIn.DoStart(0f, tweenBallEndMenuAnimTimeIn);
        // Snap the window to the right-hand marker now, so it is off to the right before the first
        // DoFixedUpdate moves it.
        ballEndGameWindow.anchoredPosition = ballMenuTweenFromRightPosition.anchoredPosition;

        ballEndGameWindow.gameObject.SetActive(true);
        ballEndGameScoreHeader.enabled = true;
        ballEndGameScore.enabled = true;
        // The score is truncated to an int, so 12.9 shows as "12".
        string finalScore = string.Empty + (int)GameManager.Inst().ballManager.gameScore;
        ballEndGameScore.text = finalScore;
        
        if (gm.audioShowMenuWhoosh != null)
        {
            gm.audioSourceDefault.PlayOneShot(gm.audioShowMenuWhoosh);
        }
    }

    /// <summary>
    /// Flies the window from the centre marker to the left marker and hides the full-screen
    /// background at once. The window itself is deactivated in BallEndMenuFlewOutEnded.
    /// </summary>
    public void AnimateBallMenuFlyingOut()
    {
        tweenBallEndMenuOut.startValue = ballMenuTweenCenterPosition.gameObject.transform.position;
        tweenBallEndMenuOut.endValue = ballMenuTweenToLeftEndPosition.gameObject.transform.position;
        tweenBallEndMenuOut.isAPunch = false;
        tweenBallEndMenuOut.isPositionTween = true;
        tweenBallEndMenuOut.DoStart(0f, tweenBallEndMenuAnimTime);
        ballFullScreenBackground.gameObject.SetActive(false);

        GameManager gm = GameManager.Inst();
        if (gm.audioShowMenuWhoosh != null)
        {
            gm.audioSourceDefault.PlayOneShot(gm.audioShowMenuWhoosh);
        }
    }

    /// <summary>
    /// Fly-in end. The tween works in world positions, so the anchored position is set to the
    /// centre marker to land exactly on it.
    /// </summary>
    public void BallEndMenuFlewInEnded()
    {
        ballEndGameWindow.anchoredPosition = ballMenuTweenCenterPosition.anchoredPosition;
        HandleBallGameStop();

        // Time to turn off the smilies.
        backdropScore.enabled = false;
        // The score backdrop is both disabled and deactivated. HandleUserTappedHappy and
        // DoFixedUpdate only bring it back when isScoreShowing is false.
        backdropScore.gameObject.SetActive(false);
    }

    /// <summary>
    /// Fly-out end: snap to the left marker, hide the window through HandleBallGameStart, and keep
    /// the background off.
    /// </summary>
    public void BallEndMenuFlewOutEnded()
    {
        ballEndGameWindow.anchoredPosition = ballMenuTweenToLeftEndPosition.anchoredPosition;
        HandleBallGameStart();
        ballFullScreenBackground.gameObject.SetActive(false);
    }

    public void BounceStartButtonEndedDelegate()
    {
    }

    /// <summary>
    /// The first tap shows the score backdrop with its appear tween, unless the win-game sequence
    /// is active. isScoreShowing stops the tween from replaying on later taps. The top backdrop is
    /// switched on the first time only.
    /// </summary>
    public void HandleUserTappedHappy()
    {
        if (!isScoreShowing && !GameManager.Inst().winGameIsActive)
        {
            isScoreShowing = true;
            backdropScore.gameObject.SetActive(true);
            backdropScore.enabled = true;
            tweenerScore.DoStart(0.1f, showScoreAnimTime);
        }

        if (!backdropTop.gameObject.activeSelf)
        {
            backdropTop.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Activates the link panel, places it at the slide start and arms the countdown that
    /// DoFixedUpdate uses to slide it to its end position.
    /// </summary>
    public void DoShowGardavioLinkParent()
    {
        gardavioLinkParent.gameObject.SetActive(true);

        if (gardavioLinkParentOffsetScreenPos != null)
        {
            gardavioLinkParent.rectTransform.anchoredPosition = gardavioLinkStartPos;
            gardavioLinkParentCountdown = gardavioLinkAnimTime;
        }
    }

    /// <summary>
    /// Hides the link panel and stops any slide in progress.
    /// </summary>
    public void DoHideGardavioLinkParent()
    {
        gardavioLinkParent.gameObject.SetActive(false);
        gardavioLinkParentCountdown = 0;
    }

    /// <summary>
    /// Shows the score backdrop if it isn't already shown, then zeroes the interval timer. The next
    /// DoFixedUpdate refreshes the text only if both delay counters are also at or below zero.
    /// Unlike HandleUserTappedHappy, this ignores winGameIsActive.
    /// </summary>
    public void ForceScoreUpdate()
    {
        if (!isScoreShowing)
        {
            isScoreShowing = true;
            backdropScore.gameObject.SetActive(true);
            backdropScore.enabled = true;
            tweenerScore.DoStart(0.1f, showScoreAnimTime);
        }

        countDownToUpdateScores = 0f;
    }

    /// <summary>
    /// Per-step driver, called from outside with the elapsed time. It is the only place tweens
    /// advance and countdowns run. Order: ball menu tweens and the button countdown, release of
    /// held row renderers, timed text refresh, the remaining tweens with their appear triggers,
    /// debug text, backdrop colours, then the link slide.
    /// </summary>
    public void DoFixedUpdate(float deltaTime)
    {
        GameManager gm = GameManager.Inst();

        #region BallMenu
        if (tweenBallEndMenuIn.isInProgress)
        {
            tweenBallEndMenuIn.DoUpdate(deltaTime);
        }
        if (tweenBallEndMenuOut.isInProgress)
        {
            tweenBallEndMenuOut.DoUpdate(deltaTime);
        }
        if (tweenBallStartButtonAppear.isInProgress)
        {
            tweenBallStartButtonAppear.DoUpdate(deltaTime);
        }

        // Example with 5 s: once the counter goes from 0.03 to -0.01, it is clamped to 0 and the
        // buttons appear exactly once, with a bounce and a sound.
        if (ballHidePlayCountdown > 0)
        {
            ballHidePlayCountdown -= deltaTime;

            if (ballHidePlayCountdown <= 0)
            {
                ballHidePlayCountdown = 0f;

                ballStartBtn.gameObject.SetActive(true);
                ballMoreBtn.gameObject.SetActive(true);
                ballRateBtn.gameObject.SetActive(true);
                tweenBallStartButtonAppear.DoStart(0.01f, tweenBallStartAnimTime);

                if (gm.audioShowBtns != null)
                {
                    gm.audioSourceDefault.PlayOneShot(gm.audioShowBtns);
                }
            }
        }        
        #endregion

        if (countDownToUnholdRendererChanges > 0)
        {
            countDownToUnholdRendererChanges -= deltaTime;
            // When the hold expires, every row releases its held renderer changes and redraws. The
            // counter is then reset to zero so this happens once per hold.
            if (countDownToUnholdRendererChanges < 0)
            {
                for (int i = 0; i < upgradePanels.Length; i++)
                {
                    upgradePanels[i].isRendererChangesHeld = false;
                    upgradePanels[i].UpdateFields(false);
                }

                countDownToUnholdRendererChanges = 0;
            }
        }

        // Floored at -1 so the values stay bounded while idle.
        debugRightCountdown = Mathf.Max(-1, debugRightCountdown - deltaTime);
        debugLeftCountdown = Mathf.Max(-1, debugLeftCountdown - deltaTime);

        countDownToUpdateScores -= deltaTime;
        delayUpdateScoreCountdown -= deltaTime;
        delayUpdatePerSecCountdown -= deltaTime;

        // Text is refreshed only when the interval timer and both delay counters have run out. A
        // positive delay counter therefore postpones the score, per-second and multiplier text
        // together.
        if (countDownToUpdateScores <= 0f && delayUpdateScoreCountdown <= 0f && delayUpdatePerSecCountdown <= 0f)
        {
            // Restart the interval at once, so the next refresh is one full interval from now.
            countDownToUpdateScores = timeBetweenScoreUpdates;

            if (delayUpdateScoreCountdown <= 0f)
            {
                delayUpdateScoreCountdown = 0f;

                #region Score Update
                // A zero score shows blank text rather than "0". The value is truncated, so 99.6
                // reads "99".
                if (gm.ballManager.gameScore > 0)
                {
                    string scoreString = string.Empty + (int)gm.ballManager.gameScore;
                    scoreTextNew.text = scoreString;
                }
                else
                {
                    scoreTextNew.text = string.Empty;
                }

                #endregion

            }

            if (delayUpdatePerSecCountdown <= 0f)
            {
                delayUpdatePerSecCountdown = 0f;

                #region Per Second update
                // The per-second text needs the feature enabled and a positive rate. Otherwise the
                // text is blank.
                if (gm.isHappyPerSecondEnabled && gm.scoreRatePerSecond > 0.0)
                {
                    string perSecString = MeUtils.FormatLongNumberString(gm.scoreRatePerSecond, true, true);
                    scorePerSecTextNew.text = perSecString + " / Sec";
                }
                else
                {
                    scorePerSecTextNew.text = string.Empty;
                }
                #endregion

            }

            #region Multiplier Update
            // The multiplier is truncated and hidden at 1 or below, and during any win-game state.
            // For example, 2.5 shows "2X" and 1.9 shows nothing.
            int curMultiplier = (int)gm.multiplierTapCurrent;
            if (curMultiplier <= 1 || isWinningTheGame || gm.winGameIsActive || gm.winGameFinishedIsActive)
            {
                multiplyTextNew.text = string.Empty;
            }
            else
            {
                multiplyTextNew.text = string.Empty + curMultiplier + "X";
            }
            #endregion

            // The mini counter is blanked on every refresh.
            miniTempCounter.text = string.Empty;
        }

        #region Tweens
        if (tweenSpecialMenuPulse.isInProgress)
        {
            tweenSpecialMenuPulse.DoUpdate(deltaTime);
        }

        if (tweenPotionsTimer.isInProgress)
        {
            tweenPotionsTimer.DoUpdate(deltaTime);
        }

        if (tweenScoreCantAfford.isInProgress)
        {
            tweenScoreCantAfford.DoUpdate(deltaTime);
        }

        if (tweenScoreTapping.isInProgress)
        {
            tweenScoreTapping.DoUpdate(deltaTime);
        }

        if (tweenScoreUpgrading.isInProgress)
        {
            tweenScoreUpgrading.DoUpdate(deltaTime);
        }

        if (tweenLevelUp.isInProgress)
        {
            tweenLevelUp.DoUpdate(deltaTime);
        }

        // The score backdrop appears once, when the ball game score first passes 0.1. On that step
        // the tween is started with a 1 s sound wait rather than updated; on later steps it is
        // updated until it finishes.
        if (!isScoreShowing && gm.ballManager.gameScore > 0.1f)
        {
            isScoreShowing = true;
            backdropScore.gameObject.SetActive(true);
            backdropScore.enabled = true;
            tweenerScore.DoStart(1f, showScoreAnimTime);//DoStart(soundWaitTime, animTime);
        }
        else if (tweenerScore.isInProgress)
        {
            tweenerScore.DoUpdate(deltaTime);
        }

        if (tweenPerSecUpgrading.isInProgress)
        {
            tweenPerSecUpgrading.DoUpdate(deltaTime);
        }

        // The per-second backdrop appears once, when the rate passes 0.5 and no win state is
        // active. The same start-or-update pattern applies as for the score.
        if (!isPerSecShowing && gm.scoreCurSmilesPerSecond > 0.5 && !isWinningTheGame && !gm.winGameIsActive && !gm.winGameFinishedIsActive)
        {
            isPerSecShowing = true;
            backdropScorePerSec.gameObject.SetActive(true);
            backdropScorePerSec.enabled = true;
            tweenerPerSec.DoStart(1f, showPerSecAnimTime);//DoStart(soundWaitTime, animTime);
        }
        else if (tweenerPerSec.isInProgress)
        {
            tweenerPerSec.DoUpdate(deltaTime);
        }

        // The bonus flag is dropped as soon as its tweener stops, so the next Show call starts
        // from a clean state.
        if (isBonusTotalShowing && tweenerBonusTotal.isInProgress)
        {
            tweenerBonusTotal.DoUpdate(deltaTime);
        }
        else
        {
            isBonusTotalShowing = false;
        }

        // The same pattern for the tutorial popup. ClearTutorialText stops the tween, and this
        // branch then clears the flag.
        if (isTutorialTextShowing && tweenerTutorialText.isInProgress)
        {
            tweenerTutorialText.DoUpdate(deltaTime);
        }
        else
        {
            isTutorialTextShowing = false;
        }

        if (tweenUpgradeMenu.isInProgress)
        {
            tweenUpgradeMenu.DoUpdate(deltaTime);
        }

        if (tweenBotMenu.isInProgress)
        {
            tweenBotMenu.DoUpdate(deltaTime);
        }

        if (tweenNewUpgradeTapsFlyToBottom.isInProgress)
        {
            tweenNewUpgradeTapsFlyToBottom.DoUpdate(deltaTime);
        }

        if (tweenNewUpgradeAutosFlyToBottom.isInProgress)
        {
            tweenNewUpgradeAutosFlyToBottom.DoUpdate(deltaTime);
        }
        #endregion

        if (debugPanelIsEnabled)
        {
            // Debug text showing taps for the last level, the current level and XP against the
            // amount needed to level.
            debugText1.text = "Taps[" + MeUtils.FormatLongNumberString(gm.numTapsToAchieveLastLevel, false, false) + "], Lvl[" + gm.curLevel + "], XP[" + MeUtils.FormatLongNumberString(gm.curExp, false, false) + "/" + MeUtils.FormatLongNumberString(gm.nextExpNeededToLevel, false, false) + "]";
            debugText2.text = string.Empty;
        }

        #region Background Color Effects
        // Copied every step, so a change to curBackdropColor (for example from
        // CycleBackgroundColors) reaches the UI on the next call.
        backdropBottom.color = curBackdropColor;
        backdropScore.color = curBackdropColor;
        backdropScorePerSec.color = curBackdropColor;
        blissFill.color = curBackdropColor;
        gardavioLinkParent.color = curBackdropColor;
        #endregion

        #region Gigilink tween postiion
        // The slide pauses while winning. When the countdown expires the panel snaps to its end
        // position and the countdown stops at zero.
        if (gardavioLinkParentCountdown > 0f && !isWinningTheGame)
        {
            gardavioLinkParentCountdown -= deltaTime;
            if (gardavioLinkParentCountdown <= 0)
            {
                gardavioLinkParent.rectTransform.anchoredPosition = gardavioLinkEndPos;
                gardavioLinkParentCountdown = 0;
            }
            else
            {
                // The ratio runs from 1 down to 0, and the Lerp goes from end to start, so the
                // panel moves from start to end. With gardavioLinkAnimTime 1 and 0.25 s left, the
                // ratio is 0.25 before easing.
                float slidePercent = (float)MeEasing.EaseInOut((double)(gardavioLinkParentCountdown / gardavioLinkAnimTime), MeEasingType.Cubic);
                gardavioLinkParent.rectTransform.anchoredPosition = Vector2.Lerp(gardavioLinkEndPos, gardavioLinkStartPos, slidePercent);
            }
        }
        #endregion
    }

    /// <summary>
    /// Enters the win-game state once. It closes any upgrade panel, hides the bottom menu without a
    /// tween, and hides the score, per-second and bliss displays. isScoreShowing is reset so the
    /// score backdrop can appear again later.
    /// </summary>
    public void StartWinTheGame()
    {
        if (!isWinningTheGame)
        {
            isWinningTheGame = true;
            DoHideAllMenus();
            HideBotMenu();

            isScoreShowing = false;
            backdropScore.enabled = false;
            backdropScore.gameObject.SetActive(false);
            backdropScorePerSec.enabled = false;
            backdropScorePerSec.gameObject.SetActive(false);

            blissSlider.enabled = false;
            blissSlider.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Leaves the win state and brings the bottom menu back with its rise tween. That tween runs
    /// only if the menu is inactive, which StartWinTheGame ensured.
    /// </summary>
    public void EndWinTheGame()
    {
        if (isWinningTheGame)
        {
            isWinningTheGame = false;
            AnimateBotMenuRising();
        }
    }

    /// <summary>
    /// Updates the level label and sets the XP fill straight to endAnimPercent, a 0 to 1 fill
    /// fraction, with no animation.
    /// </summary>
    public void HandleAddedExp(float startAnimPercent, float endAnimPercent)
    {
        levelText.text = "Level " + GameManager.Inst().curLevel;
        levelXPFill.fillAmount = endAnimPercent;
    }

    /// <summary>
    /// Picks the colour set by index: 1 uses went-wells, 2 uses specials, and any other value,
    /// including an out-of-range saved index, uses taps. DoFixedUpdate pushes curBackdropColor to
    /// the UI; this method only stores the colours.
    /// </summary>
    public void SetBackgroundColors()
    {
        ActiveUpgradeData curData = upgradeDataTaps;
        if (backgroundCurIndex == 1)
        {
            curData = upgradeDataWentWells;
        }
        else if (backgroundCurIndex == 2)
        {
            curData = upgradeDataSpecials;
        }

        curBackdropColor = curData.colorBackgroundTitle;
        curMainAreaColor = curData.colorBackground;
        curFlashScoreColor = curData.colorFlashScoreTap;
    }

    /// <summary>
    /// Advances the index modulo backgroundMaxNumber, so with 3 it goes 0, 1, 2, 0. The new index
    /// is saved only when SavePlayerPrefs is called.
    /// </summary>
    public void CycleBackgroundColors()
    {
        backgroundCurIndex += 1;
        backgroundCurIndex %= backgroundMaxNumber;
        SetBackgroundColors();
    }

    /// <summary>
    /// Shows the label and the formatted score on two lines after a 1 s pre-delay. The popup
    /// appears over showBonusTotalAnimTime, stays up to showBonusTotalDisplayMaxTime and fades out
    /// over fadeOutBonusTotalMaxTime.
    /// </summary>
    public void ShowEndSpecialEventCumScore(double score, string label)
    {
        isBonusTotalShowing = true;
        bonusTotalText.text = label + "\n" + MeUtils.FormatLongNumberString(score, false, true);
        tweenerBonusTotal.DoStartWithFadeOut(1f, showBonusTotalAnimTime, fadeOutBonusTotalMaxTime, showBonusTotalDisplayMaxTime);
    }

    /// <summary>
    /// Uses the same text and tweener as the bonus total, with timings supplied by the caller.
    /// </summary>
    public void ShowEndGamePopupText(string label, float preDelay, float animInTime, float animOutTime, float displayTime)
    {
        isBonusTotalShowing = true;
        bonusTotalText.text = label;        
        tweenerBonusTotal.DoStartWithFadeOut(preDelay, animInTime, animOutTime, displayTime);
    }

    /// <summary>
    /// Writes into the shared bonusTotalText but drives it with the tutorial tweener.
    /// </summary>
    public void ShowTutorialPopupText(string label, float preDelay, float animInTime, float animOutTime, float displayTime)
    {
        isTutorialTextShowing = true;
        bonusTotalText.text = label;
        tweenerTutorialText.DoStartWithFadeOut(preDelay, animInTime, animOutTime, displayTime);
    }

    /// <summary>
    /// Stops the tutorial tween. DoFixedUpdate then clears isTutorialTextShowing on its next step.
    /// </summary>
    public void ClearTutorialText()
    {
        tweenerTutorialText.DoStop();
    }

    /// <summary>
    /// The scale is reset first, so repeated punches always start from normal size.
    /// </summary>
    public void HandleMultiplierIncreased()
    {
        if (multiplyPunchTween != null)
        {
            multiplyTextNew.transform.localScale = Vector3.one;
            multiplyPunchTween.Play();
        }
    }

    /// <summary>
    /// Restores the level text colour after the level-up punch.
    /// </summary>
    public void LevelUpEndedDelegate()
	{
        levelText.color = levelTextOriginalColor;
    }

    // No longer fading level stuff, only showing the punchy level up and numbers increasing.
    public void FlashLevelUp()
    {
        // Ignored while a level-up punch is still running, so rapid level-ups don't restart it.
        // The colour set here lasts through the pre-delay and the punch until LevelUpEndedDelegate
        // restores it.
        if (!tweenLevelUp.isInProgress)
        {
            levelText.color = levelUpTextColor;

            if (levelUpXPParticleSystem != null)
            {
                levelUpXPParticleSystem.Play();
            }

            GameManager.Inst().particleManager.ShowLevelUpParticle();
            tweenLevelUp.DoStart(levelUpPreAnimDelay, levelUpAnimTime);
        }
    }

    /// <summary>
    /// Turns the score red and punches the score backdrop. FlashScoreEndedDelegate restores the
    /// colour when the punch ends.
    /// </summary>
    public void FlashScoreCantAfford()
    {
        scoreTextNew.color = Color.red;
        tweenScoreCantAfford.DoStart(0.01f, scoreCantAffordAnimTime);
    }

    public void FlashScoreEndedDelegate()
    {
        scoreTextNew.color = scoreTextOriginalColor;
    }

    /// <summary>
    /// The tap flash runs only once the score backdrop is shown and its appear tween has finished.
    /// </summary>
    public void FlashScoreTapping()
    {
        if (isScoreShowing && !tweenerScore.isInProgress)
        {
            scoreTextNew.color = curFlashScoreColor;
            tweenScoreTapping.DoStart(0.01f, scoreTappingAnimTime);
        }
    }

    /// <summary>
    /// No guard here: each call tints the score and restarts the upgrade punch.
    /// </summary>
    public void FlashScoreUpgrading()
    {
        scoreTextNew.color = curFlashScoreColor;
        tweenScoreUpgrading.DoStart(0.01f, scoreUpgradingAnimTime);
    }

    public void FlashPerSecEndedDelegate()
    {
        scorePerSecTextNew.color = scorePerSecTextOriginalColor;
    }

    /// <summary>
    /// Tints the per-second text and punches it. FlashPerSecEndedDelegate restores the colour.
    /// </summary>
    public void FlashScorePerSecUpgrading()
    {
        scorePerSecTextNew.color = curFlashScoreColor;
        tweenPerSecUpgrading.DoStart(0.01f, perSecUpgradingAnimTime);
    }

    /// <summary>
    /// Pulses the specials button. This is a GardavioUITweener advanced in DoFixedUpdate, separate
    /// from the button's iTweenEvent punches.
    /// </summary>
    public void FlashSpecialMenuButton()
    {
        tweenSpecialMenuPulse.DoStart(0.01f, specialMenuPulseAnimTime);
    }

    public void FlashSpecialMenuPulseEndedDelegate()
    {
        scorePerSecTextNew.color = scorePerSecTextOriginalColor;
    }

    /// <summary>
    /// Restores the token count colour saved in Start.
    /// </summary>
    public void FlashSpentTokensEndedDelegate()
    {
        numTokensTextNew.color = numTokensTextOriginalColor;
    }

    /// <summary>
    /// Restores the potions count colour saved in Start.
    /// </summary>
    public void FlashSpentPotionsEndedDelegate()
    {
        numBoostsTextNew.color = numPotionsTextOriginalColor;
    }

    /// <summary>
    /// Restarts the potions timer pulse with no delay on every call.
    /// </summary>
    public void FlashPotionsTimer()
    {
        tweenPotionsTimer.DoStart(0f, tweenPotionsTimerAnimTime);
    }

    public void FlashPotionsTimerEndedDelegate()
    {

    }

    /// <summary>
    /// Raises the bottom menu from off-screen only if it is inactive. When it is already shown
    /// nothing happens, so repeated unlocks do not replay the rise.
    /// </summary>
    public void AnimateBotMenuRising()
    {
        if (!menuBottomPanelRoot.gameObject.activeSelf)
        {
            menuBottomPanelRoot.gameObject.SetActive(true);
            tweenBotMenu.startValue = botMenu2ndPosition;
            tweenBotMenu.endValue = botMenuInitialPosition;
            tweenBotMenu.isAPunch = false;
            tweenBotMenu.isPositionTween = true;
            tweenBotMenu.DoStart(0.01f, tweenBotMenuAnimTime);
        }
    }

    /// <summary>
    /// Hides the bottom menu instantly; there is no tween back down.
    /// </summary>
    public void HideBotMenu()
    {
        if (menuBottomPanelRoot.gameObject.activeSelf)
        {
            menuBottomPanelRoot.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// reverse true moves the panel from its open position to off-screen (closing); false moves it
    /// from off-screen to open. The panel root is deactivated only through UpgradeMenuEndedDelegate
    /// once the tween ends.
    /// </summary>
    public void AnimateUpgradeMenuRising(bool reverse)
    {
        if (reverse)
        {
            tweenUpgradeMenu.startValue = upgradeMenuInitialPosition;
            tweenUpgradeMenu.endValue = upgradeMenu2ndPosition;
        }
        else
        {
            tweenUpgradeMenu.startValue = upgradeMenu2ndPosition;
            tweenUpgradeMenu.endValue = upgradeMenuInitialPosition;
        }

        tweenUpgradeMenu.isAPunch = false;
        tweenUpgradeMenu.isPositionTween = true;
        tweenUpgradeMenu.DoStart(0f, tweenUpgradeMenuAnimTime);
    }

    /// <summary>
    /// The panel type is checked when the tween ends, not when it starts, so a panel reopened
    /// during the closing tween stays active.
    /// </summary>
    public void UpgradeMenuEndedDelegate()
    {
        if (activePanelType == ActiveUpgradePanel.NONE)
        {
            upgradePanelRoot.gameObject.SetActive(false);
        }
    }

	/// <summary>
	/// Specials counterpart of the taps and autos fly-end delegates: punch the button if the
	/// specials panel is closed and not already punching, or rebuild the panel if it is open.
	/// </summary>
	public void NewUpgradeSpecialsFlyEndedDelegate()
	{
		if (!isAnimatingSpecialsButton && activePanelType != ActiveUpgradePanel.PURCHASES)
		{
			ForceSpecialsMenuToPunch();
		}
		else if (activePanelType == ActiveUpgradePanel.PURCHASES)
		{
			ResortAndUpdateSpecialPanel();
		}
	}
    
    /// <summary>
    /// Plays whichever punch tweens were found and marks the button as animating.
    /// DoUpgradeMenuSpecials and DoResetAll stop it.
    /// </summary>
    public void ForceSpecialsMenuToPunch()
    {
        if (menuSpecialPunchRotationTween != null)
        {
            menuSpecialPunchRotationTween.Play();
        }

        if (menuSpecialPunchScaleTween != null)
        {
            menuSpecialPunchScaleTween.Play();
        }

        isAnimatingSpecialsButton = true;
    }

    /// <summary>
    /// When the flying icon lands, it is hidden. If the taps panel is closed and the button isn't
    /// already punching, the button punches. If the taps panel is open, it is re-sorted and rebuilt
    /// so the new upgrade appears in place.
    /// </summary>
    public void NewUpgradeTapsFlyEndedDelegate()
    {
        tweenNewUpgradeTapsImage.enabled = false;
        if (!isAnimatingTapsButton && activePanelType != ActiveUpgradePanel.TAPS)
        {
            ForceTapsMenuToPunch();
        }
        else if (activePanelType == ActiveUpgradePanel.TAPS)
        {
            ResortAndUpdateTapsPanel();
        }
    }

    /// <summary>
    /// Same as ForceSpecialsMenuToPunch, for the taps button.
    /// </summary>
    public void ForceTapsMenuToPunch()
    {
        if (menuTapsPunchRotationTween != null)
        {
            menuTapsPunchRotationTween.Play();
        }

        if (menuTapsPunchScaleTween != null)
        {
            menuTapsPunchScaleTween.Play();
        }

        isAnimatingTapsButton = true;
    }

    /// <summary>
    /// Shows the icon and flies it from the level image's current position to the taps button after
    /// a 0.7 s delay.
    /// </summary>
    public void AnimateNewUpgradeTaps()
    {
        tweenNewUpgradeTapsImage.enabled = true;
        tweenNewUpgradeTapsFlyToBottom.startValue = levelImage.transform.position;
        tweenNewUpgradeTapsFlyToBottom.endValue = tweenNewUpgradeTapsEndPosition;

        tweenNewUpgradeTapsFlyToBottom.DoStart(0.7f, tweenNewUpgradeTapsFlyToBottomAnimTime);
    }

    /// <summary>
    /// Went-wells counterpart of NewUpgradeTapsFlyEndedDelegate.
    /// </summary>
    public void NewUpgradeAutosFlyEndedDelegate()
    {
        tweenNewUpgradeAutosImage.enabled = false;
        if (!isAnimatingWWWButton && activePanelType != ActiveUpgradePanel.WENTWELLS)
        {
            ForceAutosMenuToPunch();
        }
        else if (activePanelType == ActiveUpgradePanel.WENTWELLS)
        {
            ResortAndUpdateAutosPanel();
        }
    }

    /// <summary>
    /// Same as ForceSpecialsMenuToPunch, for the went-wells button.
    /// </summary>
    public void ForceAutosMenuToPunch()
    {
        if (menuWWWPunchRotationTween != null)
        {
            menuWWWPunchRotationTween.Play();
        }

        if (menuWWWPunchScaleTween != null)
        {
            menuWWWPunchScaleTween.Play();
        }

        isAnimatingWWWButton = true;
    }

    /// <summary>
    /// Same as AnimateNewUpgradeTaps for the went-wells button, with a 1 s delay.
    /// </summary>
    public void AnimateNewUpgradeAutos()
    {
        tweenNewUpgradeAutosImage.enabled = true;
        tweenNewUpgradeAutosFlyToBottom.startValue = levelImage.transform.position;
        tweenNewUpgradeAutosFlyToBottom.endValue = tweenNewUpgradeAutosEndPosition;

        tweenNewUpgradeAutosFlyToBottom.DoStart(1f, tweenNewUpgradeAutossFlyToBottomAnimTime);
    }

    /// <summary>
    /// Returns the UI to a fresh state. It closes any panel, empties the three upgrade lists and
    /// restores their scroll offsets, blanks every row, stops any running punches, hides the menu
    /// buttons and bottom bar, and zeroes the scales and flags of the appear targets so their
    /// appear tweens play again.
    /// </summary>
    public void DoResetAll()
    {
        // Closing first lets DoShowOrHideUpgradePanel save the open panel's scroll offsets; the
        // lines below then overwrite them with the initial values.
        DoShowOrHideUpgradePanel(ActiveUpgradePanel.NONE);

        upgradeDataTaps.ClearLists();
        upgradeDataWentWells.ClearLists();
        upgradeDataSpecials.ClearLists();
        upgradeDataTaps.positionLast = upgradeDataTaps.positionInitial;
        upgradeDataWentWells.positionLast = upgradeDataWentWells.positionInitial;
        upgradeDataSpecials.positionLast = upgradeDataSpecials.positionInitial;
        upgradeDataTaps.positionLast2 = upgradeDataTaps.positionInitial2;
        upgradeDataWentWells.positionLast2 = upgradeDataWentWells.positionInitial2;
        upgradeDataSpecials.positionLast2 = upgradeDataSpecials.positionInitial2;

        for (int i = 0; i < upgradePanels.Length; i++)
        {
            // SetUpgrade with null and black blanks a row.
            upgradePanels[i].SetUpgrade(null, null, Color.black, Color.black);
        }
        tempDoubleUpgradePanel = null;
        tempDoubleUpgrade = null;

        // Stop is called only for buttons flagged as punching, and only on tweens that were found
        // in Start.
        if (isAnimatingTapsButton && menuTapsPunchRotationTween != null)
        {
            menuTapsPunchRotationTween.Stop();
        }

        if (isAnimatingTapsButton && menuTapsPunchScaleTween != null)
        {
            menuTapsPunchScaleTween.Stop();
        }

        if (isAnimatingWWWButton && menuWWWPunchRotationTween != null)
        {
            menuWWWPunchRotationTween.Stop();
        }

        if (isAnimatingWWWButton && menuWWWPunchScaleTween != null)
        {
            menuWWWPunchScaleTween.Stop();
        }

        if (isAnimatingSpecialsButton && menuSpecialPunchRotationTween != null)
        {
            menuSpecialPunchRotationTween.Stop();
        }

        if (isAnimatingSpecialsButton && menuSpecialPunchScaleTween != null)
        {
            menuSpecialPunchScaleTween.Stop();
        }

        isAnimatingTapsButton = false;
        isAnimatingWWWButton = false;
        isAnimatingSpecialsButton = false;

        menuTapsButton.gameObject.SetActive(false);
        menuWWWButton.gameObject.SetActive(false);
        menuSpecialButton.gameObject.SetActive(false);
        menuBottomPanelRoot.gameObject.SetActive(false);
        // A zero scale keeps each element invisible until its appear tween scales it up.
        backdropScore.transform.localScale = Vector3.zero;
        backdropScorePerSec.transform.localScale = Vector3.zero;
        bonusTotalText.transform.localScale = Vector3.zero;
        blissSlider.transform.localScale = Vector3.zero;
        isScoreShowing = false;
        isPerSecShowing = false;
        isBonusTotalShowing = false;
    }

    /// <summary>
    /// After a boost ends, shows the boost button again and resets the scales of the count and
    /// countdown texts.
    /// </summary>
    public void DoHandleHappyJuiceEnded()
    {
        boostButtonNew.gameObject.SetActive(true);
        numBoostsTextNew.transform.localScale = Vector3.one;
        boostsCountDown.transform.localScale = Vector3.one;
    }

    public void DoShowHappyJuiceBegin()
    {
        boostButtonNew.gameObject.SetActive(false);
    }

    public void SwitchHappyJuiceUIOn()
    {
        boostButtonNew.gameObject.SetActive(true);
        happyJuiceShouldCurrentlyBeShowing = true;
    }

    public void SwitchHappyJuiceUIOff()
    {
        boostButtonNew.gameObject.SetActive(false);
        happyJuiceShouldCurrentlyBeShowing = false;
    }

    public void DoBoostButtonPressed()
    {
        GameManager.Inst().HandleBoostButtonPressed();
    }

    /// <summary>
    /// Debug only: adds 100 XP through the normal upgrade XP path.
    /// </summary>
    public void DoTestPlusXP()
    {
        if (debugPanelIsEnabled)
        {
            GameManager.Inst().AddExpFromUpgrade(100f);
        }
        else
        {
            Debug.Log("TEST CODE DISABLED");
        }
    }

    /// <summary>
    /// Debug only: passes -100 XP to the same path.
    /// </summary>
    public void DoTestMinusXP()
    {
        if (debugPanelIsEnabled)
        {
            GameManager.Inst().AddExpFromUpgrade(-100f);
        }
        else
        {
            Debug.Log("TEST CODE DISABLED");
        }
    }

    /// <summary>
    /// Debug only: removes every token currently held and adds 1,000,000,000,000 to the tap score.
    /// </summary>
    public void DoTestBigMoney()
    {
        if (debugPanelIsEnabled)
        {
            int tokensToRemove = GameManager.Inst().tokensAvailable;
            double curNumTapScore = 1000000000000;
            Debug.Log("DEBUG DEBUG - Removing [" + tokensToRemove + "] tokens. Adding Score[" + curNumTapScore + "]");
            GameManager.Inst().DecrementTokens(tokensToRemove);
            GameManager.Inst().IncrementTapScore(curNumTapScore);
        }
        else
        {
            Debug.Log("TEST CODE DISABLED");
        }
    }

    /// <summary>
    /// Debug only: zeroes the score and several saved flags, runs the karma reset, and then zeroes
    /// the reset count and bonus. Because those two are set after DoKarmaResetGame returns, they
    /// end at zero whatever that call sets.
    /// </summary>
    public void DoTestZeroMoney()
    {
        if (debugPanelIsEnabled)
        {
            double curNumTapScore = GameManager.Inst().scoreCurrent;
            Debug.Log("DEBUG ZEROING - Removing [" + curNumTapScore + "] score. RESETTING KARMA");
            GameManager.Inst().scoreCurrent = 0;
            GameManager.Inst().adHasMadeRealPurchaseBefore = false;
            GameManager.Inst().winGameNumTimes = 0;
            GameManager.Inst().DoKarmaResetGame();
            GameManager.Inst().karmaNumResets = 0;
            GameManager.Inst().karmaCurrentBonus = 0;
        }
        else
        {
            Debug.Log("TEST CODE DISABLED");
        }
    }

    /// <summary>
    /// An out-of-range index, for example 5 with 5 entries, logs an error instead of throwing.
    /// </summary>
    public void UpgradeBtnPressedHack(int panelIndex)
    {
        if (panelIndex >= 0 && panelIndex < upgradePanelHack.Length)
        {
            UpgradeBtnPressed(upgradePanelHack[panelIndex]);
        }
        else
        {
            Debug.LogError("ERROR - UpgradeBtnPressedHack passed index out of range[" + panelIndex + "] for upgradePanelHack[" + upgradePanelHack.Length + "]");
        }
    }

    /// <summary>
    /// The upgrade handles its own purchase attempt and the success or cannot-afford sound. Every
    /// row is then redrawn.
    /// </summary>
    public void UpgradeBtnPressed(UI_UpgradePanel thePanel)
    {
        thePanel.myUpgrade.DoAttemptUserUpgrade(thePanel, audioSoundDefaultWhenUpgraded, audioSoundWhenCantAfford);
        UpdateUpgradeFields();
    }

    /// <summary>
    /// Makes every row hold its renderer changes for 4 s. DoFixedUpdate then releases the hold and
    /// redraws each row.
    /// </summary>
    public void HandleUpgradeChangesOccuredFromLeveling()
    {
        for (int i = 0; i < upgradePanels.Length; i++)
        {
            upgradePanels[i].isRendererChangesHeld = true;
        }
        countDownToUnholdRendererChanges = 4f;
    }

    /// <summary>
    /// Redraws every row in the pool, whichever panel they currently show.
    /// </summary>
    public void UpdateUpgradeFields()
    {
        for (int i = 0; i < upgradePanels.Length; i++)
        {
            upgradePanels[i].UpdateFields(false);
        }
    }

    /// <summary>
    /// Places the newest upgrade, the last one in the list, into row Count - 1 when that panel is
    /// open and such a row exists. Row y is 0.5 * unit - indexOfPanel * unit, so with 170 and
    /// indexOfPanel 2 it is 85 - 340 = -255.
    /// </summary>
    private void DisplayNewUpgradeWhileOpen(ActiveUpgradePanel myType, ActiveUpgradeData upgradeData, Upgrade theUpgrade)
    {
        if (activePanelType == myType)
        {
            int numActiveUpgradesMinusOne = upgradeData.upgradesActive.Count - 1;
            if (numActiveUpgradesMinusOne < upgradePanels.Length)
            {
                upgradePanels[numActiveUpgradesMinusOne].SetUpgrade(theUpgrade, upgradeData.upgradeButtonSprite, upgradeData.colorUpgradeButton, upgradeData.colorUpgradeText);
                RectTransform rt = upgradePanels[numActiveUpgradesMinusOne].GetComponent<RectTransform>();
                rt.anchoredPosition = new Vector2(0f, 0.5f * unitsPerScrollItem - upgradePanels[numActiveUpgradesMinusOne].indexOfPanel * unitsPerScrollItem);
                // Content height covers every listed upgrade: 3 upgrades at 170 give 510.
                float contentSizeY = unitsPerScrollItem * (numActiveUpgradesMinusOne + 1);
                scrollContentArea.sizeDelta = new Vector2(scrollContentArea.sizeDelta.x, contentSizeY);
            }
        }
    }

    /// <summary>
    /// For an unlocked upgrade, the fly icon, the menu rise and showing the taps button happen on
    /// every call, unlike the went-wells and specials methods. Only the list insertion and the
    /// punch happen once per upgrade. The icon flies only while the upgrade panel root is active.
    /// </summary>
    public void AddUpgradeToTapPanel(Upgrade upgrade)
    {
        if (upgrade.isUnlocked)
        {
            if (upgradePanelRoot.gameObject.activeSelf)
            {
                AnimateNewUpgradeTaps();
            }
            AnimateBotMenuRising();
            menuTapsButton.gameObject.SetActive(true);
            if (!upgrade.isAlreadyInUnlockedList)
            {
                upgrade.isAlreadyInUnlockedList = true;
                upgradeDataTaps.upgradesActive.Add(upgrade);

                // Punch only for TAP-type upgrades upgraded fewer than 2 times, when the button
                // isn't already punching and the taps panel isn't open.
                if (!isAnimatingTapsButton && activePanelType != ActiveUpgradePanel.TAPS && upgrade.myType == Upgrade.UpgradeType.TAP && upgrade.numTimesUpgraded < 2)
                {
                    ForceTapsMenuToPunch();
                }
            }
        }
    }

    /// <summary>
    /// Runs once per upgrade, guarded by isAlreadyInUnlockedList. The fly icon plays only while the
    /// panel root is active.
    /// </summary>
    public void AddUpgradeToWWWPanel(Upgrade upgrade)
    {
        if (upgrade.isUnlocked && !upgrade.isAlreadyInUnlockedList)
        {
            upgrade.isAlreadyInUnlockedList = true;
            upgradeDataWentWells.upgradesActive.Add(upgrade);

            if (upgradePanelRoot.gameObject.activeSelf)
            {
                AnimateNewUpgradeAutos();
            }
            AnimateBotMenuRising();
            menuWWWButton.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Once per upgrade, like the went-wells method, but with no flying icon.
    /// </summary>
    public void AddUpgradeToSpecialsPanel(Upgrade upgrade)
    {
        if (upgrade.isUnlocked && !upgrade.isAlreadyInUnlockedList)
        {
            upgrade.isAlreadyInUnlockedList = true;
            upgradeDataSpecials.upgradesActive.Add(upgrade);

            AnimateBotMenuRising();
            menuSpecialButton.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Re-sorts with GameManager.SortUpgrade and rebuilds the rows, but only when the taps panel is
    /// the open one.
    /// </summary>
    public void ResortAndUpdateTapsPanel()
    {
        if (activePanelType == ActiveUpgradePanel.TAPS)
        {
            upgradeDataTaps.upgradesActive.Sort(new System.Comparison<Upgrade>(GameManager.SortUpgrade));
            ConfigureUpgradeData(upgradeDataTaps);
        }
    }

    /// <summary>
    /// Went-wells counterpart of ResortAndUpdateTapsPanel.
    /// </summary>
    public void ResortAndUpdateAutosPanel()
    {
        if (activePanelType == ActiveUpgradePanel.WENTWELLS)
        {
            upgradeDataWentWells.upgradesActive.Sort(new System.Comparison<Upgrade>(GameManager.SortUpgrade));
            ConfigureUpgradeData(upgradeDataWentWells);
        }
    }

    /// <summary>
    /// Specials counterpart of ResortAndUpdateTapsPanel.
    /// </summary>
    public void ResortAndUpdateSpecialPanel()
    {
        if (activePanelType == ActiveUpgradePanel.PURCHASES)
        {
            upgradeDataSpecials.upgradesActive.Sort(new System.Comparison<Upgrade>(GameManager.SortUpgrade));
            ConfigureUpgradeData(upgradeDataSpecials);
        }
    }

    /// <summary>
    /// Rebuilds the row pool for one panel. It restores the panel's scroll offset, fills the first
    /// Count rows, blanks the rest, sizes the scroll content, plays unlock particles for new
    /// upgrades, applies colours and title, plays the opening sound and saves player prefs. Callers
    /// sort the list first.
    /// </summary>
    private void ConfigureUpgradeData(ActiveUpgradeData upgradeData)
    {
        // Restores the anchored offset that DoShowOrHideUpgradePanel saved when this panel was
        // last closed or switched away from.
        scrollRect.content.anchoredPosition = upgradeData.positionLast2;

        tempDoubleUpgradePanel = null;
        tempDoubleUpgrade = null;

        int numNewParticles = 0;

        int numActiveUpgrades = upgradeData.upgradesActive.Count;
        float contentSizeY = 0;
        // The loop runs over the rows, not the list, so leftover rows are cleared and upgrades
        // beyond the row count are not shown.
        for (int index = 0; index < upgradePanels.Length; index++)
        {
            upgradePanels[index].isRendererChangesHeld = false;
            if (numActiveUpgrades > index)
            {
                upgradePanels[index].SetUpgrade(upgradeData.upgradesActive[index], upgradeData.upgradeButtonSprite, upgradeData.colorUpgradeButton, upgradeData.colorUpgradeText);
                RectTransform rt = upgradePanels[index].GetComponent<RectTransform>();
                rt.anchoredPosition = new Vector2(0f, 0.5f * unitsPerScrollItem - upgradePanels[index].indexOfPanel * unitsPerScrollItem);
                // Content height is filled rows times unit: 4 upgrades at 170 give 680.
                contentSizeY += unitsPerScrollItem;

                // If several upgrades have this type, the last one in sorted order is kept.
                if (upgradeData.upgradesActive[index].myType == Upgrade.UpgradeType.SPECIAL_DOUBLE_INSTANT)
                {
                    tempDoubleUpgrade = upgradeData.upgradesActive[index];
                    tempDoubleUpgradePanel = upgradePanels[index];
                }

                // isNew is cleared even when no particle system is left, so each upgrade's unlock
                // effect shows at most once.
                if (upgradeData.upgradesActive[index].isNew)
                {
                    if (numNewParticles < upgradeUnlockParticles.Length)
                    {
                        Vector3 panelPos = upgradePanels[index].transform.localPosition;
                        // Example with the default offset (321, -125, -15) and a row at local y
                        // -255: particle y = -125 + (-255) + 85 = -295.
                        Vector3 particlePos = new Vector3(upgradeUnlockParticlesOffset.x, upgradeUnlockParticlesOffset.y + panelPos.y + 0.5f * unitsPerScrollItem, upgradeUnlockParticlesOffset.z);
                        upgradeUnlockParticles[numNewParticles].transform.localPosition = particlePos;
                        upgradeUnlockParticles[numNewParticles].GetComponent<ParticleSystem>().Play();
                        numNewParticles++;
                    }
                    upgradeData.upgradesActive[index].isNew = false;
                }
            }
            else
            {
                upgradePanels[index].SetUpgrade(null, null, Color.black, Color.black);
            }
        }

        scrollContentArea.sizeDelta = new Vector2(scrollContentArea.sizeDelta.x, contentSizeY);

        upgradeMainBackground.color = upgradeData.colorBackground;
        upgradeTitleBackground.color = upgradeData.colorBackgroundTitle;
        upgradeTitleText.color = upgradeData.colorTitle;
        upgradeTitleText.text = upgradeData.titleString;

        if (upgradeData.audioOpeningMenu != null)
        {
            MeditationManager.GetInstance().uiAudioSource.PlayOneShot(upgradeData.audioOpeningMenu);
        }

        GameManager.Inst().SavePlayerPrefs();
    }

    /// <summary>
    /// Opening the taps menu stops its punch and resets scale and rotation, so the button isn't
    /// left mid-punch. With an empty list nothing opens. Pressing the button while the taps panel
    /// is open closes it, because DoShowOrHideUpgradePanel toggles.
    /// </summary>
    public void DoUpgradeMenu1()
    {
        if (menuTapsPunchRotationTween != null)
        {
            menuTapsPunchRotationTween.Stop();
        }

        if (menuTapsPunchScaleTween != null)
        {
            menuTapsPunchScaleTween.Stop();
        }

        isAnimatingTapsButton = false;

        menuTapsButton.transform.localScale = Vector3.one;
        menuTapsButton.transform.localRotation = Quaternion.identity;

        if (upgradeDataTaps.upgradesActive.Count > 0)
        {
            DoShowOrHideUpgradePanel(ActiveUpgradePanel.TAPS);
        }
    }

    /// <summary>
    /// Went-wells version of DoUpgradeMenu1.
    /// </summary>
    public void DoUpgradeMenuWentWells()
    {
        if (menuWWWPunchRotationTween != null)
        {
            menuWWWPunchRotationTween.Stop();
        }

        if (menuWWWPunchScaleTween != null)
        {
            menuWWWPunchScaleTween.Stop();
        }

        isAnimatingWWWButton = false;

        menuWWWButton.transform.localScale = Vector3.one;
        menuWWWButton.transform.localRotation = Quaternion.identity;

        if (upgradeDataWentWells.upgradesActive.Count > 0)
        {
            DoShowOrHideUpgradePanel(ActiveUpgradePanel.WENTWELLS);
        }
    }

    /// <summary>
    /// Specials version of DoUpgradeMenu1.
    /// </summary>
    public void DoUpgradeMenuSpecials()
    {
        if (menuSpecialPunchRotationTween != null)
        {
            menuSpecialPunchRotationTween.Stop();
        }

        if (menuSpecialPunchScaleTween != null)
        {
            menuSpecialPunchScaleTween.Stop();
        }

        isAnimatingSpecialsButton = false;

        menuSpecialButton.transform.localScale = Vector3.one;
        menuSpecialButton.transform.localRotation = Quaternion.identity;

        if (upgradeDataSpecials.upgradesActive.Count > 0)
        {
            DoShowOrHideUpgradePanel(ActiveUpgradePanel.PURCHASES);
        }
    }

    /// <summary>
    /// Closes whichever upgrade panel is open through the shared open/close switch.
    /// </summary>
    public void DoHideAllMenus()
    {
        DoShowOrHideUpgradePanel(ActiveUpgradePanel.NONE);
    }

    public bool IsUpgradePanelShowing()
    {
        if (activePanelType != ActiveUpgradePanel.NONE)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Central open, switch and close logic. Highlights are cleared first and the open panel's
    /// scroll offsets are saved before any change.
    /// </summary>
    private void DoShowOrHideUpgradePanel(ActiveUpgradePanel type)
    {
        menuHighlightOne.color = menuHighlightHideColor;
        menuHighlightTwo.color = menuHighlightHideColor;
        menuHighlightThree.color = menuHighlightHideColor;

        if (activePanelType == ActiveUpgradePanel.TAPS)
        {
            upgradeDataTaps.positionLast = scrollRect.content.position;
            upgradeDataTaps.positionLast2 = scrollRect.content.anchoredPosition;
        }
        else if (activePanelType == ActiveUpgradePanel.WENTWELLS)
        {
            upgradeDataWentWells.positionLast = scrollRect.content.position;
            upgradeDataWentWells.positionLast2 = scrollRect.content.anchoredPosition;
        }
        else if (activePanelType == ActiveUpgradePanel.PURCHASES)
        {
            upgradeDataSpecials.positionLast = scrollRect.content.position;
            upgradeDataSpecials.positionLast2 = scrollRect.content.anchoredPosition;
        }

        // Requesting the open panel again, or NONE, closes. Closing also runs when nothing was
        // open (as from DoResetAll), replaying the closing tween and sound.
        if (activePanelType == type ||
            type == ActiveUpgradePanel.NONE)
        {
            activePanelType = ActiveUpgradePanel.NONE;
            levelXPParticleSystem.Stop();
            levelXPParticleSystem.Clear();
            levelUpXPParticleSystem.Stop();
            levelUpXPParticleSystem.Clear();
            upgradeClickOffMenuButton.gameObject.SetActive(false);
            AnimateUpgradeMenuRising(true);

            tempDoubleUpgradePanel = null;
            tempDoubleUpgrade = null;

            if (audioClosingUpgradeMenus != null)
            {
                MeditationManager.GetInstance().uiAudioSource.PlayOneShot(audioClosingUpgradeMenus);
            }
        }
        else
        {
            // An ad check happens only when opening from the closed state, not when switching
            // tabs. Server values are checked on every open or switch.
            if (activePanelType == ActiveUpgradePanel.NONE)
            {
                GameManager.Inst().ShowAdIfAppropriate();
            }
            GameManager.Inst().CheckAndUpdateServerValues();

            upgradePanelRoot.gameObject.SetActive(true);

            // Any type other than TAPS or WENTWELLS opens the specials (PURCHASES) panel.
            if (type == ActiveUpgradePanel.TAPS)
            {
                activePanelType = ActiveUpgradePanel.TAPS;
                upgradeDataTaps.upgradesActive.Sort(new System.Comparison<Upgrade>(GameManager.SortUpgrade));
                ConfigureUpgradeData(upgradeDataTaps);

                menuHighlightOne.color = upgradeDataTaps.colorBackground;
            }
            else if (type == ActiveUpgradePanel.WENTWELLS)
            {
                activePanelType = ActiveUpgradePanel.WENTWELLS;
                upgradeDataWentWells.upgradesActive.Sort(new System.Comparison<Upgrade>(GameManager.SortUpgrade));
                ConfigureUpgradeData(upgradeDataWentWells);
                menuHighlightTwo.color = upgradeDataWentWells.colorBackground;
            }
            else
            {
                activePanelType = ActiveUpgradePanel.PURCHASES;
                upgradeDataSpecials.upgradesActive.Sort(new System.Comparison<Upgrade>(GameManager.SortUpgrade));
                ConfigureUpgradeData(upgradeDataSpecials);
                menuHighlightThree.color = upgradeDataSpecials.colorBackground;
            }

            upgradeClickOffMenuButton.gameObject.SetActive(true);
            AnimateUpgradeMenuRising(false);
        }
    }

    /// <summary>
    /// Saves only the background colour index.
    /// </summary>
    public void SavePlayerPrefs()
    {
        PlayerPrefsFast.SetInt(MeUtils.PLAYER_PREF_UI_BACKGROUND_COLOR_INDEX, backgroundCurIndex);
    }

    /// <summary>
    /// Loads the colour index (default 0) and applies it, zeroes the appear targets' scales, and
    /// resets all three panels' initial and last scroll offsets to zero.
    /// </summary>
    public void LoadPrefsAndConfigure()
    {
        backgroundCurIndex = PlayerPrefsFast.GetInt(MeUtils.PLAYER_PREF_UI_BACKGROUND_COLOR_INDEX, 0);
        SetBackgroundColors();

        backdropScore.transform.localScale = Vector3.zero;
        backdropScorePerSec.transform.localScale = Vector3.zero;
        bonusTotalText.transform.localScale = Vector3.zero;
        blissSlider.transform.localScale = Vector3.zero;

        upgradeDataTaps.positionInitial = Vector3.zero;
        upgradeDataTaps.positionLast = upgradeDataTaps.positionInitial;
        upgradeDataTaps.positionInitial2 = Vector2.zero;
        upgradeDataTaps.positionLast2 = upgradeDataTaps.positionInitial2;

        upgradeDataWentWells.positionInitial = Vector3.zero;
        upgradeDataWentWells.positionLast = upgradeDataWentWells.positionInitial;
        upgradeDataWentWells.positionInitial2 = Vector2.zero;
        upgradeDataWentWells.positionLast2 = upgradeDataWentWells.positionInitial2;

        upgradeDataSpecials.positionInitial = Vector3.zero;
        upgradeDataSpecials.positionLast = upgradeDataSpecials.positionInitial;
        upgradeDataSpecials.positionInitial2 = Vector2.zero;
        upgradeDataSpecials.positionLast2 = upgradeDataSpecials.positionInitial2;
    }

    #region Debug Buttons
    public void DebugLeftButton()
    {

    }

    public void DebugRightButton()
    {
    }
    #endregion
}
