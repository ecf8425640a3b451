using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// The ad settings poll, answered by the settings server stand-in.
public class SettingsPollTests
{
	// Runs the settings server stand-in on a free port of this machine with the given reply.
	sealed class Server : IDisposable
	{
		/// <summary>
		/// Port 0 lets the system choose a free port, which is read back below for the proxy
		/// address.
		/// </summary>
		readonly TcpListener listener = SettingsServer.Listen( 0 );
		readonly string replyFile = Path.GetTempFileName();
		public readonly IWebProxy proxy;

		public Server( string reply )
		{
			File.WriteAllText( replyFile, reply );
			proxy = new WebProxy( "http://127.0.0.1:" + ( (IPEndPoint)listener.LocalEndpoint ).Port );
			// A background thread, so the serving loop cannot keep the test process running after
			// the tests end.
			new Thread( () => SettingsServer.Serve( listener, replyFile ) ) { IsBackground = true }.Start();
		}

		public void Dispose()
		{
			listener.Stop();
			File.Delete( replyFile );
		}
	}

	[Fact]
	public void AGoodReplyChangesTheAdSettingsAndTheyAreBackAtTheNextStart()
	{
		string dataDir;
		// The reply's second field sets the ad seconds and its fourth the HEYZAP percent, as the
		// logged lines show.
		using( Server server = new Server( "STATUS_GOOD=300=0.5=0.4=0.1" ) )
		using( Play play = new Play( settingsServer: server.proxy ) )
		{
			dataDir = play.dataDir;
			string polled = play.Do( "wait 0.2" );
			Assert.Contains( "AD SECONDS BETWEEN is [300]", polled );
			Assert.Contains( "AD - HEYZAP - PERCENT is [0.4]", polled );
			Assert.Equal( 300f, play.gm.adTimerBaseTime );
			Assert.Equal( 7200f, play.gm.countDownToPollServer, 0 );
		}
		using( Play again = new Play( dataDir ) )
		{
			Assert.Equal( 300f, again.gm.adTimerBaseTime );
		}
	}

	[Theory]
	[InlineData( "STATUS_GOOD=300=0.5=0.4", "Incorrect number of tokens[4]" )]
	[InlineData( "STATUS_DOWN=300=0.5=0.4=0.1", "INCORRECT STATUS" )]
	[InlineData( "STATUS_GOOD=300=half=0.4=0.1", "TOKEN[half] NOT A NUMBER" )]
	[InlineData( "STATUS_GOOD=5=0.5=0.4=0.1", null )]
	[InlineData( null, "WWW error" )]
	public void ABadReplyOrNoServerKeepsTheSettings( string reply, string logged )
	{
		// With no reply there is no server: server stays null, which using allows, and Play falls
		// back to its port where nothing listens.
		using( Server server = reply == null ? null : new Server( reply ) )
		using( Play play = new Play( settingsServer: server?.proxy ) )
		{
			string polled = play.Do( "wait 0.2" );

			// 330 is the ad time the session keeps when no reply is taken.
			Assert.Equal( 330f, play.gm.adTimerBaseTime );
			if( logged != null )
			{
				Assert.Contains( "ERROR", polled );
				Assert.Contains( logged, polled );
			}
			else
			{
				Assert.DoesNotContain( "ERROR", polled );
			}
			// Only a failed request is asked again in 10 minutes; a reply waits for the next poll.
			Assert.Equal( reply == null ? 600f : 7200f, play.gm.countDownToPollServer, 0 );
		}
	}
}
