// Builds in code the scene the game's scripts look up (no scene file): the GameManager and its
// parts, the UI with every element the scripts read, the ball game, Happy, the spawner, the
// cameras and the Main Script Holder, with blank placeholder art and silent named sounds.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The built scene: the three main components plus the table of pressable buttons that GameSession
/// reads.
/// </summary>
public class GameScene
{
	public struct Wired
	{
		public Button button;
		public Action press;
	}

	public GameManager gm;
	public UI_2D ui;
	public MeditationManager med;
	// Every on-screen button the `press` command knows, by name, with what the scene wires to it.
	public readonly Dictionary<string, Wired> buttons = new Dictionary<string, Wired>();

	public void Wire( string name, Button button, Action press )
	{
		// The indexer replaces an earlier entry with the same name instead of throwing.
		buttons[name] = new Wired { button = button, press = press };
	}
}

public static class SceneBuilder
{
	/// <summary>
	/// Fixed number of upgrade panels. Each panel gets a button wired as "upgrade 0" up to "upgrade
	/// 23".
	/// </summary>
	public const int numUpgradePanels = 24;

	/// <summary>
	/// Static, so Build clears it first. Otherwise roots from an earlier build would be switched on
	/// again at the end of this one.
	/// </summary>
	private static readonly List<GameObject> roots = new List<GameObject>();
	/// <summary>
	/// Reassigned by each Build. The Ball, Sprite and Particle helpers parent prototypes under it,
	/// so it must be set before they run.
	/// </summary>
	private static Transform prefabs;

