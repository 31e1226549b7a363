/*
 * Shows or hides a full-screen CanvasGroup when the ShowLoadingScreen or HideLoadingScreen events
 * arrive. IsVisible mirrors the last call, and the panel starts hidden.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class LoadingScreen : MonoBehaviour
{
      private static LoadingScreen _instance;

      private bool _isVisible;
      public static LoadingScreen Instance { get { return _instance; } }
      public bool IsVisible { get { return _isVisible; } }

      private CanvasGroup _canvasGroup;

      private void Awake()
      {
            _instance = this;
      }

      void Start()
      {
            Hide(null);
      }

      private void OnEnable()
      {
            // OnEnable runs before Start, so the CanvasGroup is already cached when Start calls
            // Hide.
            _canvasGroup = GetComponent<CanvasGroup>();
            EventManager.StartListening("ShowLoadingScreen", Show);
            EventManager.StartListening("HideLoadingScreen", Hide);
      }

      private void OnDisable()
      {
            EventManager.StopListening("ShowLoadingScreen", Show);
            EventManager.StopListening("HideLoadingScreen", Hide);
      }

      private void Show(Dictionary<string, object> message)
      {
            _canvasGroup.blocksRaycasts = true;
            _canvasGroup.interactable = true;
            _canvasGroup.alpha = 1.0f;

            // Alpha, raycast blocking and interactability always change together, so IsVisible
            // describes all three.
            _isVisible = true;
      }

      private void Hide(Dictionary<string, object> message)
      {
            _canvasGroup.blocksRaycasts = false;
            _canvasGroup.interactable = false;
            _canvasGroup.alpha = 0;

            _isVisible = false;
      }
}
