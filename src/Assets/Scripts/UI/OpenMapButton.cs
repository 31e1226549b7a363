/*
 * Sends a "ToggleMap" event with a null message each time the Button is clicked while this
 * component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class OpenMapButton : MonoBehaviour
{
    private Button _button;

    private void Awake()
    {
        _button = GetComponent<Button>();
    }

    private void OnEnable()
    {
        _button.onClick.AddListener(OnClick);
    }

    private void OnDisable()
    {
        // Removes every listener added from script, not only this one.
        _button.onClick.RemoveAllListeners();
    }
    
    private void OnClick()
    {
        EventManager.TriggerEvent("ToggleMap", null);
    }
}
