/*
 * Sends the player to another environment. A click closes the map, fades to black over 0.25
 * seconds, and only then fires MoveToEnvironment with the trimmed destination key and the top-knot
 * flag.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ChangeEnvironmentButton : MonoBehaviour
{
    [SerializeField] private string Destination;
    [SerializeField] private bool GoToTopKnot = true;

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
        // Runtime listeners are cleared here so that re-adding OnClick in OnEnable does not stack
        // duplicate handlers.
        _button.onClick.RemoveAllListeners();
    }

    private void OnClick()
    {
        EventManager.TriggerEvent("ToggleMap", new() { { "value", false } });

        StageManager.Instance.FadeToBlack(.25f, () =>
            EventManager.TriggerEvent("MoveToEnvironment", new()
            {
                {"DestinationKey",Destination.Trim()},
                {"GoToTopKnot", GoToTopKnot}
            })
        );
    }
}