	public static GameScene Build()
	{
		roots.Clear();
		GameScene scene = new GameScene();

		// Prototypes live under an inactive root, like prefabs: their clones are active.
		prefabs = new GameObject( "Prefabs" ).transform;
		prefabs.gameObject.SetActive( false );

		// Both cameras sit at z = -10 looking at the scene. The game camera shows 10 units above
		// and below centre.
		Camera gameCamera = Root( "GameCamera" ).AddComponent<Camera>();
		gameCamera.orthographicSize = 10f;
		gameCamera.transform.position = new Vector3( 0f, 0f, -10f );
		Camera uiCamera = Root( "UICamera" ).AddComponent<Camera>();
		// Half the screen height at build time, so one unit on the UI camera is one pixel at that
		// screen size.
		uiCamera.orthographicSize = Screen.height / 2f;
		uiCamera.transform.position = new Vector3( 0f, 0f, -10f );

		GameObject flatPlane = Root( "FlatPlane" );
		// Tagged so that scripts can look it up by tag.
		flatPlane.tag = "FlatPlane";
		flatPlane.AddComponent<MeshFilter>().mesh = new Mesh();
		Material flatPlaneNormal = new Material( Shader.Find( "FlatPlane" ) );
		flatPlane.AddComponent<MeshRenderer>().material = flatPlaneNormal;

		GameObject gmObj = Root( "GameManager" );
		GameManager gm = gmObj.AddComponent<GameManager>();
		gmObj.AddComponent<RenderDebugVals>();
		// The GameManager's fields are all set while its root is still inactive, before any of its
		// code runs.
		scene.gm = gm;
		gm.gameCamera1 = gameCamera;
		gm.uiCamera = uiCamera;
		gm.audioSourceDefault = gmObj.AddComponent<AudioSource>();
		gm.audioSourceTaps = gmObj.AddComponent<AudioSource>();
		gm.audioSourceMusic = gmObj.AddComponent<AudioSource>();
		gm.flatPlaneBackground = flatPlane;
		gm.flatPlaneMatNormal = flatPlaneNormal;
		gm.flatPlaneMatFullWinMode = new Material( Shader.Find( "FlatPlaneWin" ) );
		gm.audioForLevelingUp = Clip( "level up" );
		// The tap order holds indices into audioTaps and must stay below its three entries.
		gm.audioTaps = new[] { Clip( "tap 1" ), Clip( "tap 2" ), Clip( "tap 3" ) };
		gm.audioTapOrder = new[] { 0, 1, 2, 1 };
		gm.multBackgroundColors = new[] { Color.white, Color.cyan, Color.yellow };
		gm.happyJuiceMusic = Clip( "fireworks music", 204f );
		gm.winGameMusic = Clip( "win music", 120f );
		gm.audioBlissMusic = Clip( "bliss music", 14.5f );
		gm.audioPlayButton = Clip( "play button" );
		gm.audioMoreButton = Clip( "more button" );
		gm.audioRateButton = Clip( "rate button" );
		gm.audioShowMenuWhoosh = Clip( "menu whoosh" );
		gm.audioShowBtns = Clip( "buttons appear" );
		gm.randomishNumBlissBetweenMinis = new[] { 2, 3, 2, 4, 3 };
		gm.randomishNumTapsBetweenTokens = new[] { 10, 20, 15, 25 };
		gm.expPerLevel = GameData.ExpPerLevel();
		// AddUpgrades parents every upgrade under this child and returns the TAP upgrade, which
		// WinSteps needs next, so these two lines must stay in this order.
		Upgrade tap = GameData.AddUpgrades( Child( "Upgrades", gmObj.transform, Vector3.zero ).transform, () => Blank( 96, 96 ) );
		gm.winAnimData = GameData.WinSteps( tap );
		// The minigame is a child of the GameManager root, not a root itself, so it is switched on
		// together with the GameManager.
		BuildMinigame( gmObj.transform );

		gm.skinDefaultHappy = Skin( "SkinHappy", SkinInfo.SkinType.HAPPY );
		gm.skinDefaultBackground = Skin( "SkinBackground", SkinInfo.SkinType.BACKGROUND );
		gm.skinDefaultAudio = Skin( "SkinAudio", SkinInfo.SkinType.AUDIO );
		SkinInfo audio = gm.skinDefaultAudio;
		audio.audioMultiplierUpgrades = new[] { Clip( "1X" ), Clip( "2X" ), Clip( "3X" ), Clip( "4X" ) };
		audio.audioKudos = new[] { Clip( "kudos" ) };
		audio.audioFirstTapAfterLongBreak = new[] { Clip( "welcome back" ) };
		audio.audioBlissBegin = Clip( "bliss begins" );
		audio.audioBlissEnd = Clip( "bliss ends" );
		audio.audioBoostBegin = Clip( "fireworks begin" );
		audio.audioBoostEnd = Clip( "fireworks end" );
		audio.audioMiniBegin = Clip( "opportunity begins" );
		audio.audioMiniEnd = Clip( "opportunity ends" );
		audio.audioSoundNearEndOfBliss = Clip( "bliss ending" );

		// The UI is built before the link popups, particles and floaty texts, because those are
		// parented under UI objects created here.
		scene.ui = BuildUI( scene );
		gm.theUI = scene.ui;
		gm.linkPopups = BuildLinkPopups( scene.ui.gardavioLinkParent.transform );
		gm.particleManager = BuildParticles( flatPlane.transform );
		gm.floatyManager = BuildFloatyTexts( scene.ui.transform );
		gm.tutorialManager = BuildTutorial();
		gm.ballManager = BuildBallGame();
		// Comes after BuildBallGame because the colour is read from the ball manager's
		// menuBackgroundColor.
		flatPlaneNormal.SetColor( "_MainColor", gm.ballManager.menuBackgroundColor );
		gm.player = BuildHappy();
		gm.spawner = BuildSpawner();

		GameObject holder = Root( "Main Script Holder" );
		MeditationManager med = holder.AddComponent<MeditationManager>();
		scene.med = med;
		med.musicAudioSource = holder.AddComponent<AudioSource>();
		med.voiceAudioSource = holder.AddComponent<AudioSource>();
		med.uiAudioSource = holder.AddComponent<AudioSource>();
		med.uiAudioSourceButtonClick = holder.AddComponent<AudioSource>();
		med.cameraGUI = uiCamera;
		med.cameraMain = gameCamera;
		MeMainGUI gui = holder.AddComponent<MeMainGUI>();
		// Chosen from the screen size at build time; see GuiResForScreen.
		gui.desiredGuiRes = GuiResForScreen();
		gui.btnClick1 = Clip( "click 1" );
		gui.btnClick2 = Clip( "click 2" );
		gui.uiRoot = scene.ui.gameObject;

		// Runs last among the setup steps because it reads buttons and methods from both the
		// GameManager and the UI.
		WireButtons( scene );

		// Activating every root together comes only after every field on every object has been
		// set.
		foreach( GameObject root in roots )
		{
			root.SetActive( true );
		}
		return scene;
	}

	// MeMainGUI acts only where its resolution is the one the screen size gives.
	private static MeMainGUI.GUI_RES GuiResForScreen()
	{
		// Worked cases: 480x800 gives LOWRES; 750x1334 gives TWO_X because its height is over
		// 1200; 640x1136 gives HD. The first test wins, so 480x1600 is LOWRES.
		if( Screen.width == 480 || Screen.height == 480 )
		{
			return MeMainGUI.GUI_RES.LOWRES;
		}
		if( Screen.width >= 1200 || Screen.height > 1200 )
		{
			return MeMainGUI.GUI_RES.TWO_X;
		}
		return MeMainGUI.GUI_RES.HD;
	}

