using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Steps through child TutorialAnimData in hierarchy order, which is assumed sorted by minLvlReq
/// because the scan stops at the first step above the current level.
/// </summary>
public class TutorialManager : MonoBehaviour
{
	[HideInInspector]
	public WinAnimData currentAnimData;
	
	[HideInInspector]
	public List< TutorialAnimData > tutorialAnimData = new List< TutorialAnimData >();
	
	public int currentAnimDataIndex = -1;
	
	private float timeActiveInCurrentPhase;
	
	private bool isInitialized;
	
	public void Start() {
		
		// Steps are gathered in Start; Initialize must also be called before DoFixedUpdate does
		// anything.
		TutorialAnimData[] tutorialAnimDataArray = MeUtils.FindFirstChildComponents< TutorialAnimData >( gameObject );
		foreach ( TutorialAnimData tempTutorialAnimData in tutorialAnimDataArray ) {
			tutorialAnimData.Add( tempTutorialAnimData );	
		}
		
	}

	
	public void Initialize() {
		
		timeActiveInCurrentPhase = 0.0f;

		isInitialized = true;
	}
	
	public TutorialAnimData GetNextAnimData() {
		TutorialAnimData nextAnimData = null;
		
		GameManager gm = GameManager.Inst();
		int currentLevel = gm.curLevel;
		
		int numAnimsData = tutorialAnimData.Count;
		
		if ( currentAnimDataIndex < 0 ) {
			currentAnimDataIndex = 0;
		}
		
		bool foundActiveAnim = false;
		int highestMinLevelFound = -1;
		int highestMinLevelFoundIndex = currentAnimDataIndex;
		// The scan starts at the saved index and picks the eligible step with the highest
		// minLvlReq, so earlier steps of lower levels are skipped over.
		int i;
		for ( i = currentAnimDataIndex; i < numAnimsData 
        	                              && tutorialAnimData[ i ].minLvlReq <= currentLevel; i++ ) {
			
			TutorialAnimData tempAnimData = tutorialAnimData[ i ];
			
			// A SHOW_HAPPY step not yet performed triggers the player's return to normal when it is
			// scanned, whether or not it is chosen.
			if ( tempAnimData.myType == TutorialAnimData.AnimType.SHOW_HAPPY && tempAnimData.minLvlReq <= currentLevel && !tempAnimData.hasPerformedAction ) {
				
				// This indicates we're setting the player in motion
				gm.player.DoWinGameReturnToNormal( tempAnimData.totalDuration );
				
			}
			
			// If I know it has been performed in a past level, but this is the last one, then we show it again only
			// if it's completeable, i.e waiting for taps or waiting for upgrade
			if ( tempAnimData.IsEligible() && tempAnimData.minLvlReq > highestMinLevelFound ) {
				
				if ( tempAnimData.hasPerformedAction == false || tempAnimData.isActive ) {
					highestMinLevelFoundIndex = i;
					highestMinLevelFound = tempAnimData.minLvlReq;
					nextAnimData = tempAnimData;
					foundActiveAnim = true;
				}
			}
			
		}
		
		if ( foundActiveAnim == false ) {
			// Nothing found moves the index to the first step above the current level, so a
			// later level's scan finds its steps.
			currentAnimDataIndex = i;
		}
		else {
			currentAnimDataIndex = highestMinLevelFoundIndex;
		}
		
		return nextAnimData;
	}
	
