/*
 * Map overlay opened and closed by the ToggleMap event or by direct calls. Its open state lives
 * only in the CanvasGroup, and blocksRaycasts acts as the "is open" flag. Each Open and Close
 * broadcasts ScreenOverlayUpdate so GameManager can pause or resume the story. Instance finds the
 * component on first use when it has not been assigned.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class MapScreen : MonoBehaviour
{
      private static MapScreen _instance;

      public static MapScreen Instance { 
            get 
            {
                  if (!_instance)
                  {
                        // For some reason this line can't be done in the Awake() function, which is usually standard
                        _instance = FindObjectOfType(typeof(MapScreen)) as MapScreen;

                        if (!_instance)
                        {
                              Debug.LogError("There needs to be one active " + nameof(MapScreen) + " script on a GameObject in your scene.");
                        }
                        else
                        {
                              _instance.Init();
                              DontDestroyOnLoad(_instance);
                        }
                  }

                  return _instance;
            }
      }

      // If I want something to be initialized
      private void Init()
      {

      }

      private CanvasGroup _canvasGroup;

      private void OnEnable()
      {
            _canvasGroup = GetComponent<CanvasGroup>();
            EventManager.StartListening("ToggleMap", ToggleScreen);
      }

      private void OnDisable()
      {
            EventManager.StopListening("ToggleMap", ToggleScreen);
      }


      void Start()
      {
            // This initial Close also broadcasts isScreenActive false, clearing both GameManager
            // flags if it is already listening.
            Close();
      }

      public void ToggleScreen(Dictionary<string, object> message)
      {
            // Attempt to set a value
            if (message != null && message.ContainsKey("value"))
            {
                  if ((bool)message["value"])
                  {
                        Open();
                  }
                  else
                  {
                        Close();
                  }
                  
                  return;
            }

            // Else - do the toggle like normal
            if (_canvasGroup.blocksRaycasts)
            {
                  Close();
            }
            else
            {
                  Open();
            }
      }

      // Turns on the map screen and pauses story progression
      public void Open()
      {
            // Trigger event to update overlay status
            EventManager.TriggerEvent("ScreenOverlayUpdate", new Dictionary<string, object>
                {
                    { "isScreenActive", true }
                });

            _canvasGroup.blocksRaycasts = true;
            _canvasGroup.interactable = true;
            _canvasGroup.alpha = 1;
      }

      public void Close()
      {
            _canvasGroup.blocksRaycasts = false;
            _canvasGroup.interactable = false;
            _canvasGroup.alpha = 0;

            // Trigger event to update overlay status
            EventManager.TriggerEvent("ScreenOverlayUpdate", new Dictionary<string, object>
                {
                    { "isScreenActive", false }
                });
      }
}
