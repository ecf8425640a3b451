using UnityEngine;

/// <summary>
/// Maps t in 0..1 to an eased value. The power curves start at 0 and end at 1; PulseSmall starts
/// and ends at 0 and peaks at 1 in the middle; BounceSmall ends at 1 after a small overshoot.
/// </summary>
public static class MeEasing
{
	// How far BounceSmall overshoots (about 10%).
	private const float bounceOvershoot = 1.70158f;

	public static float EaseIn( float t, MeEasingType type )
	{
		t = Mathf.Clamp( t, 0f, 1f );
		switch( type )
		{
			case MeEasingType.PulseSmall:
				return Pulse( t );
			case MeEasingType.BounceSmall:
				return 1f - BounceOut( 1f - t );
			default:
				return Mathf.Pow( t, Power( type ) );
		}
	}

	public static float EaseOut( float t, MeEasingType type )
	{
		t = Mathf.Clamp( t, 0f, 1f );
		switch( type )
		{
			case MeEasingType.PulseSmall:
				return Pulse( t );
			case MeEasingType.BounceSmall:
				return BounceOut( t );
			default:
				return 1f - Mathf.Pow( 1f - t, Power( type ) );
		}
	}

	public static float EaseInOut( float t, MeEasingType type )
	{
		t = Mathf.Clamp( t, 0f, 1f );
		if( type == MeEasingType.PulseSmall )
		{
			return Pulse( t );
		}
		if( t < 0.5f )
		{
			return EaseIn( t * 2f, type ) * 0.5f;
		}
		return 0.5f + EaseOut( t * 2f - 1f, type ) * 0.5f;
	}

	public static double EaseInOut( double t, MeEasingType type )
	{
		return EaseInOut( (float)t, type );
	}

	private static float Power( MeEasingType type )
	{
		switch( type )
		{
			case MeEasingType.Cubic:
				return 3f;
			case MeEasingType.Quartic:
				return 4f;
			case MeEasingType.Quintic:
				return 5f;
			default:
				return 2f;
		}
	}

	private static float Pulse( float t )
	{
		return Mathf.Sin( t * Mathf.PI );
	}

	private static float BounceOut( float t )
	{
		float u = t - 1f;
		return 1f + ( bounceOvershoot + 1f ) * u * u * u + bounceOvershoot * u * u;
	}
}
