// Stand-in for the Heyzap and AdMob ad SDKs: plain replacement so the game's scripts run without
// them. No ad is fetched or shown; each call prints one line.
using UnityEngine;

public static class HeyzapAds
{
	public const int FLAG_NO_OPTIONS = 0;

	public static void start( string publisherId, int options )
	{
		Debug.Log( "Heyzap: start " + publisherId );
	}
}

public static class HZInterstitialAd
{
	public static bool isAvailable( string tag )
	{
		return true;
	}

	public static void show( string tag )
	{
		Debug.Log( "Heyzap: interstitial ad shown (" + tag + ")" );
	}
}

public class SA_Singleton<T> where T : new()
{
	private static T theInstance;

	public static T instance
	{
		get
		{
			if( theInstance == null )
			{
				theInstance = new T();
			}
			return theInstance;
		}
	}
}

public class AndroidAdMobController
{
	public void Init( string adUnitId )
	{
		Debug.Log( "AdMob: init " + adUnitId );
	}

	public void SetInterstisialsUnitID( string adUnitId )
	{
		Debug.Log( "AdMob: interstitial unit " + adUnitId );
	}

	public void StartInterstitialAd()
	{
		Debug.Log( "AdMob: interstitial ad shown" );
	}
}
