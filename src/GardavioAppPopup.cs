/*
 * Drives one app popup's spawn and tap feedback. Start scans the object's iTweenEvent components,
 * keeps those whose tweenName matches the three configured names, then marks the popup disabled.
 * PlaySpawnAnim and PlayTappedAnim play whichever of those tweens were found and fire a one-shot
 * clip through MeditationManager's UI audio source. The enabled flag is only stored here, and
 * neither animation method checks it, so callers decide when to play them.
 */
using UnityEngine;
using UnityEngine.UI;

// This script defines app popups around the app. Just clone the prototype in the scene and place it somewhere. Make sure the script is on the clone.

// this controls the popups.
public class GardavioAppPopup : MonoBehaviour
{
    bool m_isEnabled = false;

#region simple vars
    public float maxDuration = 30.0f;
    [HideInInspector]
    public float timeAlive;
    public float weightedChanceToAppear = 0.3f;

    public AudioClip audioWhenLinkAppears;
    public AudioClip audioWhenTapped;

    public string startTweenName = "Start Tween";
    public string tappedTweenName = "Tapped Tween";
    public string startTweenName2 = "Start Tween 2";
    public string clinkLinkInfo = string.Empty;
#endregion

#region complex vars
#endregion

    #region private vars
    iTweenEvent tweenSpawned;
    iTweenEvent tweenSpawned2;
    iTweenEvent tweenTapped;
    #endregion

    //--------------------------------------------------------------
    public bool isEnabled
    {
        set { SetIsEnabled(value); }
        get { return m_isEnabled; }
    }

    //--------------------------------------------------------------
    void Start()
    {
        // Matching is by exact name. If several tweens share a name, the last one in component
        // order wins. A tween matching startTweenName is never also taken as the tapped or second
        // tween.
        var tweens = GetComponents<iTweenEvent>();
        for (int i = 0; i < tweens.Length; ++i)
        {
            if (tweens[i].tweenName == startTweenName)
            {
                tweenSpawned = tweens[i];
            }
            else if (tweens[i].tweenName == tappedTweenName)
            {
                tweenTapped = tweens[i];
            }
            else if (tweens[i].tweenName == startTweenName2)
            {
                tweenSpawned2 = tweens[i];
            }
        }

        SetIsEnabled(false);
    }

    //--------------------------------------------------------------
    public void SetIsEnabled(bool value)
    {
        m_isEnabled = value;
    }

    //--------------------------------------------------------------
    public void PlaySpawnAnim()
    {
        if (tweenSpawned != null)
        {
            // Scale is zeroed first so the start tween grows the popup from nothing rather than
            // from whatever size it was last left at.
            transform.localScale = Vector3.zero;
            tweenSpawned.Play();
        }
        if (tweenSpawned2 != null)
        {
            tweenSpawned2.Play();
        }

        if (audioWhenLinkAppears != null)
        {
            MeditationManager.GetInstance().uiAudioSource.PlayOneShot(audioWhenLinkAppears);
        }

    }

    //--------------------------------------------------------------
    public void PlayTappedAnim()
    {
        if (tweenTapped != null)
        {
            tweenTapped.Play();
        }

        if (audioWhenTapped != null)
        {
            MeditationManager.GetInstance().uiAudioSource.PlayOneShot(audioWhenTapped);
        }
    }
}
