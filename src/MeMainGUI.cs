/*
 * Picks the GUI resolution for the running device and keeps the GUI camera and backdrop in step
 * with screen size and orientation. Copies can exist with different desiredGuiRes values; each
 * works out the same actual resolution, and Start and most handlers return early unless the two
 * match. Awake stores a device type from the screen size. Start maps that type to a resolution,
 * disables the other resolutions' panels, loads preferences and tells MeditationManager the app
 * has started. Update then calls HandleResolutionChange when orientation, screen size or camera
 * size changes.
 */
using UnityEngine;

public class MeMainGUI : MonoBehaviour {
	
	public enum GUI_RES { LOWRES, HD, TWO_X };
	public enum UI_BTN_TYPE { CHAPTER_ONE = 0, CHAPTER_TWO, CHAPTER_THREE, CHAPTER_FOUR, 
								CHAPTER_FIVE, BONUS_ONE, BONUS_TWO, BONUS_THREE, BONUS_FOUR, BONUS_FIVE,
								PURCHASE1, PURCHASE2, PURCHASE3, CREDITS, REVIEW, EMAIL, BONUS_BTN, MOREAPPS,
								BACK_TO_MAIN_BTN, BONUS_SIX, BONUS_SEVEN, DEFAULT = 99 };
	/// <summary>
	/// CHAPTER_ONE through BONUS_SEVEN are 21 values; DEFAULT, set apart at 99, is not counted.
	/// </summary>
	public static int NUM_UI_BTN_TYPES = 21;
	
	public GUI_RES desiredGuiRes = GUI_RES.HD;
	
	private GUI_RES actualGuiRes = GUI_RES.HD;
	
	private bool isAppStarted = false;
	
	int mLastWidth;
	int mLastHeight;
	float mLastOrthographicSize;
	
	DeviceOrientation orientation;

	public AudioClip btnClick1;
	public AudioClip btnClick2;
	
	private bool isScreenTimeOutEnabled = false;
	
	public GameObject uiRoot;
	
	/// <summary>
	/// Checks run in order: either side at 480 gives IPHONE_OLD, 640x1136 matches the 640 test,
	/// 1536x2048 reaches the width test, and 768x1024 falls to the last branch.
	/// </summary>
	void Awake() {
		// Here we set the current resolution based on the device we find ourselves in.  We then
		// activate/diable the appropriate menu(s) under Start().  Doing this here in Awake allows
		// objects on each menu to set itself up in Start() based on the current resolution determined
		// here.
		if (Screen.width == 480 || Screen.height == 480)						// iPhone 3G
			MeUtils.currentDeviceType = MeUtils.DeviceType.IPHONE_OLD;
		else if (Screen.width == 960 || Screen.height == 960 || 				// iPhone 4/4S
			Screen.width == 640 || Screen.height == 640)						// iPod 4/5 (640 * 1136)
			MeUtils.currentDeviceType = MeUtils.DeviceType.IPHONE_NEW;
		else if (Screen.width >= 1200 || Screen.height > 1200) // iPad 3 (1536x2048)
			MeUtils.currentDeviceType = MeUtils.DeviceType.IPAD3;
		else 																	// iPad 1 or iPad 2
			MeUtils.currentDeviceType = MeUtils.DeviceType.IPAD1_OR_BETTER;
	}
	
	void Start() {
		MeditationManager med_manager = MeditationManager.GetInstance();
		
		

		// IPHONE_NEW and the final branch both give HD, so only IPHONE_OLD and IPAD3 move away
		// from HD.
		if ( MeUtils.currentDeviceType == MeUtils.DeviceType.IPHONE_OLD ) {
			actualGuiRes = GUI_RES.LOWRES;
		}
		else if ( MeUtils.currentDeviceType == MeUtils.DeviceType.IPAD3 ) {
			actualGuiRes = GUI_RES.TWO_X;
		} else if ( MeUtils.currentDeviceType == MeUtils.DeviceType.IPHONE_NEW ) {
			actualGuiRes = GUI_RES.HD;
		} else {
			actualGuiRes = GUI_RES.HD;
		}
		
		// The GUI manager for each type (lowres, hd, 2x) is active always, so disable
		// the managers we're not going to use.
		if ( actualGuiRes != desiredGuiRes ) {
			return;
		}
		
		// Only the matching copy reaches this point, and it disables the panels and drag controls
		// of the other two resolutions.
		if ( actualGuiRes != GUI_RES.LOWRES ) {			
			CompletelyDisableInactivePanel( med_manager.lowresMainMenuPanel );
			CompletelyDisableInactivePanel( med_manager.lowresMeditationMenuPanel );
			
			CompletelyDisableInactivePanel( med_manager.lowresMainMenuDragControl );
		}
		
		if ( actualGuiRes != GUI_RES.HD )	{	
			CompletelyDisableInactivePanel( med_manager.highresMainMenuPanel );
			CompletelyDisableInactivePanel( med_manager.highresMeditationMenuPanel );
			
			CompletelyDisableInactivePanel( med_manager.highresMainMenuDragControl );
		}
			
		if ( actualGuiRes != GUI_RES.TWO_X ) {
			CompletelyDisableInactivePanel( med_manager.twoXresMainMenuPanel );
			CompletelyDisableInactivePanel( med_manager.twoXresMeditationMenuPanel );
			
			CompletelyDisableInactivePanel( med_manager.twoXresMainMenuDragControl );
		}
		
		Debug.Log("OS [" + SystemInfo.operatingSystem + "]. Enabling [" + this.name + "]." + " Screen size [" + Screen.width + "x" + Screen.height + "].");
		
		med_manager.LoadAllPreferences();
		
		// Adjust again just to be sure we're in the correct orientation.
		AdjustOrientation();
		HandleResolutionChange();
		
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		
		isAppStarted = true;
		med_manager.AppStarted();
	}
	
