/*
 * Shows a sequence of comic panels in one view, filling the next slot of the images array on each
 * ShowImage call. It wraps back to the first slot after the last one. The first panel fades in the
 * whole canvas group, and each later panel fades in by itself. The story continues once a panel is
 * shown. Sprite handles of earlier panels are kept until CloseView, so panels already on screen
 * keep their sprites, and CloseView then releases all of them and clears the slots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class StageShowComic : StageShowImage
{
    /// <summary>
    /// True after the canvas group has faded in. It tells ShowImage not to reset alpha, and tells
    /// AnimateIn and AnimateOut whether they have anything to do.
    /// </summary>
    protected bool onScreen;
    [SerializeField] protected Image[] images; 
    /// <summary>
    /// The slot for the panel being loaded, starting at -1 so the first ShowImage uses slot 0.
    /// </summary>
    protected int currIndex = -1;
    protected float currFadeDuration = .3f;
    protected List<AsyncOperationHandle<Sprite>> earlierPanelHandles = new List<AsyncOperationHandle<Sprite>>();

    public override void ShowImage(string assetKey, bool overridePrefix = false, float fadeDuration = 0.3f)
    {
        // Alpha is reset to 0 only when the view is hidden. OnImageLoaded treats alpha 0 as "fade
        // the whole view in".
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

    protected override void LoadImage(string assetKey, bool overridePrefix = false)
    {
        isLoading = true;
        DialogView.Instance.ToggleClickInput(false);
        if (_asyncOperationHandle.IsValid())
            earlierPanelHandles.Add(_asyncOperationHandle);
        _asyncOperationHandle = Addressables.LoadAssetAsync<Sprite>(overridePrefix ? assetKey : "StageImages/" + assetKey);
        _asyncOperationHandle.Completed += OnImageLoaded;
    }

    protected override void OnImageLoaded(AsyncOperationHandle<Sprite> handleToCheck)
    {
        if (handleToCheck.Status == AsyncOperationStatus.Succeeded)
        {
            // The wrap happens when the load finishes, not in ShowImage. With 3 slots, the fourth
            // call gives index 3, which becomes 0 and replaces the first panel.
            if (currIndex >= images.Length)
            {
                currIndex = 0;
            }
            Image currImage = images[currIndex];
            currImage.sprite = handleToCheck.Result;
            // Each panel fades itself in from transparent, apart from the canvas-group fade used
            // for the first panel.
            currImage.DOFade(1f, currFadeDuration).From(0f);
            if (_canvasGroup.alpha == 0f)
            {
                StartCoroutine(AnimateIn());
            }
            else
            {
                // This calls Continue directly rather than ResumeStory, so the maintainState flag
                // set by PreventContinue is not read here.
                DialogView.Instance.ToggleClickInput(true);
                StoryManager.Instance.Continue();
            }
        }
        else
        {
            Debug.LogError("Asset load unsuccessful: " + handleToCheck.DebugName + " - " + handleToCheck.Status);
            // A failed load still re-enables input and continues, so the story is not left
            // waiting.
            DialogView.Instance.ToggleClickInput(true);
            StoryManager.Instance.Continue();
        }
        isLoading = false;
    }

    protected override IEnumerator AnimateIn()
    {
        if (onScreen)
        {
            yield break;
        }
        DialogView.Instance.ToggleClickInput(false);

        yield return _canvasGroup.DOFade(1f, currFadeDuration).WaitForCompletion();
        onScreen = true;
        DialogView.Instance.ToggleClickInput(true);
        StoryManager.Instance.Continue();
    }

    protected override IEnumerator AnimateOut(Action onComplete = null)
    {
        if (!onScreen)
        {
            yield break;
        }
        DialogView.Instance.ToggleClickInput(false);
        yield return _canvasGroup.DOFade(0f, 0.5f).WaitForCompletion();
        onComplete?.Invoke();
        DialogView.Instance.ToggleClickInput(true);
        CloseView();
    }

    protected override void CloseView()
    {
        _canvasGroup.DOKill();
        // Only the slots used so far are reset, capped at the array length in case currIndex ran
        // past it before a wrap.
        for (int i = 0, iMax = Math.Min(currIndex + 1, images.Length); i < iMax; i++)
        {
            Image img = images[i];
            if (img != null)
            {
                img.sprite = null;
                img.color = new Color(1f, 1f, 1f, 0f);
            }
        }
        currIndex = -1;
        onScreen = false;

        if (_asyncOperationHandle.IsValid())
        {
            Addressables.Release(_asyncOperationHandle);
        }
        // This frees the sprite handle of every earlier panel, kept by LoadImage.
        foreach (var handle in earlierPanelHandles)
        {
            Addressables.Release(handle);
        }
        earlierPanelHandles.Clear();

        gameObject.SetActive(false);
    }
}
