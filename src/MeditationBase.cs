/*
 * Base component for a meditation chapter that keeps a running time and a pause flag, leaving
 * per-frame work and pause handling to subclasses. Unity's Start resets the time and then calls
 * ResetEverything, which pauses the chapter. Unity's Update forwards to DoUpdate. Setting isPaused
 * passes the new value to the virtual SetPaused hook, but a request to unpause is refused while
 * isActive, inherited from MeScriptBase, is false.
 */
using UnityEngine;

public class MeditationBase : MeScriptBase
{
    //------------------------------------------------------------------
    // For playback with fixed duration videos
    public enum MedEndMode
    {
        DEFAULT,                // Set by us! Currently waits for voices to be done first
        WHEN_VOICES_DONE,       // ends when the last voice audio is done
        FIXED_DURATION,         // after the specified time in level.xml file.
    };

    [HideInInspector]
    public float devPlaySpeed = 1.0f;


    //------------------------------------------------------------------
    public MedEndMode myEndMode = MedEndMode.DEFAULT;


    //================================================================================
    // Internal stuff..
    //================================================================================

    private float maxVoiceDuration = 0;

    //------------------------------------------------------------------
    [HideInInspector]
    public float maxComputedLength = 0;

    //------------------------------------------------------------------
    private bool m_isPaused = false;

    //------------------------------------------------------------------
    public float GetMaxVoiceDuration()
    {
        return this.maxVoiceDuration;
    }

    //================================================================================
    public float timeCurrent
    {
        get;
        set;
    }

    public float maxMeditationLength = 300.0f; // 5 Minutes

    public bool isPaused
    {
        get
        {
            return m_isPaused;
        }
        set
        {
            // Pausing is always accepted, but unpausing needs isActive. A refused request only
            // logs, leaving m_isPaused and the SetPaused hook untouched.
            if (isActive == false && value == false)
            {
                Debug.Log("Meditation[" + this.name +"] tried to set isPaused to false when not active.");
            }
            else
            {
                m_isPaused = value;
                this.SetPaused(m_isPaused);
            }
        }
    }

    //================================================================================
    void Start()
    {
        // ResetEverything runs second, so the chapter begins paused with time at zero. Any
        // subclass override of ResetEverything also runs here.
        ResetDefaults();
        ResetEverything();
    }
    //================================================================================
    public void ResetDefaults()
    {
        timeCurrent = 0.0f;
    }

    //================================================================================
    protected virtual void SetPaused(bool newValue)
    {
    }

    //================================================================================
    void Update()
    {
        // Subclasses put per-frame work in a DoUpdate override rather than declaring their own
        // Update.
        DoUpdate();
    }

    //================================================================================
    // OVERRIDES
    //================================================================================

    //================================================================================
    protected virtual void DoUpdate()
    {
    }
    //================================================================================
    public virtual void ResetEverything()
    {
        // Goes through the isPaused setter, so SetPaused(true) is called even on an inactive
        // chapter.
        isPaused = true;
        timeCurrent = 0.0f;
    }

    //================================================================================
    public float RecomputeMaxComputedLength()
    {
        // Stores a fixed 10 in maxComputedLength and returns it.
        maxComputedLength = 10.0f;
        return this.maxComputedLength;
    }
    
    //================================================================================
    public override void SetActive(bool newValue, float timeOffset)
    {
        // isActive is read before the base call so the value after the call can be compared
        // against it to detect a change.
        bool oldValue = isActive;
        base.SetActive(newValue, timeOffset);

        // Nothing more to do...
        if (isActive == oldValue)
            return;
    }

}
