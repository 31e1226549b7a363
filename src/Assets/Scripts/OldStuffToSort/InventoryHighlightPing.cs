/*
 * Shows this highlight object when a HighlightInventoryButton event fires, and hides it when the
 * inventory opens, the game quits to title or a save loads. Start hides it at once.
 */
using UnityEngine;
using UnityEngine.Serialization;
using EventDictionary = System.Collections.Generic.Dictionary<string, object>;

public class InventoryHighlightPing : MonoBehaviour
{
    private void Start()
    {
        // Listeners are added in OnEnable but removed only in OnDestroy, so they stay registered
        // while the object is inactive. That is what lets the highlight event switch it back on.
        gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        EventManager.StartListening("HighlightInventoryButton", OnHighlightInventoryButton);
        EventManager.StartListening("InventoryOpened", OnDismissHighlight);
        EventManager.StartListening("QuitToTitle", OnDismissHighlight);
        EventManager.StartListening("LoadedSaveState", OnDismissHighlight);
    }

    private void OnDestroy()
    {
        EventManager.StopListening("HighlightInventoryButton", OnHighlightInventoryButton);
        EventManager.StopListening("InventoryOpened", OnDismissHighlight);
        EventManager.StopListening("QuitToTitle", OnDismissHighlight);
        EventManager.StopListening("LoadedSaveState", OnDismissHighlight);
    }

    private void OnHighlightInventoryButton(EventDictionary message)
    {
        gameObject.SetActive(true);
    }

    private void OnDismissHighlight(EventDictionary message)
    {
        gameObject.SetActive(false);
    }
}
