/*
 * Starts dialogue at a named knot through StoryManager, going to "NoKnot" when the name is blank
 * or whitespace.
 */
using UnityEngine;
using UnityEngine.Events;

public class StartDialog : MonoBehaviour
{
    public void StartDialogAt(string knotIn)
    {
        if (string.IsNullOrWhiteSpace(knotIn))
        {
            StoryManager.Instance.GoToKnot("NoKnot");
            return;
        }
        StoryManager.Instance.GoToKnot(knotIn);
    }
}
