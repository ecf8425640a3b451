// Stand-in for the game's settings server: a plain replacement that listens on 127.0.0.1 at the
// port given and answers every GET with the content of the reply file given (read anew for each
// request), e.g. STATUS_GOOD=300=0.5=0.4=0.1. The game reaches it as its HTTP proxy:
// http_proxy=http://127.0.0.1:PORT.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

public static class SettingsServer
{
	public static int Main( string[] args )
	{
		if( args.Length != 2 )
		{
			Console.Error.WriteLine( "usage: SettingsServer PORT REPLY_FILE" );
			return 2;
		}
		TcpListener listener = Listen( int.Parse( args[0] ) );
		Console.WriteLine( "Settings server on 127.0.0.1:" + ( (IPEndPoint)listener.LocalEndpoint ).Port + ", answering with " + args[1] );
		Serve( listener, args[1] );
		return 0;
	}

	// Port 0 takes a free port; the listener's LocalEndpoint tells which.
	public static TcpListener Listen( int port )
	{
		TcpListener listener = new TcpListener( IPAddress.Loopback, port );
		listener.Start();
		return listener;
	}

	// Answers requests until the listener is stopped.
	public static void Serve( TcpListener listener, string replyFile )
	{
		while( true )
		{
			TcpClient client;
			try
			{
				client = listener.AcceptTcpClient();
			}
			catch( SocketException )
			{
				return;
			}
			catch( ObjectDisposedException )
			{
				return;
			}
			using( client )
			using( NetworkStream stream = client.GetStream() )
			{
				StreamReader reader = new StreamReader( stream, Encoding.ASCII );
				string requestLine = reader.ReadLine();
				for( string line = requestLine; !string.IsNullOrEmpty( line ); line = reader.ReadLine() )
				{
				}
				byte[] body = File.ReadAllBytes( replyFile );
				byte[] head = Encoding.ASCII.GetBytes( "HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" );
				stream.Write( head, 0, head.Length );
				stream.Write( body, 0, body.Length );
				Console.WriteLine( "answered " + requestLine );
			}
		}
	}
}
