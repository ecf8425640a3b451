/*
 * Plays the special events through typed commands: bliss from a run of tapping, the Opportunity
 * popups round, fireworks from the boost button, the win sequence at level 60 and the Play Again
 * reset. Rich sets up a session past the start show with plenty of money and a level raised by a
 * chosen number of XP presses, and TapHappy taps the origin, where Happy stands.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Bliss, the minigame, fireworks, winning and the karma reset.
public class SpecialEventTests
{
	/// <summary>
	/// The five seconds let the start show finish before the debug buttons are pressed.
	/// </summary>
	static Play Rich( int xpPresses )
	{
		Play play = new Play();
		play.Do( "wait 5", "press DoTestBigMoney" );
		for( int i = 0; i < xpPresses; i++ )
		{
			play.Do( "press DoTestPlusXP" );
		}
		play.Do( "wait 0.1" );
		return play;
	}

	static void TapHappy( Play play, int times )
	{
		for( int i = 0; i < times; i++ )
		{
			play.Do( "tap 0 0" );
		}
	}

	[Fact]
	public void BlissStartsAfterItsTapFramesMultipliesTapsAndShowsItsTotal()
	{
		using( Play play = Rich( 1 ) )
		{
			play.Buy( "Bliss" );
			Assert.Equal( 30, play.gm.blissCountDownBefore );
			// Each tap runs in its own command, so 20 taps stay short of the 30 frames bliss waits
			// for, and 40 reach them.
			TapHappy( play, 20 );
			play.Do( "wait 0.1" );
			Assert.False( play.gm.blissIsActive );

			TapHappy( play, 20 );
			play.Do( "wait 0.1" );
			Assert.True( play.gm.blissIsActive );
			double before = play.gm.cumTotalTapScore;
			TapHappy( play, 1 );
			// One tap during bliss scores 5 instead of the plain 1.
			Assert.Equal( 5.0, play.gm.cumTotalTapScore - before );

			string end = play.Do( "wait 10", "look" );
			Assert.False( play.gm.blissIsActive );
			Assert.Contains( "bonusTotalText \"Bliss!!! / " + play.gm.blissCurCumulativeTotal + "\"", end );
			// Opportunity is not bought, so no round follows the bliss.
			play.Do( "wait 5" );
			Assert.False( play.gm.miniIsActive );
		}
	}

	[Fact]
	public void OpportunityPopupsComeForTheirDurationScoreWhenTappedAndShowTheTotal()
	{
		using( Play play = Rich( 4 ) )
		{
			play.Buy( "Opportunity" );
			play.Buy( "Opportunity Anytime" );
			// With Opportunity Anytime bought, the round starts within 15.2 seconds even though no
			// bliss was bought.
			play.Do( "wait 15.2" );
			Assert.True( play.gm.miniIsActive );
			MiniPopups mini = (MiniPopups)play.gm.curMinigame;
			// A second into the round popups have appeared, and the newest one is tapped.
			play.Do( "wait 1" );
			ObjTappable popup = mini.objTappables.Last();

			play.Tap( popup.transform.position );
			// The tapped popup adds 50 to the round's total and is taken off the list at once.
			Assert.Equal( 50.0, play.gm.miniCurCumulativeTotal );
			Assert.DoesNotContain( popup, mini.objTappables );

			string end = play.Do( "wait 11", "look" );
			Assert.False( play.gm.miniIsActive );
			Assert.Empty( mini.objTappables );
			Assert.Contains( "bonusTotalText \"Opportunity!!! / 50\"", end );
		}
	}

	[Fact]
	public void TheWinSequenceDropsItsIconsAlsoAfterAnOpportunityRound()
	{
		using( Play play = Rich( 4 ) )
		{
			play.Buy( "Opportunity" );
			play.Buy( "Opportunity Anytime" );
			// 27 seconds cover the round's start and its end, so the win sequence below begins
			// after a finished round.
			play.Do( "wait 27" );
			Assert.False( play.gm.miniIsActive );
			play.gm.AddExpFromUpgrade( play.gm.expPerLevel.Sum() );
			play.Do( "wait 0.1" );

			play.Buy( "Win The Game" );
			play.Do( "wait 7" );
			// The win sequence fills the MiniPopups minigame with tappables again, even though
			// that object already ran a round.
			Assert.NotEmpty( ( (MiniPopups)play.gm.curMinigame ).objTappables );
		}
	}

	[Fact]
	public void TheBoostButtonStartsFireworksThatMultiplyTapsUntilTheirTimeIsUp()
	{
		using( Play play = Rich( 1 ) )
		{
			play.Buy( "Fireworks" );
			Assert.Contains( "boostButtonNew", play.Do( "wait 0.1", "look" ) );

			// Starting the fireworks spends the one boost the purchase gave.
			play.Do( "press boostButtonNew", "wait 3" );
			Assert.True( play.gm.happyJuiceIsActive );
			Assert.Equal( 0, play.gm.happyJuiceAvailable );
			Assert.Contains( Engine.Objects, o => o.name.StartsWith( "Firework" ) && o.GetComponent<ParticleSystem>() != null && o.GetComponent<ParticleSystem>().isPlaying );
			double before = play.gm.cumTotalTapScore;
			TapHappy( play, 1 );
			// A tap during fireworks scores 2, twice the plain 1; it is the only tap, so 2 is the
			// total shown when the 120 seconds are over.
			Assert.Equal( 2.0, play.gm.cumTotalTapScore - before );

			string end = play.Do( "wait 120", "look" );
			Assert.False( play.gm.happyJuiceIsActive );
			Assert.Contains( "bonusTotalText \"Fireworks!!! / 2\"", end );
		}
	}

	[Fact]
	public void WinningAtSixtyPlaysTheSequenceAwardsTokensAndOffersTheReset()
	{
		using( Play play = Rich( 0 ) )
		{
			// The sum of the experience table is enough for level 60.
			play.gm.AddExpFromUpgrade( play.gm.expPerLevel.Sum() );
			play.Do( "wait 0.1" );
			Assert.Equal( 60, play.gm.curLevel );

			play.Buy( "Win The Game" );
			Assert.True( play.gm.winGameIsActive );
			// The token award is on screen at 11 seconds and the karma prompt at 13.
			string sequence = play.Do( "wait 11", "look", "wait 2", "look" );
			Assert.Contains( "bonusTotalText \"500 Tokens!\"", sequence );
			Assert.Contains( "bonusTotalText \"Play again for a KARMA bonus!\"", sequence );

			// By 19 seconds the sequence is over: the finished state holds, 500 tokens are paid,
			// Play Again is offered and the background has changed.
			play.Do( "wait 6" );
			Assert.False( play.gm.winGameIsActive );
			Assert.True( play.gm.winGameFinishedIsActive );
			Assert.Equal( 500, play.gm.tokensAvailable );
			Assert.Contains( play.Upgrade( "Play Again" ), play.gm.theUI.upgradeDataSpecials.upgradesActive );
			Assert.Contains( "background: (0.10, 0.10, 0.30)", play.Do( "look" ) );
		}
	}

	[Fact]
	public void TheResetAsksToPlayAgainYesStartsOverWithTheBonusNoKeepsTheGame()
	{
		using( Play play = Rich( 0 ) )
		{
			play.gm.AddExpFromUpgrade( play.gm.expPerLevel.Sum() );
			play.Do( "wait 0.1" );
			play.Buy( "Win The Game" );
			play.Do( "wait 20" );

			Assert.Contains( "Dialog: Play again? - Play again? Start over with a 3X Karma Bonus.", play.Buy( "Play Again" ) );
			// Answering no leaves the level and the reset count as they were.
			play.Do( "answer no" );
			Assert.Equal( 60, play.gm.curLevel );
			Assert.Equal( 0, play.gm.karmaNumResets );

			play.Buy( "Play Again" );
			string yes = play.Do( "answer yes", "look" );
			Assert.Equal( 1, play.gm.curLevel );
			Assert.Equal( 1, play.gm.karmaNumResets );
			// With no resets before, level 60 gives a bonus of 2, the 3X the dialog promised,
			// since a bonus of 1 already doubles income.
			Assert.Equal( 2f, play.gm.karmaCurrentBonus );
			Assert.Equal( 0, play.Upgrade( "Win The Game" ).numTimesUpgraded );
			Assert.Contains( "levelText \"Level 1\"", yes );
		}
	}
}
