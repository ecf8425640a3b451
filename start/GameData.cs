// The game's data for the scene the start program builds: ball levels, tutorial steps, the
// experience per level and the upgrades.
using System;
using UnityEngine;

/// <summary>
/// One tutorial step as plain data. SceneBuilder.BuildTutorial copies each field onto a
/// TutorialAnimData child, so a field added here has no effect until it is copied there too.
/// </summary>
public struct TutorialStep
{
	public string name;
	public TutorialAnimData.AnimType type;
	/// <summary>
	/// Left null on the SHOW_HAPPY step, which sets no text.
	/// </summary>
	public string text;
	public float duration;
	public int minLevel;
	/// <summary>
	/// The steps use -1 here, except Keep Tapping, which uses 20.
	/// </summary>
	public int tapsForComplete;
}

public static class GameData
{
	// Ten levels of rising difficulty: shorter lives, faster spawns, more reds and presents. The
	// last level never ends, so the game always ends by a mistake.
	public static BallLevelData[] BallLevels()
	{
		// Each row gives BallLevel's arguments in order: lifetime, spawnMin, spawnMax, smashes,
		// colours, percentRed, present chance, present at start, presents allowed, background.
		// Traced for the first row: balls live 3 s, spawn times run from 0.9 to 1.3, five smashes
		// end the level, two colours are used, half of the balls are red, and the present chance
		// is 0. The second row differs only in shorter times, one more smash and its background.
		return new[]
		{
			BallLevel( 3.0f, 0.9f, 1.3f, 5, 2, 0.5f, 0f, false, false, new Color( 0.2f, 0.3f, 0.6f ) ),
			BallLevel( 2.6f, 0.8f, 1.2f, 6, 2, 0.5f, 0f, false, false, new Color( 0.2f, 0.5f, 0.4f ) ),
			BallLevel( 2.4f, 0.7f, 1.1f, 6, 3, 0.5f, 0.2f, true, true, new Color( 0.5f, 0.2f, 0.5f ) ),
			BallLevel( 2.2f, 0.6f, 1.0f, 8, 3, 0.55f, 0.2f, false, true, new Color( 0.6f, 0.4f, 0.1f ) ),
			BallLevel( 2.0f, 0.5f, 0.9f, 8, 4, 0.55f, 0.25f, true, true, new Color( 0.1f, 0.4f, 0.2f ) ),
			BallLevel( 1.8f, 0.5f, 0.8f, 10, 4, 0.6f, 0.25f, false, true, new Color( 0.3f, 0.1f, 0.1f ) ),
			BallLevel( 1.7f, 0.4f, 0.7f, 10, 5, 0.6f, 0.3f, false, true, new Color( 0.1f, 0.1f, 0.4f ) ),
			BallLevel( 1.6f, 0.4f, 0.7f, 12, 5, 0.6f, 0.3f, true, true, new Color( 0.4f, 0.1f, 0.3f ) ),
			BallLevel( 1.5f, 0.3f, 0.6f, 12, 5, 0.65f, 0.3f, false, true, new Color( 0.2f, 0.2f, 0.2f ) ),
			BallLevel( 1.4f, 0.3f, 0.5f, 100000, 5, 0.65f, 0.35f, false, true, new Color( 0.05f, 0.05f, 0.05f ) ),
		};
	}

	/// <summary>
	/// Only the arguments vary by level. Every level gets the same 0.5 warmup delay, 3 spawns from
	/// presents, 1 s end delay, red with a yellow blink, and 1 point per object.
	/// </summary>
	private static BallLevelData BallLevel( float lifetime, float spawnMin, float spawnMax, int smashes, int colors,
		float percentRed, float chanceForPresents, bool presentAtStart, bool allowPresents, Color background )
	{
		BallLevelData level = new BallLevelData();
		level.ballLifetime = lifetime;
		level.timeWarmupDelay = 0.5f;
		level.spawnTimeMin = spawnMin;
		level.spawnTimeMax = spawnMax;
		level.numSmashesToEndLevel = smashes;
		level.maxNumSpawnsFromPresents = 3;
		level.endOfLevelDelay = 1f;
		level.numColors = colors;
		level.redColor = Color.red;
		level.redBlinkColor = Color.yellow;
		level.backgroundColor = background;
		level.percentRed = percentRed;
		level.chanceForPresents = chanceForPresents;
		level.scorePerObj = 1;
		level.isShowPresentAtLevelStart = presentAtStart;
		level.allowPresents = allowPresents;
		return level;
	}

