// Stand-in for the native popup plugin (AndroidDialog, IOSDialog, AndroidRateUsPopUp, CEvent and
// the dialog results): plain replacement so the game's scripts run without a phone. A dialog
// prints its question; the start program's `answer yes|no` answers the open one.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum AndroidDialogResult { YES, NO }

public enum IOSDialogResult { YES, NO }

public class CEvent
{
	public object dispatcher;
	public object data;
}

/// <summary>
/// A native dialog on screen: the last one created is the open one until it is answered.
/// </summary>
public abstract class NativeDialog
{
	public static NativeDialog open;

	private readonly Dictionary<string, List<Action<CEvent>>> listeners = new Dictionary<string, List<Action<CEvent>>>();

	public void addEventListener( string eventName, Action<CEvent> handler )
	{
		if( !listeners.ContainsKey( eventName ) )
		{
			listeners[ eventName ] = new List<Action<CEvent>>();
		}
		listeners[ eventName ].Add( handler );
	}

	public void removeEventListener( string eventName, Action<CEvent> handler )
	{
		if( listeners.ContainsKey( eventName ) )
		{
			listeners[ eventName ].Remove( handler );
		}
	}

	public void Answer( bool yes )
	{
		open = null;
		Debug.Log( "Dialog answered " + ( yes ? "yes" : "no" ) );
		OnAnswer( yes );
	}

	protected abstract void OnAnswer( bool yes );

	protected void Show( string title, string message )
	{
		open = this;
		Debug.Log( "Dialog: " + title + " - " + message + " [answer yes|no]" );
	}

	protected void Dispatch( string eventName, object data )
	{
		if( listeners.ContainsKey( eventName ) )
		{
			foreach( Action<CEvent> handler in listeners[ eventName ].ToArray() )
			{
				handler( new CEvent { dispatcher = this, data = data } );
			}
		}
	}
}

public class AndroidDialog : NativeDialog
{
	public static AndroidDialog Create( string title, string message )
	{
		AndroidDialog dialog = new AndroidDialog();
		dialog.Show( title, message );
		return dialog;
	}

	protected override void OnAnswer( bool yes )
	{
		Dispatch( "complete", yes ? AndroidDialogResult.YES : AndroidDialogResult.NO );
	}
}

public class IOSDialog : NativeDialog
{
	protected override void OnAnswer( bool yes )
	{
		Dispatch( "complete", yes ? IOSDialogResult.YES : IOSDialogResult.NO );
	}
}

/// <summary>
/// The rate-us prompt: yes opens the store page it was given.
/// </summary>
public class AndroidRateUsPopUp : NativeDialog
{
	private string url;

	public static AndroidRateUsPopUp Create( string title, string message, string url )
	{
		AndroidRateUsPopUp popup = new AndroidRateUsPopUp();
		popup.url = url;
		popup.Show( title, message );
		return popup;
	}

	protected override void OnAnswer( bool yes )
	{
		if( yes )
		{
			Application.OpenURL( url );
		}
	}
}