	public void DisableDevModeAsAppropriate() {
	}
	
	/// <summary>
	/// Preferences are saved on both pause and resume, because pause is not checked, but never
	/// before Start has finished.
	/// </summary>
	public void OnApplicationPause(bool pause) {
		if ( !IsTheActiveGUI() || !isAppStarted) {
			return;
		}
		MeditationManager manager = MeditationManager.GetInstance();
		
		manager.SavePlayerPrefs();
	}
	
	void CompletelyDisableInactivePanel( GameObject panelObj ) {

		if ( panelObj != null ) {
			Renderer[] rendererRoots = panelObj.GetComponentsInChildren<Renderer>();
			foreach ( Renderer rendererRoot in rendererRoots ) {
				rendererRoot.enabled = false;
			}
			Collider[] colliderRoots = panelObj.GetComponentsInChildren<Collider>();
			foreach ( Collider colliderRoot in colliderRoots ) {
				colliderRoot.enabled = false;
			}
			
			panelObj.SetActive( false );
		}
	}
	
	public bool IsDevModeEnabled() {
		return false;
	}
	
	public bool IsTheActiveGUI() {
		return actualGuiRes == desiredGuiRes;
	}
	
	void Update () {
	// 'Update' is called by Unity once per frame.
		if ( !IsTheActiveGUI() ) {
			return;
		}
	
		// Update our managed camera resolution based on the actual screen size of the running game.
		MeditationManager med_manager = MeditationManager.GetInstance();
		
		// An orientation change takes priority, and Unknown readings never count as one.
		// Otherwise, a new screen size or a camera size that differs from the one last set
		// triggers the same update.
		if ( orientation != Input.deviceOrientation && Input.deviceOrientation != DeviceOrientation.Unknown) {
			
			AdjustOrientation();

			HandleResolutionChange();
		} else if ( mLastWidth != Screen.width || mLastHeight != Screen.height ||
					( med_manager.cameraGUI != null && 
			  		  mLastOrthographicSize != med_manager.cameraGUI.orthographicSize ) ) {
			HandleResolutionChange();
		}
	}
	
	
	public void SetupExplodeToFillScreenControl() {
	}
	
	public void SetupExplodePlayButtonInControl() {
	}
	

	
	public void EtceteraButtonClicked_ForReview( string theButtonClicked ) {
	}
	
	
	public void OnGUI () {
		if ( !IsTheActiveGUI() ) {
			return;
		}
	}
	
	// new value is off if "false"
	public void SetScreenTimeoutEnabled( bool newValue ) {
		if ( !IsTheActiveGUI() ) {
			return;
		}
		
		isScreenTimeOutEnabled = newValue;
		if ( isScreenTimeOutEnabled ) {
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
		}
		else {
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
		}
	}
	
	public void DoResetEnabledMeditations() {
		if ( !IsTheActiveGUI() ) {
			return;
		}
	}
	

	
	void AdjustOrientation() {
		if ( !IsTheActiveGUI() ) {
			return;
		}
		orientation = Input.deviceOrientation;
	}
	
	void HandleResolutionChange() {
		if ( !IsTheActiveGUI() ) {
			return;
		}

		MeditationManager med_manager = MeditationManager.GetInstance();
		string outStr = string.Empty;
		mLastWidth	= Screen.width;
		mLastHeight	= Screen.height;
		
		GameObject flatPlaneGO	= GameObject.FindGameObjectWithTag( "FlatPlane" );
		
		if ( flatPlaneGO != null ) {
			float ratio, heightScale, widthScale;
			// ratio is the long side over the short side, so it is at least 1. A 1136x640 screen
			// gives 1.775, stretching the plane to 1.775 on x and moving it to (-8.875, -5, 0).
			if( Screen.height <= Screen.width ) {
				ratio		= ((float)Screen.width) / ((float)Screen.height);
				heightScale	= (1136.0f / ((float)Screen.height)) * 1.0f;
				widthScale	= heightScale * ratio;
			}
			else {
				ratio		= ((float)Screen.height) / ((float)Screen.width);
				widthScale	= (1136.0f / ((float)Screen.width)) * 1.0f;
				heightScale	= widthScale * ratio;
			}
			outStr = "HandleResolutionChange -- Orientation is " + Input.deviceOrientation + ", ratio is " + ratio + 
				", width " + Screen.width + ", height " + Screen.height + ", heightScale " + heightScale +
				", widthScale " + widthScale;
			
			flatPlaneGO.transform.localScale	= new Vector3( ratio, 1.0f, 1.0f );
			flatPlaneGO.transform.position	= new Vector3( -5.0f*ratio, -5.0f, 0.0f );
		}
		
		// Orthographic size is half the view height, so half the screen height makes one world
		// unit one pixel (320 on a 640-high screen). The cached value lets Update spot and undo
		// any other change to the camera size.
		mLastOrthographicSize = Screen.height / 2.0f;
		if ( med_manager.cameraGUI != null ) {
			med_manager.cameraGUI.orthographicSize = mLastOrthographicSize;
			
			outStr += ", newOrthoSize = " + mLastOrthographicSize;
		}
		
		med_manager.HandleResolutionChange();
	}
}
