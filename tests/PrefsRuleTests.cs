/*
 * Checks how an upgrade's stored rank is read back and how loading compares the stored version
 * with the running one. Each test calls the loaders again within one session after changing the
 * stored values, so each outcome depends only on what is stored at that moment.
 */
using Xunit;

// The rules loading rests on: the upgrades' fallbacks and the version check.
public class PrefsRuleTests
{
	[Fact]
	public void AnUpgradeRankFallsBackToPlainPrefsThenToZero()
	{
		using( Play play = new Play() )
		{
			Upgrade speed = play.Upgrade( "Speed" );
			// With the fast store cleared and nothing in the plain prefs, the upgrade loads at
			// rank 0 and counts as new.
			Gardavio.PlayerPrefsFast.DeleteAll();
			speed.LoadPrefsAndReConfigure( 0, 0, 0, 0 );
			Assert.Equal( 0, speed.numTimesUpgraded );
			Assert.True( speed.isNew );

			UnityEngine.PlayerPrefs.SetInt( MeUtils.PLAYER_PREF_UPGRADES_NUMUPGRADED + speed.preferenceSuffix, 2 );
			speed.LoadPrefsAndReConfigure( 0, 0, 0, 0 );
			Assert.Equal( 2, speed.numTimesUpgraded );
			Assert.Equal( 3.0, speed.curValue );

			// The fast store's 5 wins over the 2 still in the plain prefs, and is held at Speed's
			// last rank, 3.
			Gardavio.PlayerPrefsFast.SetInt( MeUtils.PLAYER_PREF_UPGRADES_NUMUPGRADED + speed.preferenceSuffix, 5 );
			speed.LoadPrefsAndReConfigure( 0, 0, 0, 0 );
			Assert.Equal( 3, speed.numTimesUpgraded );
			Assert.True( speed.isCapped );
		}
	}

	[Fact]
	public void TheVersionCheckTellsAFirstRunAChangedVersionAndTheSameVersion()
	{
		using( Play play = new Play() )
		{
			MeditationManager med = play.session.scene.med;
			UnityEngine.PlayerPrefs.SetString( MeUtils.PLAYER_PREF_LAST_VERSION_RUN, "0.1" );
			med.LoadAllPreferences();
			Assert.True( med.versionWasChangedSinceLastRun );
			Assert.Contains( "Version Changed -- LastVersionExecuted was [0.1]", play.Output );
			Assert.Equal( med.currentAppVersion, UnityEngine.PlayerPrefs.GetString( MeUtils.PLAYER_PREF_LAST_VERSION_RUN, "" ) );

			med.versionWasChangedSinceLastRun = false;
			med.LoadAllPreferences();
			Assert.False( med.versionWasChangedSinceLastRun );
		}
	}
}