	// Steps run in order; the level-1 SHOW_HAPPY step brings Happy out.
	public static TutorialStep[] TutorialSteps()
	{
		return new[]
		{
			new TutorialStep { name = "Show Happy", type = TutorialAnimData.AnimType.SHOW_HAPPY, duration = 2f, minLevel = 1, tapsForComplete = -1 },
			new TutorialStep { name = "Tap Happy", type = TutorialAnimData.AnimType.TEXT, text = "Tap Happy!", duration = 4f, minLevel = 1, tapsForComplete = -1 },
			new TutorialStep { name = "Keep Tapping", type = TutorialAnimData.AnimType.REMINDER_WAITING_FOR_TAPS, text = "Keep tapping\nfor upgrades!", duration = 6f, minLevel = 1, tapsForComplete = 20 },
			new TutorialStep { name = "Level 2", type = TutorialAnimData.AnimType.TEXT, text = "Level 2!\nNew upgrades!", duration = 4f, minLevel = 2, tapsForComplete = -1 },
		};
	}

	// The win sequence: one step of each type, ending with Happy back and the karma reset offered.
	public static WinAnimData[] WinSteps( Upgrade iconSource )
	{
		// The array order is the order of the sequence. Only the TEXT_PLUS_ICONS step receives
		// iconSource; the other steps get WinStep's null default.
		return new[]
		{
			WinStep( WinAnimData.WinAnimType.INITIAL_CHANGE, 2f, string.Empty ),
			WinStep( WinAnimData.WinAnimType.TEXT, 2.5f, "You did it!" ),
			WinStep( WinAnimData.WinAnimType.TIME_DELAY, 1f, string.Empty ),
			WinStep( WinAnimData.WinAnimType.TEXT_PLUS_ICONS, 4f, string.Empty, iconSource ),
			WinStep( WinAnimData.WinAnimType.GIFT_COINS, 2.5f, "Tokens!" ),
			WinStep( WinAnimData.WinAnimType.UNLOCK_KARMA, 2.5f, "Play again for a KARMA bonus!" ),
			WinStep( WinAnimData.WinAnimType.END_CHANGE, 2f, string.Empty ),
		};
	}

	private static WinAnimData WinStep( WinAnimData.WinAnimType type, float duration, string text, Upgrade iconSource = null )
	{
		WinAnimData step = new WinAnimData();
		step.myUpgradeData = iconSource;
		step.myType = type;
		step.duration = duration;
		step.displayText = text;
		// The same spawnRateMultiplier of 0.5 is set on every win step.
		step.spawnRateMultiplier = 0.5f;
		return step;
	}

	// The experience each level takes, rising to level 60.
	public static float[] ExpPerLevel()
	{
		// Fifty-nine entries, each 10 more than the one before: exp[0] = 20, exp[1] = 30, and so
		// on up to exp[58] = 20 + 580 = 600.
		float[] exp = new float[59];
		for( int i = 0; i < exp.Length; i++ )
		{
			exp[i] = 20f + 10f * i;
		}
		return exp;
	}

