/*
 * Runs a tap-for-points game from one scene object that other code reaches through a lazy static
 * lookup. Start measures the camera, collects the child Upgrade and MinigameBase components and
 * seeds the tap-speed history; the first Update then runs a one-time setup that rebuilds
 * experience and level from upgrade ranks. Each Update smooths the frame time, turns a touch or
 * click into collider hits routed to the tap, token, minigame and ball handlers, and steps the UI
 * and helper managers. FixedUpdate advances score, saves, bliss, minigame, fireworks boost, win
 * sequence, music fades and the tap multiplier, consuming and clearing the tap flag that Update's
 * input sets. Score and counters persist through SavePlayerPrefs and LoadAllPreferences, and a
 * karma reset clears progress in exchange for a larger score bonus.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameManager : MonoBehaviour
{
	/// <summary>
	/// Cached by Inst; Awake and Start do not set it, so the first Inst call does the scene lookup.
	/// </summary>
	private static GameManager instance;

	/// <summary>
	/// On the first call, and again while the cache is still empty, looks up the scene object named
	/// GameManager, takes its component and runs SetupComponents on it; a missing component is
	/// logged and null is returned. Later calls return the cached reference without searching.
	/// </summary>
	public static GameManager Inst()
	{
		if( instance == null )
		{
			GameObject myObj = GameObject.Find("GameManager");
			instance = myObj.GetComponent<GameManager>();
			
			if( instance == null )
			{
				Debug.LogError( "NO GameManager component found on 'GameManager' object!" );
			}
			else
			{
				instance.SetupComponents();
			}
		}
		
		return instance;
	}

	public UI_2D theUI;
	public ParticleManager particleManager;
	public FloatyTextManager floatyManager;
	public TutorialManager tutorialManager;
	public BallManager ballManager;
	
	/// <summary>
	/// Grows by the fixed step in FixedUpdate and is set back to zero by taps on tagged colliders
	/// and by the boost button, so it measures idle time.
	/// </summary>
	public float timeSinceLastUserAction = 0;

	[HideInInspector]
	public bool isInitialized;
	/// <summary>
	/// Copied to Application.targetFrameRate in Start.
	/// </summary>
	public int targetFrameRate = 60;
	public float timeWhenHappySleeps = 60f;
	
	public TheSpawner spawner;
	public ThePlayer player;
	
	public Camera uiCamera;
	public Camera gameCamera1;
	
	public AudioSource audioSourceDefault;
	public AudioSource audioSourceTaps;
	public AudioSource audioSourceMusic;
	
	/// <summary>
	/// The camera sizes below are filled in Start from the orthographic size and the screen aspect;
	/// the values here hold only until then.
	/// </summary>
	[HideInInspector]
	public float gameCamRatioWidthToHeight = 1.0f;
	[HideInInspector]
	public float gameCamHalfWidth = 5.0f;
	[HideInInspector]
	public float gameCamHalfHeight = 10.0f;
	[HideInInspector]
	public float gameCamOrthoHeight = 20.0f;
	
	/// <summary>
	/// Inset from each screen edge. Example: orthographic size 10 on a 1080 by 1920 screen gives a
	/// ratio of 0.5625 and a half width of 5.625, so gameAreaLeft is -5.125 and gameAreaRight
	/// 5.125.
	/// </summary>
	public float gameAreaWidthBuffer = 0.5f;
	public float gameAreaLeft;
	public float gameAreaRight;
	
	public EdgeCollider2D edgeTop;
	public EdgeCollider2D edgeBot;
	public EdgeCollider2D edgeLeft;
	public EdgeCollider2D edgeRight;

	/// <summary>
	/// Level state: curExp is the total experience, expOfLastLevel the cumulative amount at which
	/// the current level began and nextExpNeededToLevel the cumulative amount that finishes it;
	/// ReCalcLevel keeps the three consistent.
	/// </summary>
	public int curLevel = 1;
	public float curExp = 0;
	public float expOfLastLevel;
	public float nextExpNeededToLevel = 0;
	public float[] expPerLevel;
	public float expMultiPerAdditionalLevel = 1.2f;
	public AudioClip audioForLevelingUp;

	public bool adHasMadeRealPurchaseBefore = false;
	/// <summary>
	/// Counts down in FixedUpdate, so the first ad can show only after eight minutes of fixed-step
	/// time; each later wait is adTimerBaseTime plus up to adTimerRandomTime seconds.
	/// </summary>
	public float adTimerCountdown = 60 * 8;
	public float adTimerBaseTime = 330;
	public float adTimerRandomTime = 40;
	/// <summary>
	/// Shares of the ad roll in ShowAdIfAppropriate; they need not sum to one, since the roll spans
	/// their total. The server poll and the saved prefs can replace them.
	/// </summary>
	private float adPercentHeyzap = 0.04f;
	private float adPercentNative = 0.96f;
	private float adPercentChartboost = 0.0f;

	/// <summary>
	/// Auto points per second from ReCalcAutoWWWValue, already including the karma bonus and the
	/// auto multiplier upgrade.
	/// </summary>
	[HideInInspector]
	public double scoreCurSmilesPerSecond;
	[HideInInspector]
	public bool isHappyPerSecondEnabled = true;
	/// <summary>
	/// Counts down to the next half-second auto payout in FixedUpdate.
	/// </summary>
	private float autoScoreCountDown;
	private float autoScoreTimeBetweenUpdates = 0.5f;
	/// <summary>
	/// Two one-second tap-score windows whose first deadlines are half a second apart, so one of
	/// them closes every half second; FixedUpdate averages their last totals into
	/// scoreRatePerSecond.
	/// </summary>
	[HideInInspector]
	public double scoreLastCalcedTotal = 0;
	[HideInInspector]
	public float scoreTimeUntilCalcRatePerSec = 0.5f;
	[HideInInspector]
	public double scoreLastCalcedTotal2 = 0;
	[HideInInspector]
	public float scoreTimeUntilCalcRatePerSec2 = 1.0f;
	[HideInInspector]
	public double scoreCumulativeTapTotal = 0;
	[HideInInspector]
	public double scoreCumulativeTapTotal2 = 0;
	[HideInInspector]
	public double scoreRatePerSecond;
	[HideInInspector]
	public double scoreCurrent = 0;
	[HideInInspector]
	public double scoreHigh;
	/// <summary>
	/// Base points paid every scoreUnitOfTime seconds in FixedUpdate regardless of tapping: 50 each
	/// 0.5 s is 100 per second before karma.
	/// </summary>
	public double scorePerTimeUnit = 50;
	public float scoreUnitOfTime = 0.5f; // in seconds
	private float scoreUnitCountdown = 0.5f;
	[HideInInspector]
	public int numCandiesCaught;

	// Happy Juice
	public int happyJuiceAvailable = 0;
	/// <summary>
	/// Set by AddBoosts on the first charge received and not cleared in this class; the boost UI is
	/// switched on only once it is true.
	/// </summary>
	public bool happyJuiceHasObtainedFirstJuice = false;
	[HideInInspector]
	public bool happyJuiceIsActive;
	public float happyJuiceDuration = 120;
	/// <summary>
	/// Seconds left while the boost runs; also used to seek the boost music so the track and the
	/// boost end together.
	/// </summary>
	[HideInInspector]
	public float happyJuiceCountdownTimer = 60;
	public float happyJuiceMultiplier = 2;
	public AudioClip happyJuiceMusic;
	/// <summary>
	/// With the defaults, a fresh 120-second boost starts its music 204 - 120 = 84 seconds into the
	/// clip.
	/// </summary>
	public float happyJuiceMusicLength = 204;
	public bool happyJuiceMusicIsPlaying;
	public float happyJuiceMusicFullVolume = 0.7f;
	public float happyJuiceMusicBlendInTime = 2.0f;
	private float happyJuiceMusicBlendInCountdown = 2.0f;
	public double happyJuiceCurCumulativeTotal = 0;
	
	// Store
	public double infusionMultiplier = 5500;
	public int tokensAvailable = 0;
	public bool tokensAreUnlocked = true;
	
	// Save & Load
	private float[] frameTimes;
	/// <summary>
	/// frameTimes is a ring of the last frameTimeCount capped frame times that ComputeSafeDeltaTime
	/// averages. The index starts equal to the count, so the first write goes to slot (5 + 1) % 5 =
	/// 1.
	/// </summary>
	private int frameTimeIndex = 5;
	private int frameTimeCount = 5;
	private float countDownUntilSaveScore;
	public float countDownBetweenSaves = 5;
	private RenderDebugVals renderDebugVals;

	// Audio
	public AudioClip[] audioTaps;
	/// <summary>
	/// Indices into audioTaps played in turn, one per tap; an index past the clip array plays
	/// nothing but still advances the counter.
	/// </summary>
	public int[] audioTapOrder;
	private int audioTapCounter = 0;
	
	public SkinInfo skinDefaultHappy;
	public SkinInfo skinDefaultAudio;
	public SkinInfo skinDefaultBackground;
	[HideInInspector]
	public SkinInfo skinCurHappy;
	[HideInInspector]
	public SkinInfo skinCurAudio;
	[HideInInspector]
	public SkinInfo skinCurBackground;

	// Karma Multiplier
	public int cumTotalTaps = 0;
	/// <summary>
	/// These tap and score totals restart on a karma reset. The karma settings below feed
	/// CalcNextKarmaBonus, and karmaCurrentBonus enters every score path as a factor of 1 + bonus.
	/// </summary>
	public int numTapsWhenLastLeveled = 0;
	public int numTapsToAchieveLastLevel = 0;
	public double cumTotalTapScore = 0;
	public double cumTotalAutoScore = 0;
	public double cumMiniGameScore = 0;
	public int karmaNumResets = 0;
	public float karmaCurrentBonus = 0.0f;
	public float karmaPerLevelAfter25 = 0.05f;
	public float karmaAt60 = 4.5f;
	public float karmaAtLevel25 = 0.5f;
	public float karmaMaxedCap = 9.0f;
	public float karmaPercentCarryOver = 0.5f;

	public GameObject flatPlaneBackground;
	public Material flatPlaneMatNormal;
	public Material flatPlaneMatFullWinMode;
	public float flatPlaneOriginalHighlightWeight = 0.75f;

	// Upgrades
	[HideInInspector]
	public List<Upgrade> upgradesAll;
	/// <summary>
	/// Filled by RegisterUpgrade in Start: upgradesAll holds every child Upgrade, and the other
	/// three hold those of one menu each.
	/// </summary>
	[HideInInspector]
	public List<Upgrade> upgradesTap;
	[HideInInspector]
	public List<Upgrade> upgradesAuto;
	[HideInInspector]
	public List<Upgrade> upgradesSpecial;

	/// <summary>
	/// Each field holds the upgrade of one type found in Start, and stays null when the scene has
	/// none of that type.
	/// </summary>
	[HideInInspector]
	public Upgrade upgradeTap;
	[HideInInspector]
	public Upgrade upgradeTapPercent;
	[HideInInspector]
	public Upgrade upgradeTapBiggerArea;
	[HideInInspector]
	public Upgrade upgradeFreeFireworks;
	[HideInInspector]
	public Upgrade upgradeBlissDuration;
	[HideInInspector]
	public Upgrade upgradeBlissFrequency;
	[HideInInspector]
	public Upgrade upgradeBlissMultiplier;
	[HideInInspector]
	public Upgrade upgradeMiniDuration;
	[HideInInspector]
	public Upgrade upgradeMiniFrequency;
	[HideInInspector]
	public Upgrade upgradeMiniMultiplier;
	[HideInInspector]
	public Upgrade upgradeMiniAllowAnytime;

	[HideInInspector]
	public Upgrade upgradeSpeedMultiplier;
	[HideInInspector]
	public Upgrade upgradeSpeedMultiplierDoubler;

	public float cost20sTapPercentGrowth = 1.798f;
	public float cost25sTapPercentGrowth = 1.798f;
	public float cost30sTapPercentGrowth = 1.798f;
	public float cost40sTapPercentGrowth = 1.798f;
	public float cost50sTapPercentGrowth = 1.798f;
	[HideInInspector]
	public Upgrade upgradeAutoMultiplier;
	public float auto20sServerMultiplier = 1.0f;
	public float auto30sServerMultiplier = 1.0f;
	public float auto40sServerMultiplier = 1.0f;
	public float auto50sServerMultiplier = 1.0f;
	[HideInInspector]
	public Upgrade upgradeTokensFromTaps1;
	[HideInInspector]
	public Upgrade upgradeTokensFromBliss1;
	[HideInInspector]
	public Upgrade upgradeTokensFromMinigame1;
	[HideInInspector]
	public Upgrade upgradeHappyJuiceBoost1;
	[HideInInspector]
	public Upgrade upgradeHappyJuiceBoost3;
	[HideInInspector]
	public Upgrade upgradeHappyJuiceBoost9;
	[HideInInspector]
	public Upgrade upgradeHappyJuice_ExtraMult_1;
	[HideInInspector]
	public Upgrade upgradeHappyJuice_ExtraMult_2;
	[HideInInspector]
	public Upgrade upgradeHappyJuice_ExtraMult_3;
	[HideInInspector]
	public Upgrade upgradeHappyJuice_ExtraTime_1;
	[HideInInspector]
	public Upgrade upgradeHappyJuice_ExtraTime_2;
	[HideInInspector]
	public Upgrade upgradeHappyJuice_ExtraTime_3;
	[HideInInspector]
	public Upgrade upgradeIAPTokens1;
	[HideInInspector]
	public Upgrade upgradeIAPTokens2;
	[HideInInspector]
	public Upgrade upgradeIAPTokens3;
	
	// Tap Multiplier Vals
	[HideInInspector]
	public float multiplierTapCurrent = 1;
	private float multPrevBaseMultiplier = 1;
	/// <summary>
	/// Ring of recent gaps between taps, each at most one second; multBlendedFirst follows their
	/// mean slowly, and ComputeNewTapMultiplier turns it into a 1x to 4x tier against the
	/// multRateFor thresholds.
	/// </summary>
	private float[] multTapTimes;
	private int multTapTimesIndex = 0;
	/// <summary>
	/// Set by HandleTaps in Update when the player collider is hit and cleared at the end of
	/// FixedUpdate, so several taps between two fixed steps count once, and the first fixed step
	/// after a tap sees it.
	/// </summary>
	private bool multTappedThisFrame = false;
	private float multTimeSinceLastTap = 0;
	private float multBlendedFirst = 1;
	public float multRateFor2X = 0.5f;
	public float multRateFor3X = 0.35f;
	public float multRateFor4X = 0.2f;
	public int multNumTapsToBlend = 4;
	public float multColorTimeToBlend = 0.5f;
	public Color[] multBackgroundColors;
	private Color multColorCurrent = Color.white;
	public float multBlendPerFrameRate = 0.01f;
	private float multNewBlendRate = 0.01f;

	// GAME OVER! GAME OVER!
	// Win Game
	[HideInInspector]
	public bool winGameIsActive = false;
	/// <summary>
	/// winGameIsActive covers the timed win sequence; winGameFinishedIsActive turns on when it ends
	/// and stays on until a karma reset, halting the bliss timers and keeping new minigames from
	/// starting meanwhile.
	/// </summary>
	[HideInInspector]
	public bool winGameFinishedIsActive = false;
	[HideInInspector]
	public int winGameNumTimes = 0;
	[HideInInspector]
	public float winGameDuration = 60.0f;
	[HideInInspector]
	public float winGameCountdown;
	public int winGameNumTokensToAward = 500;
	private float postWinCountdownToUpdateUpgrades;
	public float winAnimInitialDelay = 0.5f;
	/// <summary>
	/// Steps of the win sequence played back to back; DoWinTheGame gives each its start and end
	/// time.
	/// </summary>
	public WinAnimData[] winAnimData;
	private int winAnimDataCurIndex = 0;
	/// <summary>
	/// Values saved when the win sequence starts and put back when it ends.
	/// </summary>
	private float originalTimeBetweenSpawns = 1.0f;
	private float originalFloatyAnimTime = 1.0f;
	public float winAnimFloatyAnimTime = 2.0f;
	public float winAnimShaderTimeScalar = 5.0f;

	public AudioClip winGameMusic;
	public float winGameMusicLength = 120;
	[HideInInspector]
	public bool winGameMusicIsPlaying;
	public float winGameMusicFullVolume = 0.95f;
	public float winGameMusicBlendInTime = 1.0f;
	private float winGameMusicBlendInCountdown = 1.0f;

	// Bliss Time
	[HideInInspector]
	public bool blissIsEnabled = false;
	[HideInInspector]
	public bool blissIsActive = false;
	public Color blissBackgroundColor = Color.yellow;
	/// <summary>
	/// Counted in tapped fixed steps, not seconds: blissCountDownBefore drops by one in each step
	/// that saw a tap, and bliss begins when it reaches zero.
	/// </summary>
	public int blissTimeBetween = 400;
	[HideInInspector]
	public int blissCountDownBefore = 50;
	public float blissDuration = 8.0f;
	[HideInInspector]
	public float blissCountDownDuring = 8.0f;
	[HideInInspector]
	public float blissMultiplier = 1.0f;
	public double blissCurCumulativeTotal = 0;
	public bool blissStartedEndOfBlissAudio;

	public AudioClip audioBlissMusic;
	public float audioBlissMusicLength = 14.5f;
	public bool audioBlissMusicIsPlaying;
	public float audioBlissMusicFullVolume = 0.75f;
	public float audioBlissMusicBlendInTime = 2.0f;
	private float audioBlissMusicBlendInCountdown = 2.0f;

	// Minigame
	public List<MinigameBase> minigames;
	public MinigameBase curMinigame;
	[HideInInspector]
	public bool miniIsEnabled = false;
	[HideInInspector]
	public bool miniIsActive = false;
	/// <summary>
	/// Seconds between minigames. The wait ticks only once it is below ten or the anytime upgrade
	/// is owned, so without that upgrade a minigame waits for the bliss count to run out.
	/// </summary>
	public float miniTimeBetween = 200.0f;
	[HideInInspector]
	public float miniCountDownBefore = 200.0f;
	[HideInInspector]
	public float miniCountDownDuring = 10.0f;
	public float miniDuration = 10.0f;
	[HideInInspector]
	public float miniMultiplier = 1.0f;
	public double miniCurCumulativeTotal = 0;

	// Minigame Random # Bliss Until Minigame
	public int numBlissUntilNextMini;
	/// <summary>
	/// Position in randomishNumBlissBetweenMinis; each refill of numBlissUntilNextMini advances it
	/// and wraps, so the table repeats in order.
	/// </summary>
	private int randomishNumBlissBetweenMinisLastIndex = 0;
	public int[] randomishNumBlissBetweenMinis;

	// Tokens From Taps
	private int randomishNumTapsBetweenTokensLastIndex = 0;
	public int[] randomishNumTapsBetweenTokens;
	/// <summary>
	/// Taps left until a tap spawns a token instead of a circle; refilled from
	/// randomishNumTapsBetweenTokens and then raised by this multiplier.
	/// </summary>
	private float numTapsUntilNextTokenMultiplier = 1.1f;
	private int numTapsUntilNextToken = 30;
	
	// Surprise Other App!
	public Vector3 linkLeftSideOffset;
	public Vector3 linkRightSideOffset;
	 
	/// <summary>
	/// Link popup timing: while one shows, linkActiveCountdown runs; otherwise
	/// linkTimeTillNextPopup counts toward the next pick.
	/// </summary>
	[HideInInspector]
	public float linkActiveCountdown = 0.0f;
	[HideInInspector]
	public float linkTimeTillNextPopup = 5f;
	public float linkTimeBetweenLinkPopups = 30f;
	[HideInInspector]
	public float linkTotalWeights = 0.0f;
	[HideInInspector]
	public int linkTotalPopups = 0;
	public GardavioAppPopup[] linkPopups;
	[HideInInspector]
	public GardavioAppPopup linkPopupCurrent;
	
	// Optimization
	private int optimizationMaxCycles = 3;
	/// <summary>
	/// ProcessUpgrades and ComputeNewTapMultiplier spread their work over three fixed steps using
	/// this cycle, which FixedUpdate advances once per step.
	/// </summary>
	private int optimizationCycle = 0;
	
	/// <summary>
	/// Address read by DoQueryServerForUpdatedValues; isServerDataUpdated flags a change for
	/// CheckAndUpdateServerValues to apply.
	/// </summary>
	private static readonly string URL_SERVER_BASE = "http://www.talrivio.example/ChristmasCrunch/";
	private static readonly string PHP_BASE_DATA_v_1_1 = "christmas_crunch_v1_0.php";
	public float countDownToPollServer = 0.1f;
	private bool isServerDataUpdated;

	// Ball Game Stuff
	
	[HideInInspector]
	public int ballGameNumGamesPlayed;
	/// <summary>
	/// ballGameTimeActive counts Update time while the ball game runs and restarts at zero in
	/// BallStartGame.
	/// </summary>
	public bool ballGameIsActive;
	public float ballGameTimeActive;


	// Buttons
	public AudioClip audioPlayButton;
	public AudioClip audioMoreButton;
	public AudioClip audioRateButton;
	public AudioClip audioShowMenuWhoosh;
	public AudioClip audioShowBtns;
	
	
    /// <summary>
    /// Fills the frame history with one frame each so the first smoothed deltas are not pulled
    /// toward zero, then caches the RenderDebugVals component.
    /// </summary>
    void Awake()
	{
		frameTimes = new float[ frameTimeCount ];
		for (int i = 0; i < frameTimeCount; i++)
		{
			frameTimes[ i ] = MeUtils.ONE_FRAME;
		}
		
		SetupComponents();
	}
	
	/// <summary>
	/// A comparison for sorting upgrades. When o1 is on the AUTO menu, names sort descending;
	/// otherwise upgrades with a next rank available come first, then those not capped, then capped
	/// ones, each group by name ascending. Only o1's menu type picks the rule.
	/// </summary>
	public static int SortUpgrade(Upgrade o1, Upgrade o2)
	{
		if( o1.myMenuType == Upgrade.MenuType.AUTO )
		{
			return o2.gameObject.name.CompareTo(o1.gameObject.name);
		}
		else
		{
			if( o1.isNextRankAvailable && !o2.isNextRankAvailable )
			{
				return -1;// o1 belongs above o2
			}
			else if( !o1.isNextRankAvailable && o2.isNextRankAvailable )
			{
				return 1;// o1 belongs below o2
			}
			else if( o1.isNextRankAvailable )// and o2.isNextRankAvailable
			{
				return o1.gameObject.name.CompareTo(o2.gameObject.name);
			}
			else if( o1.isCapped == o2.isCapped )//!o1.isNextRankAvailable && !o2.isNextRankAvailable
			{
				return o1.gameObject.name.CompareTo(o2.gameObject.name);
			}
			else if( o1.isCapped )// and !o2.isCapped
			{
				return 1;// o1 belongs below o2
			}
			else
			{
				return -1;// o1 belongs above o2
			}
		}
	}
	
	/// <summary>
	/// Can be called repeatedly: the lookup runs only while the field is still empty.
	/// </summary>
	private void SetupComponents()
	{
		if( renderDebugVals == null )
		{
			renderDebugVals = gameObject.GetComponent<RenderDebugVals>();

		}
	}
	
	public void HandleFirstStartOfApp()
	{
		
	}
	
	// Use this for initialization
	void Start ()
	{
		// Start measures the camera, scales the background, seeds the tap multiplier and collects
		// upgrades and minigames; InitializeGM later relies on these lists being filled.
		Application.targetFrameRate = targetFrameRate;

		if( player == null )
		{
			Debug.LogError( "Critical Error! PLAYER IS NULL on GameManager" );
		}
		
		if( spawner == null )
		{
			Debug.LogError( "Critical Error! SPAWNER IS NULL on GameManager" );
		}

		// Half height is the orthographic size; the half width follows from the screen aspect, and
		// the play area is inset by gameAreaWidthBuffer on each side.
		gameCamHalfHeight = gameCamera1.orthographicSize;
		gameCamOrthoHeight = gameCamHalfHeight * 2.0f;
		gameCamRatioWidthToHeight = (float)Screen.width / (float)Screen.height;
		gameCamHalfWidth = gameCamHalfHeight * gameCamRatioWidthToHeight;
		gameAreaLeft = -gameCamHalfWidth + gameAreaWidthBuffer;
		gameAreaRight = gameCamHalfWidth - gameAreaWidthBuffer;

		Debug.Log( "GM - Width[" + Screen.width + "], Height[" + Screen.height + "]" );
		
		
		// Save & Load Data
		countDownUntilSaveScore = countDownBetweenSaves;

		// Misc Setup
		if( flatPlaneBackground != null )
		{
			// Square plane 5% larger than the view height: an orthographic size of 10 gives 21
			// units per side.
			flatPlaneBackground.transform.localScale= new Vector3( gameCamHalfHeight * 2.0f * 1.05f, gameCamHalfHeight * 2.0f * 1.05f, 1.0f );
		}

		// Multiplier
		multTapTimes = new float[multNumTapsToBlend];
		// Every gap starts at one second, the slowest value, so the multiplier begins at 1x and
		// rises only after real fast tapping.
		for( int i=0; i < multNumTapsToBlend; i++ )
		{
			multTapTimes[i] = 1.0f;
		}
		multiplierTapCurrent = 1.0f;
		multTappedThisFrame = false;
		multNewBlendRate = multBlendPerFrameRate;
		multColorCurrent = theUI.curMainAreaColor;
		flatPlaneBackground.renderer.material.SetColor( "_MainColor", multColorCurrent );

		// UpgradesAll
		upgradesAll = new List<Upgrade>();
		upgradesTap = new List<Upgrade>();
		upgradesAuto = new List<Upgrade>();
		upgradesSpecial = new List<Upgrade>();
		// The scene's upgrades sit under this object. Each joins its menu's list and the field
		// named for its type; the TAP upgrade's costs are made first, since other costs read them.
		foreach( Upgrade upgrade in gameObject.GetComponentsInChildren<Upgrade>() )
		{
			RegisterUpgrade( upgrade );
		}
		// The TAP upgrade's costs are made before the loop, which skips it, so it is initialized
		// once.
		if( upgradeTap != null )
		{
			upgradeTap.InitializeCostsAndValues();
		}
		for( int i = 0; i < upgradesAll.Count; i++ )
		{
			if( upgradesAll[i] != upgradeTap )
			{
				upgradesAll[i].InitializeCostsAndValues();
			}
		}
		
		// Mini
		minigames = new List<MinigameBase>( gameObject.GetComponentsInChildren<MinigameBase>() );
		// Minigames come from this object's children; the first found becomes curMinigame, and
		// with none curMinigame keeps its inspector value.
		if( minigames.Count > 0 )
		{
			curMinigame = minigames[0];
		}
		
		if( audioSourceMusic != null && happyJuiceMusic != null )
		{
			audioSourceMusic.clip = happyJuiceMusic;
		}
	}

	/// <summary>
	/// Adds the upgrade to upgradesAll and to the list of its menu, and stores it in the field for
	/// its type; a menu type outside the three lists goes only to upgradesAll. If two upgrades
	/// share a type, the one found later replaces the earlier in the field.
	/// </summary>
	private void RegisterUpgrade( Upgrade upgrade )
	{
		upgradesAll.Add( upgrade );
		if( upgrade.myMenuType == Upgrade.MenuType.TAPS )
		{
			upgradesTap.Add( upgrade );
		}
		else if( upgrade.myMenuType == Upgrade.MenuType.AUTO )
		{
			upgradesAuto.Add( upgrade );
		}
		else if( upgrade.myMenuType == Upgrade.MenuType.SPECIAL )
		{
			upgradesSpecial.Add( upgrade );
		}

		switch( upgrade.myType )
		{
			case Upgrade.UpgradeType.TAP: upgradeTap = upgrade; break;
			case Upgrade.UpgradeType.TAP_PLUS_PERCENT: upgradeTapPercent = upgrade; break;
			case Upgrade.UpgradeType.TAP_BIGGER_TAP_AREA: upgradeTapBiggerArea = upgrade; break;
			case Upgrade.UpgradeType.SPECIAL_FREE_BOOSTS: upgradeFreeFireworks = upgrade; break;
			case Upgrade.UpgradeType.BLISS_DURATION: upgradeBlissDuration = upgrade; break;
			case Upgrade.UpgradeType.BLISS_FREQ: upgradeBlissFrequency = upgrade; break;
			case Upgrade.UpgradeType.BLISS_MULTIPLIER: upgradeBlissMultiplier = upgrade; break;
			case Upgrade.UpgradeType.MINIGAME_PLUS_DURATION: upgradeMiniDuration = upgrade; break;
			case Upgrade.UpgradeType.MINIGAME_FREQ: upgradeMiniFrequency = upgrade; break;
			case Upgrade.UpgradeType.MINIGAME_MULTIPLIER: upgradeMiniMultiplier = upgrade; break;
			case Upgrade.UpgradeType.MINIGAME_ALLOW_ANYTIME: upgradeMiniAllowAnytime = upgrade; break;
			case Upgrade.UpgradeType.MAX_SPEED_MULTIPLIER: upgradeSpeedMultiplier = upgrade; break;
			case Upgrade.UpgradeType.SPEED_MULTIPLIER_DOUBLER: upgradeSpeedMultiplierDoubler = upgrade; break;
			case Upgrade.UpgradeType.AUTO_MULTIPLIER: upgradeAutoMultiplier = upgrade; break;
			case Upgrade.UpgradeType.TOKENS_FROM_TAPS_1: upgradeTokensFromTaps1 = upgrade; break;
			case Upgrade.UpgradeType.TOKENS_FROM_BLISS_1: upgradeTokensFromBliss1 = upgrade; break;
			case Upgrade.UpgradeType.TOKENS_FROM_MINIGAME_1: upgradeTokensFromMinigame1 = upgrade; break;
			case Upgrade.UpgradeType.SPECIAL_BOOSTS_1: upgradeHappyJuiceBoost1 = upgrade; break;
			case Upgrade.UpgradeType.SPECIAL_BOOSTS_3_PACK: upgradeHappyJuiceBoost3 = upgrade; break;
			case Upgrade.UpgradeType.SPECIAL_BOOSTS_9_PACK: upgradeHappyJuiceBoost9 = upgrade; break;
			case Upgrade.UpgradeType.SPECIAL_BOOSTS_EXTRAMULT_1: upgradeHappyJuice_ExtraMult_1 = upgrade; break;
			case Upgrade.UpgradeType.SPECIAL_BOOSTS_EXTRAMULT_2: upgradeHappyJuice_ExtraMult_2 = upgrade; break;
			case Upgrade.UpgradeType.SPECIAL_BOOSTS_EXTRAMULT_3: upgradeHappyJuice_ExtraMult_3 = upgrade; break;
			case Upgrade.UpgradeType.SPECIAL_BOOSTS_EXTRATIME_1: upgradeHappyJuice_ExtraTime_1 = upgrade; break;
			case Upgrade.UpgradeType.SPECIAL_BOOSTS_EXTRATIME_2: upgradeHappyJuice_ExtraTime_2 = upgrade; break;
			case Upgrade.UpgradeType.SPECIAL_BOOSTS_EXTRATIME_3: upgradeHappyJuice_ExtraTime_3 = upgrade; break;
			case Upgrade.UpgradeType.SPECIAL_PURCHASE_TOKENS1: upgradeIAPTokens1 = upgrade; break;
			case Upgrade.UpgradeType.SPECIAL_PURCHASE_TOKENS2: upgradeIAPTokens2 = upgrade; break;
			case Upgrade.UpgradeType.SPECIAL_PURCHASE_TOKENS3: upgradeIAPTokens3 = upgrade; break;
		}
	}

	/// <summary>
	/// Called at the top of every Update but does its work once, guarded by isInitialized, which is
	/// set before the work starts.
	/// </summary>
	public void InitializeGM()
	{
		if( !isInitialized )
		{
			isInitialized = true;
			Inst();
			SetupComponents();
			
			if( gameCamera1 == null )
			{
				Debug.LogError("GAMECAMERA1 -- IS NULL ON GAMEMANAGER. EVERYTHING WILL FAIL!");
			}
		
			if( renderDebugVals != null )
			{
				renderDebugVals.ResetDebugVals();
			}
			
			// Experience is not saved; it is summed from what each upgrade reports, and a zero
			// nextExpNeededToLevel makes ReCalcLevel count from level 1.
			curExp = 0;
			nextExpNeededToLevel = 0;
			// The experience, and so the level, comes back from the ranks the upgrades loaded.
			for( int i = 0; i < upgradesAll.Count; i++ )
			{
				curExp += upgradesAll[i].CalcTotalExpForAllUpgrades();
			}
			ReCalcLevel( false );
			// Progress fraction within the level. Example: curExp 350, with the level begun at 300
			// and ending at 540, gives 50 / 240, about 0.21.
			theUI.HandleAddedExp( 0, ( curExp - expOfLastLevel ) / ( nextExpNeededToLevel - expOfLastLevel ) );
			
			linkTimeTillNextPopup = linkTimeBetweenLinkPopups;
			
			// Totals the popup weights for the weighted pick in UpdateLinkPopups and hides every
			// popup.
			linkTotalWeights = 0.0f;
			linkTotalPopups = linkPopups.Length;
			for( int i = 0; i < linkPopups.Length; i ++ )
			{
				linkTotalWeights += linkPopups[i].weightedChanceToAppear;
				linkPopups[i].gameObject.SetActive( false );
			}

			scoreLastCalcedTotal = 0;
			scoreLastCalcedTotal2 = 0;

			// The auto rate is computed before the first half-second payout, which the countdown
			// then schedules.
			ReCalcAutoWWWValue();
			autoScoreCountDown = autoScoreTimeBetweenUpdates;
			
			ReCalcHappyJuiceMultiplier();

			tutorialManager.Initialize();
			
			ballManager.Initialize();
			
			// Starts the ad SDKs that ShowAdIfAppropriate later calls.
			HeyzapAds.start( "YOUR_HEYZAP_PUBLISHER_ID", HeyzapAds.FLAG_NO_OPTIONS );
			SA_Singleton<AndroidAdMobController>.instance.Init( "YOUR_ADMOB_AD_UNIT_ID" );
			SA_Singleton<AndroidAdMobController>.instance.SetInterstisialsUnitID( "YOUR_ADMOB_AD_UNIT_ID" );
		}
	}

	/// <summary>
	/// The fireworks multiplier and duration are the highest values of the extra-multiplier and
	/// extra-time upgrades, whose values are the multiplier and the seconds.
	/// </summary>
	public void ReCalcHappyJuiceMultiplier()
	{
		// Each call feeds the current field back as the fallback, so with none of the upgrades
		// present the fields keep their values.
		happyJuiceMultiplier = (float)HighestValue( happyJuiceMultiplier, upgradeHappyJuice_ExtraMult_1, upgradeHappyJuice_ExtraMult_2, upgradeHappyJuice_ExtraMult_3 );
		happyJuiceDuration = (float)HighestValue( happyJuiceDuration, upgradeHappyJuice_ExtraTime_1, upgradeHappyJuice_ExtraTime_2, upgradeHappyJuice_ExtraTime_3 );
	}

	// The highest current value among the upgrades the scene has; the fallback when it has none.
	private static double HighestValue( double fallback, params Upgrade[] upgrades )
	{
		double highest = fallback;
		bool found = false;
		for( int i = 0; i < upgrades.Length; i++ )
		{
			// The first upgrade present replaces the fallback even when lower. Example: fallback 2
			// with upgrades of 1.5 and 3 gives 3; with only the 1.5 upgrade it gives 1.5; with
			// none it gives 2.
			if( upgrades[i] != null && ( !found || upgrades[i].curValue > highest ) )
			{
				highest = upgrades[i].curValue;
				found = true;
			}
		}
		return highest;
	}

	/// <summary>
	/// expPerLevel[i] is the experience that level i+1 takes to finish; past the table each level
	/// takes expMultiPerAdditionalLevel times the one before. A zero nextExpNeededToLevel counts
	/// again from level 1.
	/// </summary>
	public void ReCalcLevel( bool showLevelUpgradeToUser )
	{
		int oldLevel = curLevel;
		// The loop below only climbs, so any drop in experience must come with a zero
		// nextExpNeededToLevel to count again from level 1.
		if( nextExpNeededToLevel <= 0 )
		{
			curLevel = 1;
			expOfLastLevel = 0;
			nextExpNeededToLevel = ExpToFinishLevel( 1 );
		}

		// nextExpNeededToLevel is cumulative. Example: expPerLevel {100, 200} with multiplier 1.2:
		// level 1 ends at 100, level 2 at 300, level 3 needs 240 more and ends at 540, so curExp
		// 350 lands on level 3 with expOfLastLevel 300.
		while( curExp >= nextExpNeededToLevel )
		{
			curLevel++;
			expOfLastLevel = nextExpNeededToLevel;
			nextExpNeededToLevel += ExpToFinishLevel( curLevel );
		}

		// UI, sound and tap counts update only when the level rose and the caller asked to show
		// it, so the silent recounts at startup and on reset leave the tap counts alone.
		if( curLevel > oldLevel && showLevelUpgradeToUser )
		{
			theUI.FlashLevelUp();
			if( audioForLevelingUp != null )
			{
				audioSourceDefault.PlayOneShot( audioForLevelingUp );
			}
			theUI.HandleUpgradeChangesOccuredFromLeveling();
			// How many taps this level took: 1200 total taps with the previous level reached at
			// 900 gives 300.
			numTapsToAchieveLastLevel = cumTotalTaps - numTapsWhenLastLeveled;
			numTapsWhenLastLeveled = cumTotalTaps;
		}
	}

	/// <summary>
	/// Level n uses expPerLevel[n - 1]; past the table, the last entry grows by
	/// expMultiPerAdditionalLevel per extra level. Example with last entry 200 at index 1 and
	/// multiplier 1.2: level 4 takes 200 * 1.2^2 = 288. The table needs at least one entry.
	/// </summary>
	private float ExpToFinishLevel( int level )
	{
		int last = expPerLevel.Length - 1;
		if( level - 1 <= last )
		{
			return expPerLevel[level - 1];
		}
		return expPerLevel[last] * Mathf.Pow( expMultiPerAdditionalLevel, level - 1 - last );
	}
	
	public void AddExpFromUpgrade( float expAmt )
	{
		// The old fraction is measured against the level bounds before the recount and the new one
		// after, so the UI can animate across a level up.
		float prevExp = curExp;

		curExp += expAmt;
		// A negative amount, as when a rank is taken back, forces a recount from level 1 because
		// ReCalcLevel cannot step down.
		if( expAmt < 0 )
		{
			nextExpNeededToLevel = 0;
		}
		
		float percentOld = 0;
		float percentCur = 0;
		
		// Guards the division while the bounds are empty, as after a negative amount zeroed
		// nextExpNeededToLevel; the fraction then stays 0.
		if( nextExpNeededToLevel > expOfLastLevel )
		{
			percentOld = ( prevExp- expOfLastLevel ) / ( nextExpNeededToLevel - expOfLastLevel );
		}
		
		ReCalcLevel( true );

		if( nextExpNeededToLevel > expOfLastLevel )
		{
			percentCur = ( curExp - expOfLastLevel ) / ( nextExpNeededToLevel - expOfLastLevel );
		}

		theUI.HandleAddedExp( percentOld, percentCur );
	}

	public void DoTapUpgraded()
	{
	}

	/// <summary>
	/// Acts on the first rank of the bliss frequency upgrade only, and starts the tap count at a
	/// tenth of the interval: a value of 400 means bliss after 40 tapped steps.
	/// </summary>
	public void DoFirstBlissUpgrade()
	{
		if( upgradeBlissFrequency.numTimesUpgraded == 1 && !blissIsEnabled )
		{
			blissTimeBetween = (int)upgradeBlissFrequency.curValue;
			blissCountDownBefore = (int)( (float)blissTimeBetween * 0.1f );
			blissIsEnabled = true;
		}
	}

	/// <summary>
	/// On the first minigame frequency rank, takes the first bliss count from the table. The
	/// 60-second wait does not tick while it is ten or above without the anytime upgrade, so the
	/// first minigame follows those blisses.
	/// </summary>
	public void DoFirstMinigameUpgrade()
	{
		if( upgradeMiniFrequency.numTimesUpgraded == 1 && !miniIsEnabled )
		{
			randomishNumBlissBetweenMinisLastIndex = 0;
			numBlissUntilNextMini = randomishNumBlissBetweenMinis[randomishNumBlissBetweenMinisLastIndex];
		
			miniTimeBetween = 60.0f;
			miniCountDownBefore = miniTimeBetween;
			miniIsEnabled = true;
		}
	}

	/// <summary>
	/// On the first anytime rank, sets the interval to the frequency value plus or minus 15%, so
	/// 200 gives 170 to 230 seconds; the first minigame comes in 15 seconds, since the wait now
	/// ticks at any value.
	/// </summary>
	public void DoFirstMinigameAnytimeUpgrade()
	{
		if( upgradeMiniAllowAnytime.numTimesUpgraded == 1 )
		{
			miniTimeBetween = (float)upgradeMiniFrequency.curValue * Random.Range( 0.85f, 1.15f );
			miniCountDownBefore = 15.0f;
			numBlissUntilNextMini = 1;
			miniIsEnabled = true;
		}
	}

	/// <summary>
	/// On the first rank, restarts the token count from the first table entry.
	/// </summary>
	public void DoFirstTokensFromTapsUpgrade()
	{
		if( upgradeTokensFromTaps1.numTimesUpgraded == 1 )
		{
			randomishNumTapsBetweenTokensLastIndex = 0;
			numTapsUntilNextToken = randomishNumTapsBetweenTokens[randomishNumTapsBetweenTokensLastIndex];
		}
	}
	
	/// <summary>
	/// Returns true whenever the timer has run out and no real purchase was made, whether or not a
	/// network had an ad ready, and restarts the timer. A real purchase holds the timer at zero and
	/// shows nothing.
	/// </summary>
	public bool ShowAdIfAppropriate()
	{
		bool didShowAd = false;

		if( adHasMadeRealPurchaseBefore )
		{
			adTimerCountdown = 0;
		}
		else if( adTimerCountdown <= 0 )
		{
			float totalChance = adPercentHeyzap + adPercentNative + adPercentChartboost;
			// Picks a network by share. With the defaults 0.04, 0.96 and 0: a roll below 0.04
			// tries the first, a roll below 1.0 the second; a roll in the third share's range
			// shows nothing here.
			float pickedNumber = Random.Range( 0f, totalChance );

			if( pickedNumber < adPercentHeyzap )
			{
				if( HZInterstitialAd.isAvailable( "default" ) )
				{
					HZInterstitialAd.show( "default" );
				}
			}
			else if( pickedNumber < adPercentHeyzap + adPercentNative )
			{
				SA_Singleton<AndroidAdMobController>.instance.StartInterstitialAd();
			}

			adTimerCountdown = adTimerBaseTime + Random.Range( 0f, adTimerRandomTime );

			didShowAd = true;
		}

		return didShowAd;
	}

	public void OnApplicationPause( bool pause )
	{
		if( isInitialized )
		{
		}
	}
	
	/// <summary>
	/// Copies bliss settings from the upgrades, with fallbacks when an upgrade is missing. A
	/// shorter new interval pulls the current wait under it: a wait of 300 with a new interval of
	/// 200 becomes 199.
	/// </summary>
	public void UpdateBlissValues()
	{
		if( upgradeBlissFrequency != null )
		{
			if( !upgradeBlissFrequency.isUnlocked || upgradeBlissFrequency.numTimesUpgraded == 0 )
			{
				blissIsEnabled = false;
			}
			else
			{
				blissIsEnabled = true;
				blissTimeBetween = (int)upgradeBlissFrequency.curValue;
				blissCountDownBefore = (int)Mathf.Min( (float)blissCountDownBefore, blissTimeBetween - 1 );
			}
		}
		else
		{
			blissIsEnabled = false;
		}
		
		if( upgradeBlissMultiplier != null )
		{
			blissMultiplier = (float)upgradeBlissMultiplier.curValue;
		}
		else
		{
			blissMultiplier = 1.0f;
		}

		if( upgradeBlissDuration != null )
		{
			blissDuration = (float)upgradeBlissDuration.curValue;
		}
		else
		{
			blissDuration = 10.0f;
		}
	}
	
	/// <summary>
	/// Same pattern for minigames; the interval is truncated to whole seconds.
	/// </summary>
	public void UpdateMiniValues()
	{
		if( upgradeMiniFrequency != null )
		{
			if( !upgradeMiniFrequency.isUnlocked || upgradeMiniFrequency.numTimesUpgraded == 0 )
			{
				miniIsEnabled = false;
			}
			else
			{
				miniIsEnabled = true;
				miniTimeBetween = (int)upgradeMiniFrequency.curValue;
			}
		}
		else
		{
			miniIsEnabled = false;
		}
		
		if( upgradeMiniMultiplier != null )
		{
			miniMultiplier = (float)upgradeMiniMultiplier.curValue;
		}
		else
		{
			miniMultiplier = 1.0f;
		}

		if( upgradeMiniDuration != null )
		{
			miniDuration = (float)upgradeMiniDuration.curValue;
		}
		else
		{
			miniDuration = 10.0f;
		}
	}

    // Update is called once per frame
	void Update ()
	{
		// Runs the one-time setup before anything else, then input, then snaps the camera to the
		// player's x and y while keeping its z, then steps each manager with the smoothed delta.
		float deltaTime = ComputeSafeDeltaTime( Time.deltaTime );
		
		InitializeGM();
		
		HandleUserInput();
		
		Vector3 oldCamPos = gameCamera1.transform.position;
		Vector3 playerPos = player.transform.position;
		gameCamera1.transform.position = new Vector3( playerPos.x, playerPos.y, oldCamPos.z );
		
		floatyManager.DoUpdate( deltaTime );
		theUI.DoFixedUpdate( deltaTime );
		particleManager.DoFixedUpdate( deltaTime );
		tutorialManager.DoFixedUpdate( deltaTime );
	
		if( ballGameIsActive )
		{
			ballGameTimeActive += deltaTime;
		}
	
		ballManager.DoUpdate( deltaTime );
	}
	
	/// <summary>
	/// Uses the fixed step for every timer. Work runs in this order: player and spawner, base
	/// score, save, rate windows, one upgrade list, music, bliss, minigame, boost, win sequence,
	/// popups, tap multiplier, auto score and the slower timers.
	/// </summary>
	void FixedUpdate()
	{
		float deltaTime = Time.fixedDeltaTime;
		player.DoFixedUpdate( deltaTime );
		spawner.DoFixedUpdate( deltaTime );

		// Handle Unit of Time
		scoreUnitCountdown -= deltaTime;
		// Base income. With scorePerTimeUnit 50 every 0.5 s and a karma bonus of 0.5, each payout
		// is 75 points.
		if( scoreUnitCountdown <= 0 )
		{
			scoreUnitCountdown = scoreUnitOfTime;
			IncrementAutoScore( scorePerTimeUnit );
		}

		// Handle save
		countDownUntilSaveScore -= deltaTime;
		// Every countDownBetweenSaves seconds the save is handed to MeditationManager.
		if( countDownUntilSaveScore <= 0 )
		{
			countDownUntilSaveScore = countDownBetweenSaves;
			MeditationManager.GetInstance().SavePlayerPrefs();
		}
		
		bool recalcTime = false;
		scoreTimeUntilCalcRatePerSec -= deltaTime;
		// Each window closes once a second and its total becomes the last value; the two are
		// averaged and the auto rate added. Example: windows of 120 and 80 with 30 auto gives 130
		// per second.
		if( scoreTimeUntilCalcRatePerSec < 0 )
		{
			recalcTime = true;
			scoreTimeUntilCalcRatePerSec = 1.0f;
			scoreLastCalcedTotal = scoreCumulativeTapTotal;
			scoreCumulativeTapTotal = 0;
		}
		
		scoreTimeUntilCalcRatePerSec2 -= deltaTime;
		if( scoreTimeUntilCalcRatePerSec2 < 0 )
		{
			recalcTime = true;
			scoreTimeUntilCalcRatePerSec2 = 1.0f;
			scoreLastCalcedTotal2 = scoreCumulativeTapTotal2;
			scoreCumulativeTapTotal2 = 0;
		}

		if( recalcTime )
		{
			scoreRatePerSecond = ( scoreLastCalcedTotal + scoreLastCalcedTotal2 ) / 2.0;
			scoreRatePerSecond += scoreCurSmilesPerSecond;// at its core... the auto smiles per second value is always used in addition to specified tapping values
		}

		// Process Upgrades
		if( optimizationCycle == 0 )
		{
			// One upgrade list per step: taps, then auto, then special, repeating every three
			// fixed steps.
			ProcessUpgrades( upgradesTap );
		}
		else if( optimizationCycle == 1 )
		{
			ProcessUpgrades( upgradesAuto );
		}
		else if( optimizationCycle == 2 )
		{
			ProcessUpgrades( upgradesSpecial );
		}

		// Audio
		if( audioBlissMusic != null )
		{
			// The shared music source plays one clip at a time. This block runs before the bliss
			// block, so the music starts the step after bliss begins, seeked so the clip ends with
			// bliss: a 14.5 s clip with 8 s left starts at 6.5 s.
			if( blissIsActive && !audioBlissMusicIsPlaying )
			{
				audioBlissMusicIsPlaying = true;
				audioSourceMusic.clip = audioBlissMusic;
				audioSourceMusic.time = Mathf.Max( 0, audioBlissMusicLength - blissCountDownDuring );
				audioBlissMusicBlendInCountdown = audioBlissMusicBlendInTime;
				audioSourceMusic.volume = 0;
				audioSourceMusic.Play();
			}
			else if( blissIsActive && audioBlissMusicBlendInCountdown > 0 )
			{
				audioBlissMusicBlendInCountdown -= deltaTime;
				if( audioBlissMusicBlendInCountdown <= 0 )
				{
					audioSourceMusic.volume = audioBlissMusicFullVolume;
					audioBlissMusicBlendInCountdown = 0;
				}
				else
				{
					// Cubic ease-in from silence. With a 2-second fade, one second in gives
					// percentDone 0.5, and the volume is the curve's value at 0.5 times full
					// volume.
					float percentDone = 1 - ( audioBlissMusicBlendInCountdown / audioBlissMusicBlendInTime );
					audioSourceMusic.volume = audioBlissMusicFullVolume * MeEasing.EaseIn( percentDone, MeEasingType.Cubic );
				}
			}
			else if( !blissIsActive )
			{
				if( audioBlissMusicIsPlaying )
				{
					audioBlissMusicIsPlaying = false;
					audioSourceMusic.Stop();
				
					// we stopped this before the end of its song, so lets check which other track should be playing, if any
					if( happyJuiceMusicIsPlaying )
					{
						audioSourceMusic.clip = happyJuiceMusic;
						// The boost track resumes at the point matching the boost's remaining
						// time, at full volume without a fade.
						audioSourceMusic.time = happyJuiceMusicLength - happyJuiceCountdownTimer;
						happyJuiceMusicBlendInCountdown = 0;
						audioSourceMusic.volume = happyJuiceMusicFullVolume;
						audioSourceMusic.Play();
					}
				}
			}
		}

		// Bliss Special
		if( blissIsEnabled && !winGameIsActive && !winGameFinishedIsActive )
		{
			// Bliss timers stop during and after the win sequence.
			if( blissIsActive )
			{
				blissCountDownDuring -= deltaTime;
				if( blissCountDownDuring <= 0 )
				{
					blissIsActive = false;
					blissCountDownDuring = 0;
					// The tap count restarts at the full interval when bliss ends.
					blissCountDownBefore = blissTimeBetween;
					theUI.ShowEndSpecialEventCumScore( blissCurCumulativeTotal, "Bliss!!!" );
					
					if( skinCurAudio != null && skinCurAudio.audioBlissEnd != null )
					{
						GameManager.Inst().audioSourceDefault.PlayOneShot( skinCurAudio.audioBlissEnd );
					}
					
					// Counts finished blisses toward the next minigame only while none is running.
					// At zero it takes the next table entry and sets the wait to 3 seconds, which
					// is below ten, so the minigame countdown begins.
					if( miniIsEnabled && !miniIsActive )
					{
						numBlissUntilNextMini--;
						if( numBlissUntilNextMini <= 0 )
						{
							randomishNumBlissBetweenMinisLastIndex++;
							randomishNumBlissBetweenMinisLastIndex %= randomishNumBlissBetweenMinis.Length;
							numBlissUntilNextMini = randomishNumBlissBetweenMinis[randomishNumBlissBetweenMinisLastIndex];
							miniCountDownBefore = 3;
						}
						else if( numBlissUntilNextMini > 5 )
						{
							// Remaining counts above 5 are brought down to 4.
							Debug.LogError( "WARNING CYVEZA -- Mini Countdown was too high [" +numBlissUntilNextMini +"], capping to 4." );
							numBlissUntilNextMini = 4;
						}
					}
				}
				else if( blissCountDownDuring < skinCurAudio.audioLengthOfSoundNearEndOfBliss && !blissStartedEndOfBlissAudio )
				{
					blissStartedEndOfBlissAudio = true;
					if( skinCurAudio != null && skinCurAudio.audioSoundNearEndOfBliss != null )
					{
						GameManager.Inst().audioSourceDefault.PlayOneShot( skinCurAudio.audioSoundNearEndOfBliss );
					}
				}
			}
			else
			{
				// One count per fixed step that saw a tap, however many taps came in before it.
				if( multTappedThisFrame )
				{
					blissCountDownBefore--;
				}
				if( blissCountDownBefore <= 0 )
				{
					blissIsActive = true;
					blissCountDownBefore = blissTimeBetween;
					blissCountDownDuring = blissDuration;
					blissStartedEndOfBlissAudio = false;
					blissCurCumulativeTotal = 0;

					if( skinCurAudio != null && skinCurAudio.audioBlissBegin != null )
					{
						GameManager.Inst().audioSourceDefault.PlayOneShot( skinCurAudio.audioBlissBegin );
					}
				}
			}
		}
		
		if( miniIsEnabled && curMinigame != null )
		{
			if( miniIsActive )
			{
				miniCountDownDuring -= deltaTime;
				if( miniCountDownDuring <= 0 )
				{
					miniIsActive = false;
					miniCountDownDuring = 0;
					// The new wait stays put unless it is under ten or the anytime upgrade is
					// owned; otherwise the bliss count triggers the next one.
					miniCountDownBefore = miniTimeBetween * Random.Range( 0.85f, 1.15f ); // more variation in the times
					
					curMinigame.EndGame();

					theUI.ShowEndSpecialEventCumScore( miniCurCumulativeTotal, "Opportunity!!!" );

					theUI.CycleBackgroundColors();
				}
				else
				{
					curMinigame.UpdateGame( deltaTime );
				}
			}
			else if( miniCountDownBefore < 10 || ( upgradeMiniAllowAnytime.isUnlocked && upgradeMiniAllowAnytime.numTimesUpgraded > 0 ) )
			{
				// The wait ticks only in its last ten seconds or when the anytime upgrade is
				// owned, and not during or after the win sequence or from level 60 on.
				if( !winGameIsActive && !winGameFinishedIsActive && curLevel < 60 )
				{
					miniCountDownBefore -= deltaTime;
					if( miniCountDownBefore <= 0 )
					{
						miniCurCumulativeTotal = 0;
						curMinigame.StartGame();
						miniIsActive = true;
						miniCountDownDuring = miniDuration;
						// The wait set here is replaced with a varied one when the minigame ends.
						miniCountDownBefore = miniTimeBetween;
						if( skinCurAudio != null && skinCurAudio.audioMiniBegin != null )
						{
							GameManager.Inst().audioSourceDefault.PlayOneShot( skinCurAudio.audioMiniBegin );
						}
					}
				}
			}
		}
		
		// Big Boost
		if( upgradeHappyJuiceBoost1 != null )
		{
			if( happyJuiceMusic != null )
			{
				if( happyJuiceIsActive && !happyJuiceMusicIsPlaying )
				{
					happyJuiceMusicIsPlaying = true;
					audioSourceMusic.clip = happyJuiceMusic;
					// Same seek rule as bliss, inside the block that needs the single-boost
					// upgrade: the boost clip starts so it ends as the boost timer runs out.
					audioSourceMusic.time = happyJuiceMusicLength - happyJuiceCountdownTimer;
					happyJuiceMusicBlendInCountdown = happyJuiceMusicBlendInTime;
					audioSourceMusic.volume = 0;
					audioSourceMusic.Play();
				}
				else if( happyJuiceIsActive && happyJuiceMusicBlendInCountdown > 0 )
				{
					happyJuiceMusicBlendInCountdown -= deltaTime;
					if( happyJuiceMusicBlendInCountdown <= 0 )
					{
						audioSourceMusic.volume = happyJuiceMusicFullVolume;
						happyJuiceMusicBlendInCountdown = 0;
					}
					else
					{
						float percentDone = 1 - ( happyJuiceMusicBlendInCountdown / happyJuiceMusicBlendInTime );
						audioSourceMusic.volume = happyJuiceMusicFullVolume * MeEasing.EaseIn( percentDone, MeEasingType.Cubic );
					}
				}
				else if( !happyJuiceIsActive )
				{
					if( happyJuiceMusicIsPlaying )
					{
						happyJuiceMusicIsPlaying = false;
						audioSourceMusic.Stop();
					}
				}
			}
			
			if( happyJuiceIsActive )
			{
				happyJuiceCountdownTimer -= deltaTime;
				if( happyJuiceCountdownTimer <= 0 )
				{
					happyJuiceCountdownTimer = 0;
					happyJuiceIsActive = false;
					theUI.DoHandleHappyJuiceEnded();
					theUI.ShowEndSpecialEventCumScore( happyJuiceCurCumulativeTotal, "Fireworks!!!" );
					happyJuiceCurCumulativeTotal = 0;
					
					if( skinCurAudio != null && skinCurAudio.audioBoostEnd != null )
					{
						audioSourceDefault.PlayOneShot( skinCurAudio.audioBoostEnd );
					}
				}
			}
			else if( !theUI.happyJuiceShouldCurrentlyBeShowing && upgradeHappyJuiceBoost1.isUnlocked && happyJuiceHasObtainedFirstJuice )
			{
				// Shows the boost UI once the upgrade is unlocked and a first charge was obtained,
				// and hides it if either stops being true.
				theUI.SwitchHappyJuiceUIOn();
			}
			else if( theUI.happyJuiceShouldCurrentlyBeShowing )
			{
				if( !upgradeHappyJuiceBoost1.isUnlocked || !happyJuiceHasObtainedFirstJuice )
				{
					theUI.SwitchHappyJuiceUIOff();
				}
			}
		}
		
		// Win the game winning logic
		ProcessWinBehaviors( deltaTime );
		
		UpdateLinkPopups( deltaTime );

		// A tap records the time since the last record; with no tap, a full one-second gap is
		// recorded each second, so idling fills the ring with 1.0 and drags the multiplier down.
		// Example: four taps 0.15 s apart leave a mean gap of 0.15.
		multTimeSinceLastTap += deltaTime;
		if( multTappedThisFrame || multTimeSinceLastTap >= 1.0f )
		{
			multTapTimes[multTapTimesIndex] = Mathf.Clamp( multTimeSinceLastTap, 0, 1.0f );
			multTapTimesIndex = (multTapTimesIndex + 1) % multNumTapsToBlend;
			multTimeSinceLastTap = 0;
		}

		ComputeNewTapMultiplier();

		multTappedThisFrame = false;

		autoScoreCountDown -= deltaTime;
		if( autoScoreCountDown <= 0 )
		{
			autoScoreCountDown = autoScoreTimeBetweenUpdates;
			// Pays the per-second rate in half-second chunks. Example: 10/s gives 5 points each
			// 0.5s. The rate already holds the karma bonus that IncrementAutoScore adds, so it is
			// taken out here first.
			double points = scoreCurSmilesPerSecond * autoScoreTimeBetweenUpdates / ( 1.0 + karmaCurrentBonus );
			
			IncrementAutoScore( points );
		}
	
		timeSinceLastUserAction += deltaTime;
		
		// Runs below zero until the next ShowAdIfAppropriate call resets it.
		adTimerCountdown -= deltaTime;
		
		optimizationCycle = ( optimizationCycle+1 ) % optimizationMaxCycles;
		
		// The first poll runs 0.1 s after start, then every two hours of fixed time; a failed
		// request sets a ten-minute retry.
		countDownToPollServer -= deltaTime;
		if( countDownToPollServer < 0 )
		{
			countDownToPollServer = 7200; // 2 Hours
			StartCoroutine( DoQueryServerForUpdatedValues() );
		}
		
		// MeUtils.AnalyticsLogHeartBeat receives the fixed step each time.
		MeUtils.AnalyticsLogHeartBeat( deltaTime );
	}
	
	/// <summary>
	/// Sums the auto upgrades' values, then applies 1 + karma and the auto multiplier upgrade.
	/// Example: values 3 and 7, karma 0.5 and multiplier 2 give 10 * 1.5 * 2 = 30 per second.
	/// </summary>
	public void ReCalcAutoWWWValue()
	{
		scoreCurSmilesPerSecond = 0;
	
		for( int i = 0; i < upgradesAuto.Count; i ++ )
		{
			scoreCurSmilesPerSecond += upgradesAuto[i].curValue;
		}
		
		double multVal = 1;
		
		multVal *= ( 1.0 + karmaCurrentBonus );
		
		if( upgradeAutoMultiplier != null )
		{
			multVal *= upgradeAutoMultiplier.curValue;
		}
		
		scoreCurSmilesPerSecond *= multVal;
	}

	/// <summary>
	/// Every linkTimeBetweenLinkPopups seconds outside the win sequence, a popup picked by weight
	/// shows for its maxDuration.
	/// </summary>
	private void UpdateLinkPopups( float deltaTime )
	{
		// While a popup shows, only its countdown runs; after it hides, the wait for the next
		// starts again from the full interval.
		if( linkPopupCurrent != null )
		{
			linkActiveCountdown -= deltaTime;
			if( linkActiveCountdown <= 0 )
			{
				DoHideGardavioLink();
			}
		}
		else if( !winGameIsActive && linkTotalPopups > 0 )
		{
			// New popups are not picked during the win sequence, nor when the array is empty.
			linkTimeTillNextPopup -= deltaTime;
			if( linkTimeTillNextPopup <= 0 )
			{
				linkTimeTillNextPopup = linkTimeBetweenLinkPopups;

				// A weighted pick. Example: with weights 0.5 and 0.3, a roll below 0.5 picks the
				// first popup and a roll from 0.5 up to 0.8 the second.
				float pickedNumber = Random.Range( 0f, linkTotalWeights );
				float tally = 0;
				// The last popup is the default, so a roll that passes every tally through
				// rounding still picks one.
				linkPopupCurrent = linkPopups[linkTotalPopups - 1];
				for( int i = 0; i < linkTotalPopups; i++ )
				{
					tally += linkPopups[i].weightedChanceToAppear;
					if( pickedNumber < tally )
					{
						linkPopupCurrent = linkPopups[i];
						break;
					}
				}

				// Each shown popup stays for its own maxDuration seconds unless
				// DoHandleLinkPopupPressed hides it first.
				linkActiveCountdown = linkPopupCurrent.maxDuration;
				theUI.DoShowGardavioLinkParent();
				linkPopupCurrent.gameObject.SetActive( true );
				linkPopupCurrent.isEnabled = true;
				linkPopupCurrent.PlaySpawnAnim();
			}
		}
	}
	
	/// <summary>
	/// Unlocks upgrades by level and taps, and hands each newly unlocked one to its menu.
	/// </summary>
	public void ProcessUpgrades( List<Upgrade> theUpgrades )
	{
		for( int i = 0; i < theUpgrades.Count; i++ )
		{
			Upgrade curUpgrade = theUpgrades[i];
			// CheckUnlockState receives the total tap count.
			curUpgrade.CheckUnlockState( cumTotalTaps, false );

			// Relies on isAlreadyInUnlockedList to add each upgrade once; this method does not set
			// it.
			if( curUpgrade.isUnlocked && !curUpgrade.isAlreadyInUnlockedList )
			{
				if( curUpgrade.myMenuType == Upgrade.MenuType.TAPS )
				{
					theUI.AddUpgradeToTapPanel( curUpgrade );
				}
				else if( curUpgrade.myMenuType == Upgrade.MenuType.AUTO )
				{
					theUI.AddUpgradeToWWWPanel( curUpgrade );
				}
				else if( curUpgrade.myMenuType == Upgrade.MenuType.SPECIAL )
				{
					theUI.AddUpgradeToSpecialsPanel( curUpgrade );
				}
			}
		}
	}
	
	private void ComputeNewTapMultiplier()
	{
		// Works only on cycle 0, one fixed step in three, so the blend rates below apply per third
		// step.
		if( optimizationCycle != 0 )
		{
			return;
		}

		float meanTapGap = 0;
		for( int i = 0; i < multNumTapsToBlend; i ++ )
		{
			meanTapGap += multTapTimes[i];
		}
		meanTapGap /= (float)multNumTapsToBlend;
		// multBlendedFirst moves a fraction multNewBlendRate of the way to the mean gap each call:
		// from 1.0 toward 0.2 at 0.01, it first reaches 0.992.
		multBlendedFirst = Mathf.Lerp( multBlendedFirst, meanTapGap, multNewBlendRate );
		
		// The win sequence holds the multiplier at 1x.
		if( winGameIsActive && !winGameFinishedIsActive )
		{
			multiplierTapCurrent = 1.0f;
		}
		else
		{
			float speedMultiConvertedValue = 1;
			if( upgradeSpeedMultiplier != null )
			{
				speedMultiConvertedValue = (float)upgradeSpeedMultiplier.curValue;
			}
		
			float baseMultiplier = 1;

			// Tiers are tried fastest first, and each needs the speed upgrade's value to allow it.
			// Example: a blended gap of 0.3 with a value of 3 fails the 0.2 test and passes 0.35,
			// so 3x. The rate set here applies to the next call, slowing the blend to a half at
			// 4x, a quarter at 3x and a third at 2x.
			if( multBlendedFirst < multRateFor4X && speedMultiConvertedValue >= 4 )
			{
				baseMultiplier = 4;
				multNewBlendRate = multBlendPerFrameRate / 2.0f;
			}
			else if( multBlendedFirst < multRateFor3X && speedMultiConvertedValue >= 3 )
			{
				baseMultiplier = 3;
				multNewBlendRate = multBlendPerFrameRate / 4.0f;
			}
			else if( multBlendedFirst < multRateFor2X && speedMultiConvertedValue >= 2 )
			{
				baseMultiplier = 2;
				multNewBlendRate = multBlendPerFrameRate / 3.0f;
			}
			else
			{
				baseMultiplier = 1;
				multNewBlendRate = multBlendPerFrameRate;
			}
			
			if( happyJuiceIsActive )
			{
				// The boost speeds blending by 20%.
				multNewBlendRate *= 1.2f;
			}

			// The tier-up sound plays only on a rise, and not during bliss.
			if( multPrevBaseMultiplier < baseMultiplier && skinCurAudio != null && !blissIsActive )
			{
				skinCurAudio.PlayAudioMultiplierUpgrade( (int)baseMultiplier );
			}
			multPrevBaseMultiplier = baseMultiplier;
		
			float finalNewMultValue = baseMultiplier;
			
			// At 4x the doubler upgrade's value, when present, replaces the tier; bliss then
			// overrides both with its own multiplier.
			if( finalNewMultValue > 3.9f && upgradeSpeedMultiplierDoubler != null )
			{
				finalNewMultValue = (float)upgradeSpeedMultiplierDoubler.curValue;
			}

			if( blissIsActive )
			{
				finalNewMultValue = blissMultiplier;
			}

			// The UI hears only of increases; decreases are applied without notice.
			if( finalNewMultValue != multiplierTapCurrent )
			{
				if( finalNewMultValue > multiplierTapCurrent )
				{
					theUI.HandleMultiplierIncreased();
				}
				
				multiplierTapCurrent = finalNewMultValue;
			}
		}
	}
	
	public void ResetTimeSinceUserAction()
	{
		timeSinceLastUserAction = 0;
	}

	/// <summary>
	/// A press during a running boost only resets the idle timer. The multiplier and duration are
	/// recomputed before the timer starts, so upgrades bought since the last boost take effect.
	/// </summary>
	public void HandleBoostButtonPressed()
	{
		ResetTimeSinceUserAction();
		
		if( happyJuiceIsActive )
		{
			return;
		}
		
		happyJuiceAvailable--;
		happyJuiceIsActive = true;
		
		ReCalcHappyJuiceMultiplier();
		
		happyJuiceCountdownTimer = happyJuiceDuration;
		theUI.DoShowHappyJuiceBegin();

		if( skinCurAudio != null && skinCurAudio.audioBoostBegin != null )
		{
			audioSourceDefault.PlayOneShot( skinCurAudio.audioBoostBegin );
		}
	}

	// I AIN'T GOT NO MONEY CHA CHING!
	public void DecrementScoreViaPurchase( double cost )
	{
		scoreCurrent -= cost;
	}
	
	/// <summary>
	/// Tap points: (speed multiplier + percent upgrade) times boost multiplier times (1 + karma).
	/// Example: a 2x tier, +0.5, boost 2 and karma 0.5 give 2.5 * 2 * 1.5 = 7.5, so 10 base points
	/// pay 75.
	/// </summary>
	public double IncrementTapScore( double points )
	{
		double finalMultiplier = multiplierTapCurrent;
		
		if( upgradeTapPercent != null )
		{
			finalMultiplier += upgradeTapPercent.curValue;
		}

		if( happyJuiceIsActive )
		{
			finalMultiplier *= happyJuiceMultiplier;
		}

		finalMultiplier *= ( 1.0f + karmaCurrentBonus );
		
		double finalPoints = points * finalMultiplier;
		scoreCurrent += finalPoints;
		
		// The paid amount also feeds the bliss and boost totals shown when those end, and both
		// rate windows.
		if( blissIsActive && blissIsEnabled )
		{
			blissCurCumulativeTotal += finalPoints;
		}
		
		if( happyJuiceIsActive )
		{
			happyJuiceCurCumulativeTotal += finalPoints;
		}

		scoreCumulativeTapTotal += finalPoints;
		scoreCumulativeTapTotal2 += finalPoints;
		cumTotalTapScore += finalPoints;

		return finalPoints;
	}

	public double IncrementAutoScore( double points )
	{
		// Auto and base income get only the karma bonus, not tap, bliss or boost multipliers, and
		// do not count toward the rate windows.
		double finalMultiplier = 1;

		finalMultiplier *= ( 1.0f + karmaCurrentBonus );
		
		double finalPoints = points * finalMultiplier;

		scoreCurrent += finalPoints;
		
		cumTotalAutoScore += finalPoints;

		return finalPoints;
	}

	public double IncrementMinigameScore( double points )
	{
		// Minigame points: the minigame multiplier upgrade, then boost and karma. Example: 10
		// points, upgrade 3, boost 2 and karma 0 give 60. They also count in the tap rate windows.
		double finalPoints = points * upgradeMiniMultiplier.curValue;
		
		double finalMult = 1;
		
		if( happyJuiceIsActive )
		{
			finalMult *= happyJuiceMultiplier;
		}

		finalMult *= ( 1.0f + karmaCurrentBonus );
		
		finalPoints *= finalMult;
		
		if( miniIsActive && miniIsEnabled )
		{
			miniCurCumulativeTotal += finalPoints;
		}

		if( happyJuiceIsActive )
		{
			happyJuiceCurCumulativeTotal += finalPoints;
		}
		
		cumMiniGameScore += finalPoints;

		scoreCumulativeTapTotal += finalPoints;
		scoreCumulativeTapTotal2 += finalPoints;
		
		scoreCurrent += finalPoints;
		return finalPoints;
	}

	public void DoCameraShake()
	{
	}

	/// <summary>
	/// Caps the step, writes it into the ring and returns the mean of all entries, so one long
	/// frame moves game time only a little.
	/// </summary>
	public float ComputeSafeDeltaTime( float deltaTime )
	{
		// First stay under a cap
		deltaTime = Mathf.Min( 0.02f, deltaTime );

		// Then Average with five frames of history
		
		
		// circular list that replaced the old value
		frameTimeIndex += 1;
		frameTimeIndex %= frameTimeCount;
		frameTimes[ frameTimeIndex ] = deltaTime;
		
		// Example: a 0.1 s hitch is capped to 0.02; if the other four entries are 0.0167, the
		// result is (4 * 0.0167 + 0.02) / 5, about 0.0174.
		float sum = 0;
		for( int i=0; i < frameTimeCount; i++ )
		{
			sum += frameTimes[i];
		}
		
		return sum / (float)frameTimeCount;
	}
	
	public void HandleUserInput()
	{
		// Handles at most one press per frame: the first touch that began this frame, else a left
		// mouse press. Touches after the first one to begin are ignored.
		Collider2D[] firstClickCollide = null;
		bool firstClickHit = false;
		
		for( int i = 0, count = Input.touchCount; !firstClickHit && i < count; i ++ )
		{
			Touch touch = Input.GetTouch( i );
			if( touch.phase == TouchPhase.Began )
			{
				// The z of 100 is a distance from the camera; for an orthographic camera the
				// resulting x and y do not depend on it.
				Vector3 touchPos = gameCamera1.ScreenToWorldPoint(
					new Vector3( touch.position.x, touch.position.y, 100 )
				);
				Vector2 touchPos2D = new Vector2( touchPos.x, touchPos.y );
				
				firstClickCollide = Physics2D.OverlapPointAll( touchPos2D );
				firstClickHit = true;
				
				HandleTaps( firstClickCollide, touchPos2D );
			}
		}
		
		if( !firstClickHit && Input.GetMouseButtonDown(0) )
		{
			Vector3 mousePos = gameCamera1.ScreenToWorldPoint(
				new Vector3( Input.mousePosition.x, Input.mousePosition.y, 100 )
			);
			
			Vector2 mousePos2D = new Vector2( mousePos.x, mousePos.y );
			
			firstClickCollide = Physics2D.OverlapPointAll( mousePos2D );
			firstClickHit = true;
			
			HandleTaps( firstClickCollide, mousePos2D );
		}
		
		// GetKey is true every frame the key is held, so holding Escape quits.
		if( Input.GetKey( KeyCode.Escape ) )
		{
			Application.Quit();
		}
	}

	/// <summary>
	/// Fractions are dropped and the count stops at zero: 5 tokens minus 7.9 leaves 0.
	/// </summary>
	public void DecrementTokens( double value )
	{
		tokensAvailable -= (int)value;
		tokensAvailable = Mathf.Max( tokensAvailable, 0 );
	}
	
	public void AddTokens( double value )
	{
		tokensAvailable += (int)value;
	}

	/// <summary>
	/// Marks the first charge so the boost UI can appear, and saves right away.
	/// </summary>
	public void AddBoosts( double value )
	{
		if( !happyJuiceHasObtainedFirstJuice )
		{
			happyJuiceHasObtainedFirstJuice = true;
		}

		happyJuiceAvailable += (int)value;
		
		SavePlayerPrefs();
	}

	/// <summary>
	/// Adds the current score to itself and returns the amount before doubling, which is also the
	/// amount gained.
	/// </summary>
	public double DoDoubleScore()
	{
		double scoreBeforeDoubling = scoreCurrent;
		scoreCurrent += scoreCurrent;
		return scoreBeforeDoubling;
	}

	public void DoHappyInfusion( double value )
	{
		scoreCurrent += value;
	}

	public void HandleTapHappy( Vector2 hitPoint )
	{
		bool gaveTokenBecauseOfTap = false;
		
		ResetTimeSinceUserAction();

		// Token counting pauses during win phases, bliss and minigames, and needs a rank of the
		// tokens-from-taps upgrade.
		if( !winGameIsActive && !winGameFinishedIsActive && upgradeTokensFromTaps1.isUnlocked && upgradeTokensFromTaps1.numTimesUpgraded > 0 && !blissIsActive && !miniIsActive )
		{
			numTapsUntilNextToken--;
			
			if( numTapsUntilNextToken <= 0 )
			{
				randomishNumTapsBetweenTokensLastIndex++;
				randomishNumTapsBetweenTokensLastIndex %= randomishNumTapsBetweenTokens.Length;
				numTapsUntilNextToken = randomishNumTapsBetweenTokens[randomishNumTapsBetweenTokensLastIndex];
				

				// The table value is raised by the multiplier and truncated: an entry of 20
				// becomes 20 + 22 = 42 taps.
				numTapsUntilNextToken += (int)( numTapsUntilNextTokenMultiplier * numTapsUntilNextToken );
				spawner.AddNewToken();
				gaveTokenBecauseOfTap = true;
			}
		}
		
		theUI.ForceScoreUpdate();
		// The displayed amount is what IncrementTapScore actually paid, after all multipliers.
		double shownPoints = IncrementTapScore( upgradeTap.curValue );

		if( !winGameIsActive && !winGameFinishedIsActive )
		{
			floatyManager.ShowFloatyText( "+"+ MeUtils.FormatLongNumberString( shownPoints, false, true ), hitPoint );
		}
		
		if( !winGameIsActive )
		{
			player.RespondToTap();
		}

		// A tap that earned a token spawns the token in place of the usual circle.
		if( !gaveTokenBecauseOfTap )
		{
			spawner.AddNewCircle();
		}
		
		cumTotalTaps++;
		
		theUI.HandleUserTappedHappy();
		if( !winGameIsActive && !winGameFinishedIsActive )
		{
			theUI.FlashScoreTapping();
		}
		
		// Clips play in the order of audioTapOrder and wrap; an empty order array plays nothing.
		if( audioTapCounter < audioTapOrder.Length )
		{
			int myAudioTap = audioTapOrder[ audioTapCounter ];
		
			if( myAudioTap < audioTaps.Length && audioTaps[ myAudioTap ] != null )
			{
				audioSourceTaps.PlayOneShot( audioTaps[ myAudioTap ] );
			}

			audioTapCounter = ( audioTapCounter + 1 ) % audioTapOrder.Length;
		}
	}
	
	public void HandleTaps( Collider2D[] colliders, Vector2 hitPoint )
	{
		// Taps are ignored while an upgrade panel is open.
		if( theUI.activePanelType != UI_2D.ActiveUpgradePanel.NONE )
		{
			return;
		}
		
		// Once a ball is hit, later colliders under the point are skipped; all tag checks on the
		// ball's own collider still run.
		bool didHitBall = false;
		foreach( Collider2D collider in colliders )
		{
			if( !didHitBall )
			{
				if( collider.tag == MeUtils.TAG_TOKEN )
				{
					ResetTimeSinceUserAction();
					spawner.HandleTapToken( collider, hitPoint );
				}
				
				if( collider.tag == MeUtils.TAG_MINIGAME )
				{
					ResetTimeSinceUserAction();

					if( curMinigame != null )
					{
						curMinigame.HandleTap( collider, hitPoint );
					}
				}
				
				if( collider.tag == MeUtils.TAG_XMAS_BALL )
				{
					ResetTimeSinceUserAction();
					didHitBall = true;
					
					ballManager.HandleTapBall( collider, hitPoint );
				}
				
				if( collider.tag == MeUtils.TAG_PLAYER )
				{
					ResetTimeSinceUserAction();
					// Marks the tap for the multiplier and the bliss count in the next fixed step.
					multTappedThisFrame = true;
					
					HandleTapHappy( hitPoint );
				}
			}
		}
	}
	
	/// <summary>
	/// With no popup showing, only the countdown and the parent UI are reset.
	/// </summary>
	public void DoHideGardavioLink()
	{
		if( linkPopupCurrent != null )
		{
			linkPopupCurrent.isEnabled = false;
			linkPopupCurrent.gameObject.SetActive( false );
			linkPopupCurrent = null;
		}
		linkActiveCountdown = 0;
		theUI.DoHideGardavioLinkParent();
	}
	
	public void DoHandleLinkPopupPressed()
	{
		if( linkPopupCurrent != null )
		{
			linkPopupCurrent.PlayTappedAnim();
			// Opens the popup's clinkLinkInfo, logs its weight as the analytics value, then hides
			// it.
			Application.OpenURL( linkPopupCurrent.clinkLinkInfo );
			MeUtils.AnalyticsLog( "Link Pressed", linkPopupCurrent.weightedChanceToAppear );
			DoHideGardavioLink();
		}
	}

	/// <summary>
	/// Bonus for the next reset. Below level 25 it is 0; from 25 it is karmaAtLevel25 plus
	/// karmaPerLevelAfter25 per level past 25 plus karmaPercentCarryOver of the current bonus, so
	/// level 30 with a bonus of 1 gives 1.25. From level 60 it is 2 per reset counting this one:
	/// two resets done gives 6. All are capped at karmaMaxedCap.
	/// </summary>
	public float CalcNextKarmaBonus()
	{
		float value = 0.0f;
		
		if( curLevel >= 60 )
		{
			value = 2 * ( karmaNumResets + 1 );
		}
		else if( curLevel >= 25 )
		{
			value = karmaAtLevel25 + ( curLevel-25 ) * karmaPerLevelAfter25 + ( karmaCurrentBonus * karmaPercentCarryOver );
		}

		value = Mathf.Min( value, karmaMaxedCap );

		return value;
	}

	public void DoWinTheGame()
	{
		// Stops the minigame, bliss, boost and their music, then lays out and starts the timed win
		// sequence and saves.
		MeUtils.AnalyticsLog( "WinTheGame_BeHappy" );

		Debug.Log( "-------- WIN THE GAME -------------------------" );
		
		if( curMinigame != null )
		{
			curMinigame.EndGame();
		}
		
		// A bliss cut short by the win restarts its full tap interval.
		if( blissIsActive )
		{
			// if we won the game during a bliss, the bliss should continue the full cycle
			blissCountDownBefore = blissTimeBetween;
		}
		blissIsActive = false;
		
		UpdateBlissValues();
		UpdateMiniValues();
		
		audioBlissMusicIsPlaying = false;
		happyJuiceMusicIsPlaying = false;
		audioSourceMusic.Stop();
		
		if( happyJuiceIsActive )
		{
			happyJuiceIsActive = false;
			happyJuiceCountdownTimer = 0;
			happyJuiceCurCumulativeTotal = 0;
			theUI.DoHandleHappyJuiceEnded();
		}

		winGameIsActive = true;
		winGameFinishedIsActive = false;

		theUI.StartWinTheGame();
		
		(curMinigame as MiniPopups).StartGameFromWinMode();
		
		
		// Spawn rate and floaty animation time are changed for the sequence and restored when it
		// ends.
		originalTimeBetweenSpawns = (curMinigame as MiniPopups).testTimeBetweenSpawns;
		originalFloatyAnimTime = floatyManager.floatyUpgradeAnimTime;
		floatyManager.floatyUpgradeAnimTime = winAnimFloatyAnimTime;
		
		winAnimDataCurIndex = 0;
		
		// Steps are laid end to end after the initial delay. Example: delay 0.5 with durations 2
		// and 3 gives windows 0.5 to 2.5 and 2.5 to 5.5, and a total of 5.7 seconds with the 0.2
		// margin.
		float cumulativeTime = 0 + winAnimInitialDelay;
		for( int i=0; i < winAnimData.Length; i++ )
		{
			winAnimData[i].calcedStartTime = cumulativeTime;
			cumulativeTime += winAnimData[i].duration;
			winAnimData[i].calcedEndTime = cumulativeTime;
			winAnimData[i].isActive = false;
			winAnimData[i].hasPerformedAction = false;
		}
		
		winGameDuration = cumulativeTime + 0.2f;
		winGameCountdown = winGameDuration;
		
		postWinCountdownToUpdateUpgrades = 0;

		SavePlayerPrefs();
	}
	
	/// <summary>
	/// Handles the win music and, while the win is active, picks the step whose window holds the
	/// elapsed time, switches the background material on a step change, runs each step's one-time
	/// action after its delay and advances the fades.
	/// </summary>
	private void ProcessWinBehaviors( float deltaTime )
	{
		if( winGameMusic != null )
		{
			if( winGameIsActive && !winGameMusicIsPlaying )
			{
				winGameMusicIsPlaying = true;
				audioSourceMusic.clip = winGameMusic;
				// Seeked so the clip ends with the sequence: a 120 s clip with 5.7 s left starts
				// at 114.3 s.
				audioSourceMusic.time = winGameMusicLength - winGameCountdown;
				winGameMusicBlendInCountdown = winGameMusicBlendInTime;
				audioSourceMusic.volume = 0;
				audioSourceMusic.Play();
			}
			else if( winGameIsActive && winGameMusicBlendInCountdown > 0 )
			{
				winGameMusicBlendInCountdown -= deltaTime;
				if( winGameMusicBlendInCountdown <= 0 )
				{
					audioSourceMusic.volume = winGameMusicFullVolume;
					winGameMusicBlendInCountdown = 0;
				}
				else
				{
					float percentDone = 1 - ( winGameMusicBlendInCountdown / winGameMusicBlendInTime );
					audioSourceMusic.volume = winGameMusicFullVolume * MeEasing.EaseIn( percentDone, MeEasingType.Cubic );
				}
			}
			else if( !winGameIsActive )
			{
				if( winGameMusicIsPlaying )
				{
					winGameMusicIsPlaying = false;
					audioSourceMusic.Stop();
				}
			}
		}
	
		// Win Game Active
		if( winGameIsActive )
		{
			winGameCountdown -= deltaTime;
			// When the countdown runs out, ends the sequence, awards tokens, restores the changed
			// values, saves, and offers any upgrade whose next rank opened.
			if( winGameCountdown <= 0 )
			{
				winGameIsActive = false;
				winGameCountdown = 0;
				
				theUI.EndWinTheGame();
				curMinigame.EndGame();
				
				winGameFinishedIsActive = true;
				
				flatPlaneBackground.renderer.material.SetFloat("_PercentNormal", 1 );
				
				winGameNumTimes++;
				AddTokens( winGameNumTokensToAward );
				
				SavePlayerPrefs();
				
				(curMinigame as MiniPopups).testTimeBetweenSpawns = originalTimeBetweenSpawns;
				floatyManager.floatyUpgradeAnimTime = originalFloatyAnimTime;
				
				// ANY NEW UPGRADES SHOULD BE HANDLED HERE
				for( int i=0; i < upgradesAll.Count; i++ )
				{
					Upgrade curUpgrade = upgradesAll[i];
					
					// Each upgrade with a next rank now available is added to its menu, and that
					// menu's button is punched.
					if( curUpgrade.CheckNextRankAvailable( false ) )
					{
						if( curUpgrade.myMenuType == Upgrade.MenuType.TAPS )
						{
							theUI.AddUpgradeToTapPanel( curUpgrade );
							theUI.ForceTapsMenuToPunch();
						}
						else if( curUpgrade.myMenuType == Upgrade.MenuType.AUTO )
						{
							theUI.AddUpgradeToWWWPanel( curUpgrade );
							theUI.ForceAutosMenuToPunch();
						}
						else if( curUpgrade.myMenuType == Upgrade.MenuType.SPECIAL )
						{
							theUI.AddUpgradeToSpecialsPanel( curUpgrade );
							theUI.ForceSpecialsMenuToPunch();
						}
					}
				}
				
				Debug.Log( "FINISHED WIN THE GAME" );
			}
			else
			{
				// Counts from the start of the sequence, the same origin as the calcedStartTime
				// values.
				float timeElapsed = winGameDuration - winGameCountdown;
		
				flatPlaneBackground.renderer.material.SetFloat("_ElapsedTime", Time.realtimeSinceStartup/winAnimShaderTimeScalar );

				if( timeElapsed < winAnimInitialDelay )
				{
					return;		// we've done nothing but wait
				}
				
				int curWinAnimIndex = -1;
				for( int i=0; i < winAnimData.Length; i++ )
				{
					// Strict bounds: an elapsed time exactly on a boundary matches no step, and
					// that update does nothing more.
					if( timeElapsed > winAnimData[i].calcedStartTime && timeElapsed < winAnimData[i].calcedEndTime )
					{
						curWinAnimIndex = i;
						break;
					}
				}
				
				if( curWinAnimIndex == -1 )
				{
					// we're done
					return;
				}
				
				WinAnimData curData = winAnimData[curWinAnimIndex];
				
				if( curWinAnimIndex != winAnimDataCurIndex )
				{
					// copy over to current, and do an initial clean up
					winAnimDataCurIndex = curWinAnimIndex;
					
					if( curData.myType == WinAnimData.WinAnimType.TEXT_PLUS_ICONS )
					{
						(curMinigame as MiniPopups).curSpriteUpgradeSource = curData.myUpgradeData;
						(curMinigame as MiniPopups).testTimeBetweenSpawns = originalTimeBetweenSpawns * curData.spawnRateMultiplier;
					}
					
					if( curData.myType == WinAnimData.WinAnimType.INITIAL_CHANGE )
					{
						flatPlaneBackground.renderer.material.SetFloat("_PercentNormal", 1 );
					}
					else if( curData.myType == WinAnimData.WinAnimType.END_CHANGE )
					{
						flatPlaneBackground.renderer.material = flatPlaneMatNormal;
						
						flatPlaneBackground.renderer.material.SetFloat("_ElapsedTime", Time.realtimeSinceStartup/winAnimShaderTimeScalar );
						flatPlaneBackground.renderer.material.SetFloat("_PercentNormal", 0 );
					}
					else
					{
						flatPlaneBackground.renderer.material = flatPlaneMatFullWinMode;
						flatPlaneBackground.renderer.material.SetFloat("_ElapsedTime", Time.realtimeSinceStartup/winAnimShaderTimeScalar );
					}
				}

				float curElapsedTimeForWinAnim = timeElapsed - curData.calcedStartTime;
				// The action fires once per step, on the first update more than delayToAction
				// seconds into it.
				bool isStartActionTime = !curData.hasPerformedAction && curElapsedTimeForWinAnim > curData.delayToAction;
				if( isStartActionTime )
				{
					if( curData.myType == WinAnimData.WinAnimType.TEXT_PLUS_ICONS || curData.myType == WinAnimData.WinAnimType.UNLOCK_KARMA || curData.myType == WinAnimData.WinAnimType.GIFT_COINS )
					{
						float animDuration = curData.duration - curData.delayToAction;
						
						string displayString = string.Empty;
						if( curData.myUpgradeData != null && curData.myUpgradeData.displayNameCur != string.Empty )
						{
							displayString = curData.myUpgradeData.displayNameCur;
						}
						else if( curData.myType == WinAnimData.WinAnimType.GIFT_COINS )
						{
							displayString = winGameNumTokensToAward + " " + curData.displayText;
						}
						else
						{
							displayString = curData.displayText;
						}

						if( displayString != string.Empty )
						{

						// The text timings scale with the time left in the step: 0.8 s gives 0.15,
						// 0.1 and 0.55 as the last three arguments, and 1.5 s gives 0.3, 0.1 and
						// 1.1.
						if( animDuration < 1.0f )
						{
							theUI.ShowEndGamePopupText( displayString, 0, 0.15f, 0.1f, animDuration-0.25f );
						}
						else if( animDuration < 1.8f )
						{
							theUI.ShowEndGamePopupText( displayString, 0, 0.3f, 0.1f, animDuration-0.4f );
						}
						else
						{
							theUI.ShowEndGamePopupText( displayString, 0, 0.8f, 0.3f, animDuration-1.1f );
						}
						}
					}

					if( curData.myType == WinAnimData.WinAnimType.GIFT_COINS )
					{
						curMinigame.EndGame();
					}
					
					if( curData.myType == WinAnimData.WinAnimType.UNLOCK_KARMA )
					{
						curMinigame.EndGame();
					}
					
					if( curData.myType == WinAnimData.WinAnimType.INITIAL_CHANGE )
					{
						player.DoWinGameShrink( curData.duration - curData.delayToAction );
					}
					
					if( curData.myType == WinAnimData.WinAnimType.END_CHANGE )
					{
						player.DoWinGameReturnToNormal( curData.duration - curData.delayToAction );
						theUI.EndWinTheGame();
					}

					curData.hasPerformedAction = true;
				}
			
				if( curData.myType == WinAnimData.WinAnimType.TIME_DELAY )
				{
				}
				else if( curData.myType == WinAnimData.WinAnimType.INITIAL_CHANGE )
				{
					// The start step fades _PercentNormal from 1 to 0 across its duration and the
					// end step from 0 to 1; halfway through, both read 0.5.
					float percentDone = Mathf.Clamp( 1 - ( curElapsedTimeForWinAnim / curData.duration ), 0, 1 );
					flatPlaneBackground.renderer.material.SetFloat("_PercentNormal", percentDone );
				}
				else if( curData.myType == WinAnimData.WinAnimType.END_CHANGE )
				{
					float percentDone = Mathf.Clamp( ( curElapsedTimeForWinAnim / curData.duration ), 0, 1 );
					flatPlaneBackground.renderer.material.SetFloat("_PercentNormal", percentDone );
				}
				else if( curData.myType == WinAnimData.WinAnimType.GIFT_COINS )
				{
				}
				else if( curData.myType == WinAnimData.WinAnimType.UNLOCK_KARMA )
				{
				}

				if( curData.hasPerformedAction )
				{
					// Text steps keep the minigame spawning after their action fires.
					if( curData.myType == WinAnimData.WinAnimType.TEXT_PLUS_ICONS )
					{
						curMinigame.UpdateGame( deltaTime );
					}	
				}
			}
		}
		else if( postWinCountdownToUpdateUpgrades > 0 )
		{
			postWinCountdownToUpdateUpgrades -= deltaTime;
			if( postWinCountdownToUpdateUpgrades <= 0 )
			{
			}
		}
		
	}
	
	public void DoKarmaResetGame()
	{
		MeUtils.AnalyticsLog( "KarmaResetGame" );

		// Order matters: CalcNextKarmaBonus reads the level and the reset count, so it runs before
		// the count goes up and before the level is cleared. The auto rate is recomputed after the
		// upgrades reset, so it uses the new bonus.
		karmaCurrentBonus = CalcNextKarmaBonus();

		karmaNumResets++;
		Debug.Log( "GM - DoKarmaResetGame() - STARTING OVER -- BONUS IS [" + (karmaCurrentBonus+1) + "]!!!!" );
		
		winGameIsActive = false;
		winGameFinishedIsActive = false;
		
		cumTotalTaps = 0;
		numTapsWhenLastLeveled = 0;
		cumTotalAutoScore = 0;
		cumTotalTapScore = 0;
		cumMiniGameScore = 0;
		
		// The minigame wait gets a fresh interval varied by plus or minus 15%.
		miniCountDownBefore = miniTimeBetween * Random.Range( 0.85f, 1.15f ); // more variation in the times
		
		if( curMinigame != null )
		{
			curMinigame.EndGame();
		}

		for( int i = 0; i < upgradesAll.Count; i ++ )
		{
			upgradesAll[i].DoKarmaResetGame();
		}

		blissIsActive = false;
		blissCountDownBefore = blissTimeBetween;
		
		scoreCurrent = 0;
		scoreLastCalcedTotal = 0;
		scoreLastCalcedTotal2 = 0;
		scoreCumulativeTapTotal = 0;
		scoreCumulativeTapTotal2 = 0;

		theUI.DoResetAll();
		
		ReCalcAutoWWWValue();
		
		curExp = 0;
		nextExpNeededToLevel = 0;
		curLevel = 1;
		
		// Recounts experience from zero, landing on level 1 without the level-up effects.
		ReCalcLevel( false );
		theUI.HandleAddedExp( 0, 0 );
		
		UpdateBlissValues();
		UpdateMiniValues();
		
		tutorialManager.DoKarmaResetGame();
		
		ballManager.DoKarmaResetGame();
		
		player.DoKarmaResetGame();
		
		SavePlayerPrefs();
	}
	
	public void SavePlayerPrefs()
	{
		// Starts with PlayerPrefsFast.DeleteAll, writes minigames, ad settings, counters and each
		// helper's values, and ends with Flush.
		Gardavio.PlayerPrefsFast.DeleteAll();
		
		for( int i=0; i < minigames.Count; i++ )
		{
			MinigameBase miniGame = minigames[i];
			miniGame.SavePlayerPrefs();
		}

		Gardavio.PlayerPrefsFast.SetFloat( MeUtils.PLAYER_PREF_ADS_BASE_TIME, adTimerBaseTime );
		Gardavio.PlayerPrefsFast.SetFloat( MeUtils.PLAYER_PREF_PERCENT_NATIVE, adPercentNative );
		Gardavio.PlayerPrefsFast.SetFloat( MeUtils.PLAYER_PREF_PERCENT_HEYZAP, adPercentHeyzap );
		Gardavio.PlayerPrefsFast.SetFloat( MeUtils.PLAYER_PREF_PERCENT_CHARTBOOST, adPercentChartboost );
		
		Gardavio.PlayerPrefsFast.SetInt( MeUtils.PLAYER_PREF_NUM_GAMES_PLAYED, ballGameNumGamesPlayed );
		Gardavio.PlayerPrefsFast.SetBool( MeUtils.PLAYER_PREF_AD_MADE_PURCHASE_BEFORE, adHasMadeRealPurchaseBefore );

		// Doubles are kept as text, in the number format LoadAllPreferences parses.
		Gardavio.PlayerPrefsFast.SetString( MeUtils.PLAYER_PREF_SCORE_CURRENT, scoreCurrent.ToString( "R" ) );
		Gardavio.PlayerPrefsFast.SetFloat( MeUtils.PLAYER_PREF_KARMA_CURRENT_BONUS, karmaCurrentBonus );
		Gardavio.PlayerPrefsFast.SetInt( MeUtils.PLAYER_PREF_KARMA_NUMRESETS, karmaNumResets );
		Gardavio.PlayerPrefsFast.SetInt( MeUtils.PLAYER_PREF_NUMTOKENS, tokensAvailable );
		Gardavio.PlayerPrefsFast.SetInt( MeUtils.PLAYER_PREF_NUMBOOSTS, happyJuiceAvailable );
		Gardavio.PlayerPrefsFast.SetBool( MeUtils.PLAYER_PREF_HAPPYJUICE_FIRST_OBTAINED, happyJuiceHasObtainedFirstJuice );
		Gardavio.PlayerPrefsFast.SetInt( MeUtils.PLAYER_PREF_TOTAL_TAPS, cumTotalTaps );
		Gardavio.PlayerPrefsFast.SetInt( MeUtils.PLAYER_PREF_TAPS_WHEN_LEVELED, numTapsWhenLastLeveled );
		Gardavio.PlayerPrefsFast.SetInt( MeUtils.PLAYER_PREF_NUM_TAPS_FOR_LAST_LEVEL, numTapsToAchieveLastLevel );
		Gardavio.PlayerPrefsFast.SetString( MeUtils.PLAYER_PREF_TOTAL_TAPSCORE, cumTotalTapScore.ToString( "R" ) );
		Gardavio.PlayerPrefsFast.SetString( MeUtils.PLAYER_PREF_TOTAL_AUTOSCORE, cumTotalAutoScore.ToString( "R" ) );
		Gardavio.PlayerPrefsFast.SetString( MeUtils.PLAYER_PREF_TOTAL_MINIGAMESCORE, cumMiniGameScore.ToString( "R" ) );
		// Each counter is the one running in its phase: time left while active, else the wait.
		Gardavio.PlayerPrefsFast.SetBool( MeUtils.PLAYER_PREF_BLISS_IS_ACTIVE, blissIsActive );
		Gardavio.PlayerPrefsFast.SetFloat( MeUtils.PLAYER_PREF_BLISS_COUNTER, blissIsActive ? blissCountDownDuring : blissCountDownBefore );
		Gardavio.PlayerPrefsFast.SetBool( MeUtils.PLAYER_PREF_MINI_IS_ACTIVE, miniIsActive );
		Gardavio.PlayerPrefsFast.SetFloat( MeUtils.PLAYER_PREF_MINI_COUNTER, miniIsActive ? miniCountDownDuring : miniCountDownBefore );
		Gardavio.PlayerPrefsFast.SetBool( MeUtils.PLAYER_PREF_HAPPYJUICE_IS_ACTIVE, happyJuiceIsActive );
		Gardavio.PlayerPrefsFast.SetFloat( MeUtils.PLAYER_PREF_HAPPYJUICE_COUNTER, happyJuiceCountdownTimer );
		Gardavio.PlayerPrefsFast.SetBool( MeUtils.PLAYER_PREF_WINGAME_IS_ACTIVE, winGameIsActive );
		Gardavio.PlayerPrefsFast.SetBool( MeUtils.PLAYER_PREF_WINGAME_FINISHED, winGameFinishedIsActive );
		Gardavio.PlayerPrefsFast.SetInt( MeUtils.PLAYER_PREF_WINGAME_NUMTIMES, winGameNumTimes );
		Gardavio.PlayerPrefsFast.SetFloat( MeUtils.PLAYER_PREF_WINGAME_COUNTDOWN, winGameCountdown );
		Gardavio.PlayerPrefsFast.SetInt( MeUtils.PLAYER_PREF_NUMTAPS_UNTIL_NEXT_TOKEN, numTapsUntilNextToken );
		Gardavio.PlayerPrefsFast.SetInt( MeUtils.PLAYER_PREF_NUMTAPSUNTILTOKEN_LAST_INDEX, randomishNumTapsBetweenTokensLastIndex );
		Gardavio.PlayerPrefsFast.SetInt( MeUtils.PLAYER_PREF_NUMBLISS_UNTIL_NEXT_MINI, numBlissUntilNextMini );
		Gardavio.PlayerPrefsFast.SetInt( MeUtils.PLAYER_PREF_NUMBLISS_LAST_INDEX, randomishNumBlissBetweenMinisLastIndex );
		// Each upgrade saves its own rank state.
		for( int i = 0; i < upgradesAll.Count; i++ )
		{
			upgradesAll[i].SavePlayerPrefs();
		}

		theUI.SavePlayerPrefs();
		player.SavePlayerPrefs();
		spawner.SavePlayerPrefs();
		tutorialManager.SavePlayerPrefs();
		ballManager.SavePlayerPrefs();

		Gardavio.PlayerPrefsFast.Flush();
	}
	
	public void LoadAllPreferences()
	{
		// The current audio skin is set to the default on every load.
		skinCurAudio = skinDefaultAudio;
	
		// Doubles come back through double.Parse of the saved text, with "0" when the key is
		// absent.
		scoreCurrent = double.Parse( Gardavio.PlayerPrefsFast.GetString( MeUtils.PLAYER_PREF_SCORE_CURRENT, "0" ) );

		adTimerBaseTime = Gardavio.PlayerPrefsFast.GetFloat( MeUtils.PLAYER_PREF_ADS_BASE_TIME, adTimerBaseTime );
		adPercentNative = Gardavio.PlayerPrefsFast.GetFloat( MeUtils.PLAYER_PREF_PERCENT_NATIVE, adPercentNative );
		adPercentHeyzap = Gardavio.PlayerPrefsFast.GetFloat( MeUtils.PLAYER_PREF_PERCENT_HEYZAP, adPercentHeyzap );
		adPercentChartboost = Gardavio.PlayerPrefsFast.GetFloat( MeUtils.PLAYER_PREF_PERCENT_CHARTBOOST, adPercentChartboost );
		
		ballGameNumGamesPlayed = Gardavio.PlayerPrefsFast.GetInt( MeUtils.PLAYER_PREF_NUM_GAMES_PLAYED, ballGameNumGamesPlayed );
		
		adHasMadeRealPurchaseBefore = Gardavio.PlayerPrefsFast.GetBool( MeUtils.PLAYER_PREF_AD_MADE_PURCHASE_BEFORE, adHasMadeRealPurchaseBefore );

		karmaCurrentBonus = Gardavio.PlayerPrefsFast.GetFloat( MeUtils.PLAYER_PREF_KARMA_CURRENT_BONUS, karmaCurrentBonus );
		karmaNumResets = Gardavio.PlayerPrefsFast.GetInt( MeUtils.PLAYER_PREF_KARMA_NUMRESETS, karmaNumResets );
		tokensAvailable = Gardavio.PlayerPrefsFast.GetInt( MeUtils.PLAYER_PREF_NUMTOKENS, tokensAvailable );
		happyJuiceAvailable = Gardavio.PlayerPrefsFast.GetInt( MeUtils.PLAYER_PREF_NUMBOOSTS, happyJuiceAvailable );
		happyJuiceHasObtainedFirstJuice = Gardavio.PlayerPrefsFast.GetBool( MeUtils.PLAYER_PREF_HAPPYJUICE_FIRST_OBTAINED, happyJuiceHasObtainedFirstJuice );
		cumTotalTaps = Gardavio.PlayerPrefsFast.GetInt( MeUtils.PLAYER_PREF_TOTAL_TAPS, cumTotalTaps );
		numTapsWhenLastLeveled = Gardavio.PlayerPrefsFast.GetInt( MeUtils.PLAYER_PREF_TAPS_WHEN_LEVELED, numTapsWhenLastLeveled );
		numTapsToAchieveLastLevel = Gardavio.PlayerPrefsFast.GetInt( MeUtils.PLAYER_PREF_NUM_TAPS_FOR_LAST_LEVEL, numTapsToAchieveLastLevel );
		cumTotalTapScore = double.Parse( Gardavio.PlayerPrefsFast.GetString( MeUtils.PLAYER_PREF_TOTAL_TAPSCORE, "0" ) );
		cumTotalAutoScore = double.Parse( Gardavio.PlayerPrefsFast.GetString( MeUtils.PLAYER_PREF_TOTAL_AUTOSCORE, "0" ) );
		cumMiniGameScore = double.Parse( Gardavio.PlayerPrefsFast.GetString( MeUtils.PLAYER_PREF_TOTAL_MINIGAMESCORE, "0" ) );
		blissIsActive = Gardavio.PlayerPrefsFast.GetBool( MeUtils.PLAYER_PREF_BLISS_IS_ACTIVE, blissIsActive );
		// The saved counter is read into the phase it was written from; the tap wait is an int, so
		// its saved float is truncated.
		if( blissIsActive )
		{
			blissCountDownDuring = Gardavio.PlayerPrefsFast.GetFloat( MeUtils.PLAYER_PREF_BLISS_COUNTER, blissCountDownDuring );
		}
		else
		{
			blissCountDownBefore = (int)Gardavio.PlayerPrefsFast.GetFloat( MeUtils.PLAYER_PREF_BLISS_COUNTER, blissCountDownBefore );
		}
		miniIsActive = Gardavio.PlayerPrefsFast.GetBool( MeUtils.PLAYER_PREF_MINI_IS_ACTIVE, miniIsActive );
		if( miniIsActive )
		{
			miniCountDownDuring = Gardavio.PlayerPrefsFast.GetFloat( MeUtils.PLAYER_PREF_MINI_COUNTER, miniCountDownDuring );
		}
		else
		{
			miniCountDownBefore = Gardavio.PlayerPrefsFast.GetFloat( MeUtils.PLAYER_PREF_MINI_COUNTER, miniCountDownBefore );
		}
		happyJuiceIsActive = Gardavio.PlayerPrefsFast.GetBool( MeUtils.PLAYER_PREF_HAPPYJUICE_IS_ACTIVE, happyJuiceIsActive );
		happyJuiceCountdownTimer = Gardavio.PlayerPrefsFast.GetFloat( MeUtils.PLAYER_PREF_HAPPYJUICE_COUNTER, happyJuiceCountdownTimer );
		winGameIsActive = Gardavio.PlayerPrefsFast.GetBool( MeUtils.PLAYER_PREF_WINGAME_IS_ACTIVE, winGameIsActive );
		winGameFinishedIsActive = Gardavio.PlayerPrefsFast.GetBool( MeUtils.PLAYER_PREF_WINGAME_FINISHED, winGameFinishedIsActive );
		winGameNumTimes = Gardavio.PlayerPrefsFast.GetInt( MeUtils.PLAYER_PREF_WINGAME_NUMTIMES, winGameNumTimes );
		winGameCountdown = Gardavio.PlayerPrefsFast.GetFloat( MeUtils.PLAYER_PREF_WINGAME_COUNTDOWN, winGameCountdown );
		numTapsUntilNextToken = Gardavio.PlayerPrefsFast.GetInt( MeUtils.PLAYER_PREF_NUMTAPS_UNTIL_NEXT_TOKEN, numTapsUntilNextToken );
		randomishNumTapsBetweenTokensLastIndex = Gardavio.PlayerPrefsFast.GetInt( MeUtils.PLAYER_PREF_NUMTAPSUNTILTOKEN_LAST_INDEX, randomishNumTapsBetweenTokensLastIndex );
		numBlissUntilNextMini = Gardavio.PlayerPrefsFast.GetInt( MeUtils.PLAYER_PREF_NUMBLISS_UNTIL_NEXT_MINI, numBlissUntilNextMini );
		randomishNumBlissBetweenMinisLastIndex = Gardavio.PlayerPrefsFast.GetInt( MeUtils.PLAYER_PREF_NUMBLISS_LAST_INDEX, randomishNumBlissBetweenMinisLastIndex );
		// Helpers load before upgrades, and upgrades receive the restored tap and score totals to
		// rebuild their state.
		floatyManager.LoadPrefsAndConfigure();
		theUI.LoadPrefsAndConfigure();
		player.LoadPrefsAndConfigure();
		spawner.LoadPrefsAndConfigure();
		tutorialManager.LoadPrefsAndReconfigure();
		ballManager.LoadPrefsAndReconfigure();

		for( int i = 0; i < upgradesAll.Count; i++ )
		{
			upgradesAll[i].LoadPrefsAndReConfigure( cumTotalTaps, cumTotalTapScore, cumTotalAutoScore, cumMiniGameScore );
		}
		for( int i = 0; i < minigames.Count; i++ )
		{
			minigames[i].LoadPrefsAndConfigure();
		}
	}
	
	/// <summary>
	/// Applies a server change to the auto rate once and clears the flag.
	/// </summary>
	public void CheckAndUpdateServerValues()
	{
		if( isServerDataUpdated )
		{
			ReCalcAutoWWWValue();
			isServerDataUpdated = false;
		}
	}
	
	/// <summary>
	/// One request to the server; an error is logged and a retry set for ten minutes, otherwise the
	/// text is parsed. The two-hour schedule was set before this started.
	/// </summary>
	IEnumerator DoQueryServerForUpdatedValues()
	{
		string request_url = URL_SERVER_BASE + PHP_BASE_DATA_v_1_1;
		WWW serverRequest = new WWW( request_url );

		yield return serverRequest;

		if( serverRequest.error != null )
		{
			Debug.LogError("WWW error: [" + serverRequest.error + "]");
			countDownToPollServer = 600.0f; // try again in 10 minutes
		}
		else
		{
			string serverText = serverRequest.text;
			ProcessServerText( serverText );
		}
	}
	
	/// <summary>
	/// Expects five fields split on '=': a status that must read STATUS_GOOD, the seconds between
	/// ads, then adPercentNative, adPercentHeyzap and adPercentChartboost. Example:
	/// "STATUS_GOOD=300=0.9=0.1=0" changes the wait and two shares, then saves. A field that fails
	/// to parse rejects all; a number out of range keeps the current value.
	/// </summary>
	void ProcessServerText( string theText )
	{
		string[] tokens = theText.Split( new char[]{'=' });
		
		// An empty reply is rejected along with any other field count.
		if( theText == string.Empty || tokens.Length != 5 )
		{
			Debug.LogError( "ERROR - Unexpected return value from server. Incorrect number of tokens["+tokens.Length+"]");
		}
		else
		{
			bool isCorrect = true;
			bool isDifferent = false;
			
			string errorMsg = string.Empty;
			
			string curToken = string.Empty;
			
			float curVal = -1.0f;
			
			// Default to current values.
			
			float adSecondsBetweenNew = adTimerBaseTime;
			float percentHeyzapNew = adPercentHeyzap;
			float percentNativeNew = adPercentNative;
			float percentChartboostNew = adPercentChartboost;

			if( tokens[0] != "STATUS_GOOD" )
			{
				isCorrect = false;
				errorMsg += "INCORRECT STATUS. ";
			}

			curToken = tokens[1];
			if( isCorrect )
			{
				if( curToken == string.Empty || !float.TryParse( curToken, out curVal ) )
				{
					isCorrect = false;
					errorMsg += "AD SECONDS BETWEEN["+curToken+"] NOT A NUMBER. ";
				}
			}
			if( isCorrect && curVal >= 10.0f && curVal <= 1000.0f )
			{
				// Values are compared in truncated thousandths, so 330.0004 counts as unchanged
				// from 330.
				if( (int)( adTimerBaseTime * 1000.0f ) != (int)( curVal * 1000.0f ) )
				{
					adSecondsBetweenNew = curVal;
					isDifferent = true;
					Debug.Log( "AD SECONDS BETWEEN is [" + curVal + "]" );
				}
				else
				{
					adSecondsBetweenNew = adTimerBaseTime;
				}
			}

			curToken = tokens[2];
			if( isCorrect )
			{
				if( curToken == string.Empty || !float.TryParse( curToken, out curVal ) )
				{
					isCorrect = false;
					errorMsg += "TOKEN["+curToken+"] NOT A NUMBER. ";
				}
			}
			if( isCorrect && curVal >= 0.0f && curVal <= 1.0f )
			{
				if( ( int )( adPercentNative*1000.0f ) != (int)( curVal*1000.0f ) )
				{
					percentNativeNew = curVal;
					isDifferent = true;
					Debug.Log( "AD - NATIVE - PERCENT is [" + curVal + "]" );
				}
				else
				{
					percentNativeNew = adPercentNative;
				}
			}
			
			curToken = tokens[3];
			if( isCorrect )
			{
				if( curToken == string.Empty || !float.TryParse( curToken, out curVal ) )
				{
					isCorrect = false;
					errorMsg += "TOKEN["+curToken+"] NOT A NUMBER. ";
				}
			}
			if( isCorrect && curVal >= 0.0f && curVal <= 1.0f )
			{
				if( ( int )( adPercentHeyzap*1000.0f ) != (int)( curVal*1000.0f ) )
				{
					percentHeyzapNew = curVal;
					isDifferent = true;
					Debug.Log( "AD - HEYZAP - PERCENT is [" + curVal + "]" );
				}
				else
				{
					percentHeyzapNew = adPercentHeyzap;
				}
			}
			
			curToken = tokens[4];
			if( isCorrect )
			{
				if( curToken == string.Empty || !float.TryParse( curToken, out curVal ) )
				{
					isCorrect = false;
					errorMsg += "TOKEN["+curToken+"] NOT A NUMBER. ";
				}
			}
			if( isCorrect && curVal >= 0.0f && curVal <= 1.0f )
			{
				if( ( int )( adPercentChartboost*1000.0f ) != (int)( curVal*1000.0f ) )
				{
					percentChartboostNew = curVal;
					isDifferent = true;
					Debug.Log( "AD - CHARTBOOST - PERCENT is [" + curVal + "]" );
				}
				else
				{
					percentChartboostNew = adPercentChartboost;
				}
			}
			
			// New values are applied and saved only when every field parsed and at least one
			// differs; the flag lets CheckAndUpdateServerValues react.
			if( isCorrect && isDifferent )
			{
				// We're all good, and we have new data to save
				isServerDataUpdated = true;
				
				adTimerBaseTime = adSecondsBetweenNew;
				adPercentNative = percentNativeNew;
				adPercentHeyzap = percentHeyzapNew;
				adPercentChartboost = percentChartboostNew;

				SavePlayerPrefs();
			}
			else if( !isCorrect )
			{
				Debug.LogError("ERROR - Failed communication with server["+errorMsg+"]");
			}
		}
	}
	
	public void DoMoreButton()
	{
		// DO AUDIO
		if( audioMoreButton != null )
		{
			GameManager.Inst().audioSourceDefault.PlayOneShot( audioMoreButton );
		}
		
		// Picks the store link by matching SystemInfo.deviceModel against two names; other devices
		// get the default store search.
		if( SystemInfo.deviceModel.Contains("Kindle") || SystemInfo.deviceModel.Contains("Amazon") )
		{
			string openStrAll = "amzn://apps/android?asin=YOUR_AMAZON_ASIN&showAll=1";
			Application.OpenURL( openStrAll );
		}
		else
		{
			Application.OpenURL("market://search?q=pub:GardaVio Games, LLC");
		}
		
		MeUtils.AnalyticsLog("More Button!");
	}
	
	public void DoRateButton()
	{
		// DO AUDIO
		if( audioRateButton != null )
		{
			GameManager.Inst().audioSourceDefault.PlayOneShot( audioRateButton );
		}

		if( SystemInfo.deviceModel.Contains("Kindle") || SystemInfo.deviceModel.Contains("Amazon") )
		{
			string openStr = "amzn://apps/android?asin=YOUR_AMAZON_ASIN";
			
			Application.OpenURL( openStr );
		}
		else
		{
			Application.OpenURL("market://details?id=com.talrivio.christmascrush");
		}

		MeUtils.AnalyticsLog( "Review Pressed" );
	}
	
	/// <summary>
	/// Ignored while a ball game runs; otherwise plays the sound, restarts the game timer and hands
	/// off to the ball manager and the UI.
	/// </summary>
	public void BallStartGame()
	{
		if( !ballGameIsActive )
		{
			if( audioPlayButton != null )
			{
				GameManager.Inst().audioSourceDefault.PlayOneShot( audioPlayButton );
			}

			ballGameIsActive = true;
			ballGameTimeActive = 0;
			
			ballManager.HandleBallGameStart();
			
			theUI.AnimateBallMenuFlyingOut();
		}
	}

	/// <summary>
	/// Clears the flag and animates the menu back in; ballGameTimeActive keeps its value.
	/// </summary>
	public void BallStopGame()
	{
		if( ballGameIsActive )
		{
			ballGameIsActive = false;
			
			theUI.AnimateBallMenuFlyingIn();
		}
	}

	/// <summary>
	/// Values follow declaration order, 0 to 14, as the trailing comments show.
	/// </summary>
	public enum GameState
	{
		INTRO_ANIM,		// 0
		MAIN_MENU_1,	// 1
		MAIN_MENU_2,	// 2
		GAME_STARTING,	// 3
		GAME_PLAYING,	// 4
		GAME_CHANGING_MEME,	// 5
		GAME_PAUSE,		// 6
		GAME_ENDING,	// 7
		SCORE_SCREEN,	// 8
		CREDITS,		// 9
		OPTIONS,		// 10
		UPGRADES_1,		// 11
		UPGRADES_2,		// 12
		STORE_1,		// 13
		STORE_2			// 14
		
	}
}