	public void DoFixedUpdate( float deltaTime ) {
		
		GameManager gm = GameManager.Inst();
		// The tutorial pauses entirely while the win sequence plays.
		if ( !isInitialized || gm.winGameIsActive ) {
			return;
		}
		
		TutorialAnimData currentAnimData = GetNextAnimData();
		
		if ( currentAnimData != null ) {
			
			if ( !currentAnimData.isActive && currentAnimData.IsEligible() ) {
				currentAnimData.isActive = true;
				timeActiveInCurrentPhase = 0.0f;
			}
			
			if ( currentAnimData.isActive ) {
				
				timeActiveInCurrentPhase += deltaTime;
				
				// An action fires once the step has been active longer than delayToAction.
				bool isStartActionTime = !currentAnimData.hasPerformedAction && 
					( timeActiveInCurrentPhase > currentAnimData.delayToAction );
				
				if ( isStartActionTime ) {
					if ( currentAnimData.myType == TutorialAnimData.AnimType.TEXT ||
					    currentAnimData.myType == TutorialAnimData.AnimType.REMINDER_WAITING_FOR_TAPS ||
					    currentAnimData.myType == TutorialAnimData.AnimType.REMINDER_WAITING_FOR_UPGRADE ) {
						// Show the bubble for the remaining amount of time
						float bubbleDuration = currentAnimData.totalDuration - currentAnimData.delayToAction;
						string theStr = currentAnimData.displayText;
						if ( theStr != string.Empty ) {
							
							// Factor in larger amounts of time (i.e. more LINGER time) if the message is longer
							// Also play with the fade in and fade out times
							if ( bubbleDuration < 1.0f ) {
								// Fade times grow with bubble length, and the linger time
								// subtracts the fades, e.g. a 3 s bubble gets 0.8 in, 0.3 out and
								// 1.9 of linger.
								gm.theUI.ShowTutorialPopupText( theStr, 0.0f, 
								                               0.15f, 0.1f, bubbleDuration - 0.25f );
							}
							else if ( bubbleDuration < 1.8f ) {
								gm.theUI.ShowTutorialPopupText( theStr, 0.0f, 
								                               0.3f, 0.1f, bubbleDuration - 0.4f );
							}
							else {
								gm.theUI.ShowTutorialPopupText( theStr, 0.0f, 
								                               0.8f, 0.3f, bubbleDuration - 1.1f );
							}
						}
					}
					if ( currentAnimData.myType == TutorialAnimData.AnimType.SHOW_HAPPY ) {
						// Player happy and up
						
						// This indicates we're setting the player in motion
						gm.player.DoWinGameReturnToNormal( currentAnimData.totalDuration );
						
						//////////////////////////////////////////////
						// Play my coin dropped splash down audio!
						if ( currentAnimData.audioClip != null ) {
							MeditationManager med = MeditationManager.GetInstance();
			     			med.uiAudioSource.clip = currentAnimData.audioClip; 
			     			med.uiAudioSource.PlayDelayed( 1.0f ); 
						}
						
						
						currentAnimData.hasPerformedAction = true;	
					}
					else if ( currentAnimData.myType == TutorialAnimData.AnimType.REMINDER_WAITING_FOR_TAPS||
					         currentAnimData.myType == TutorialAnimData.AnimType.REMINDER_WAITING_FOR_UPGRADE ) {
						
						// Reminders never set hasPerformedAction here; a negative timer makes the
						// reminder repeat after its visible time, until completion or the
						// total-duration check ends it.
						timeActiveInCurrentPhase = -( currentAnimData.totalDuration - currentAnimData.delayToAction );
					}
					else {
						// No action needs to be performed, this is, however, the condition for switching the anim
						currentAnimData.hasPerformedAction = true;
					}
				}
				
				// Deactivate current, goto next animdata
				if ( ( currentAnimData.IsCompleteable() && currentAnimData.IsCompleted() ) || 
				     timeActiveInCurrentPhase > currentAnimData.totalDuration ) {
					
					// Marking performed before advancing keeps GetNextAnimData from choosing this
					// step again.
					currentAnimData.hasPerformedAction = true;
					currentAnimData.isActive = false;
					timeActiveInCurrentPhase = 0.0f;
					++currentAnimDataIndex;
				}
			}
		}
	}
	
	public void UpdateFromLevelChange() {
		
	}
	
	public void DoKarmaResetGame() {
		
		// Need to reset all the anims to default values
		int numAnimData = tutorialAnimData.Count;
		// Clears every step's flags and rewinds to the first step so the tutorial replays from the
		// start.
		for ( int i = 0; i < numAnimData; ++i ) {
			TutorialAnimData tempAnimData = tutorialAnimData[ i ];
			tempAnimData.hasPerformedAction = false;
			tempAnimData.isActive = false;
		}
		
		currentAnimDataIndex = 0;
		timeActiveInCurrentPhase = 0.0f;
	}
	
	public void SavePlayerPrefs() {
		
	}
	
	public void LoadPrefsAndReconfigure() {
	}
}