	//--------------------------------------------------------------
	private static UI_2D BuildUI( GameScene scene )
	{
		// The UI root has a RectTransform, so the anchoredPosition calls on its children are
		// valid.
		GameObject uiObj = Root( "UI", typeof( RectTransform ) );
		UI_2D ui = uiObj.AddComponent<UI_2D>();

		// Every UI element the script reads is an object named after its field.
		foreach( FieldInfo field in typeof( UI_2D ).GetFields( BindingFlags.Public | BindingFlags.Instance ) )
		{
			Type type = field.FieldType;
			// Each field of one of these component types gets its own object named after the
			// field, with that component added.
			if( type == typeof( Text ) || type == typeof( Image ) || type == typeof( Button ) || type == typeof( Slider )
				|| type == typeof( ScrollRect ) || type == typeof( Canvas ) || type == typeof( ParticleSystem ) )
			{
				GameObject go = UIObject( field.Name, uiObj.transform, Vector2.zero );
				Component c = go.AddComponent( type );
				if( type == typeof( Button ) )
				{
					// A Button field's object also gets an Image on the same object.
					go.AddComponent<Image>();
				}
				field.SetValue( ui, c );
			}
			else if( type == typeof( RectTransform ) || type == typeof( GameObject ) )
			{
				GameObject go = UIObject( field.Name, uiObj.transform, Vector2.zero );
				// RectTransform and GameObject fields get a bare UI object. Fields of any other
				// type are left to the explicit assignments that follow.
				field.SetValue( ui, type == typeof( GameObject ) ? (object)go : go.transform );
			}
		}

		// The end-of-game window holds its score and the play, more and rate buttons.
		Place( ui.ballEndGameWindow, null, 0f, 0f );
		Place( ui.ballMenuTweenFromRightPosition, null, 700f, 0f );
		Place( ui.ballMenuTweenCenterPosition, null, 0f, 0f );
		Place( ui.ballMenuTweenToLeftEndPosition, null, -700f, 0f );
		Place( ui.ballEndGameScoreHeader, ui.ballEndGameWindow, 0f, 150f );
		ui.ballEndGameScoreHeader.text = "Score";
		Place( ui.ballEndGameScore, ui.ballEndGameWindow, 0f, 90f );
		Place( ui.ballStartBtn, ui.ballEndGameWindow, 0f, -50f );
		Place( ui.ballStartBtnText, ui.ballStartBtn, 0f, 0f );
		ui.ballStartBtnText.text = "Play";
		Place( ui.ballMoreBtn, ui.ballEndGameWindow, -150f, -180f );
		Place( ui.ballRateBtn, ui.ballEndGameWindow, 150f, -180f );
		// These two labels are not UI_2D fields, so they are created here instead of by the
		// reflection loop.
		UIObject( "ballMoreBtnText", ui.ballMoreBtn.transform, Vector2.zero ).AddComponent<Text>().text = "More";
		UIObject( "ballRateBtnText", ui.ballRateBtn.transform, Vector2.zero ).AddComponent<Text>().text = "Rate";

		// The score and per-second texts show on their backdrops.
		Place( ui.backdropTop, null, 0f, 500f );
		Place( ui.backdropScore, null, 0f, 440f );
		Place( ui.scoreTextNew, ui.backdropScore, 0f, 0f );
		Place( ui.backdropScorePerSec, null, 0f, 380f );
		Place( ui.scorePerSecTextNew, ui.backdropScorePerSec, 0f, 0f );
		Place( ui.multiplyTextNew, null, 200f, 300f );
		// The tween name is read from a UI_2D field instead of being written here.
		ui.multiplyTextNew.gameObject.AddComponent<iTweenEvent>().tweenName = ui.tweenNamePunchScale;
		Place( ui.levelImage, null, -250f, 520f );
		Place( ui.levelText, ui.levelImage, 0f, 0f );
		Place( ui.levelXPRoot, null, -100f, 520f );
		Place( ui.levelXPBackdrop, ui.levelXPRoot, 0f, 0f );
		Place( ui.levelXPFill, ui.levelXPRoot, 0f, 0f );
		Place( ui.numTokensImage, null, 250f, 520f );
		Place( ui.numTokensImageShadow, ui.numTokensImage, 0f, 0f );
		Place( ui.numTokensTextNew, ui.numTokensImage, 40f, 0f );
		Place( ui.blissSlider, null, 0f, 330f );
		Place( ui.blissFill, ui.blissSlider, 0f, 0f );
		Place( ui.bonusTotalText, null, 0f, 150f );
		ui.tokensSprite = Blank( 64, 64 );

		// The bottom menu rises from below the screen with the three menu buttons.
		Place( ui.menuBottomPanelRoot, null, 0f, -500f );
		Place( ui.botPanelTweenStartPosition, null, 0f, -700f );
		Place( ui.menuTapsButton, ui.menuBottomPanelRoot, -200f, 0f );
		Place( ui.menuWWWButton, ui.menuBottomPanelRoot, 0f, 0f );
		Place( ui.menuSpecialButton, ui.menuBottomPanelRoot, 200f, 0f );
		Place( ui.menuHighlightOne, ui.menuBottomPanelRoot, -200f, 0f );
		Place( ui.menuHighlightTwo, ui.menuBottomPanelRoot, 0f, 0f );
		Place( ui.menuHighlightThree, ui.menuBottomPanelRoot, 200f, 0f );
		Place( ui.backdropBottom, ui.menuBottomPanelRoot, 0f, 0f );
		Place( ui.boostButtonNew, null, 250f, -380f );
		Place( ui.numBoostsTextNew, ui.boostButtonNew, 0f, 40f );
		Place( ui.boostsCountDown, null, 250f, -320f );
		Place( ui.tweenNewUpgradeTapsImage, null, 0f, 0f );
		Place( ui.tweenNewUpgradeAutosImage, null, 0f, 0f );

		// The upgrade panel slides up from below the screen over the play area.
		Place( ui.upgradePanelRoot, null, 0f, -50f );
		Place( ui.upgradePanelTweenStartPosition, null, 0f, -1200f );
		Place( ui.upgradeMainBackground, ui.upgradePanelRoot, 0f, 0f );
		Place( ui.upgradeTitleBackground, ui.upgradePanelRoot, 0f, 380f );
		Place( ui.upgradeTitleText, ui.upgradePanelRoot, 0f, 380f );
		Place( ui.scrollRect, ui.upgradePanelRoot, 0f, 0f );
		Place( ui.scrollContentArea, ui.scrollRect, 0f, 300f );
		// The scroll rect scrolls the content area, which holds upgradesMainParent and so every
		// upgrade panel.
		ui.scrollRect.content = ui.scrollContentArea;
		Place( ui.upgradesMainParent, ui.scrollContentArea, 0f, 0f );
		Place( ui.upgradesHiddenParent, null, 0f, 0f );
		// Deactivating this parent also hides canvasEmptyHidden, which is placed under it next.
		ui.upgradesHiddenParent.SetActive( false );
		Place( ui.canvasEmptyHidden, ui.upgradesHiddenParent.transform, 0f, 0f );
		Place( ui.upgradeClickOffMenuButton, null, 0f, 480f );
		Place( ui.levelXPParticleSystem, ui.upgradePanelRoot, 0f, 0f );
		Place( ui.levelUpXPParticleSystem, ui.upgradePanelRoot, 0f, 0f );
		ui.upgradeUnlockParticles = new ParticleSystem[3];
		for( int i = 0; i < ui.upgradeUnlockParticles.Length; i++ )
		{
			ui.upgradeUnlockParticles[i] = UIObject( "upgradeUnlockParticle " + i, ui.upgradePanelRoot.transform, Vector2.zero ).AddComponent<ParticleSystem>();
		}
		ui.upgradePanels = new UI_UpgradePanel[numUpgradePanels];
		for( int i = 0; i < numUpgradePanels; i++ )
		{
			// Each panel sits 170 units below the previous one, so panel 23 is at y = -3910 inside
			// the scroll content.
			ui.upgradePanels[i] = UpgradePanel( i, ui.upgradesMainParent.transform );
		}
		// Both fields refer to the same array, so the panels wired later are the ones built here.
		ui.upgradePanelHack = ui.upgradePanels;
		// Each menu's data takes its background colour and its menu button. The title backdrop is
		// the background colour blended 20% towards black.
		ui.upgradeDataTaps = UpgradeData( "TAPS", Color.blue, ui.menuTapsButton );
		ui.upgradeDataWentWells = UpgradeData( "DREAMS", new Color( 0.5f, 0.2f, 0.7f ), ui.menuWWWButton );
		ui.upgradeDataSpecials = UpgradeData( "SPECIALS", new Color( 0.9f, 0.5f, 0.1f ), ui.menuSpecialButton );

		// The cross-promotion link slides in from the right.
		Place( ui.gardavioLinkParent, null, 0f, 250f );
		Place( ui.gardavioLinkParentOffsetScreenPos, null, 500f, 250f );

		// The debug panel with its two buttons, its texts and the four test buttons.
		Place( ui.debugPanelImage, null, 0f, -250f );
		Place( ui.debugLeftButton, ui.debugPanelImage, -250f, 0f );
		Place( ui.debugRightButton, ui.debugPanelImage, 250f, 0f );
		Place( ui.debugText1, ui.debugPanelImage, 0f, 30f );
		Place( ui.debugText2, ui.debugPanelImage, 0f, -30f );
		string[] testButtons = { "DoTestPlusXP", "DoTestMinusXP", "DoTestBigMoney", "DoTestZeroMoney" };
		Action[] tests = { ui.DoTestPlusXP, ui.DoTestMinusXP, ui.DoTestBigMoney, ui.DoTestZeroMoney };
		for( int i = 0; i < testButtons.Length; i++ )
		{
			// The four test buttons sit 100 apart at x = -150, -50, 50 and 150, each wired under
			// its own method's name.
			GameObject go = UIObject( testButtons[i], ui.debugPanelImage.transform, new Vector2( -150f + 100f * i, -80f ) );
			go.AddComponent<Image>();
			scene.Wire( testButtons[i], go.AddComponent<Button>(), tests[i] );
		}

		ui.audioSoundWhenCantAfford = Clip( "cant afford" );
		ui.audioSoundDefaultWhenUpgraded = Clip( "upgraded" );
		ui.audioClosingUpgradeMenus = Clip( "menu closes" );
		ui.audioShowScoreSound = Clip( "score appears" );
		ui.audioShowPerSecSound = Clip( "per second appears" );
		ui.audioShowBonusTotalSound = Clip( "bonus total" );
		ui.audioShowTutorialTextSound = Clip( "tutorial text" );
		ui.levelUpTextColor = Color.yellow;
		return ui;
	}

