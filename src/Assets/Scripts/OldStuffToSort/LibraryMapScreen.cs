/*
 * Maps a clicked line item's sibling index to an Ink choice index, then runs the stored callback
 * and continues the story. The items' order under their parent must match the choice order, and
 * clicks are ignored while no choices are open.
 */
using System;
using UnityEngine;

public class LibraryMapScreen : MonoBehaviour
{
    private Action onClickAction;
    
    public void SetOnClickAction(Action action)
    {
        onClickAction = action;
    }

    public void OnLineItemClicked(Transform itemTransform)
    {
        if (StoryManager.Instance.story.currentChoices.Count == 0)
        {
            return;
        }
        StoryManager.Instance.story.ChooseChoiceIndex(itemTransform.GetSiblingIndex());
        onClickAction?.Invoke();

        StoryManager.Instance.Continue();
    }
}
