/*
 * Routes EventManager messages to audio playback. While the object is enabled, "RunnerSFX" looks
 * up a named clip in the inspector list and hands it to AudioManager.Instance, and
 * "StopRunnerMusic" stops the music with an optional fade. Subscriptions are added in OnEnable and
 * removed in OnDisable, so a disabled object receives neither event.
 */
using System.Collections.Generic;
using UnityEngine;

public class RunnerAudioManager : MonoBehaviour
{
    [System.Serializable]
    public struct RunnerSFXKey
    {
        public string name;
        public AudioClip clip;
    }

    [SerializeField]
    private List<RunnerSFXKey> sfxList;

    private void OnEnable()
    {
        EventManager.StartListening("RunnerSFX", TriggerSFX);
        EventManager.StartListening("StopRunnerMusic", StopMusic);
    }

    private void OnDisable()
    {
        EventManager.StopListening("RunnerSFX", TriggerSFX);
        EventManager.StopListening("StopRunnerMusic", StopMusic);
    }

    /// <summary>
    /// A message without a "name" key is ignored. Otherwise the first list entry whose name matches
    /// is played, and if nothing matches, nothing plays. The value must be a string.
    /// </summary>
    private void TriggerSFX(Dictionary<string, object> message)
    {
        if (!message.ContainsKey("name"))
        {
            return;
        }

        string key = (string) message["name"];

        foreach (RunnerSFXKey sfx in sfxList)
        {
            if (sfx.name == key)
            {
                AudioManager.Instance.PlaySFX(sfx.clip);
                return;
            }
        }

    }

    /// <summary>
    /// The fade defaults to 0 when "fadeoutDuration" is absent. When it is present it must be a
    /// boxed float, because unboxing a boxed int or double with this cast throws.
    /// </summary>
    private void StopMusic(Dictionary<string, object> message)
    {
        float fadeTime = 0;
        if (message.ContainsKey("fadeoutDuration"))
        {
            fadeTime = (float) message["fadeoutDuration"];
        }

        AudioManager.Instance.StopMusic(fadeTime);
    }


}
