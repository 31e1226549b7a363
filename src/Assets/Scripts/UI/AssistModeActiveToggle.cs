/*
 * Sets the Assist tab label, adding a smaller second line when any assist option is off its
 * default. The options count as active when invincibility or no floor gaps is above 0, or when
 * speed or rings required is below 1. The label is refreshed on Awake and on enable, and again
 * whenever a PlayerPrefUpdated event names one of those four keys.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class AssistModeActiveToggle : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI tabText;

    private void Awake()
    {
        UpdateDisplay();
    }
    private void OnEnable()
    {
        UpdateDisplay();
        EventManager.StartListening("PlayerPrefUpdated", OnPlayerPrefUpdated);
    }
    private void OnDisable()
    {
        EventManager.StopListening("PlayerPrefUpdated", OnPlayerPrefUpdated);
    }

    private void OnPlayerPrefUpdated(Dictionary<string, object> message)
    {
        if (!message.ContainsKey("PlayerPrefKey"))
        {
            return;
        }

        string key = (string)message["PlayerPrefKey"];
        // These keys must match the ones read in AssistModeActive, or a change to a setting will
        // not refresh the label.
        if (key == "MinigameInvincibility" || key == "MinigameNoFloorGaps" || key == "MinigameSpeed" || key == "MinigameRingsRequired")
        {
            UpdateDisplay();
        }
    }

    private void UpdateDisplay()
    {
        var active = AssistModeActive() ? $"\n<size=70%>ATTIVATO</size>" : "";
        tabText.text = $"Assist{active}";
    }

    private bool AssistModeActive()
    {
        return (
            PlayerPrefs.GetInt("MinigameInvincibility", 0) > 0 ||
            PlayerPrefs.GetInt("MinigameNoFloorGaps", 0) > 0 ||
            PlayerPrefs.GetFloat("MinigameSpeed", 1) < 1 ||
            PlayerPrefs.GetFloat("MinigameRingsRequired", 1) < 1
        );
    }
}
