/*
 * Shows a whiteboard image that slides in from the side while it fades. If the board is already
 * up, only the sprite is swapped. A private onScreen flag records whether the board is visible.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using Unity.VisualScripting;
using UnityEngine.UI;


public class StageShowWhiteboard : StageShowImage
{
    /// <summary>
    /// This flag is separate from the comic classes. Hiding the board resets it, because CloseView
    /// does not.
    /// </summary>
    private bool onScreen;

    /// <summary>
    /// When the board is already showing, alpha stays at 1, so OnImageLoaded resumes at once
    /// instead of animating.
    /// </summary>
    public override void ShowImage(string assetKey, bool overridePrefix = false, float fadeDuration = 0f)
    {
        if (!onScreen)
        {
            gameObject.SetActive(true);
            _canvasGroup = gameObject.GetOrAddComponent<CanvasGroup>();
            _canvasGroup.alpha = 0f;
        }
        LoadImage(assetKey, overridePrefix);
    }

    protected override IEnumerator AnimateIn()
    {
        if (onScreen)
        {
            StoryManager.Instance.Continue();
            yield break;
        }

        DialogView.Instance.ToggleClickInput(false);

        Sequence sequence = DOTween.Sequence();
        // The board slides from local x 530 to 202 over 0.5 s, while the opacity reaches 1 in the
        // first 0.2 s.
        sequence.Insert(0, transform.DOLocalMoveX(202f, .5f).From(530f).SetEase(Ease.OutCirc));
        sequence.Insert(0, _canvasGroup.DOFade(1, 0.2f));

        yield return sequence.Play().WaitForCompletion();

        onScreen = true;
        yield return new WaitForSeconds(1f);
        ResumeStory();
    }

    protected override IEnumerator AnimateOut(System.Action onComplete = null)
    {
        if (!onScreen)
        {
            yield break;
        }

        DialogView.Instance.ToggleClickInput(false);

        Sequence sequence = DOTween.Sequence();
        sequence.Insert(0, transform.DOLocalMoveX(530f, .5f).SetEase(Ease.InQuad));
        // The fade starts halfway through the 0.5 s slide and lasts 0.25 s, so both end together.
        sequence.Insert(.25f, _canvasGroup.DOFade(0f, 0.25f));

        yield return sequence.Play().WaitForCompletion();

        onComplete?.Invoke();
        DialogView.Instance.ToggleClickInput(true);
        onScreen = false;
        CloseView();
    }

    public override void HideImage(bool immediate = false, System.Action onComplete = null)
    {
        AssetKey = "";
        if (immediate)
        {
            // The immediate path skips AnimateOut, so onScreen is cleared here instead.
            onScreen = false;
            onComplete?.Invoke();
            CloseView();
        }
        else
        {
            StartCoroutine(AnimateOut(onComplete));
        }
    }
}
