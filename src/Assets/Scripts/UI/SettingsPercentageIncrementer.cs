/*
 * Steps a 0–1 player pref by a fixed increment within min and max, saves it, announces it with
 * "PlayerPrefUpdated" and shows it as a percentage.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SettingsPercentageIncrementer : MonoBehaviour
{
    [Header("Values")]
    [Header("Percentages are 0-1 floats")]
    [SerializeField] private string playerPrefKey;
    [SerializeField] private float defaultValue;
    [SerializeField] private float minValue = 0.5f;
    [SerializeField] private float maxValue = 1f;
    [SerializeField] private float incrementValue = 0.1f;
    [SerializeField] private Color textColorActive = Color.blue;
    [SerializeField] private Color textColorInactive = Color.black;

    [Header("UI Elements")]
    [SerializeField] private Button btnLess;
    [SerializeField] private Button btnMore;
    [SerializeField] private TextMeshProUGUI displayText;

    private float percentage = 1f;

    private void Awake()
    {
        // OnEnable reads the pref again so the display reflects changes made while disabled.
        percentage = PlayerPrefs.GetFloat(playerPrefKey, defaultValue);
        
        UpdateDisplay();
    }

    private void OnEnable()
    {
        percentage = PlayerPrefs.GetFloat(playerPrefKey, defaultValue);
        UpdateDisplay();
    }

    public void Decrement()
    {
        ChangeValueBy(-incrementValue);
    }

    public void Increment()
    {
        ChangeValueBy(incrementValue);
    }

    private void ChangeValueBy(float change)
    {
        // With min 0.5 and a step of 0.1, decrementing at 0.5 stays at 0.5.
        percentage = Mathf.Clamp(percentage + change, minValue, maxValue);
        
        OnPercentageChanged();
    }

    private void UpdateDisplay()
    {
        // The 0% format multiplies by 100 and rounds, so 0.8 shows "80%".
        displayText.text = $"{percentage:0%}";
        // Approximately absorbs float drift from repeated steps, so the default value still shows
        // the inactive colour.
        displayText.color = Mathf.Approximately(percentage, defaultValue) ? textColorInactive : textColorActive;
        // Each direction's button turns off once its limit is reached.
        btnLess.interactable = percentage > minValue;
        btnMore.interactable = percentage < maxValue;
    }

    private void OnPercentageChanged()
    {
        PlayerPrefs.SetFloat(playerPrefKey, percentage);
        EventManager.TriggerEvent("PlayerPrefUpdated", new Dictionary<string, object>()
        {
            {"PlayerPrefKey", playerPrefKey}
        });
        
        UpdateDisplay();
    }
}
