/*
 * Sets GameManager fields directly and checks the counting and timing rules behind bliss, the
 * minigame, fireworks and the karma bonus, without buying the upgrades that would set them.
 */
using UnityEngine;
using Xunit;

// The rules bliss, the minigame, fireworks and the karma reset rest on.
public class SpecialRuleTests
{
	[Fact]
	public void BlissCountsFramesWithTapsNotTaps()
	{
		using( Play play = new Play() )
		{
			play.Do( "wait 5" );
			GameManager gm = play.gm;
			gm.blissIsEnabled = true;
			gm.blissCountDownBefore = 10;
			// The colliders under the origin are Happy's, so each HandleTaps call below is a tap
			// on Happy.
			Collider2D[] happy = Physics2D.OverlapPointAll( Vector2.zero );

			// All three taps land in one frame, so the count drops by just one, from 10 to 9.
			gm.HandleTaps( happy, Vector2.zero );
			gm.HandleTaps( happy, Vector2.zero );
			gm.HandleTaps( happy, Vector2.zero );
			play.Do( "wait 0.05" );

			Assert.Equal( 9, gm.blissCountDownBefore );
		}
	}

	[Fact]
	public void TheMinigameStartsSoonAfterTheBlissThatEndsItsCount()
	{
		using( Play play = new Play() )
		{
			GameManager gm = play.gm;
			gm.blissIsEnabled = true;
			gm.miniIsEnabled = true;
			gm.numBlissUntilNextMini = 2;
			gm.miniCountDownBefore = 200f;

			gm.blissIsActive = true;
			// A bliss with 0.01 seconds left ends within the next 0.1-second wait, which counts
			// one bliss toward the minigame.
			gm.blissCountDownDuring = 0.01f;
			play.Do( "wait 0.1" );
			Assert.Equal( 1, gm.numBlissUntilNextMini );
			Assert.Equal( 200f, gm.miniCountDownBefore );

			gm.blissIsActive = true;
			gm.blissCountDownDuring = 0.01f;
			play.Do( "wait 0.1" );
			// The bliss that brings the count to zero refills it from
			// randomishNumBlissBetweenMinis and starts the minigame about three seconds later,
			// long before the 200 seconds set above.
			Assert.Equal( gm.randomishNumBlissBetweenMinis[1], gm.numBlissUntilNextMini );
			play.Do( "wait 2.5" );
			Assert.False( gm.miniIsActive );
			play.Do( "wait 0.5" );
			Assert.True( gm.miniIsActive );
		}
	}

	[Fact]
	public void FireworksEndWhenTheirTimeIsUpAndTheButtonComesBack()
	{
		using( Play play = new Play() )
		{
			GameManager gm = play.gm;
			// Two boosts are stored, so one is left after the press.
			gm.AddExpFromUpgrade( 100f );
			gm.AddBoosts( 2 );
			play.Do( "wait 0.1", "press boostButtonNew" );
			Assert.False( play.session.scene.ui.boostButtonNew.gameObject.activeSelf );
			// Cutting the timer to half a second puts its end between the 0.4 and 0.6 second
			// checks.
			gm.happyJuiceCountdownTimer = 0.5f;

			play.Do( "wait 0.4" );
			Assert.True( gm.happyJuiceIsActive );
			play.Do( "wait 0.2" );
			Assert.False( gm.happyJuiceIsActive );
			Assert.Equal( 1, gm.happyJuiceAvailable );
			Assert.True( play.session.scene.ui.boostButtonNew.gameObject.activeSelf );
		}
	}

	[Fact]
	public void TheKarmaBonusStartsAtLevelTwentyFiveAndIsFixedAtSixty()
	{
		using( Play play = new Play() )
		{
			GameManager gm = play.gm;
			gm.curLevel = 24;
			// Below level 25 there is no bonus.
			Assert.Equal( 0f, gm.CalcNextKarmaBonus() );
			gm.curLevel = 25;
			Assert.Equal( 0.5f, gm.CalcNextKarmaBonus() );
			gm.curLevel = 35;
			gm.karmaCurrentBonus = 1f;
			// At level 35 with a current bonus of 1, the next bonus is 1.5.
			Assert.Equal( 1.5f, gm.CalcNextKarmaBonus(), 4 );
			gm.curLevel = 60;
			gm.karmaNumResets = 1;
			// At level 60 the next bonus follows the number of resets: 4 after one reset, and
			// karmaMaxedCap after nine.
			Assert.Equal( 4f, gm.CalcNextKarmaBonus() );
			gm.karmaNumResets = 9;
			Assert.Equal( gm.karmaMaxedCap, gm.CalcNextKarmaBonus() );
		}
	}
}
