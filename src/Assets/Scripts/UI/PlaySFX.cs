/*
 * Null-safe entry points for UI events, leading to AudioManager's once-per-frame effects or to its
 * UI source that plays during pause.
 */
using UnityEngine;

public class PlaySFX : MonoBehaviour
{
    public void Play(AudioClip clip)
    {
        if (clip != null)
        {
            AudioManager.Instance.PlaySFX(clip);
        }

    }
    
    public void UIPlay(AudioClip clip)
    {
        if (clip!=null) AudioManager.Instance.PlayUISFX(clip);
    }
}
