// Stand-in for the GameAnalytics plugin (GA): plain replacement so the game's scripts run without
// it. Each design event prints one line.
using UnityEngine;

public static class GA
{
	public static class API
	{
		public static class Design
		{
			public static void NewEvent( string eventName, float eventValue )
			{
				Debug.Log( "Analytics: " + eventName + " = " + eventValue );
			}
		}
	}
}
