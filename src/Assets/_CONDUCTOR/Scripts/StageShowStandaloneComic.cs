/*
 * A comic view that waits for the player between panels instead of continuing the story on its
 * own. Loading a panel hides a next arrow and disables a Button on the same object. Once the panel
 * or the whole view has faded in, both are turned back on. Continue is then reached through
 * OnClickContinue, from the button or from Space in Update.
 */
using System;
using System.Collections;
using DG.Tweening;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class StageShowStandaloneComic : StageShowComic
{
    [SerializeField] private GameObject nextArrow;

    private Button _button;
    /// <summary>
    /// Looked up lazily on first use and cached, because ToggleReadyToContinue can be called before
    /// any other setup.
    /// </summary>
    private Button ContinueButton
    {
        get
        {
            if (_button == null)
            {
                _button = GetComponent<Button>();
            }
            return _button;
        }
    }

    /// <summary>
    /// Same as the base comic's ShowImage, but with the continue prompt hidden while the panel
    /// loads.
    /// </summary>
    public override void ShowImage(string assetKey, bool overridePrefix = false, float fadeDuration = 0.3f)
    {
        ToggleReadyToContinue(false);
        if (!onScreen)
        {
            gameObject.SetActive(true);
            _canvasGroup = gameObject.GetOrAddComponent<CanvasGroup>();
            _canvasGroup.alpha = 0f;
        }
        currIndex++;
        currFadeDuration = fadeDuration;
        LoadImage(assetKey, overridePrefix);
    }

    protected override void OnImageLoaded(UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<Sprite> handleToCheck)
    {
        if (handleToCheck.Status == UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded)
        {
            if (currIndex >= images.Length)
            {
                currIndex = 0;
            }
            Image currImage = images[currIndex];
            currImage.sprite = handleToCheck.Result;
            currImage.DOFade(1f, currFadeDuration).From(0f);
            if (_canvasGroup.alpha == 0f)
            {
                StartCoroutine(AnimateIn());
            }
            else
            {
                DialogView.Instance.ToggleClickInput(true);
                ToggleReadyToContinue(true);
            }
        }
        else
        {
            Debug.LogError("Asset load unsuccessful: " + handleToCheck.DebugName + " - " + handleToCheck.Status);
            DialogView.Instance.ToggleClickInput(true);
            // A failed load still offers the continue prompt, so the player can move past the
            // missing panel.
            ToggleReadyToContinue(true);
        }
        isLoading = false;
    }

    protected override IEnumerator AnimateIn()
    {
        // If the view is already visible, this only offers the continue prompt.
        if (onScreen)
        {
            ToggleReadyToContinue(true);
            yield break;
        }
        DialogView.Instance.ToggleClickInput(false);
        yield return _canvasGroup.DOFade(1f, currFadeDuration).WaitForCompletion();
        onScreen = true;
        ToggleReadyToContinue(true);
        DialogView.Instance.ToggleClickInput(true);
    }

    protected override IEnumerator AnimateOut(System.Action onComplete = null)
    {
        if (!onScreen)
        {
            yield break;
        }
        ToggleReadyToContinue(false);
        DialogView.Instance.ToggleClickInput(false);
        yield return _canvasGroup.DOFade(0f, 0.5f).WaitForCompletion();
        onComplete?.Invoke();
        DialogView.Instance.ToggleClickInput(true);
        CloseView();
    }

    /// <summary>
    /// The arrow and the button's interactable state always change together. Update also uses the
    /// interactable state as its "ready" check.
    /// </summary>
    private void ToggleReadyToContinue(bool flag)
    {
        nextArrow.SetActive(flag);
        ContinueButton.interactable = flag;
    }

    public void OnClickContinue()
    {
        StoryManager.Instance.Continue();
    }

    private void Update()
    {
        // Space acts only when the prompt is active and GameManager allows the story to advance,
        // and it fires on key release.
        if (ContinueButton.interactable && Input.GetKeyUp(KeyCode.Space) && GameManager.Instance.CanAdvanceStory()) {
            OnClickContinue();
        }
    }
}