	// One upgrade of each type the GameManager names, plus three autos, under their menus; returns
	// the TAP upgrade.
	public static Upgrade AddUpgrades( Transform parent, Func<Sprite> icon )
	{
		// Two short locals for the menu arguments. The three autos go to the AUTO menu through
		// Auto instead.
		Upgrade.MenuType taps = Upgrade.MenuType.TAPS, specials = Upgrade.MenuType.SPECIAL;

		// Add's arguments after the menu are: level prerequisite, values, costs and max ranks. TAP
		// has 10 values and 20 costs but 69 ranks, so ranks beyond the arrays depend on the fields
		// set below. Grow( 100, 1.6, 20 ) starts 100, 160, 256, 410, 655.
		Upgrade tap = Add( parent, icon, "Tap", Upgrade.UpgradeType.TAP, taps, 1, new double[] { 1, 2, 3, 5, 8, 12, 17, 23, 30, 40 }, Grow( 100, 1.6, 20 ), 69 );
		// These assignments replace the defaults Add has just set, so they have to come after the
		// call to Add.
		tap.levelPreReqPerRank = new[] { 1, 1, 2, 3 };
		tap.tapsToUnlock = 5;
		tap.valuePercentIncreasePerRankPastValues = 10;
		tap.howValueIncreases = Upgrade.HowValueIncreasesPastArray.MAIN_TAP_UPGRADE;
		// Grow( 300, 2.2, 6 ) gives 300, 660, 1452, 3194, 7028, 15461.
		Add( parent, icon, "Tap Multiplier", Upgrade.UpgradeType.TAP_PLUS_PERCENT, taps, 2, new double[] { 0, 0.25, 0.5, 0.75, 1, 1.5, 2 }, Grow( 300, 2.2, 6 ), 6 );
		Add( parent, icon, "Speed", Upgrade.UpgradeType.MAX_SPEED_MULTIPLIER, taps, 2, new double[] { 1, 2, 3, 4 }, new double[] { 400, 3000, 20000 }, 3 );
		Add( parent, icon, "Tap Area", Upgrade.UpgradeType.TAP_BIGGER_TAP_AREA, taps, 3, new double[] { 0, 0.1, 0.2, 0.3 }, Grow( 1000, 3, 3 ), 3 );
		Add( parent, icon, "Speed Doubler", Upgrade.UpgradeType.SPEED_MULTIPLIER_DOUBLER, taps, 12, new double[] { 4, 8 }, new double[] { 100000 }, 1 );
		Upgrade bliss = Add( parent, icon, "Bliss", Upgrade.UpgradeType.BLISS_FREQ, taps, 3, new double[] { 400, 300, 220, 160 }, Grow( 1500, 3, 3 ), 3 );
		bliss.displayDescFirstString = "Unlock BLISS: tap fast for a frenzy!";
		bliss.displayDescBase = "BLISS comes more often";
		Add( parent, icon, "Bliss Duration", Upgrade.UpgradeType.BLISS_DURATION, taps, 4, new double[] { 8, 10, 12, 15 }, Grow( 2500, 3, 3 ), 3 );
		Add( parent, icon, "Bliss Multiplier", Upgrade.UpgradeType.BLISS_MULTIPLIER, taps, 4, new double[] { 5, 7, 10, 15 }, Grow( 2500, 3, 3 ), 3 );
		Upgrade mini = Add( parent, icon, "Opportunity", Upgrade.UpgradeType.MINIGAME_FREQ, taps, 5, new double[] { 200, 150, 120, 90 }, Grow( 4000, 3, 3 ), 3 );
		mini.displayDescFirstString = "Unlock OPPORTUNITY: a bonus round after some blisses!";
		mini.displayDescBase = "OPPORTUNITY comes more often";
		Add( parent, icon, "Opportunity Duration", Upgrade.UpgradeType.MINIGAME_PLUS_DURATION, taps, 6, new double[] { 10, 12, 15, 20 }, Grow( 6000, 3, 3 ), 3 );
		Add( parent, icon, "Opportunity Multiplier", Upgrade.UpgradeType.MINIGAME_MULTIPLIER, taps, 6, new double[] { 1, 1.5, 2, 3 }, Grow( 6000, 3, 3 ), 3 );
		// Assigning to the returned Upgrade overrides Add's default description, which is the name
		// followed by "!".
		Add( parent, icon, "Opportunity Anytime", Upgrade.UpgradeType.MINIGAME_ALLOW_ANYTIME, taps, 8, new double[] { 0, 1 }, new double[] { 20000 }, 1 ).displayDescBase = "OPPORTUNITY comes without BLISS";

		// Auto's last three arguments are level prerequisite, base amount per second and first
		// cost.
		Auto( parent, icon, "Auto 1 Elves", Upgrade.UpgradeType.WWW_AUTO_1, 2, 1, 500 );
		Auto( parent, icon, "Auto 2 Reindeer", Upgrade.UpgradeType.WWW_AUTO_2, 4, 8, 4000 );
		Auto( parent, icon, "Auto 3 Sleigh", Upgrade.UpgradeType.WWW_AUTO_3, 6, 50, 30000 );

		Add( parent, icon, "Auto Multiplier", Upgrade.UpgradeType.AUTO_MULTIPLIER, specials, 10, new double[] { 1, 2, 3, 4, 5 }, Grow( 50000, 4, 4 ), 4 );
		Add( parent, icon, "Tokens From Taps", Upgrade.UpgradeType.TOKENS_FROM_TAPS_1, specials, 3, new double[] { 0, 1 }, new double[] { 3000 }, 1 ).displayDescBase = "Taps now and then release a token";
		// Consumable receives the Upgrade after Add has returned it, so its overrides land on top
		// of Add's defaults.
		Consumable( Add( parent, icon, "Fireworks", Upgrade.UpgradeType.SPECIAL_BOOSTS_1, specials, 3, new double[] { 1 }, new double[] { 2000 }, 9999 ) );
		Consumable( Add( parent, icon, "Fireworks x3", Upgrade.UpgradeType.SPECIAL_BOOSTS_3_PACK, specials, 5, new double[] { 3 }, new double[] { 5000 }, 9999 ) );
		Consumable( Add( parent, icon, "Fireworks x9", Upgrade.UpgradeType.SPECIAL_BOOSTS_9_PACK, specials, 8, new double[] { 9 }, new double[] { 12000 }, 9999 ) );
		// NO_COST replaces Add's NORMAL cost type. The cost array still holds one 0.
		Add( parent, icon, "Free Fireworks", Upgrade.UpgradeType.SPECIAL_FREE_BOOSTS, specials, 4, new double[] { 2 }, new double[] { 0 }, 1 ).myCostType = Upgrade.CostType.NO_COST;
		Add( parent, icon, "Fireworks Multiplier 1", Upgrade.UpgradeType.SPECIAL_BOOSTS_EXTRAMULT_1, specials, 5, new double[] { 2, 3 }, new double[] { 8000 }, 1 );
		Add( parent, icon, "Fireworks Multiplier 2", Upgrade.UpgradeType.SPECIAL_BOOSTS_EXTRAMULT_2, specials, 9, new double[] { 2, 4 }, new double[] { 40000 }, 1 );
		Add( parent, icon, "Fireworks Multiplier 3", Upgrade.UpgradeType.SPECIAL_BOOSTS_EXTRAMULT_3, specials, 14, new double[] { 2, 5 }, new double[] { 200000 }, 1 );
		Add( parent, icon, "Fireworks Time 1", Upgrade.UpgradeType.SPECIAL_BOOSTS_EXTRATIME_1, specials, 5, new double[] { 120, 150 }, new double[] { 8000 }, 1 );
		Add( parent, icon, "Fireworks Time 2", Upgrade.UpgradeType.SPECIAL_BOOSTS_EXTRATIME_2, specials, 9, new double[] { 120, 180 }, new double[] { 40000 }, 1 );
		Add( parent, icon, "Fireworks Time 3", Upgrade.UpgradeType.SPECIAL_BOOSTS_EXTRATIME_3, specials, 14, new double[] { 120, 240 }, new double[] { 200000 }, 1 );
		Upgrade doubler = Consumable( Add( parent, icon, "Double", Upgrade.UpgradeType.SPECIAL_DOUBLE_INSTANT, specials, 5, new double[] { 0 }, new double[] { 0 }, 9999 ) );
		// The Double upgrade's cost is tied to TAP rank 5 with a share of 2; Infusion below uses
		// TAP rank 6 and a share of 1.5.
		TapCost( doubler, 5, 2f );
		Upgrade infusion = Consumable( Add( parent, icon, "Infusion", Upgrade.UpgradeType.SPECIAL_HAPPY_INFUSION, specials, 6, new double[] { 0 }, new double[] { 0 }, 9999 ) );
		TapCost( infusion, 6, 1.5f );
		Add( parent, icon, "Review", Upgrade.UpgradeType.SPECIAL_REVIEW_BUTTON, specials, 2, new double[] { 0 }, new double[] { 0 }, 1 ).myCostType = Upgrade.CostType.NO_COST;
		Add( parent, icon, "Win The Game", Upgrade.UpgradeType.SPECIAL_WIN_THE_GAME, specials, 60, new double[] { 0 }, new double[] { 1000000 }, 1 ).displayDescBase = "Make everyone HAPPY!";
		Upgrade reset = Consumable( Add( parent, icon, "Play Again", Upgrade.UpgradeType.SPECIAL_RESET_ALL, specials, 60, new double[] { 0 }, new double[] { 0 }, 9999 ) );
		reset.myCostType = Upgrade.CostType.NO_COST;
		// The three token packs use the IAP cost type, with 0 in their cost arrays.
		Add( parent, icon, "Tokens 100", Upgrade.UpgradeType.SPECIAL_PURCHASE_TOKENS1, specials, 3, new double[] { 100 }, new double[] { 0 }, 9999 ).myCostType = Upgrade.CostType.IAP;
		Add( parent, icon, "Tokens 550", Upgrade.UpgradeType.SPECIAL_PURCHASE_TOKENS2, specials, 3, new double[] { 550 }, new double[] { 0 }, 9999 ).myCostType = Upgrade.CostType.IAP;
		Add( parent, icon, "Tokens 1200", Upgrade.UpgradeType.SPECIAL_PURCHASE_TOKENS3, specials, 3, new double[] { 1200 }, new double[] { 0 }, 9999 ).myCostType = Upgrade.CostType.IAP;
		// The TAP upgrade is returned so that SceneBuilder can pass it to WinSteps as the icon
		// source.
		return tap;
	}

