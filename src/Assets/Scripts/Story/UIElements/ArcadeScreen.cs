/*
 * Lets a list of clickable line items pick story choices, with an arrow marker following the
 * hovered item. On click, the item's position among its siblings is used as the choice index. The
 * optional callback runs next, and then the story advances.
 */
using System;
using System.Linq;
using UnityEngine;

public class ArcadeScreen : MonoBehaviour
{
    [SerializeField] private Transform arrowAnchor;

    private Action onClickAction;

    public void SetOnClickAction(Action action)
    {
        onClickAction = action;
    }

    public void OnLineItemHover(Transform itemTransform)
    {
        arrowAnchor.position = itemTransform.position;
    }

    /// <summary>
    /// Sibling order must match the order of the current choices, since the item at sibling index 2
    /// picks choice 2. With no choices pending, the click is ignored and neither the callback nor
    /// Continue runs.
    /// </summary>
    public void OnLineItemClicked(Transform itemTransform)
    {
        if (StoryManager.Instance.story.currentChoices.Count <= 0)
        {
            return;
        }
        StoryManager.Instance.story.ChooseChoiceIndex(itemTransform.GetSiblingIndex());
        onClickAction?.Invoke();
        StoryManager.Instance.Continue();
    }
}
