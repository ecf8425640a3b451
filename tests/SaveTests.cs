/*
 * Runs a session, changes its state and lets a save happen, then starts a second session on the
 * same data folder and checks that this state was read back.
 */
using UnityEngine;
using Xunit;

// The game is saved and comes back at the next start.
public class SaveTests
{
	[Fact]
	public void TheGameSavedEveryFiveSecondsComesBackAtTheNextStart()
	{
		string dataDir;
		double score;
		using( Play play = new Play() )
		{
			dataDir = play.dataDir;
			play.Do( "wait 5" );
			for( int i = 0; i < 8; i++ )
			{
				play.Do( "tap 0 0" );
			}
			play.Do( "press DoTestBigMoney", "press DoTestPlusXP", "wait 0.1" );
			play.Buy( "Tap" );
			play.Buy( "Tap Multiplier" );
			play.Buy( "Fireworks" );
			play.gm.AddTokens( 7 );
			play.gm.ballGameNumGamesPlayed = 3;
			// This wait passes the next five-second save, so the purchases, the tokens and the
			// game count set above are in it.
			play.Do( "wait 5" );
			score = play.gm.scoreCurrent;
			Assert.Contains( "FIRST RUN", play.Output );
		}

		// Passing the first session's folder makes this a second start, not a first run.
		using( Play again = new Play( dataDir ) )
		{
			GameManager gm = again.gm;
			Assert.DoesNotContain( "FIRST RUN", again.Output );
			Assert.DoesNotContain( "1st Start of App", again.Output );
			Assert.Equal( score, gm.scoreCurrent, 0 );
			Assert.Equal( 1, again.Upgrade( "Tap" ).numTimesUpgraded );
			Assert.Equal( 1, again.Upgrade( "Tap Multiplier" ).numTimesUpgraded );
			Assert.Equal( 2, gm.curLevel );
			Assert.Equal( 7, gm.tokensAvailable );
			Assert.Equal( 1, gm.happyJuiceAvailable );
			Assert.Equal( 3, gm.ballGameNumGamesPlayed );
			Assert.Equal( 8, gm.cumTotalTaps );
			Assert.Contains( "levelText \"Level 2\"", again.Do( "wait 0.1", "look" ) );
		}
	}

	[Fact]
	public void PausingSavesAtOnce()
	{
		string dataDir;
		using( Play play = new Play() )
		{
			dataDir = play.dataDir;
			// One second is short of the five-second save, so the tokens can only come back
			// through the save the pause makes.
			play.Do( "wait 1" );
			play.gm.AddTokens( 4 );
			Engine.Pause( true );
		}
		using( Play again = new Play( dataDir ) )
		{
			Assert.Equal( 4, again.gm.tokensAvailable );
		}
	}
}