	/// <summary>
	/// Builds one GameObject under parent, adds an Upgrade to it and sets every default; callers
	/// then override fields on the returned Upgrade. preferenceSuffix comes from the enum number,
	/// so it is unique for each upgrade only while each type is added once, as AddUpgrades does.
	/// </summary>
	private static Upgrade Add( Transform parent, Func<Sprite> icon, string name, Upgrade.UpgradeType type, Upgrade.MenuType menu, int level, double[] values, double[] costs, int maxRanks )
	{
		GameObject go = new GameObject( name );
		go.transform.SetParent( parent );
		Upgrade upgrade = go.AddComponent<Upgrade>();
		upgrade.preferenceSuffix = "_" + (int)type;
		upgrade.displayNameBase = name;
		upgrade.displayDescBase = name + "!";
		upgrade.myType = type;
		upgrade.myMenuType = menu;
		upgrade.myCostType = Upgrade.CostType.NORMAL;
		// icon is invoked once per upgrade. With SceneBuilder's delegate, each upgrade gets a new
		// blank 96x96 sprite.
		upgrade.iconSprite = icon();
		upgrade.values = values;
		upgrade.howValueIncreases = Upgrade.HowValueIncreasesPastArray.STRAIGHT_ADDITION;
		upgrade.upgradeCosts = costs;
		upgrade.costPercentIncreasePerRankPastCosts = 1.5;
		// Both arrays start empty. TapCost replaces them with one-element arrays.
		upgrade.costTapReferenceRank = new int[0];
		upgrade.costPercentOfTapCost = new float[0];
		upgrade.maxTimesUpgradable = maxRanks;
		// A one-element prerequisite array; TAP replaces it with four entries.
		upgrade.levelPreReqPerRank = new[] { level };
		upgrade.levelToAddPerAdditionalRank = 1f;
		upgrade.tapsToUnlock = 0;
		upgrade.expPerUpgradeRank = 10f;
		return upgrade;
	}

