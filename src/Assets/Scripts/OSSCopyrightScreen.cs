/*
 * Panel opened by the "OpenOSS" event and closed directly. It reports its state through
 * PauseMenuChildUpdated rather than ScreenOverlayUpdate, so GameManager's pause flags are not
 * touched.
 */
using System.Collections.Generic;
using UnityEngine;

public class OSSCopyrightScreen : MonoBehaviour
{
      void Awake()
      {
            // The subscription is made in Awake, so it stays registered after Start deactivates
            // the panel.
            EventManager.StartListening("OpenOSS", OnOpenEvent);
      }

      private void OnOpenEvent(Dictionary<string, object> message)
      {
            Open();
      }

      // Start is called before the first frame update
      void Start()
      {
            Close();
      }

      public void Open()
      {
            EventManager.TriggerEvent("PauseMenuChildUpdated", new Dictionary<string, object>
                {
                    { "isScreenActive", true }
                });

            gameObject.SetActive(true);
      }

      public void Close()
      {
            gameObject.SetActive(false);

            EventManager.TriggerEvent("PauseMenuChildUpdated", new Dictionary<string, object>
                {
                    { "isScreenActive", false }
                });
      }
}
