/*
 * Loads an image like its base class but keeps it hidden after loading. Show makes it fully
 * visible.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;


public class StageShowTempEnvironment : StageShowImage
{
    protected override IEnumerator AnimateIn()
    {
        // This neither re-enables click input nor resumes the story.
        _canvasGroup.alpha = 0f;
        yield break;
    }

    public void Show()
    {
        _canvasGroup.alpha = 1f;
    }
}