	// The cross-promotion popups live on the link parent, which shows one at a time.
	private static GardavioAppPopup[] BuildLinkPopups( Transform linkParent )
	{
		string[] names = { "Snow Globe Games", "Cocoa Clicker", "Sled Racer" };
		// One weight per popup, in the same order as the names; together they sum to 1.
		float[] weights = { 0.5f, 0.3f, 0.2f };
		GardavioAppPopup[] popups = new GardavioAppPopup[names.Length];
		for( int i = 0; i < names.Length; i++ )
		{
			GameObject go = UIObject( names[i], linkParent, Vector2.zero );
			go.AddComponent<Image>().sprite = Blank( 200, 100 );
			UIObject( names[i] + " Text", go.transform, Vector2.zero ).AddComponent<Text>().text = "Try " + names[i] + "!";
			popups[i] = go.AddComponent<GardavioAppPopup>();
			// The popups share the 8 s maximum and the two sounds; the weight, name and link text
			// differ.
			popups[i].weightedChanceToAppear = weights[i];
			popups[i].maxDuration = 8f;
			popups[i].clinkLinkInfo = "market://details?id=com.example." + names[i].Replace( " ", string.Empty ).ToLowerInvariant();
			popups[i].audioWhenLinkAppears = Clip( "link appears" );
			popups[i].audioWhenTapped = Clip( "link tapped" );
		}
		return popups;
	}

