/*
 * Coordinates the game's top-level state: whether a conversation is running, whether story
 * progression is paused, and whether an overlay screen is up. CanAdvanceStory combines the last
 * two flags. While enabled, it listens for EventManager messages that change those flags or quit
 * the application. Screen prefabs are loaded through Addressables under asyncScreensRoot, and only
 * one screen handle is kept at a time. A continuation knot is cached by EndConversation or
 * StartMinigame, and ResumeConversationFromMinigame later uses it to jump the Ink story.
 * GetState/LoadState and the snapshot methods turn this state into save data and check it against
 * saves.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Ink.Runtime;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

public partial class GameManager : MonoBehaviour
{
      /// <summary>
      /// Saved inside SaveData; the environment is stored only as its short name from
      /// GetEnvironmentName, not as the full key.
      /// </summary>
      [System.Serializable]
      public class GameState
      {
            public string playerName;
            public string environment;
            public ScreenShakeData screenShakeData;
            public bool inConversation;
      }

      /// <summary>
      /// Not marked serializable; it is only compared in memory by IsStateSnapshotUpToDate.
      /// </summary>
      public class GameStateSnapshot
      {
            public string environment;
            public bool inConversation;
            public string currentStoryLine;
      }

      [System.Serializable]
      public struct ScreenShakeData
      {
            public float shakeDecay;
            public float shakeIntensity;
      }

      /// <summary>
      /// Assigned in Awake with no lookup fallback, so Instance stays null until this component's
      /// Awake has run.
      /// </summary>
      private static GameManager _instance;

      [SerializeField] private Transform asyncScreensRoot;
      /// <summary>
      /// Handle for the screen prefab now under asyncScreensRoot; UnloadActiveScreen releases it
      /// before the next screen replaces it.
      /// </summary>
      private AsyncOperationHandle<GameObject> activeScreenHandle;

      public EnvironmentView currentEnvironment;

      public bool inConversation { get; private set; } = false;

      public bool isStoryProgressionPaused { get; private set; } = false;

      public bool isAScreenActive { get; private set; } = false;


      [Header("Persistent UI")]
      [SerializeField]
      private CanvasGroup HUD;

      public static GameManager Instance
      {
            get { return _instance; }
      }

      private void Awake()
      {
            _instance = this;
            // With automatic simulation off, Unity no longer steps physics each fixed update, so
            // physics only advances where Physics.Simulate is called.
            Physics.autoSimulation = false;
      }

      void Start()
      {
            // Start runs after every Awake in the scene, so StoryManager.Instance can be used
            // here.
            StoryManager.Instance.StartStory();
      }

      void OnEnable()
      {
            // Each subscription here has a matching removal in OnDisable with the same handler, so
            // toggling the object never registers a handler twice.
            EventManager.StartListening("ScreenOverlayUpdate", OnScreenOverlayUpdate);
            EventManager.StartListening("PauseStoryProgression", OnPauseStoryUpdate);
            EventManager.StartListening("QuitApplication", OnQuitApplicationEvent);
      }

      void OnDisable()
      {
            EventManager.StopListening("ScreenOverlayUpdate", OnScreenOverlayUpdate);
            EventManager.StopListening("PauseStoryProgression", OnPauseStoryUpdate);
            EventManager.StopListening("QuitApplication", OnQuitApplicationEvent);
      }

      public void QuitToTitle()
      {
            // The broadcast goes out before the title screen loads; for example, InventoryScreen
            // clears its tutorial flag on it. The screen load is asynchronous, so the dialog reset
            // and stage clear below finish before the title screen is instantiated.
            EventManager.TriggerEvent("QuitToTitle", null);
            MoveToScreen("TitleScreen");

            DialogView.Instance?.ResetState();
            StageManager.Instance.ClearStage();
      }

      private void OnQuitApplicationEvent(Dictionary<string, object> message)
      {
            QuitApplication();
      }

      public void QuitApplication()
      {
            Application.Quit();
      }

      /// <summary>
      /// isScreenActive is checked first and sets both flags, so a full screen also pauses the
      /// story. isPauseScreenActive only sets isAScreenActive and leaves the pause flag unchanged.
      /// Each value is cast straight to bool.
      /// </summary>
      private void OnScreenOverlayUpdate(Dictionary<string, object> message)
      {
            if (message.ContainsKey("isScreenActive"))
            {
                  isAScreenActive = (bool)message["isScreenActive"];
                  isStoryProgressionPaused = (bool)message["isScreenActive"];
            }
            else if (message.ContainsKey("isPauseScreenActive"))
            {
                  isAScreenActive = (bool)message["isPauseScreenActive"];
            }
      }

      private void OnPauseStoryUpdate(Dictionary<string, object> message)
      {
            if (message.ContainsKey("pauseStoryProgression"))
            {
                  isStoryProgressionPaused = (bool)message["pauseStoryProgression"];
            }
      }

      /// <summary>
      /// Example: opening the map sends isScreenActive true, which sets both flags, so this returns
      /// false. Closing it sends false, which clears both, so it returns true.
      /// </summary>
      public bool CanAdvanceStory()
      {
            return !isStoryProgressionPaused && !isAScreenActive;
      }

      #region Screen Management

      public void StartNewGame()
      {
            inConversation = false;
            isStoryProgressionPaused = false;

            // Decay 0 passes the decay >= 0 check, so both decay and intensity are set to zero.
            // This needs currentEnvironment to be set already.
            ScreenShake(0.0f, 0.0f);
            
            StageManager.Instance.ClearStageForNewGame();
            StoryManager.Instance.story.ResetState();

            DialogView.Instance?.ResetState();

            var messageData = new Dictionary<string, object>
            {
                { "DestinationKey", "Name_Entry" },
                { "GoToTopKnot", true }
            };

            // Any MoveToEnvironment listener runs synchronously inside this call. GoToTopKnot true
            // is the one difference from the LoadState message.
            EventManager.TriggerEvent("MoveToEnvironment", messageData);
      }

      public void MoveToScreen(string screenName)
      {
            // Example: MoveToScreen("TitleScreen") loads the address "Screens/TitleScreen".
            Addressables.LoadAssetAsync<GameObject>("Screens/" + screenName).Completed += OnScreenLoaded;
      }

      private void OnScreenLoaded(AsyncOperationHandle<GameObject> obj)
      {
            switch (obj.Status)
            {
                  case AsyncOperationStatus.Succeeded:

                        if (obj.Result != null)
                        {
                              // Unload whatever was there before, instantiate the new prefab
                              UnloadActiveScreen();
                              
                              Instantiate(obj.Result, asyncScreensRoot);  
                              activeScreenHandle = obj;
                              isStoryProgressionPaused = true;
                              
                              // Called with no argument, so the cached continuation knot is reset
                              // to the default empty parameter.
                              EndConversation();

                              // Hide environment
                              currentEnvironment.UnloadCurrentEnvironment();
                        }

                        break;

                  case AsyncOperationStatus.Failed:
                        Debug.LogError("Failed to load screen");
                        break;

                  default:
                        Debug.LogWarning("Tried to load addressable screen, but nothing happened?");
                        break;
            }
      }

      public void UnloadActiveScreen()
      {
            // Only child 0 is destroyed, so this expects at most one screen under the root.
            // Unity's Destroy is deferred to the end of the frame.
            if (asyncScreensRoot.childCount > 0)
            {
                  Addressables.Release(activeScreenHandle);
                  Destroy(asyncScreensRoot.GetChild(0).gameObject);

                  isStoryProgressionPaused = false;
            }
      }

      #endregion

      /// <summary>
      /// Every call overwrites _cachedKnot. So a screen load or LoadState between StartMinigame and
      /// ResumeConversationFromMinigame replaces the minigame's continuation knot.
      /// </summary>
      public void EndConversation(string parameters = "")
      {
            Debug.Log("End conversation");

            DialogView.Instance.Close();
            StageManager.Instance.ToggleStage(false, 0.0f);

            _cachedKnot = parameters;
            inConversation = false;
      }

      private string _cachedKnot;
      public void StartMinigame(int levelID, string continuationKnot)
      {
            isStoryProgressionPaused = true;

            _cachedKnot = continuationKnot;
            // The pause and the cached knot are set before booting, so they are in place for
            // anything BootGame triggers synchronously.
            RunnerGameManager.Instance.BootGame(levelID);

            inConversation = false;
      }

      public void StartFinalPushMinigameWithDelay(int levelId, string continuationKnot, float waitDuration)
      {
            StartCoroutine(DelayedFinalPushMinigame(levelId, continuationKnot, waitDuration));
      }

      IEnumerator DelayedFinalPushMinigame(int levelId, string continuationKnot, float waitDuration)
      {
            // Dialog clicks are turned off for the wait so the player cannot advance the dialog.
            // WaitForSeconds uses scaled time, and the coroutine stops if this GameObject is
            // deactivated.
            DialogView.Instance.ToggleClickInput(false);

            yield return new WaitForSeconds(waitDuration);

            StartFinalPushMinigame(levelId, continuationKnot);
      }

      public void StartFinalPushMinigame(int levelId, string continuationKnot)
      {
            isStoryProgressionPaused = true;

            // Clear stage
            EndConversation(continuationKnot);

            // Send level
            var messageData = new Dictionary<string, object>
            {
                { "levelID", levelId }
            };
            EventManager.TriggerEvent("StartFinalPushLevel", messageData);

            inConversation = false;
      }

      // Called by the minigame to continue with design, regardless of success/failure
      public void ResumeConversationFromMinigame(bool playerWon)
      {
            isStoryProgressionPaused = false;

            inConversation = true;           
            // The result reaches the knot as the string "True" or "False".
            StoryManager.Instance.GoToKnot(_cachedKnot, playerWon.ToString());
      }

      public void StartingConversation()
      {
            // Take the environment off the screen
            currentEnvironment.ToggleCharacters(false, 0.3f);
            currentEnvironment.ToggleUI(false);

            StageManager.Instance.ToggleStage(true, 0.25f);

            inConversation = true;
      }

      public void EndingConversation()
      {
            currentEnvironment.ToggleCharacters(true, 0.3f);
            currentEnvironment.ToggleUI(true);

            inConversation = false;
      }


      public void SetEnvironment(EnvironmentView envIn)
      {
            currentEnvironment = envIn;
      }

      public EnvironmentView GetEnvironment()
      {
            return currentEnvironment;
      }

      // This will return the name of the environment
      public string GetEnvironmentName()
      {
            // Example: a key of "Environments/Town Square " splits on "/", keeps the last part
            // "Town Square " and trims it to "Town Square". With no environment the result is "".
            string envName = "";
            if (currentEnvironment != null)
            {
                  string[] splitEnv = currentEnvironment.GetEnvironmentKey().Split("/");
                  envName = splitEnv[splitEnv.Length - 1].Trim(); // aka current environment name
            }

            return envName;
      }

      // intensity % + multiplier per axis, decay default
      public void ScreenShake(float intensity, float decay = -1.0f)
      {
            // Any negative decay, including the default -1, keeps the current decay. For example,
            // ScreenShake(0.5f) changes only the intensity.
            if (decay >= 0.0f)
            {
                  currentEnvironment.screenShake.shake_decay = decay;
            }
            currentEnvironment.screenShake.shake_intensity = intensity;
      }

      public void ToggleHUD(bool flag, float fadeDuration = 0.0f)
      {  
            if (fadeDuration > 0.0f)
            {
                  // When fading, interactable and blocksRaycasts only change once the tween
                  // finishes. A HUD fading in is not clickable until fully shown, and one fading
                  // out stays clickable until it reaches zero.
                  HUD.DOFade(flag ? 1.0f : 0.0f, fadeDuration).OnComplete(() =>
                  {
                        HUD.interactable = flag;
                        HUD.blocksRaycasts = flag;
                  });
            }
            else
            {
                  HUD.alpha = flag ? 1.0f : 0.0f;
                  HUD.interactable = flag;
                  HUD.blocksRaycasts = flag;
            }
      }

      public void ToggleHUDInteractable(bool flag)
      {
            // Only interactable changes; alpha and raycast blocking stay as they are.
            HUD.interactable = flag;
      }

      #region Serialization

      public GameState GetState()
      {
            // This reads currentEnvironment.screenShake directly, so an environment must be set
            // before saving.
            return new GameState
            {
                  playerName = StoryManager.Instance.GetPlayerName(),
                  inConversation = inConversation,
                  environment = GetEnvironmentName(),
                  screenShakeData = new ScreenShakeData
                  {
                        shakeDecay = currentEnvironment.screenShake.shake_decay,
                        shakeIntensity = currentEnvironment.screenShake.shake_intensity
                  }
            };
      }

      public void LoadState(GameState state)
      {
            var messageData = new Dictionary<string, object>
            {
                { "DestinationKey", state.environment },
                { "GoToTopKnot", false },
                { "InConversation", state.inConversation }
            };

            // The InConversation flag travels with the message, so MoveToEnvironment listeners run
            // before the conversation is ended below.
            EventManager.TriggerEvent("MoveToEnvironment", messageData);

            if (!state.inConversation)
                  EndConversation();

            isStoryProgressionPaused = false;

            // Intensity comes first in ScreenShake's parameters. A saved decay below zero leaves
            // the current decay unchanged.
            ScreenShake(state.screenShakeData.shakeIntensity, state.screenShakeData.shakeDecay);
      }

      // Returns a snapshot of the current game state
      // This is used to validate if we should override a save file or not
      public GameStateSnapshot GetCurrentStateSnapshot()
      {
            return new GameStateSnapshot
            {
                  inConversation = this.inConversation,
                  environment = this.GetEnvironmentName(),
                  currentStoryLine = StoryManager.Instance.story.currentText
            };
      }

      // This is used to validate if we can override a save file or not
      public bool IsStateSnapshotUpToDate(GameStateSnapshot stateIn)
      {
            // All three fields must match. Example: the same environment and conversation flag,
            // but the story has moved on to a new line, gives different currentText, so the result
            // is false.
            return stateIn.inConversation == this.inConversation &&
                   stateIn.environment == this.GetEnvironmentName() &&
                   stateIn.currentStoryLine == StoryManager.Instance.story.currentText;
      }

      #endregion
}
