/*
 * Once per second of real time, unaffected by timeScale, asks the settings screen to check for
 * display changes when an instance exists.
 */
using UnityEngine;

public class CurrentDisplayObserver : MonoBehaviour
{
    private float timeOfLastDisplayCheck;
    private float checkInterval = 1f;

    void Update()
    {
        if (Time.realtimeSinceStartup - timeOfLastDisplayCheck >= checkInterval)
        {
            if (SettingsScreen.Instance != null)
            {
                SettingsScreen.Instance.CheckForDisplayUpdates();
            }
            timeOfLastDisplayCheck = Time.realtimeSinceStartup;
        }
    }
}
