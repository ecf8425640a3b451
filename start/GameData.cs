// The game's data for the scene the start program builds: ball levels and tutorial steps.
using UnityEngine;

public struct TutorialStep
{
	public string name;
	public TutorialAnimData.AnimType type;
	public string text;
	public float duration;
	public int minLevel;
	public int tapsForComplete;
}

public static class GameData
{
	// Ten levels of rising difficulty: shorter lives, faster spawns, more reds and presents. The
	// last level never ends, so the game always ends by a mistake.
	public static BallLevelData[] BallLevels()
	{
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
}
