// The start program's session: one scene, its frame loop and the typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Owns one built scene and turns each typed command into simulated input or a direct call,
/// followed by engine frames.
/// </summary>
public class GameSession
{
	public readonly GameScene scene;

	public GameSession( string dataDir, int seed )
	{
		// Clears the engine and any open dialog from an earlier session before a new scene is
		// built.
		Engine.Reset();
		NativeDialog.open = null;
		// Set before the scene is built and before the first frame, so the preferences are read
		// from and written to dataDir, made absolute here.
		Application.persistentDataPath = Path.GetFullPath( dataDir );
		Directory.CreateDirectory( Application.persistentDataPath );
		// Seeded before Build and the first frame, so every later UnityEngine.Random draw follows
		// the given seed.
		UnityEngine.Random.seed = seed;
		scene = SceneBuilder.Build();
		// The first frame runs every Start: the preferences load and the first-run check runs.
		Engine.Frame();
	}

	/// <summary>
	/// Runs one typed command; false when the session should end.
	/// </summary>
	public bool Execute( string line )
	{
		// Splits on runs of spaces and tabs. A blank line has no words and keeps the session
		// going.
		string[] words = line.Split( new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries );
		if( words.Length == 0 )
		{
			return true;
		}
		switch( words[0] )
		{
			case "wait":
				// Number returns 0 when the argument is missing, so a bare "wait" runs zero
				// seconds.
				Engine.Run( Number( words, 1 ) );
				break;
			case "tap":
				// The tap coordinates are world units, turned into screen pixels through the game
				// camera before the simulated mouse press and one frame.
				Vector3 screenPos = scene.gm.gameCamera1.WorldToScreenPoint( new Vector3( Number( words, 1 ), Number( words, 2 ), 0f ) );
				Input.SimulateMouseDown( screenPos );
				Engine.Frame();
				break;
			case "press":
				// Joins the remaining words again, so "press upgrade 3" looks up the button key
				// "upgrade 3".
				Press( string.Join( " ", words.Skip( 1 ) ) );
				break;
			case "answer":
				// Anything other than "yes", including a missing word, answers no.
				Answer( words.Length > 1 && words[1] == "yes" );
				break;
			case "look":
				Look();
				break;
			case "key":
				if( words.Length > 1 && words[1] == "escape" )
				{
					Input.SimulateKey( KeyCode.Escape );
					Engine.Frame();
				}
				break;
			case "screen":
				// The cast truncates, so "screen 800.9 600" sets a width of 800.
				Screen.width = (int)Number( words, 1 );
				Screen.height = (int)Number( words, 2 );
				Engine.Frame();
				break;
			case "quit":
				return false;
			default:
				Console.WriteLine( "commands: wait S | tap X Y | press NAME | press upgrade N | answer yes|no | look | key escape | screen W H | quit" );
				break;
		}
		// The session also ends when the game itself has asked to quit.
		return !Application.quitRequested;
	}

	private void Press( string name )
	{
		GameScene.Wired wired;
		if( !scene.buttons.TryGetValue( name, out wired ) )
		{
			Console.WriteLine( "no button named " + name );
			return;
		}
		// A hidden button is refused just as an unknown one is, so only what is shown on screen
		// can be pressed.
		if( !IsShown( wired.button ) )
		{
			Console.WriteLine( name + " is not shown" );
			return;
		}
		// Runs the Action the scene wired to this name instead of a Button click, then advances
		// one frame so the result is visible to the next command.
		wired.press();
		Engine.Frame();
	}

	private void Answer( bool yes )
	{
		if( NativeDialog.open == null )
		{
			Console.WriteLine( "no dialog is open" );
			return;
		}
		NativeDialog.open.Answer( yes );
		Engine.Frame();
	}

	private static bool IsShown( Button button )
	{
		// A button counts as hidden when it is null, inactive in the hierarchy, disabled, or
		// scaled to zero on x. Only x is checked.
		return button != null && button.gameObject.activeInHierarchy && button.enabled && button.transform.lossyScale.x != 0f;
	}

