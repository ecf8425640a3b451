/*
 * Groups a skin's type with its audio clips and timings. Only the multiplier-upgrade sounds are
 * played here, through GameManager's default audio source.
 */
using UnityEngine;

public class SkinInfo : MonoBehaviour 
{
	public enum SkinType
	{
        UNKNOWN	= 0,
		HAPPY 		= 1,
		BACKGROUND 	= 2,
		AUDIO 		= 3
	}

	public SkinType myType;
	public AudioClip[] audioMultiplierUpgrades;
	public AudioClip[] audioKudos;
    public AudioClip[] audioFirstTapAfterLongBreak;
	public AudioClip audioBlissBegin;
	public AudioClip audioBlissEnd;
	public AudioClip audioBoostBegin;
	public AudioClip audioBoostEnd;
	public AudioClip audioMiniBegin;
	public AudioClip audioMiniEnd;

	public float delayBetweenAudioFirstTap = 20.0f;

    public AudioClip audioSoundNearEndOfBliss;

    public float audioLengthOfSoundNearEndOfBliss = 3.0f;
	// Use this for initialization
	void Start () 
	{
		
	}
	
	public void PlayAudioMultiplierUpgrade( int newMultiplier )
	{
		// Multipliers map one-based onto the array, so multiplier 3 plays clip index 2. Values
		// past the array length play nothing.
		if ( newMultiplier <= audioMultiplierUpgrades.Length )
		{
			GameManager.Inst().audioSourceDefault.PlayOneShot( audioMultiplierUpgrades[newMultiplier-1] );
		}
	}
}
