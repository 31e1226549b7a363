/*
 * Binds a Slider to a float player pref: it shows the stored value, or defaultValue when none is
 * stored, and writes each user change back with a "PlayerPrefUpdated" event.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class SettingsSlider : MonoBehaviour
{
    [SerializeField] private string playerPrefKey;
    [SerializeField] private float defaultValue;

    private Slider _slider;

    private Slider slider
    {
        get
        {
            if (_slider == null)
            {
                _slider = GetComponent<Slider>();
            }

            return _slider;
        }
    }

    private void Awake()
    {
        slider.onValueChanged.AddListener(OnValueChanged);
        
        var storedValue = PlayerPrefs.GetFloat(playerPrefKey, defaultValue);
        
        // SetValueWithoutNotify skips OnValueChanged, so loading writes nothing and raises no
        // event; OnEnable repeats this to pick up changes made elsewhere.
        slider.SetValueWithoutNotify(storedValue);
    }

    private void OnEnable()
    {
        var storedValue = PlayerPrefs.GetFloat(playerPrefKey, defaultValue);
        
        slider.SetValueWithoutNotify(storedValue);
    }

    private void OnValueChanged(float value)
    {
        PlayerPrefs.SetFloat(playerPrefKey, value);
        EventManager.TriggerEvent("PlayerPrefUpdated", new Dictionary<string, object>()
        {
            {"PlayerPrefKey", playerPrefKey}
        });
    }
}