	private static UI_UpgradePanel UpgradePanel( int index, Transform parent )
	{
		// Laid out in the same 170-unit steps as the panel list.
		GameObject go = UIObject( "UpgradePanel " + index, parent, new Vector2( 0f, -170f * index ) );
		UI_UpgradePanel panel = go.AddComponent<UI_UpgradePanel>();
		panel.indexOfPanel = index;
		panel.isNewButtonTitleFormat = true;
		panel.uiIcon = UIObject( "uiIcon " + index, go.transform, new Vector2( -220f, 0f ) ).AddComponent<Image>();
		panel.uiIconText = UIObject( "uiIconText " + index, panel.uiIcon.transform, Vector2.zero ).AddComponent<Text>();
		panel.uiTitleText = UIObject( "uiTitleText " + index, go.transform, new Vector2( 0f, 40f ) ).AddComponent<Text>();
		panel.uiDescText = UIObject( "uiDescText " + index, go.transform, new Vector2( 0f, -10f ) ).AddComponent<Text>();
		GameObject button = UIObject( "uiButton " + index, go.transform, new Vector2( 200f, 0f ) );
		panel.uiButtonImage = button.AddComponent<Image>();
		panel.uiButton = button.AddComponent<Button>();
		panel.uiButtonText = UIObject( "uiButtonText " + index, button.transform, Vector2.zero ).AddComponent<Text>();
		panel.uiBorderBar = UIObject( "uiBorderBar " + index, go.transform, new Vector2( 0f, -80f ) ).AddComponent<Image>();
		// The check mark sits at the same spot as the button.
		panel.uiCheckMark = UIObject( "uiCheckMark " + index, go.transform, new Vector2( 200f, 0f ) ).AddComponent<Image>();
		panel.uiTokenImage = UIObject( "uiTokenImage " + index, button.transform, new Vector2( -40f, 0f ) ).AddComponent<Image>();
		return panel;
	}

	private static ActiveUpgradeData UpgradeData( string title, Color background, Button menuButton )
	{
		ActiveUpgradeData data = new ActiveUpgradeData();
		data.titleString = title;
		data.colorBackground = background;
		data.colorBackgroundTitle = Color.Lerp( background, Color.black, 0.2f );
		data.colorTitle = Color.white;
		data.colorUpgradeButton = Color.cyan;
		data.colorUpgradeText = Color.black;
		data.colorFlashScoreTap = Color.green;
		data.upgradeButtonSprite = Blank( 120, 60 );
		// The clip name comes from the title, so "TAPS" gives "taps menu opens".
		data.audioOpeningMenu = Clip( title.ToLowerInvariant() + " menu opens" );
		data.menuButton = menuButton;
		// Starts as an empty list.
		data.upgradesActive = new List<Upgrade>();
		return data;
	}

	//--------------------------------------------------------------
	private static ParticleManager BuildParticles( Transform flatPlane )
	{
		GameObject go = Root( "ParticleManager" );
		ParticleManager pm = go.AddComponent<ParticleManager>();
		// The firework prototypes sit under the inactive prefabs root, so they never run on their
		// own. The level-up particle is instead placed under the manager itself.
		pm.fireworksPrefabs = new[] { Particle( "Firework Red", prefabs, 1.5f ).gameObject, Particle( "Firework Gold", prefabs, 1.5f ).gameObject, Particle( "Firework Green", prefabs, 1.5f ).gameObject };
		pm.fireworksWeightedChance = new[] { 1f, 2f, 1f };
		pm.pseudoRandomDelayBetween = new[] { 0.3f, 0.5f, 0.2f, 0.4f, 0.6f };
		pm.flatPlane = flatPlane;
		pm.levelUpParticle = Particle( "LevelUpParticle", go.transform, 1f ).gameObject;
		return pm;
	}

