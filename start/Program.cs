// The start program: builds the game's scene, runs the frame loop and reads typed commands.
using System;
using UnityEngine;

public static class Program
{
	public static int Main( string[] args )
	{
		string dataDir = "data";
		int seed = 1;
		for( int i = 0; i + 1 < args.Length; i += 2 )
		{
			if( args[i] == "--data" )
			{
				dataDir = args[i + 1];
			}
			else if( args[i] == "--seed" )
			{
				seed = int.Parse( args[i + 1] );
			}
		}

		GameSession session = new GameSession( dataDir, seed );
		string line;
		while( !Application.quitRequested && ( line = Console.ReadLine() ) != null )
		{
			if( !session.Execute( line ) )
			{
				break;
			}
		}
		// Leaving the program sends the game to the background, which saves it.
		if( !Application.quitRequested )
		{
			Engine.Pause( true );
		}
		return 0;
	}
}
