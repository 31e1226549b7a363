/*
 * Raises the named EventManager event with a null payload each time the sibling Button is clicked.
 * The listener is added in OnEnable and removed in OnDisable, so a disabled component raises
 * nothing and re-enabling never adds a second listener.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class TriggerEventButton : MonoBehaviour
{
    [SerializeField] private string _eventName;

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
        _button.onClick.RemoveListener(OnClick);
    }

    private void OnClick()
    {
        EventManager.TriggerEvent(_eventName, null);
    }
}