	private static FloatyTextManager BuildFloatyTexts( Transform canvas )
	{
		GameObject go = Root( "FloatyTextManager" );
		FloatyTextManager fm = go.AddComponent<FloatyTextManager>();
		fm.poolParentFloatyTexts = UIObject( "FloatyTexts", canvas, Vector2.zero ).transform;
		// The floaty text prototype lives under prefabs. Its copies go under the pool parent on
		// the UI canvas.
		GameObject prefab = UIObject( "FloatyText", prefabs, new Vector2( 0f, 150f ) );
		fm.prefabFloatyText = prefab.AddComponent<FloatyText>();
		fm.prefabFloatyText.myTextNew = prefab.AddComponent<Text>();
		fm.prefabFloatyText.displayNameBase = "FloatyText";
		// Four upgrade labels, each with combo and solo text and image children placed directly on
		// the canvas.
		fm.myUpgradeTexts = new FloatyUpgradeText[4];
		for( int i = 0; i < fm.myUpgradeTexts.Length; i++ )
		{
			GameObject label = UIObject( "FloatyUpgradeText " + i, canvas, Vector2.zero );
			FloatyUpgradeText text = label.AddComponent<FloatyUpgradeText>();
			text.displayNameBase = "FloatyUpgradeText " + i;
			text.myBaseTransform = label.transform as RectTransform;
			text.myComboTextControl = UIObject( "comboText " + i, label.transform, new Vector2( 30f, 0f ) ).AddComponent<Text>();
			text.myComboImage = UIObject( "comboImage " + i, label.transform, new Vector2( -30f, 0f ) ).AddComponent<Image>();
			text.mySoloImage = UIObject( "soloImage " + i, label.transform, Vector2.zero ).AddComponent<Image>();
			text.mySoloText = UIObject( "soloText " + i, label.transform, Vector2.zero ).AddComponent<Text>();
			fm.myUpgradeTexts[i] = text;
		}
		return fm;
	}

	private static TutorialManager BuildTutorial()
	{
		GameObject go = Root( "TutorialManager" );
		TutorialManager tm = go.AddComponent<TutorialManager>();
		// Creates one child per step, in GameData's order and named after the step. Only the
		// SHOW_HAPPY step gets an audio clip.
		foreach( TutorialStep step in GameData.TutorialSteps() )
		{
			TutorialAnimData data = Child( step.name, go.transform, Vector3.zero ).AddComponent<TutorialAnimData>();
			data.myType = step.type;
			data.displayText = step.text;
			data.totalDuration = step.duration;
			data.minLvlReq = step.minLevel;
			data.numTapsForComplete = step.tapsForComplete;
			if( step.type == TutorialAnimData.AnimType.SHOW_HAPPY )
			{
				data.audioClip = Clip( "happy appears" );
			}
		}
		return tm;
	}

	private static BallManager BuildBallGame()
	{
		GameObject go = Root( "BallManager" );
		BallManager bm = go.AddComponent<BallManager>();
		bm.levelData = GameData.BallLevels();
		bm.poolParentBalls = Child( "Balls", go.transform, Vector3.zero ).transform;
		Material ballMaterial = new Material( Shader.Find( "Ball" ) );
		// The ball and present prototypes share one material.
		bm.protoBall1 = Ball( "Ball", ballMaterial );
		bm.protoPresent1 = Ball( "Present", ballMaterial );
		bm.protoBallHighlights = new SpriteRenderer[3];
		for( int i = 0; i < bm.protoBallHighlights.Length; i++ )
		{
			bm.protoBallHighlights[i] = Sprite( "Ball Highlight " + i, prefabs, 100 );
		}
		// The single highlight field holds the first entry of the highlight array, not a separate
		// object.
		bm.protoBallHighlight = bm.protoBallHighlights[0];
		bm.protoPresentHighlight = Sprite( "Present Highlight", prefabs, 100 );
		// Four explosion effects, as active children of the ball manager.
		bm.explodeGlassEffects = new ExplodeGlass[4];
		for( int i = 0; i < bm.explodeGlassEffects.Length; i++ )
		{
			bm.explodeGlassEffects[i] = Child( "ExplodeGlass " + i, go.transform, Vector3.zero ).AddComponent<ExplodeGlass>();
		}
		bm.explodeRenderMaterial = new Material( Shader.Find( "ExplodeGlass" ) );
		bm.colorList = new[] { Color.green, Color.blue, Color.yellow, Color.white, Color.cyan };
		bm.menuBackgroundColor = new Color( 0.1f, 0.1f, 0.3f );
		bm.ballLevelStartXLoc = 0f;
		bm.ballLevelStartYLoc = 4f;
		// The snow sits under the ball manager, not prefabs, and is set to loop. The hit, bomb and
		// wrong-object particles below are prototypes.
		bm.mainParticleSystem = Particle( "Snow", go.transform, 1f );
		bm.mainParticleSystem.loop = true;
		bm.hitParticle = Particle( "HitParticle", prefabs, 0.5f ).gameObject;
		bm.particleBomb = Particle( "BombParticle", prefabs, 1f ).gameObject;
		bm.particleBrokeWrongObject = Particle( "WrongObjectParticle", prefabs, 1f ).gameObject;
		bm.audioGoodBallTapped1 = Clip( "good ball" );
		bm.audioGlassShatter = new[] { Clip( "glass shatters 1" ), Clip( "glass shatters 2" ) };
		bm.audioSpawningSounds = new[] { Clip( "ball appears 1" ), Clip( "ball appears 2" ) };
		bm.audioBoxHits = new[] { Clip( "present hit 1" ), Clip( "present hit 2" ) };
		bm.audioLevelFirstSPawn = Clip( "start ball appears" );
		bm.audioEndedGame = Clip( "game over" );
		bm.audioExplosion = Clip( "explosion" );
		bm.audioHitWrongObject = Clip( "wrong ball" );
		bm.audioMainMenuMusic = Clip( "menu music", 60f );
		bm.audioGameMusic = new[] { Clip( "game music 1", 90f ), Clip( "game music 2", 90f ) };
		return bm;
	}

