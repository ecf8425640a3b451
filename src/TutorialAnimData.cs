using UnityEngine;

public class TutorialAnimData : MonoBehaviour {

	/// <summary>
	/// Step kinds the tutorial sequence runs; only the two REMINDER kinds can finish early on a
	/// player condition.
	/// </summary>
	public enum AnimType
	{
		TEXT,
		TIME_DELAY,
		INITIAL_CHANGE,		// Setup for wait for condition, i.e. start the personal space fx
		WAIT_FOR_CONDITION,
		SHOW_HAPPY,
		REMINDER_WAITING_FOR_TAPS,
		REMINDER_WAITING_FOR_UPGRADE
	}

	public AnimType myType;

	[Multiline]
	public string displayText = string.Empty;
	public float totalDuration = 3.0f;
	public float delayToAction = 0.25f;

	/// <summary>
	/// Levels bounding when this step runs; a negative maxLvlReq means no upper bound.
	/// </summary>
	public int minLvlReq = 1;

	public int maxLvlReq = -1;

	public int numTapsForComplete = -1;

	// Basically want to know if a certain number of taps for a given upgrade, i.e 3 of eyes
	public Upgrade upgradeForComplete;
	public int upgradeNumTimesForComplete = 1;

	/// <summary>
	/// Set once the step's action has fired; a performed step is chosen again only while it is
	/// still active.
	/// </summary>
	public bool hasPerformedAction;
	[HideInInspector]
	public bool isActive;	// Active after its min value lvl has been reached

	// This is a float by default, int makes Unity scrunch up the Inspector stuff, FYI
	public float numericValue;

	public AudioClip audioClip;
	
	public bool IsEligible() {
		
		GameManager gm = GameManager.Inst();
		
		// Eligible from minLvlReq on, up to maxLvlReq when one is set.
		bool result = ( minLvlReq <= gm.curLevel && ( maxLvlReq < 0 || maxLvlReq >= gm.curLevel ) );
		return result;
	}
	
	public bool IsCompleteable() {
		return ( myType == AnimType.REMINDER_WAITING_FOR_TAPS || 
		        myType == AnimType.REMINDER_WAITING_FOR_UPGRADE );
	}
	
	public bool IsCompleted() {
		
		GameManager gm = GameManager.Inst();
		
		// With no upgrade assigned the count is -1, so an upgrade reminder can never complete
		// unless upgradeNumTimesForComplete is -1 or less.
		int upgradeNumTimes = ( upgradeForComplete == null ? -1 : upgradeForComplete.numTimesUpgraded );
		
		bool result = ( myType == AnimType.REMINDER_WAITING_FOR_TAPS && gm.cumTotalTapScore >= numTapsForComplete );
		result |= ( myType == AnimType.REMINDER_WAITING_FOR_UPGRADE && upgradeNumTimes >= upgradeNumTimesForComplete );
		
		return result;

	}
}
