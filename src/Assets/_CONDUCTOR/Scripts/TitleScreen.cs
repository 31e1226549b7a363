/*
 * Title screen controls: plays the title music on Start and stops it when a game starts or a save
 * loads. The buttons start a new game, open settings, quit, or skip the intro animation. It
 * listens for "OnLoadingSave" only while enabled, so the handler is removed when the screen is
 * disabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class TitleScreen : MonoBehaviour
{
    [SerializeField] private Animator _animator;
    [SerializeField] public AudioClip titleScreenMusic;

    private void OnEnable()
    {
        EventManager.StartListening("OnLoadingSave", OnLoadingSave);
    }

    private void OnDisable()
    {
        EventManager.StopListening("OnLoadingSave", OnLoadingSave);
    }

    void OnLoadingSave(Dictionary<string, object> message)
    {
        AudioManager.Instance.StopMusic(1f);
    }

    void Start()
    {
        AudioManager.Instance.PlayPreloadedMusic(titleScreenMusic, null, 1f);            
    }

    public void OnClickNewGame()
    {
        // The music gets a 2-second stop here, against 1 second when a save is loading.
        AudioManager.Instance.StopMusic(2f);
        GameManager.Instance.StartNewGame();
    }

    public void OnClickSettings()
    {
        SettingsScreen.Instance.Open();
    }

    public void OnClickApplicationQuit()
    {
        Application.Quit();
    }

    public void SkipIntro()
    {
        // Sets the "Skip" trigger, which the Animator's transitions must act on.
        _animator.SetTrigger("Skip");
    }

}