	private static BallObject Ball( string name, Material material )
	{
		// A 160-pixel blank sprite with a 0.8 circle collider and a Rigidbody2D. The tag is the
		// one scripts use to recognise balls.
		SpriteRenderer sprite = Sprite( name, prefabs, 160 );
		sprite.material = material;
		GameObject go = sprite.gameObject;
		go.tag = MeUtils.TAG_XMAS_BALL;
		go.AddComponent<CircleCollider2D>().radius = 0.8f;
		go.AddComponent<Rigidbody2D>();
		BallObject ball = go.AddComponent<BallObject>();
		ball.displayNameBase = name;
		ball.mySprite = sprite;
		return ball;
	}

	private static ThePlayer BuildHappy()
	{
		GameObject go = Root( "Happy" );
		// Tagged as the player, with a 1.5 collider and a Bounce tween event.
		go.tag = MeUtils.TAG_PLAYER;
		go.AddComponent<SpriteRenderer>().sprite = Blank( 300, 300 );
		go.AddComponent<CircleCollider2D>().radius = 1.5f;
		go.AddComponent<iTweenEvent>().tweenName = "Bounce";
		return go.AddComponent<ThePlayer>();
	}

	private static TheSpawner BuildSpawner()
	{
		GameObject go = Root( "Spawner" );
		TheSpawner spawner = go.AddComponent<TheSpawner>();
		spawner.poolParentCircles = Child( "Circles", go.transform, Vector3.zero ).transform;
		spawner.poolParentTokens = Child( "Tokens", go.transform, Vector3.zero ).transform;
		// The circle prototype has a Rigidbody2D but no collider.
		SpriteRenderer circle = Sprite( "Circle", prefabs, 50 );
		circle.gameObject.AddComponent<Rigidbody2D>();
		spawner.protoCircle = circle.gameObject.AddComponent<ObjCircle>();
		spawner.protoCircle.displayNameBase = "Circle";
		// Tokens use the shared tappable prototype with a 0.6 radius and useDeathLine on.
		spawner.protoToken = Tappable( "Token", MeUtils.TAG_TOKEN, 0.6f );
		spawner.protoToken.useDeathLine = true;
		spawner.audioWhenTokenSpawns = Clip( "token appears" );
		spawner.audioWhenTokenTapped = Clip( "token caught" );
		return spawner;
	}

	private static ObjTappable Tappable( string name, string tag, float radius )
	{
		// The shared builder for tokens and minigame popups. It sets the tag, a circle collider of
		// the given radius and a Rigidbody2D on a 100-pixel sprite under prefabs.
		SpriteRenderer sprite = Sprite( name, prefabs, 100 );
		GameObject go = sprite.gameObject;
		go.tag = tag;
		go.AddComponent<CircleCollider2D>().radius = radius;
		go.AddComponent<Rigidbody2D>();
		ObjTappable tappable = go.AddComponent<ObjTappable>();
		tappable.displayNameBase = name;
		return tappable;
	}

	private static void BuildMinigame( Transform parent )
	{
		GameObject go = Child( "Minigames", parent, Vector3.zero );
		MiniPopups mini = go.AddComponent<MiniPopups>();
		mini.poolParentTappables = Child( "Popups", go.transform, Vector3.zero ).transform;
		mini.protoTappable = Tappable( "Popup", MeUtils.TAG_MINIGAME, 0.7f );
		// Popups have their gravity scale set to 0 while active.
		mini.protoTappable.gravityScaleWhenActive = 0f;
		mini.audioWhenMiniGameStarts = Clip( "opportunity starts" );
		mini.audioWhenMiniGameEnds = Clip( "opportunity ends" );
		mini.audioWhenPopupSpawns = Clip( "popup appears" );
		mini.audioWhenTapped = Clip( "popup tapped" );
	}

