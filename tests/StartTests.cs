using System.IO;
using UnityEngine;
using Xunit;

// Jobs 1, 18 and 19: the start, Escape and the screen size.
public class StartTests
{
	[Fact]
	public void FirstStartLoadsTheSceneShowsThePlayMenuAndBringsHappyOut()
	{
		using( Play play = new Play() )
		{
			Assert.Contains( "FIRST RUN", play.Output );
			Assert.Equal( 0f, play.gm.player.transform.localScale.x );

			string look = play.Do( "wait 5", "look" );

			Assert.Contains( "buttons: ", look );
			Assert.Contains( "ballStartBtn", look );
			Assert.Contains( "happy: (0.00, 0.00) scale 1.00", look );
			
		}
	}

	[Fact]
	public void EscapeQuits()
	{
		using( Play play = new Play() )
		{
			Assert.Contains( "Application.Quit", play.Do( "key escape" ) );
			Assert.False( play.session.Execute( "look" ) );
		}
	}

	[Fact]
	public void TheFlatPlaneAndTheGuiCameraFollowTheScreenSize()
	{
		using( Play play = new Play() )
		{
			play.Do( "screen 768 1024" );

			Assert.Equal( 512f, MeditationManager.GetInstance().cameraGUI.orthographicSize );
			Assert.Equal( 1024f / 768f, play.gm.flatPlaneBackground.transform.localScale.x, 3 );
			Assert.Equal( -5f * 1024f / 768f, play.gm.flatPlaneBackground.transform.position.x, 3 );
		}
	}
}
