/*
 * Animates myTransform step by step without a coroutine. Setup, or the first Begin, records the
 * base scale, and DoStart or DoStartWithFadeOut resets the phase state. Each DoUpdate first spends
 * the start delay, then advances the In, Display and Out phases. In writes position or scale
 * through Apply, while Out always shrinks the scale from baseScale to zero. Phase time restarts at
 * zero on each switch.
 */
using UnityEngine;

/// <summary>
/// Drives one Transform by hand: its owner calls DoUpdate each step. After the start delay (and
/// the optional sound) it either punches the scale and returns to it (isAPunch), moves from
/// startValue to endValue (isPositionTween, growing from posTweenWithScaleStart to full scale when
/// isPositionTweenAlsoWithScale), or grows the transform from 0 to its scale. DoStartWithFadeOut
/// grows in, stays, then shrinks away. endedTweenDelegate is called when it ends.
/// </summary>
public class GardavioUITweener : ScriptableObject
{
	public delegate void TweenEndedDelegate();

	public Transform myTransform;
	public MeEasingType myEasingType = MeEasingType.Quadratic;
	public bool isPositionTween = false;
	public bool isPositionTweenAlsoWithScale = false;
	public float posTweenWithScaleStart = 0f;
	public bool isAPunch = false;
	public float amplitudeMultiplier = 1f;
	public Vector3 startValue;
	public Vector3 endValue;
	public TweenEndedDelegate endedTweenDelegate;

	public bool isInProgress { get { return m_isInProgress; } }

	private enum Phase { In, Display, Out }

	private bool m_isInProgress = false;
	private bool hasBaseScale = false;
	/// <summary>
	/// Captured once, by Setup or the first Begin; later starts reuse it, so every scale written is
	/// relative to the transform's scale at that moment.
	/// </summary>
	private Vector3 baseScale = Vector3.one;
	private AudioClip myClip;
	private AudioSource mySource;
	private float delayLeft;
	private float animInTime;
	private float animOutTime;
	private float displayTime;
	private bool hasFadeOut;
	private Phase phase;
	private float phaseTime;

	public void Setup( Transform newTransform, AudioClip clip, AudioSource source )
	{
		myTransform = newTransform;
		baseScale = newTransform.localScale;
		hasBaseScale = true;
		myClip = clip;
		mySource = source;
	}

	public void DoStart( float delay, float animTime )
	{
		Begin( delay, animTime, 0f, 0f, false );
	}

	public void DoStartWithFadeOut( float preDelay, float animIn, float animOut, float display )
	{
		Begin( preDelay, animIn, animOut, display, true );
	}

	/// <summary>
	/// Ends the tween at once in its end state, without calling endedTweenDelegate.
	/// </summary>
	public void DoStop()
	{
		if( !m_isInProgress )
		{
			return;
		}
		m_isInProgress = false;
		if( hasFadeOut )
		{
			myTransform.localScale = Vector3.zero;
		}
		else
		{
			Apply( 1f );
		}
	}

	public void DoUpdate( float deltaTime )
	{
		if( !m_isInProgress )
		{
			return;
		}

		if( delayLeft > 0f )
		{
			delayLeft -= deltaTime;
			if( delayLeft > 0f )
			{
				return;
			}
			// Time left over past the delay is kept: a delay of 0.5 with steps of 0.2 leaves -0.1
			// on the third step, so the sound plays and the phase starts 0.1 in.
			deltaTime = -delayLeft;
			PlaySound();
		}

		phaseTime += deltaTime;
		switch( phase )
		{
			case Phase.In:
				float t = Percent( phaseTime, animInTime );
				Apply( t );
				if( t >= 1f )
				{
					if( hasFadeOut )
					{
						NextPhase( Phase.Display );
					}
					else
					{
						End();
					}
				}
				break;

			case Phase.Display:
				if( phaseTime >= displayTime )
				{
					NextPhase( Phase.Out );
				}
				break;

			case Phase.Out:
				float outT = Percent( phaseTime, animOutTime );
				// Shrinks from baseScale to zero, even for a position tween.
				myTransform.localScale = baseScale * ( 1f - MeEasing.EaseInOut( outT, myEasingType ) );
				if( outT >= 1f )
				{
					End();
				}
				break;
		}
	}

	private void Begin( float delay, float animIn, float animOut, float display, bool fadeOut )
	{
		if( !hasBaseScale )
		{
			baseScale = myTransform.localScale;
			hasBaseScale = true;
		}
		delayLeft = delay;
		animInTime = animIn;
		animOutTime = animOut;
		displayTime = display;
		hasFadeOut = fadeOut;
		phase = Phase.In;
		phaseTime = 0f;
		m_isInProgress = true;
		// With no delay the sound plays here, since the delay branch in DoUpdate will not run.
		if( delay <= 0f )
		{
			PlaySound();
		}
	}

	private void Apply( float t )
	{
		float eased = MeEasing.EaseInOut( t, myEasingType );
		if( isAPunch )
		{
			// Scales by 1 plus the eased value times amplitudeMultiplier: with 0.2 and an eased
			// value of 0.5, that is 1.1 times the base.
			myTransform.localScale = baseScale * ( 1f + amplitudeMultiplier * eased );
		}
		else if( isPositionTween )
		{
			myTransform.position = Vector3.Lerp( startValue, endValue, eased );
			if( isPositionTweenAlsoWithScale )
			{
				myTransform.localScale = baseScale * Mathf.Lerp( posTweenWithScaleStart, 1f, eased );
			}
		}
		else
		{
			myTransform.localScale = baseScale * eased;
		}
	}

	private void NextPhase( Phase next )
	{
		phase = next;
		// Time beyond the previous phase's end is not carried over.
		phaseTime = 0f;
	}

	private void End()
	{
		// Cleared before the delegate runs, so a delegate that calls DoStart is not undone.
		m_isInProgress = false;
		if( endedTweenDelegate != null )
		{
			endedTweenDelegate();
		}
	}

	private void PlaySound()
	{
		if( myClip != null && mySource != null )
		{
			mySource.PlayOneShot( myClip );
		}
	}

	private static float Percent( float time, float total )
	{
		// A zero or negative length finishes at once; otherwise a time of 0.3 out of 0.6 gives
		// 0.5, capped at 1.
		return total <= 0f ? 1f : Mathf.Min( time / total, 1f );
	}
}
