/*
 * Shows level progress by stretching a fill bar whose right anchor equals the progress value. It
 * listens for progress and reset events while enabled. On enable it also picks the runner icon
 * sprite, using the outfit sprite only when the current environment name is "Final_Push".
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RunnerProgressBar : MonoBehaviour
{
    [SerializeField] private RectTransform fillBar;
    [SerializeField] private Image sonicIcon;
    [SerializeField] private Sprite defaultSprite;
    [SerializeField] private Sprite outfitSprite;

    private void OnEnable()
    {
        EventManager.StartListening("RunnerUpdateProgress", OnUpdateFill);
        EventManager.StartListening("RunnerResetLevel", OnResetLevel);

        // The null-conditional means that with no GameManager the comparison fails and the default
        // sprite is used.
        if (GameManager.Instance?.GetEnvironmentName() == "Final_Push")
        {
            sonicIcon.sprite = outfitSprite;
            return;
        }
        sonicIcon.sprite = defaultSprite;
    }
    private void OnDisable()
    {
        EventManager.StopListening("RunnerUpdateProgress", OnUpdateFill);
        EventManager.StopListening("RunnerResetLevel", OnResetLevel);
    }

    private void OnUpdateFill(Dictionary<string, object> message)
    {
        float progress = 0;
        if (message.ContainsKey("progress"))
        {
            progress = (float)message["progress"];
        }
        // Progress is a 0–1 fraction of the parent's width. For example, 0.5 puts the right edge
        // halfway. A message without "progress" empties the bar.
        fillBar.anchorMax = new Vector2(progress, fillBar.anchorMax.y);
    }

    private void OnResetLevel(Dictionary<string, object> message)
    {
        // A reset reuses the update path with 0, which collapses the bar.
        OnUpdateFill(new Dictionary<string, object> { { "progress", 0f } });
    }
}
