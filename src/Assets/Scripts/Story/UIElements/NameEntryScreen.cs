/*
 * Collects a player name, stores it in the story variable PLAYER_NAME, runs the optional callback,
 * then takes the story's first choice and continues. Awake wires the button, and the callback is
 * read only at click time, so SetOnSubmitAction can be called at any point before the click.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NameEntryScreen : MonoBehaviour
{
    [SerializeField] private TMP_InputField nameInput;
    [SerializeField] private Button submitButton;

    private Action onSubmitAction;

    private void Awake()
    {
        submitButton.onClick.AddListener(OnSubmit);
    }

    public void SetOnSubmitAction(Action action)
    {
        onSubmitAction = action;
    }

    private void OnSubmit()
    {
        string playerName = nameInput.text.Trim();
        // A blank or whitespace-only name is ignored. So is a click while the story offers no
        // choice, because ChooseChoiceIndex(0) below needs at least one.
        if (string.IsNullOrEmpty(playerName) || StoryManager.Instance.story.currentChoices.Count <= 0)
        {
            return;
        }
        StoryManager.Instance.SetVariable("PLAYER_NAME", playerName);
        onSubmitAction?.Invoke();

        StoryManager.Instance.story.ChooseChoiceIndex(0);
        StoryManager.Instance.Continue();
    }
}
