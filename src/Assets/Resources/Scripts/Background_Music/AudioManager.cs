/*
 * Plays effects, UI sounds and music through three AudioSources and keeps their volumes in step
 * with the "MusicVolume" and "SFXVolume" player prefs on enable and on each "PlayerPrefUpdated"
 * event. Clips come in directly or by Addressables key under "SFX/" or "Music/". The loaded music
 * handle is held until the next one replaces it, while effect handles are released after their
 * clip ends. The current music key backs GetState and LoadState for saving.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Set in every Awake, so Instance returns whichever AudioManager woke most recently.
    /// </summary>
    private static AudioManager _instance;

    [SerializeField] private AudioSource sfxSource;
    [SerializeField] private AudioSource UIsfxSource;
    [SerializeField] private AudioSource musicSource;

    public static AudioManager Instance
    {
        get { return _instance; }
    }

    public float musicVolume = 1f;
    public float sfxVolume = 1f;

    private string musicAssetKey;
    private AsyncOperationHandle<AudioClip> musicHandle;
    /// <summary>
    /// Time.frameCount of the frame whose clips the list holds; -1 matches no frame, so the first
    /// PlaySFX call clears the list.
    /// </summary>
    private int clipTrackedFrame = -1;

    private List<AudioClip> clipsPlayedThisFrame;
    
    private void Awake()
    {
        _instance = this;
        clipsPlayedThisFrame = new List<AudioClip>();
    }

    private void Start()
    {
        musicVolume = PlayerPrefs.GetFloat("MusicVolume", 1f);
        sfxVolume = PlayerPrefs.GetFloat("SFXVolume", 1f);
        
        musicSource.volume = musicVolume;
        sfxSource.volume = sfxVolume;
        UIsfxSource.volume = sfxVolume;
        // Lets UI sounds keep playing while AudioListener.pause is true, as it is while the pause
        // screen is open.
        UIsfxSource.ignoreListenerPause = true;
    }

    private void OnEnable()
    {
        musicVolume = PlayerPrefs.GetFloat("MusicVolume", 1f);
        sfxVolume = PlayerPrefs.GetFloat("SFXVolume", 1f);
        
        musicSource.volume = musicVolume;
        sfxSource.volume = sfxVolume;
        UIsfxSource.volume = sfxVolume;
        
        EventManager.StartListening("PlayerPrefUpdated", OnPlayerPrefUpdated);
    }

    private void OnDisable()
    {
        EventManager.StopListening("PlayerPrefUpdated", OnPlayerPrefUpdated);
    }

    private void OnPlayerPrefUpdated(Dictionary<string, object> message)
    {
        // The message carries only the key, so the new value is re-read from PlayerPrefs; other
        // keys are ignored.
        if (!message.ContainsKey("PlayerPrefKey")) return;

        var playerPrefKey = (string)message["PlayerPrefKey"];

        if (playerPrefKey == "MusicVolume")
        {
            musicSource.volume = musicVolume = PlayerPrefs.GetFloat("MusicVolume", 1f);
        }

        if (playerPrefKey == "SFXVolume")
        {
            sfxSource.volume = UIsfxSource.volume = sfxVolume = PlayerPrefs.GetFloat("SFXVolume", 1f);
        }
    }
    
    public void PlaySFX(AudioClip clip)
    {
        // The list is reset on the first call of each frame, so a clip plays at most once per
        // frame: three hits with the same clip on one frame give one sound.
        if (clipTrackedFrame != Time.frameCount)
        {
            clipTrackedFrame = Time.frameCount;
            clipsPlayedThisFrame.Clear();
        }

        if (clipsPlayedThisFrame.Contains(clip))
        {
            return;
        }
        
        sfxSource.volume = 1f * sfxVolume;
        sfxSource.PlayOneShot(clip);
        clipsPlayedThisFrame.Add(clip);
    }

    public void PlayStorySFX(AudioClip clip)
    {
        // Scales by musicVolume on the shared effects source, and the source keeps that volume
        // until another play call sets it again.
        sfxSource.volume = 1f * musicVolume;
        sfxSource.PlayOneShot(clip);
    }

    public void PlayUISFX(AudioClip clip)
    {
        UIsfxSource.volume = 1f * sfxVolume;
        UIsfxSource.PlayOneShot(clip);
    }
    
    public void PlayMusic(AudioClip clip, float fadeInDuration = 0f)
    {
        // Completes and kills any running fade on the music source, so an earlier fade cannot keep
        // moving the volume of the clip started below.
        musicSource.DOKill(true);
        
        var initVolume = 1f * musicVolume;
        
        // The clip starts silent and rises to musicVolume: with musicVolume 0.6 and a 2 s fade it
        // reaches 0.6 after two seconds.
        if (fadeInDuration > 0)
        {
            musicSource.volume = 0f;
            musicSource.clip = clip;
            musicSource.Play();
            musicSource.DOFade(initVolume, fadeInDuration);
        }
        else
        {
            musicSource.volume = initVolume;
            musicSource.clip = clip;
            musicSource.Play();
        }
    }

    public void StopMusic(float fadeOutDuration = 0f)
    {
        if (fadeOutDuration > 0f)
        {
            // The source plays through the fade; once silent it is stopped, emptied and reset to
            // musicVolume for the next PlayMusic.
            musicSource.DOFade(0, fadeOutDuration).OnComplete(() => {
                musicSource.Stop();
                musicSource.clip = null;
                musicSource.volume = 1f * musicVolume;
            });
        }
        else
        {
            musicSource.Stop();
            musicSource.clip = null;
            musicSource.volume = 1f * musicVolume;
        }

        // Cleared at once, even while a fade is still running.
        musicAssetKey = null;
    }

    public void PlayMusicAfterDelay(string addressableKey, float delayDuration, float fadeInDuration = 0f)
    {
        StartCoroutine(PlayWithDelay(addressableKey, delayDuration, fadeInDuration));
    }

    private IEnumerator<WaitForSeconds> PlayWithDelay(string addressableKey, float delayDuration, float fadeInDuration = 0f)
    {
        // Captured before the wait and compared after it, so the music is dropped if the
        // environment changed meanwhile.
        var currentEnvironmentName = GameManager.Instance.GetEnvironmentName();
        
        yield return new WaitForSeconds(delayDuration);

        if (GameManager.Instance.GetEnvironmentName() == currentEnvironmentName)
        {
            PlayAddressableMusic(addressableKey, fadeInDuration);  
        }
    }

    public void PlayAddressableSFX(string addressableKey, bool useMusicVolume = false)
    {
        Addressables.LoadAssetAsync<AudioClip>("SFX/" + addressableKey).Completed += (handle) => SFXLoaded(handle, useMusicVolume);
    }

    private void SFXLoaded(AsyncOperationHandle<AudioClip> obj, bool useMusicVolume = false)
    {
        switch (obj.Status)
        {
            case  AsyncOperationStatus.Succeeded:
                // Only an exact AudioClip result is played, and its handle is released later even
                // if PlaySFX skipped it as a same-frame duplicate.
                if (obj.Result != null && 
                    obj.Result.GetType()  == typeof(AudioClip))
                {
                    if (useMusicVolume)
                    {
                        PlayStorySFX(obj.Result);   
                    }
                    else
                    {
                        PlaySFX(obj.Result);    
                    }
                    
                    StartCoroutine(ReleaseOnFinishedPlaying(obj));
                }
                break;
            case  AsyncOperationStatus.Failed: 
                Debug.LogError("Failed to load addressable SFX");
                break;
            default:
                Debug.LogWarning("Tried to load addressable SFX, but nothing happened?");
                break;
        }
    }

    private IEnumerator<WaitForSeconds> ReleaseOnFinishedPlaying(AsyncOperationHandle obj)
    {
        var clipLength = (obj.Result as AudioClip).length;
        var extraTime = 3;

        // For a 2.5 s clip the release comes after 5.5 s of scaled time.
        yield return new WaitForSeconds(clipLength + extraTime);

        Addressables.Release(obj);
    }
    
    public void PlayPreloadedMusic(AudioClip clip, string addressableKey = null, float fadeInDuration = 0f)
    {
        // Records the key without loading anything, so GetState can report music loaded elsewhere.
        musicAssetKey = addressableKey;
        PlayMusic(clip, fadeInDuration);
    }
    
    public void PlayAddressableMusic(string addressableKey, float fadeInDuration = 0f)
    {
        musicAssetKey = addressableKey;
        Addressables.LoadAssetAsync<AudioClip>("Music/" + addressableKey).Completed += (handle) => MusicLoaded(handle, fadeInDuration);
    }

    private void MusicLoaded(AsyncOperationHandle<AudioClip> obj, float fadeInDuration = 0f)
    {
        switch (obj.Status)
        {
            case  AsyncOperationStatus.Succeeded:
                if (obj.Result != null)
                {
                    // The old handle is released only after the new clip has loaded.
                    if (musicHandle.IsValid())
                        Addressables.Release(musicHandle);
                    musicHandle = obj;
                    PlayMusic(obj.Result, fadeInDuration);
                }
                break;
            case  AsyncOperationStatus.Failed: 
                Debug.LogError("Failed to load addressable music");
                break;
            default:
                Debug.LogWarning("Tried to load addressable music, but nothing happened?");
                break;
        }
    }

    public string GetState()
    {
        return musicAssetKey;
    }

    public void LoadState(string savedMusicAssetKey)
    {
        // Null or empty means silence; any other key is loaded and faded in over one second.
        if (savedMusicAssetKey == null || savedMusicAssetKey == "")
        {
            StopMusic();
            return;
        }
        
        PlayAddressableMusic(savedMusicAssetKey, 1f);
    }
}
