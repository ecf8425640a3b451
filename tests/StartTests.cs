/*
 * Starts fresh sessions and checks the start show, the level 2 hint, Escape, and how a screen size
 * command rescales the background and the GUI camera.
 */
using System.IO;
using UnityEngine;
using Xunit;

// The start, Escape and the screen size.
public class StartTests
{
	[Fact]
	public void FirstStartLoadsTheSceneShowsThePlayMenuAndBringsHappyOut()
	{
		using( Play play = new Play() )
		{
			Assert.Contains( "FIRST RUN", play.Output );
			// Happy starts at zero scale and reaches full size by 2.5 seconds.
			Assert.Equal( 0f, play.gm.player.transform.localScale.x );
			// Happy grows while the show step lasts, not after it.
			Assert.Contains( "happy: (0.00, 0.00) scale 1.00", play.Do( "wait 2.5", "look" ) );

			// Five more seconds bring up the play menu.
			string look = play.Do( "wait 5", "look" );

			Assert.Contains( "buttons: ", look );
			Assert.Contains( "ballStartBtn", look );
			Assert.Contains( "happy: (0.00, 0.00) scale 1.00", look );
			
		}
	}

	[Fact]
	public void TheLevelTwoTutorialTextShowsAfterTheLevelOneReminderIsDone()
	{
		using( Play play = new Play() )
		{
			play.Do( "wait 5" );
			// The taps and waits make it possible to buy two ranks of Tap, and those two ranks
			// bring level 2.
			for( int i = 0; i < 25; i++ )
			{
				play.Do( "tap 0 0", "wait 0.3" );
			}
			play.Do( "wait 8" );
			play.Buy( "Tap" );
			play.Buy( "Tap" );

			Assert.Equal( 2, play.gm.curLevel );
			Assert.Contains( "bonusTotalText \"Level 2! / New upgrades!\"", play.Do( "wait 1", "look" ) );
		}
		using( Play play = new Play() )
		{
			// A level past the step's own still shows it.
			Assert.Contains( "bonusTotalText \"Level 2! / New upgrades!\"", play.Do( "press DoTestPlusXP", "wait 1", "look" ) );
		}
	}

	[Fact]
	public void EscapeQuits()
	{
		using( Play play = new Play() )
		{
			Assert.Contains( "Application.Quit", play.Do( "key escape" ) );
			// After quitting, the session takes no more commands and Execute returns false.
			Assert.False( play.session.Execute( "look" ) );
		}
	}

	[Fact]
	public void TheFlatPlaneAndTheGuiCameraFollowTheScreenSize()
	{
		using( Play play = new Play() )
		{
			play.Do( "screen 768 1024" );

			// The GUI camera's size is half of the 1024 height, 512; the plane is widened by
			// 1024/768, about 1.333, and moved to -5 times that, about -6.667.
			Assert.Equal( 512f, MeditationManager.GetInstance().cameraGUI.orthographicSize );
			Assert.Equal( 1024f / 768f, play.gm.flatPlaneBackground.transform.localScale.x, 3 );
			Assert.Equal( -5f * 1024f / 768f, play.gm.flatPlaneBackground.transform.position.x, 3 );
		}
	}
}