	private void Look()
	{
		GameManager gm = scene.gm;
		Console.WriteLine( "level " + gm.curLevel + ", score " + Format( gm.scoreCurrent ) + ", per second " + Format( gm.scoreCurSmilesPerSecond )
			+ ", tokens " + gm.tokensAvailable + ", boosts " + gm.happyJuiceAvailable
			+ ", ball game " + ( gm.ballGameIsActive ? "on" : "off" ) + " (level " + gm.ballManager.currentLevelNumber + ", score " + (int)gm.ballManager.gameScore + ")" );

		List<string> texts = new List<string>();
		foreach( GameObject go in Engine.Objects )
		{
			Text text = go.GetComponent<Text>();
			// Uses the same hidden test as buttons, and also skips disabled or empty texts.
			if( text != null && text.enabled && go.activeInHierarchy && !string.IsNullOrEmpty( text.text ) && go.transform.lossyScale.x != 0f )
			{
				texts.Add( go.name + " \"" + text.text.Replace( "\n", " / " ) + "\"" );
			}
		}
		Console.WriteLine( "texts: " + string.Join( "; ", texts ) );
		Console.WriteLine( "buttons: " + string.Join( ", ", scene.buttons.Where( b => IsShown( b.Value.button ) ).Select( b => b.Key ) ) );

		Transform happy = gm.player.transform;
		Console.WriteLine( "happy: " + Position( happy.position ) + " scale " + happy.localScale.x.ToString( "0.00", CultureInfo.InvariantCulture ) );
		Console.WriteLine( "balls: " + string.Join( "; ", gm.ballManager.ballsActive.Select( b =>
			b.gameObject.name + " " + Position( b.transform.position ) + ( b.isRed ? " red" : "" ) + ( b.isPresent ? " present" : "" ) ) ) );
		Console.WriteLine( "tokens: " + string.Join( "; ", gm.spawner.objTokens.Select( t => t.gameObject.name + " " + Position( t.transform.position ) ) ) );
		MiniPopups popups = gm.curMinigame as MiniPopups;
		if( popups != null )
		{
			// Printed only while the current minigame is a MiniPopups.
			Console.WriteLine( "popups: " + string.Join( "; ", popups.objTappables.Select( t => t.gameObject.name + " " + Position( t.transform.position ) ) ) );
		}
		if( gm.linkPopupCurrent != null && gm.linkPopupCurrent.gameObject.activeInHierarchy )
		{
			Console.WriteLine( "link popup: " + gm.linkPopupCurrent.gameObject.name );
		}
		if( NativeDialog.open != null )
		{
			Console.WriteLine( "dialog open: answer yes|no" );
		}
		Color background = gm.flatPlaneBackground.renderer.material.GetColor( "_MainColor" );
		Console.WriteLine( "background: " + Colour( background ) + ", screen " + Screen.width + "x" + Screen.height
			+ ", GUI camera size " + MeditationManager.GetInstance().cameraGUI.orthographicSize
			+ ", flat plane scale " + Position( gm.flatPlaneBackground.transform.localScale ) );
		if( AudioSource.playLog.Count > 0 )
		{
			Console.WriteLine( "sounds: " + string.Join( ", ", AudioSource.playLog ) );
			// Cleared after printing, so each look lists only the sounds played since the previous
			// look.
			AudioSource.playLog.Clear();
		}
	}

	private static float Number( string[] words, int index )
	{
		// Parsed with the invariant culture, so "0.5" always uses a dot. A word that is not a
		// number makes float.Parse throw FormatException.
		return words.Length > index ? float.Parse( words[index], CultureInfo.InvariantCulture ) : 0f;
	}

	private static string Format( double value )
	{
		// Group separators and at most one decimal: 1234.56 prints as "1,234.6", and 0 prints as
		// "0".
		return value.ToString( "#,0.#", CultureInfo.InvariantCulture );
	}

	private static string Position( Vector3 v )
	{
		// Only x and y are printed, with two decimals each.
		return string.Format( CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00})", v.x, v.y );
	}

	private static string Colour( Color c )
	{
		return string.Format( CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00}, {2:0.00})", c.r, c.g, c.b );
	}
}
