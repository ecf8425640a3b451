/*
 * Drives the ball game end to end through Play. Text commands press buttons, advance time and
 * return printed output, while Tap, SmashRed and StartBallGame act on the running game between
 * commands. Each test follows one path: starting and levelling up, the glass break-up of a smashed
 * red, two ways a game ends, the saved game count, and what follows the ninth, tenth and later
 * games. Assertions read both the printed text and the game's own fields, so a change to either
 * can break them.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The ball game from the start, and its glass explosion.
public class BallGameTests
{
	[Fact]
	public void StartBallSpawnsTheLevelAndSmashingRedsScoresAndChangesTheLevel()
	{
		using( Play play = new Play() )
		{
			// Two seconds after the start button, the scene shows the level-1 title text and
			// exactly one active ball, which must be red.
			Assert.Contains( "Crush The / Red Ones! /  / Level 1", play.Do( "press ballStartBtn", "wait 2", "look" ) );
			BallObject startBall = play.balls.ballsActive.Single();
			Assert.True( startBall.isRed );

			play.Tap( startBall.transform.position );
			play.Do( "wait 1.5" );
			// Tapping the start ball must leave balls in play 1.5 seconds later rather than
			// emptying the field.
			Assert.NotEmpty( play.balls.ballsActive );

			// levelData is zero-based, so index 0 holds level 1's smash count; each smash must
			// raise gameScore by exactly one, so after n smashes the score is n.
			int toSmash = play.balls.levelData[0].numSmashesToEndLevel;
			for( int i = 0; i < toSmash; i++ )
			{
				play.SmashRed();
				Assert.Equal( i + 1, (int)play.balls.gameScore );
			}
			// The glass effect is checked right after the last smash, before any time passes,
			// because it only stays active for a short time.
			Assert.Contains( play.balls.explodeGlassEffects, e => e.isActive );
			string look = play.Do( "wait 0.1", "look" );

			Assert.Equal( 2, play.balls.currentLevelNumber );
			Assert.Contains( "Level 2", look );
			Assert.Contains( "background: (0.20, 0.50, 0.40)", look );
		}
	}

	/// <summary>
	/// Piece 7 of the 25 glass pieces is sampled. After 0.1 seconds its top-left corner must lie
	/// off both its start and its target x; once the effect ends, the corner must sit on the target
	/// to 4 decimal places.
	/// </summary>
	[Fact]
	public void ASmashedRedBreaksIntoGlassPiecesThatFlyToTheirTargets()
	{
		using( Play play = new Play() )
		{
			play.Do( "press ballStartBtn", "wait 2" );
			play.Tap( play.balls.ballsActive.Single().transform.position );
			ExplodeGlass glass = play.balls.explodeGlassEffects.Single( e => e.isActive );
			ExplodeGlassUnit piece = glass.explosionUnits[7];
			Assert.Equal( 25, glass.explosionUnits.Length );

			play.Do( "wait 0.1" );
			Vector3 moving = glass.verts[piece.topLeftIndex];
			Assert.NotEqual( piece.startTopLeftPos.x, moving.x );
			Assert.NotEqual( piece.targetTopLeftPos.x, moving.x );

			play.Do( "wait 1" );
			Assert.False( glass.isActive );
			Assert.Equal( piece.targetTopLeftPos.x, glass.verts[piece.topLeftIndex].x, 4 );
			// Vertex topLeftIndex + 3 is the diagonal corner of the same quad, so its y must match
			// the bottom-right target.
			Assert.Equal( piece.targetBotRightPos.y, glass.verts[piece.topLeftIndex + 3].y, 4 );
		}
	}

	[Fact]
	public void TappingANonRedEndsTheGameAndTheEndMenuFliesInWithTheScore()
	{
		using( Play play = new Play() )
		{
			play.StartBallGame();
			play.SmashRed();
			BallObject other = null;
			// Polls every 0.02 seconds, for at most 300 × 0.02 = 6 seconds, until a non-red ball
			// has grown past half scale and can be tapped.
			for( int i = 0; i < 300 && other == null; i++ )
			{
				play.Do( "wait 0.02" );
				other = play.balls.ballsActive.FirstOrDefault( b => !b.isRed && b.transform.localScale.x > 0.5f );
			}
			play.Tap( other.transform.position );
			// The game must still count as active right after the bad tap; it only reads as over
			// after the two-second wait below.
			Assert.True( play.gm.ballGameIsActive );

			string look = play.Do( "wait 2", "look" );

			Assert.False( play.gm.ballGameIsActive );
			Assert.Contains( "ballEndGameScore \"1\"", look );
			Assert.Equal( 1, play.gm.ballGameNumGamesPlayed );
			// One more second later, the end menu's three buttons must be listed in this order.
			Assert.Contains( "ballStartBtn, ballMoreBtn, ballRateBtn", play.Do( "wait 1", "look" ) );
		}
	}

	[Fact]
	public void ARedLivingTooLongEndsTheGameAndTheCountIsSavedAcrossStarts()
	{
		string dataDir;
		using( Play play = new Play() )
		{
			dataDir = play.dataDir;
			play.StartBallGame();
			// Ten seconds without smashing anything lets the start red outlive its time, which
			// ends the game on its own.
			play.Do( "wait 10" );

			Assert.False( play.gm.ballGameIsActive );
			Assert.Equal( 1, play.gm.ballGameNumGamesPlayed );
		}
		// A second Play on the same dataDir must load the saved count of 1 and must not print the
		// first-run text.
		using( Play again = new Play( dataDir ) )
		{
			Assert.Equal( 1, again.gm.ballGameNumGamesPlayed );
			Assert.DoesNotContain( "FIRST RUN", again.Output );
		}
	}

	[Fact]
	public void TheTenthGameAsksForARatingAndOthersShowAnAdOnceTheTimerRunsOut()
	{
		using( Play play = new Play() )
		{
			// Setting the count to 8 makes the next game the ninth; a countdown of 1000 keeps the
			// ad timer from running out during it.
			play.gm.ballGameNumGamesPlayed = 8;
			play.gm.adTimerCountdown = 1000f;
			play.StartBallGame();
			string ninth = play.Do( "wait 10" );
			Assert.DoesNotContain( "interstitial", ninth );
			Assert.DoesNotContain( "Dialog", ninth );

			play.Do( "wait 2", "press ballStartBtn", "wait 2" );
			play.Tap( play.balls.ballsActive.Single().transform.position );
			string tenth = play.Do( "wait 10" );
			Assert.Contains( "Dialog: Tis the Season!", tenth );
			// Answering yes to the rating dialog must open a store page.
			Assert.Contains( "OpenURL: market://details?id=com.example.", play.Do( "answer yes" ) );

			// With the countdown at zero, the eleventh game must show an interstitial ad, and
			// afterwards the start button must be back in the scene.
			play.gm.adTimerCountdown = 0f;
			play.Do( "wait 2", "press ballStartBtn", "wait 2" );
			play.Tap( play.balls.ballsActive.Single().transform.position );
			Assert.Contains( "interstitial ad shown", play.Do( "wait 10" ) );
			Assert.Contains( "buttons: ", play.Do( "wait 5", "look" ) );
			Assert.True( play.session.scene.ui.ballStartBtn.gameObject.activeInHierarchy );
		}
	}

	[Fact]
	public void MoreAndRateOpenTheStorePages()
	{
		using( Play play = new Play() )
		{
			play.StartBallGame();
			play.Do( "wait 10", "wait 2" );

			// The store's publisher search, then the game's own store page.
			Assert.Contains( "OpenURL: market://search?q=pub:", play.Do( "press ballMoreBtn" ) );
			string rate = play.Do( "press ballRateBtn" );
			Assert.Contains( "OpenURL: market://details?id=com.", rate );
			// The rate link must point at the game's real store page, not at the placeholder id
			// used by the rating dialog above.
			Assert.DoesNotContain( "com.example", rate );
		}
	}
}