	private static SkinInfo Skin( string name, SkinInfo.SkinType type )
	{
		// Each skin is its own root, so it is switched on with the rest at the end of Build.
		SkinInfo skin = Root( name ).AddComponent<SkinInfo>();
		skin.myType = type;
		return skin;
	}

	//--------------------------------------------------------------
	private static void WireButtons( GameScene scene )
	{
		GameManager gm = scene.gm;
		UI_2D ui = scene.ui;
		scene.Wire( "ballStartBtn", ui.ballStartBtn, gm.BallStartGame );
		scene.Wire( "ballMoreBtn", ui.ballMoreBtn, gm.DoMoreButton );
		scene.Wire( "ballRateBtn", ui.ballRateBtn, gm.DoRateButton );
		scene.Wire( "boostButtonNew", ui.boostButtonNew, ui.DoBoostButtonPressed );
		scene.Wire( "menuTapsButton", ui.menuTapsButton, ui.DoUpgradeMenu1 );
		scene.Wire( "menuWWWButton", ui.menuWWWButton, ui.DoUpgradeMenuWentWells );
		scene.Wire( "menuSpecialButton", ui.menuSpecialButton, ui.DoUpgradeMenuSpecials );
		scene.Wire( "upgradeClickOffMenuButton", ui.upgradeClickOffMenuButton, ui.DoHideAllMenus );
		// The link parent gets a Button added here, because the UI loop only created it as a plain
		// object.
		scene.Wire( "gardavioLinkParent", ui.gardavioLinkParent.gameObject.AddComponent<Button>(), gm.DoHandleLinkPopupPressed );
		scene.Wire( "debugLeftButton", ui.debugLeftButton, ui.DebugLeftButton );
		scene.Wire( "debugRightButton", ui.debugRightButton, ui.DebugRightButton );
		for( int i = 0; i < ui.upgradePanelHack.Length; i++ )
		{
			// Copies the loop variable. Without the copy, every lambda would share one i and run
			// with 24 after the loop, which is past the last panel.
			int index = i;
			scene.Wire( "upgrade " + i, ui.upgradePanelHack[i].uiButton, () => ui.UpgradeBtnPressedHack( index ) );
		}
	}

	//--------------------------------------------------------------
	// Top-level objects are built inactive and switched on together at the end, so every field is
	// set before Awake runs.
	private static GameObject Root( string name, params Type[] components )
	{
		// Built inactive and recorded, so that Build can switch every root on at the end.
		GameObject go = new GameObject( name, components );
		go.SetActive( false );
		roots.Add( go );
		return go;
	}

	private static GameObject Child( string name, Transform parent, Vector3 localPosition )
	{
		GameObject go = new GameObject( name );
		// SetParent keeps the world position, so the local position is set afterwards.
		go.transform.SetParent( parent );
		go.transform.localPosition = localPosition;
		return go;
	}

	private static GameObject UIObject( string name, Transform parent, Vector2 anchoredPosition )
	{
		GameObject go = new GameObject( name, typeof( RectTransform ) );
		go.transform.SetParent( parent );
		// Scale is reset to one after parenting, so the object takes its parent's scale.
		go.transform.localScale = Vector3.one;
		( go.transform as RectTransform ).anchoredPosition = anchoredPosition;
		return go;
	}

	// Moves a UI element under its parent (the UI root when null) to an anchored position.
	private static void Place( Component element, Component parent, float x, float y )
	{
		Transform t = element.transform;
		if( parent != null )
		{
			t.SetParent( parent.transform );
		}
		// Like UIObject, resets the scale after any reparenting. The element must already have a
		// RectTransform, or the cast gives null and the next line throws.
		t.localScale = Vector3.one;
		( t as RectTransform ).anchoredPosition = new Vector2( x, y );
	}

	private static void Place( GameObject element, Component parent, float x, float y )
	{
		// Passes the GameObject's transform to the Component overload.
		Place( element.transform, parent, x, y );
	}

	private static SpriteRenderer Sprite( string name, Transform parent, int pixels )
	{
		SpriteRenderer sprite = Child( name, parent, Vector3.zero ).AddComponent<SpriteRenderer>();
		// A square blank sprite of the given pixel size.
		sprite.sprite = Blank( pixels, pixels );
		return sprite;
	}

	private static ParticleSystem Particle( string name, Transform parent, float duration )
	{
		ParticleSystem particles = Child( name, parent, Vector3.zero ).AddComponent<ParticleSystem>();
		particles.duration = duration;
		return particles;
	}

	// Placeholder art: a blank sprite of a size.
	public static Sprite Blank( int width, int height )
	{
		// The rectangle covers the whole blank texture, and the pivot sits at its centre.
		return UnityEngine.Sprite.Create( new Texture2D( width, height ), new Rect( 0f, 0f, width, height ), new Vector2( 0.5f, 0.5f ) );
	}

	// Placeholder sound: a silent clip with a name.
	public static AudioClip Clip( string name, float length = 0.5f )
	{
		// Sounds default to half a second; music tracks pass their own length.
		return new AudioClip( name, length );
	}
}
