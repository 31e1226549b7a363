/*
 * Binds a Toggle to an integer player pref, any value above 0 meaning on, and stores 1 or 0 with a
 * "PlayerPrefUpdated" event when the user flips it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SettingsToggle : MonoBehaviour
{
    [SerializeField] private string playerPrefKey;
    [SerializeField] private int defaultValue;

    private Toggle _toggle;

    private Toggle toggle
    {
        get
        {
            if (_toggle == null)
            {
                _toggle = GetComponent<Toggle>();
            }

            return _toggle;
        }
    }

    private void Awake()
    {
        toggle.onValueChanged.AddListener(OnValueChanged);
        
        var storedValue = PlayerPrefs.GetInt(playerPrefKey, defaultValue);
        
        // Setting without notify keeps loading from writing the pref or raising the event;
        // OnEnable re-reads it in case it changed while disabled.
        toggle.SetIsOnWithoutNotify(storedValue > 0);
    }

    private void OnEnable()
    {
        var storedValue = PlayerPrefs.GetInt(playerPrefKey, defaultValue);
        
        toggle.SetIsOnWithoutNotify(storedValue > 0);
    }

    private void OnValueChanged(bool value)
    {
        PlayerPrefs.SetInt(playerPrefKey, value ? 1 : 0);
        EventManager.TriggerEvent("PlayerPrefUpdated", new Dictionary<string, object>()
        {
            {"PlayerPrefKey", playerPrefKey}
        });
    }
}
