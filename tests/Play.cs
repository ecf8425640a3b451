using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using UnityEngine;

// Runs the start program's session in the test: the scene it builds, its typed commands, and
// what they print.
public sealed class Play : IDisposable
{
	public readonly string dataDir;
	public GameSession session;
	readonly StringWriter output = new StringWriter();
	readonly TextWriter console = Console.Out;

	// A port of this machine where nothing listens: the settings poll finds no server there.
	static readonly IWebProxy noServer = new WebProxy( "http://127.0.0.1:" + FreePort() );

	static int FreePort()
	{
		TcpListener listener = new TcpListener( IPAddress.Loopback, 0 );
		listener.Start();
		int port = ( (IPEndPoint)listener.LocalEndpoint ).Port;
		listener.Stop();
		return port;
	}

	public Play( string dataDir = null, int seed = 1, IWebProxy settingsServer = null )
	{
		HttpClient.DefaultProxy = settingsServer ?? noServer;
		this.dataDir = dataDir ?? Path.Combine( Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString( "N" ) );
		Console.SetOut( output );
		session = new GameSession( this.dataDir, seed );
	}

	public GameManager gm { get { return session.scene.gm; } }
	public BallManager balls { get { return gm.ballManager; } }
	public string Output { get { return output.ToString(); } }

	// Runs the commands and returns what they printed.
	public string Do( params string[] commands )
	{
		int start = output.GetStringBuilder().Length;
		foreach( string command in commands )
		{
			session.Execute( command );
		}
		return output.ToString().Substring( start );
	}

	public string Tap( Vector3 at )
	{
		return Do( FormattableString.Invariant( $"tap {at.x} {at.y}" ) );
	}

	// Starts a ball game and smashes the start ball, so the level spawns.
	public void StartBallGame()
	{
		Do( "press ballStartBtn", "wait 2" );
		Tap( balls.ballsActive.Single().transform.position );
	}

	// Waits for a grown red ball and smashes it.
	public void SmashRed()
	{
		for( int i = 0; i < 600; i++ )
		{
			BallObject red = balls.ballsActive.FirstOrDefault( b => b.isRed && !b.isPresent && b.transform.localScale.x > 0.5f );
			if( red != null )
			{
				Tap( red.transform.position );
				return;
			}
			Do( "wait 0.02" );
		}
		throw new InvalidOperationException( "no red ball came" );
	}

	public Upgrade Upgrade( string name )
	{
		return gm.upgradesAll.Single( u => u.gameObject.name == name );
	}

	// Opens the upgrade's menu, presses its panel's button and closes the menu again; returns
	// what the press printed.
	public string Buy( string name )
	{
		Upgrade upgrade = Upgrade( name );
		string menu = upgrade.myMenuType == global::Upgrade.MenuType.TAPS ? "menuTapsButton"
			: upgrade.myMenuType == global::Upgrade.MenuType.AUTO ? "menuWWWButton" : "menuSpecialButton";
		Do( "press " + menu );
		int panel = Array.FindIndex( gm.theUI.upgradePanels, p => p.myUpgrade == upgrade );
		string pressed = Do( "press upgrade " + panel );
		Do( "press upgradeClickOffMenuButton" );
		return pressed;
	}

	public void Dispose()
	{
		Console.SetOut( console );
	}
}
