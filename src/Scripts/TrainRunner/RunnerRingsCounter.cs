/*
 * Shows the ring count, and the goal too once a goal above zero has been set. Both values arrive
 * through EventManager messages whose payloads must hold boxed ints.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class RunnerRingsCounter : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI text;

    private int ringsToWin = 0;
    private int rings = 0;

    private void OnEnable()
    {
        EventManager.StartListening("RunnerUpdateRings", OnUpdateRings);
        EventManager.StartListening("RunnerSetRingsToWin", OnSetRingsToWin);
    }
    private void OnDisable()
    {
        EventManager.StopListening("RunnerUpdateRings", OnUpdateRings);
        EventManager.StopListening("RunnerSetRingsToWin", OnSetRingsToWin);
    }

    private void OnUpdateRings(Dictionary<string, object> message)
    {
        rings = (int)message["rings"];
        UpdateDisplayText();
    }

    private void OnSetRingsToWin(Dictionary<string, object> message)
    {
        ringsToWin = (int)message["RingsToWin"];
        UpdateDisplayText();
    }

    private void UpdateDisplayText()
    {
        // With a goal, 12 and 50 show as "12/50", and without one just "12". N0 adds group
        // separators for large counts.
        string displayText = ringsToWin > 0 ?
            $"{rings:N0}/{ringsToWin:N0}" :
            $"{rings:N0}";

        text.text = displayText;
        // The text turns red while the player holds no rings.
        text.color = rings > 0 ? Color.white : Color.red;
    }
}
