/*
 * Scene-wide coordinator for meditation playback, reached through GetInstance, which finds it on
 * the GameObject named "Main Script Holder" and caches it. It holds Inspector-assigned audio
 * sources, cameras and menu panels, reads and sets pause state through the current chapter, and
 * swaps the voice clip. LoadAllPreferences and SavePlayerPrefs wrap GameManager's load and save
 * and add two keys of their own: the first-start flag and the last version run. LoadAllPreferences
 * must run before AppStarted; otherwise the stored first-start flag is still false and first-start
 * handling runs again.
 */
using UnityEngine;


public class MeditationManager : MonoBehaviour
{
    //================================================================================
    [HideInInspector]
    public bool versionWasChangedSinceLastRun = false; // default

    //----------------------------------------------------
    [HideInInspector]
    public string lastVersionExecuted = "0.1";  // should always be significantly lower
    public string currentAppVersion = "0.2";

    //----------------------------------------------------
    public Material explosionParticleRenderMaterial;

    /// <summary>
    /// Saved to PlayerPrefs as 1 or 0. It guards AppStarted so that first-start handling happens
    /// only once across runs.
    /// </summary>
    private bool firstTimeStartedAppDone = false;

    //----------------------------------------------------
    [HideInInspector]
    public bool displayedHeadphonesSuggestion = false;

    //----------------------------------------------------
    // Used for our current chapter
    [HideInInspector]
    public MeditationBase curChapter;


    //----------------------------------------------------
    public AudioSource musicAudioSource;   
    public AudioSource voiceAudioSource;
    public AudioSource uiAudioSource;
    public AudioSource uiAudioSourceButtonClick;
    private GameObject musicAudioGameObject;


    //================================================================================
    public Color mainCameraBackgroundColor = new Color(5f / 255, 5f / 255, 17f / 255, 0);

    //================================================================================

    //================================================================================
    // INSTANCING 
    //================================================================================
    private static MeditationManager instance = null;

    //--------------------------------------------------------------------------------
    public static MeditationManager GetInstance()
    {
        // Lazy lookup by exact object name. If no such object exists, GameObject.Find returns null
        // and the GetComponent call throws.
        if (instance == null)
        {
            GameObject myObj = GameObject.Find("Main Script Holder");
            instance = myObj.GetComponent<MeditationManager>();
        }

        return instance;
    }

    //--------------------------------------------------------------------------------
    private void Start()
    {
        // Caches the instance at startup so later GetInstance calls skip the name search.
        MeditationManager.GetInstance();
    }

    //================================================================================
    // GUTS 
    //================================================================================

    public Camera cameraGUI;
    public Camera cameraMain;
    public Camera cameraGardavio;

    public GameObject lowresMainMenuPanel;
    public GameObject lowresMeditationMenuPanel;
    public GameObject lowresMainMenuDragControl;

    public GameObject highresMainMenuPanel;
    public GameObject highresMeditationMenuPanel;
    public GameObject highresMainMenuDragControl;

    public GameObject twoXresMainMenuPanel;
    public GameObject twoXresMeditationMenuPanel;
    public GameObject twoXresMainMenuDragControl;


    //================================================================================
    public void HandleResolutionChange()
    {
    }

    //================================================================================
    public void SetAudioClip(AudioClip audioFile)
    {
        // Assigns the clip when the argument is null (clearing the source), when the source has no
        // clip, or when the names differ. A different clip with the same name as the current one
        // is not swapped in.
        if (audioFile == null || voiceAudioSource.clip == null ||
            voiceAudioSource.clip.name != audioFile.name)
        {
            voiceAudioSource.clip = audioFile;
        }
    }


    //================================================================================
    public void AppStarted()
    {
        if (firstTimeStartedAppDone == false)
        {
            // The flag is set before saving so SavePlayerPrefs writes 1 and later runs skip this
            // block. The analytics call also restarts the heartbeat countdown.
            firstTimeStartedAppDone = true;

            GameManager.Inst().HandleFirstStartOfApp();

            SavePlayerPrefs();

            MeUtils.AnalyticsLog("1st Start of App");

        }
    }

    //================================================================================
    private void ResetEverything()
    {
    }

    //================================================================================
    public void HandleFinishedMeditation(MeditationBase finishedChapter)
    {
       
    }

    //================================================================================
    public MeditationBase GetCurrentChapter()
    {
        return this.curChapter;
    }

    //================================================================================
    public void ChangeToMeditation(MeditationBase newChapter)
    {
    }

    //================================================================================
    public void ChangeToMainMenuMeditation()
    {
    }

    //================================================================================
    public bool IsCurrentlyMainMenu()
    {
        return false;
    }

    //================================================================================
    public bool IsPaused()
    {
        // With no current chapter, the manager reports paused.
        bool val = true;
        if (curChapter != null)
            val = curChapter.isPaused;

        return val;
    }
    //================================================================================
    public void Pause()
    {
        // Does nothing when no chapter is set.
        if (curChapter != null)
            curChapter.isPaused = true;
    }

    //================================================================================
    public void LoadAllPreferences()
    {
        bool needsSave = false;

        // Encryption is switched on before GameManager reads any values.
        Gardavio.PlayerPrefsFast.EnableEncryption(true);

        GameManager gm = GameManager.Inst();
        gm.LoadAllPreferences();

        // Started app
        firstTimeStartedAppDone = PlayerPrefs.GetInt(MeUtils.PLAYER_PREF_FIRSTTIME_STARTEDAPP_DONE, 0) == 1;
        
        // Check for new version
        string initialValue = "NeverRunBefore";
        // The sentinel default tells a first run apart from one that saved a version. A first run
        // saves but leaves versionWasChangedSinceLastRun false. A stored "0.1" against a current
        // "0.2" sets it to true.
        lastVersionExecuted = PlayerPrefs.GetString(MeUtils.PLAYER_PREF_LAST_VERSION_RUN, initialValue);

        // Brand new
        if (lastVersionExecuted == initialValue)
        {
            needsSave = true;
            Debug.Log("FIRST RUN - LastVersionExecuted was [" + lastVersionExecuted + "], currentAppVersion[" + currentAppVersion + "], version changed [" + versionWasChangedSinceLastRun + "]");
        }
        else if (lastVersionExecuted != currentAppVersion)
        {
            versionWasChangedSinceLastRun = true;
            needsSave = true;
            Debug.Log("Version Changed -- LastVersionExecuted was [" + lastVersionExecuted + "], currentAppVersion[" + currentAppVersion + "], version changed [" + versionWasChangedSinceLastRun + "]");
        }

        // Update to the current version number
        lastVersionExecuted = currentAppVersion;

        // When the stored version already equals currentAppVersion, nothing has changed and no
        // save happens. Otherwise the save writes currentAppVersion.
        if (needsSave)
            SavePlayerPrefs();
    }

    //================================================================================
    public void SavePlayerPrefs()
    {
        // GameManager saves its own keys first. PlayerPrefs.Save then writes all pending changes
        // to disk, including the two keys set here.
        GameManager gm = GameManager.Inst();
        gm.SavePlayerPrefs();

        // Started App
        PlayerPrefs.SetInt(MeUtils.PLAYER_PREF_FIRSTTIME_STARTEDAPP_DONE, firstTimeStartedAppDone ? 1 : 0);

        // Check for new version
        PlayerPrefs.SetString(MeUtils.PLAYER_PREF_LAST_VERSION_RUN, lastVersionExecuted);

        PlayerPrefs.Save();
    }

    //================================================================================
    public void DoSecretResetChapters()
    {
    }
}
