using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using System;

public partial class FinalPushManager : MonoBehaviour
{
    #region Test
    [SerializeField] RunnerLevelsDB _runnerLevelsDB;
    [SerializeField] TextMeshProUGUI debugLevelNameText;
    #endregion

    AsyncOperationHandle<GameObject> RunnerGameAsynchOperationHandle;
    GameObject runnerGameRoot;
    //this will be set in order to make sure game settings and assets are correct
    TrackManager runnerGameController;
    //this is in case we need to wait to load the game until there's user control
    RunnerLevelData _readyLevelData;
    bool initialized = false;

    private void OnEnable()
    {
        EventManager.StartListening("InitFinalPushMinigame", InkInitFinalPush);
        EventManager.StartListening("StartFinalPushLevel", StartLevel);
        EventManager.StartListening("MinigameFinished", OnFinishGame);
        EventManager.StartListening("SetTrainChaseStartEnd", SetTrainLevelValues);
        EventManager.StartListening("KickflipTrain", KickflipTrain);
        EventManager.StartListening("UnloadFinalPushMinigame", UnloadGame);
    }
    private void OnDisable()
    {
        EventManager.StopListening("InitFinalPushMinigame", InkInitFinalPush);
        EventManager.StopListening("StartFinalPushLevel", StartLevel);
        EventManager.StopListening("MinigameFinished", OnFinishGame);
        EventManager.StopListening("SetTrainChaseStartEnd", SetTrainLevelValues);
        EventManager.StopListening("KickflipTrain", KickflipTrain);
        EventManager.StopListening("UnloadFinalPushMinigame", UnloadGame);
    }

    void OnDestroy()
    {
        // The message argument is unused, so null is fine here.
        UnloadGame(null);
    }

    void InkInitFinalPush(Dictionary<string, object> message)
    {
        // levelID must arrive as a boxed Int32. Unboxing any other numeric type throws
        // InvalidCastException.
        int initialLevelID = (Int32)message["levelID"];
        RunnerLevelData level = _runnerLevelsDB.GetlevelByID(initialLevelID);
        Init(level);
    }

    void StartLevel(Dictionary<string, object> message)
    {
        int initialLevelID = (Int32)message["levelID"];
        RunnerLevelData level = _runnerLevelsDB.GetlevelByID(initialLevelID);

        debugLevelNameText.text = "Level: " + level.name;
        // Before the runner is loaded we go through Init. Afterwards we start the level directly
        // and apply the saved speed, which defaults to 1.
        if (initialized == false)
        {
             Init(level);
        }
        else
        {
             runnerGameController.StartLevel(level, finalPushLevel: true);
            Time.timeScale = PlayerPrefs.GetFloat("MinigameSpeed", 1);
        }
    }

    void SetTrainLevelValues(Dictionary<string, object> message)
    {
        runnerGameController.trainBack.gameObject.SetActive(true);
        // start and end must arrive as boxed floats.
        runnerGameController.trainBack.SetStartEnd((float)message["start"], (float)message["end"]);
    }

    void KickflipTrain(Dictionary<string, object> message)
    {
        StartCoroutine(KickflipTrainCoroutine());
    }
    IEnumerator KickflipTrainCoroutine()
    {
        GameManager.Instance.EndConversation();
        // The story continues only after the controller's kickflip coroutine has finished.
        yield return new WaitForSeconds(2f);
        yield return StartCoroutine(runnerGameController.KickflipTrainCoroutine());
        StoryManager.Instance.Continue();
    }

    void RunnerGameLoaded(AsyncOperationHandle<GameObject> obj)
    {
        switch (obj.Status)
        {
            case AsyncOperationStatus.Succeeded:
                if (obj.Result != null)
                {
                    runnerGameRoot = GameObject.Instantiate(obj.Result);
                    // The runner game is placed at a fixed world offset.
                    runnerGameRoot.transform.position = new Vector3(-15.01f, 0.14f, 0);
                    runnerGameController = runnerGameRoot.GetComponentInChildren<TrackManager>();
                    //we bind the level now, but we don't start because the game will crash if it starts before the user hits start
                    runnerGameController.Init(_readyLevelData, finalPushLevel: true);
                    // Cleared so a later load can't rebind a stale level.
                    _readyLevelData = null;


                    //East for some reason we can't be forced to be a specific camera?
                    Canvas cloudCanvas = runnerGameRoot.GetComponentInChildren<Canvas>();
                    if (cloudCanvas != null)
                    {
                        // The runner's canvas takes the camera of the Canvas above this manager,
                        // which must exist.
                        cloudCanvas.worldCamera = GetComponentInParent<Canvas>().worldCamera;
                    }

                    //We just loaded, but we're under the story cover (where the environment is visible and the fader is covering our load)
                    //Now we can fade from black, then continue with ink
                    StageManager.Instance.FadeFromBlack(1.0f, () =>
                    {
                        StoryManager.Instance.Continue();
                    });

                    // Set only when the load succeeded with a non-null result, so StartLevel keeps
                    // calling Init until then.
                    initialized = true;
                }
                break;

            case AsyncOperationStatus.Failed:
                Debug.LogError("Failed to load runner game");
                break;

            default:
                Debug.LogWarning("Tried to load addressable runner game, but nothing happened?");
                break;
        }
    }

    void OnFinishGame(Dictionary <string, object> message)
    {
        bool playerWon = (bool)message["playerWon"];
        if(playerWon)
        {
            // Time scale is reset only on a win. A loss restarts the level and keeps the minigame
            // speed.
            Time.timeScale = 1;
            GameManager.Instance.ResumeConversationFromMinigame(playerWon);
        }
        else
        {
            runnerGameController.RestartFinalPushLevel();
        }
        
    }

    void UnloadGame(Dictionary<string, object> message)
    {
        Destroy(runnerGameRoot);
        if (RunnerGameAsynchOperationHandle.IsValid())
        {
            //We don't need this anymore, unload it so we can have a fresh start next time we enter it (and so we don't weight on memory)
            Addressables.Release(RunnerGameAsynchOperationHandle);
        }
    }
    #region Public Functions
    //This is only for debugging
    public void OnWin()
    {
        // The level is stopped before the win is reported, the same way a real finish would be.
        runnerGameController.ResetGameToEmpty();
        runnerGameController.StopLevel();
        OnFinishGame(new Dictionary<string, object>() { { "playerWon", true } });
    }
    #endregion
}
