/*
 * Runs one session of the runner minigame. BootGame looks up the level, shows this panel with the
 * level number and player name, and loads the runner prefab through Addressables. RunnerGameLoaded
 * then instantiates the prefab and passes the level to its TrackManager. When the boot animation
 * ends, BootAnimationFinished sets the music and time scale and starts the level, either directly
 * or after the input check. A "MinigameFinished" event, or the OnWin/OnLose cheats, ends the run
 * in OnFinishGame, and TurnOffGame destroys the instance and releases the load handle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.AddressableAssets;

public class RunnerGameManager : MonoBehaviour
{

    /// <summary>
    /// Set in Awake by the first instance; any later instance destroys its own GameObject.
    /// </summary>
    public static RunnerGameManager Instance { get { return _instance; } }
    private static RunnerGameManager _instance;

    [Header("Database")]
    [SerializeField] private RunnerLevelsDB levelsDB;

    [Header("Runtime Hookups")]
    [SerializeField] private Camera renderCamera;
    [SerializeField] private TextMeshProUGUI levelIDText;
    [SerializeField] private Animator animator;
    [SerializeField] private TextMeshProUGUI playerName;

    /// <summary>
    /// Kept so that TurnOffGame can release the loaded prefab after destroying the instance made
    /// from it.
    /// </summary>
    private AsyncOperationHandle<GameObject> RunnerGameAsynchOperationHandle;
    private GameObject runnerGameRoot;
    private TrackManager runnerGameController;
    /// <summary>
    /// Chosen in BootGame, passed to Init in RunnerGameLoaded, handed to StartLevel, then set back
    /// to null.
    /// </summary>
    RunnerLevelData _readyLevelData;

    [Header("DreamGear Music/SFX")]
    [SerializeField] public AudioClip minigameMusic;
    [SerializeField] public string minigameMusicAddress;
    [SerializeField] public AudioClip dreamGearStartSfx;

    private void Awake()
    {
        // Make Singleton
        if (_instance != null)
        {
            Destroy(this.gameObject);
        }

        else
        {
            _instance = this;
        }
    }

    private void OnEnable()
    {
        EventManager.StartListening("MinigameFinished", OnFinishGame);
    }

    private void OnDisable()
    {
        EventManager.StopListening("MinigameFinished", OnFinishGame);
    }

    void Start()
    {
        // The panel starts hidden until BootGame activates it.
        this.gameObject.SetActive(false);
    }

    public void BootGame(int levelID)
    {
        // Clears any earlier run first, so a second boot does not leave an old instance or handle
        // behind.
        TurnOffGame();
        _readyLevelData = levelsDB.GetlevelByID(levelID);
        this.gameObject.SetActive(true);
        levelIDText.text = levelID.ToString();
        UpdatePlayerName();
        AudioManager.Instance.PlaySFX(dreamGearStartSfx);

        RunnerGameAsynchOperationHandle = Addressables.LoadAssetAsync<GameObject>("Minigames/Runner");
        // Loading is asynchronous, so runnerGameController is only set once RunnerGameLoaded has
        // run. BootAnimationFinished relies on that having happened.
        RunnerGameAsynchOperationHandle.Completed += RunnerGameLoaded;
    }

    public void TurnOffGame()
    {
        // Does nothing when no instance exists, and in that case the panel is not deactivated
        // here.
        if (runnerGameRoot != null)
        {
            Destroy(runnerGameRoot);
            Addressables.Release(RunnerGameAsynchOperationHandle);
            this.gameObject.SetActive(false);
        }
    }

    public void BootAnimationFinished()
    {
        AudioManager.Instance.PlayPreloadedMusic(minigameMusic, minigameMusicAddress, 0);
        // Reads the saved "MinigameSpeed" value, defaulting to 1; OnFinishGame sets the time scale
        // back to 1.
        Time.timeScale = PlayerPrefs.GetFloat("MinigameSpeed", 1);

        // if first lesson, wait for user input 
        if(_readyLevelData.databaseID == 5)
        {
            StartCoroutine(StartLevelWhenInputReady());
        }
        // else, start right away
        else
        {
            runnerGameController.StartLevel(_readyLevelData, false, true);
            _readyLevelData = null;
        }


    }

    IEnumerator StartLevelWhenInputReady()
    {
        runnerGameController.InputReadyCheck.gameObject.SetActive(true);
        // Waits for the whole input-check coroutine; this path passes false as StartLevel's last
        // argument, unlike the direct path.
        yield return StartCoroutine(runnerGameController.InputReadyCheck.WaitForInputCheck());

        runnerGameController.StartLevel(_readyLevelData, false, false);
        _readyLevelData = null;
    }

    public void WinAnimationFinished()
    {
        GameManager.Instance.ResumeConversationFromMinigame(true);
        TurnOffGame();
    }

    // The retry button on everything but win/loss animation
    public void RestartLevel()
    {
        // Reapplies the saved speed, because finishing a run resets the time scale to 1.
        Time.timeScale = PlayerPrefs.GetFloat("MinigameSpeed", 1);
        runnerGameController.RestartLevel();
    }

    #region Private Functions

    void RunnerGameLoaded(AsyncOperationHandle<GameObject> obj)
    {
        // On any non-success status this only logs, so no instance is created and
        // runnerGameController keeps its previous value.
        if (obj.Status != AsyncOperationStatus.Succeeded)
        {
            if (obj.Status == AsyncOperationStatus.Failed)
            {
                Debug.LogError("Failed to load runner game");
            }
            else
            {
                Debug.LogWarning("Tried to load addressable runner game, but nothing happened?");
            }
        }
        else
        {
            if (obj.Result != null)
            {
                runnerGameRoot = Instantiate(obj.Result);
                runnerGameController = runnerGameRoot.GetComponentInChildren<TrackManager>();
                // Init receives the level before the boot animation triggers StartLevel.
                runnerGameController.Init(_readyLevelData, false);
                Canvas runnerGameCanvas = runnerGameRoot.GetComponentInChildren<Canvas>();
                if (runnerGameCanvas != null)
                {
                    // Renders the prefab's UI through this manager's camera; this is skipped if
                    // the prefab has no Canvas.
                    runnerGameCanvas.worldCamera = renderCamera;
                }
            }
        }
    }

    /// <summary>
    /// Expects a bool under "playerWon"; a missing key or a non-bool value throws.
    /// </summary>
    void OnFinishGame(Dictionary<string, object> message)
    {
        Time.timeScale = 1;

        if ((bool)message["playerWon"] == true)
        {
            // After a win, WinAnimationFinished resumes the conversation later; after a loss, it
            // resumes right away.
            animator.SetTrigger("PlayerWon");
            EventManager.TriggerEvent("RunnerSFX", new Dictionary<string, object> { { "name", "Emerald" } });
        }
        else
        {
            animator.SetTrigger("Hide");
            GameManager.Instance.ResumeConversationFromMinigame(false);
        }
    }

    void UpdatePlayerName()
    {
        string name = StoryManager.Instance.GetPlayerName();
        // The non-breaking space keeps the prefix and the name on the same line.
        playerName.text = "di\u00A0" + name;
    }

    #endregion

    #region Public Functions

    public void OnDreamGearHidden()
    {
        runnerGameController.ResetGameToEmpty();
    }

    // Called by game menu cheat
    public void OnWin()
    {
        // Stops the track before taking the normal finish path.
        runnerGameController.StopLevel();
        OnFinishGame(new Dictionary<string, object> { { "playerWon", true } });
    }

    public void OnLose()
    {
        runnerGameController.StopLevel();
        OnFinishGame(new Dictionary<string, object> { { "playerWon", false } });
    }

    #endregion
}
