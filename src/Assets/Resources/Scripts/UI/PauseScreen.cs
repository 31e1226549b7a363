/*
 * Shows and hides the pause overlay with Escape, fading a CanvasGroup and freezing play through
 * Time.timeScale 0 and AudioListener.pause. Other screens learn its state from
 * "ScreenOverlayUpdate" events. Child menus report through "PauseMenuChildUpdated" so that Escape
 * leaves them alone, and loading a save closes the overlay.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class PauseScreen : MonoBehaviour
{
    [SerializeField] private CanvasGroup _canvasGroup;
    [SerializeField] private Button saveLoadButton;
    [SerializeField] private Button settingsMenuButton;
    [SerializeField] private Button quitButton;

    /// <summary>
    /// True while a child menu reports itself open; Escape then does not close the pause screen.
    /// </summary>
    private bool activeChild;

    private bool isTransitioning = false;

    private void Start()
    {
        ToggleActive(false);
    }

    private void OnEnable()
    {
        EventManager.StartListening("PauseMenuChildUpdated", ChildUpdated);
        EventManager.StartListening("LoadedSaveState", OnSaveFileLoaded);
    }

    private void OnDisable()
    {
        EventManager.StopListening("PauseMenuChildUpdated", ChildUpdated);
        EventManager.StopListening("LoadedSaveState", OnSaveFileLoaded);
    }

    private void Update()
    {
        if (!isTransitioning && Input.GetKeyDown(KeyCode.Escape))
        {
            // Opening needs an advanceable story or "Final_Push", a hidden overlay and a non-empty
            // environment; the return keeps the same key press from closing it again.
            if (GameManager.Instance.CanAdvanceStory() || GameManager.Instance.GetEnvironmentName() == "Final_Push")
            {
                if (_canvasGroup.alpha == 0 && !string.IsNullOrEmpty(GameManager.Instance.GetEnvironmentName()))
                {
                    Open();
                    
                    return;
                }
            }
            
            // Closing applies only when the overlay is open and interactable and no fade is
            // running.
            if (!activeChild && !isTransitioning && _canvasGroup.interactable)
            {
                Close();
            }
        }
    }

    private void ToggleActive(bool flag, float transitionDuration = 0f)
    {
        // Input is enabled or blocked at once, while alpha may still be fading.
        _canvasGroup.blocksRaycasts = flag;
        _canvasGroup.interactable = flag;

        if (transitionDuration > 0)
        {
            isTransitioning = true;
            // SetUpdate(true) runs the fade on unscaled time, which it needs because opening sets
            // timeScale to 0; isTransitioning blocks Escape until the fade ends.
            _canvasGroup.DOFade(flag ? 1 : 0, transitionDuration).SetUpdate(true).OnComplete(() =>
            {
                isTransitioning = false;
            });
        }
        else
        {
            _canvasGroup.alpha = flag ? 1 : 0;
        }
    }

    public void Open()
    {
        if (!GameManager.Instance.isAScreenActive)
        {
            gameObject.SetActive(true);
            
            EventManager.TriggerEvent("ScreenOverlayUpdate", new Dictionary<string, object>()
            {
                { "isPauseScreenActive", true }
            });

            ToggleActive(true, 0.1f);
            
            Time.timeScale = 0f;
            AudioListener.pause = true;
        }
    }

    public void Close()
    {
        EventManager.TriggerEvent("ScreenOverlayUpdate", new Dictionary<string, object>()
        {
            { "isPauseScreenActive", false }
        });
            
        ToggleActive(false, 0.25f);
            
        // Restores the "MinigameSpeed" pref only in "Final_Push" outside a conversation, and speed
        // 1 everywhere else.
        Time.timeScale = GameManager.Instance.GetEnvironmentName() == "Final_Push" && !GameManager.Instance.inConversation ? PlayerPrefs.GetFloat("MinigameSpeed", 1) : 1f;
        AudioListener.pause = false;
    }

    private void OnSaveFileLoaded(Dictionary<string, object> message)
    {
        Close();
    }

    private void ChildUpdated(Dictionary<string, object> message)
    {
        if (message.ContainsKey("isScreenActive"))
        {
            activeChild = (bool) message["isScreenActive"];
        }
    }
}
