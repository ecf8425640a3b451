/*
 * Checks ball-game rules by calling BallManager directly after starting through Play: where new
 * balls may spawn, how a present opens in two taps, and which ball ends the game when its life
 * runs out. Time is still advanced only through "wait" commands.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The rules the ball game rests on.
public class BallRuleTests
{
	[Fact]
	public void NewBallsOnlyGoWhereNoBallIs()
	{
		using( Play play = new Play() )
		{
			play.Do( "press ballStartBtn", "wait 2" );
			BallManager balls = play.balls;

			// After start, the point (0, 4) counts as taken while (0, −4) is free.
			Assert.False( balls.IsSafeLocation( 0f, 4f ) );
			Assert.True( balls.IsSafeLocation( 0f, -4f ) );
			for( int i = 0; i < 20; i++ )
			{
				float x = 0f, y = 0f;
				if( balls.FindSafeLocForNewBall( ref x, ref y ) )
				{
					// Each location found must be at least 0.8 units from (0, 4); a failed search
					// leaves nothing to check.
					Assert.True( x * x + ( y - 4f ) * ( y - 4f ) >= 0.8f * 0.8f );
				}
			}
		}
	}

	[Fact]
	public void APresentTakesTwoTapsAndReleasesARedAndAnotherBall()
	{
		using( Play play = new Play() )
		{
			play.Do( "press ballStartBtn" );
			// DoChangeToLevel(3) works with levelData[2], so the level numbers are one-based while
			// the list is zero-based.
			play.balls.DoChangeToLevel( 3 );
			play.Do( "wait 2" );
			BallObject present = play.balls.ballsActive.Single();
			Assert.True( present.isPresent );

			// The first tap leaves the same present in play and the level still waiting for the
			// player.
			play.Tap( present.transform.position );
			Assert.Same( present, play.balls.ballsActive.Single() );
			Assert.True( play.balls.levelData[2].isWaitingForPlayerStart );

			play.Tap( present.transform.position );
			Assert.False( play.balls.levelData[2].isWaitingForPlayerStart );
			Assert.Equal( 2, play.balls.ballsActive.Count );
			Assert.Equal( 1, play.balls.ballsActive.Count( b => b.isRed ) );
		}
	}

	[Fact]
	public void ARedEndsTheGameWhenItStartsToShrinkButAnotherBallJustGoes()
	{
		using( Play play = new Play() )
		{
			play.Do( "press ballStartBtn", "wait 2" );
			BallManager balls = play.balls;
			// A non-red ball must be gone 1.1 seconds after it is added, without putting the game
			// into its dying state.
			BallObject other = balls.AddNewBall( balls.protoBall1, -3f, -3f, 1f, Color.green, Color.yellow, balls.protoBallHighlight, 1f );
			play.Do( "wait 1.1" );
			Assert.DoesNotContain( other, balls.ballsActive );
			Assert.False( balls.isBallGameDying );

			BallObject red = balls.AddNewBall( balls.protoBall1, 3f, -3f, 1f, Color.red, Color.yellow, balls.protoBallHighlight, 1f );
			red.isRed = true;
			// A red added the same way has not ended the game at 0.9 seconds but has by 1.0, so
			// the switch falls between the two.
			play.Do( "wait 0.9" );
			Assert.False( balls.isBallGameDying );
			play.Do( "wait 0.1" );
			Assert.True( balls.isBallGameDying );
		}
	}
}