	private static void Auto( Transform parent, Func<Sprite> icon, string name, Upgrade.UpgradeType type, int level, double perSecond, double firstCost )
	{
		// Autos take their rate from baseAutoValue, with values fixed at { 0 }. Costs grow 1.15
		// times per rank: Auto 1 costs 500, 575, 661, and so on for 10 entries, with 100 ranks
		// allowed.
		Upgrade upgrade = Add( parent, icon, name, type, Upgrade.MenuType.AUTO, level, new double[] { 0 }, Grow( firstCost, 1.15, 10 ), 100 );
		upgrade.baseAutoValue = perSecond;
		upgrade.levelToAddPerAdditionalRank = 0.2f;
		// Drops the first seven characters, so "Auto 1 Elves" becomes "Elves". A name shorter than
		// seven characters throws ArgumentOutOfRangeException.
		upgrade.displayDescBase = name.Substring( 7 );
	}

	// Bought again and again: the same value, cost and level each time.
	private static Upgrade Consumable( Upgrade upgrade )
	{
		// Overrides Add's 1.5 cost increase, 1 level per rank and 10 experience per rank.
		upgrade.isConsumableBehavior = true;
		upgrade.costPercentIncreasePerRankPastCosts = 1.0;
		upgrade.levelToAddPerAdditionalRank = 0f;
		upgrade.expPerUpgradeRank = 5f;
		return upgrade;
	}

	// The cost is a share of the TAP upgrade's cost at a rank.
	private static void TapCost( Upgrade upgrade, int tapRank, float share )
	{
		// howValueIncreases is the field set to PECENT_OF_TAPMAIN. The two one-element arrays are
		// read together: the rank in one goes with the share in the other.
		upgrade.howValueIncreases = Upgrade.HowValueIncreasesPastArray.PECENT_OF_TAPMAIN;
		upgrade.costTapReferenceRank = new[] { tapRank };
		upgrade.costPercentOfTapCost = new[] { share };
	}

	/// <summary>
	/// Rounds first times growth to the power i with Math.Round, which sends .5 to the even
	/// integer. Grow( 1500, 3, 3 ) gives 1500, 4500, 13500, and a count of 0 gives an empty array.
	/// </summary>
	private static double[] Grow( double first, double growth, int count )
	{
		double[] costs = new double[count];
		for( int i = 0; i < count; i++ )
		{
			costs[i] = Math.Round( first * Math.Pow( growth, i ) );
		}
		return costs;
	}
}
