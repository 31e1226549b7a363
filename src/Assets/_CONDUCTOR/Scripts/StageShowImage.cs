/*
 * Base component that loads one sprite through Addressables into an Image and fades its canvas
 * group in or out. ShowImage turns the object on, LoadImage starts the load and blocks dialogue
 * clicks, and OnImageLoaded either fades in and then resumes the story or resumes at once if the
 * view was already visible. HideImage fades out or closes at once, and CloseView releases the
 * handle and turns the object off. Subclasses override these steps to change how the image enters,
 * leaves and hands control back.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.AddressableAssets;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;
using Unity.VisualScripting;

[RequireComponent(typeof(CanvasGroup))]
public class StageShowImage : MonoBehaviour
{
    public string AssetKey { get; protected set; }
    private float fadeDuration = .3f;
    [SerializeField] protected Image image;
    protected CanvasGroup _canvasGroup;
    protected AsyncOperationHandle<Sprite> _asyncOperationHandle;
    public bool isLoading { get; set; }
    protected bool maintainState;

    public virtual void ShowImage(string assetKey, bool overridePrefix = false, float fadeDuration = 0.3f)
    {
        this.fadeDuration = fadeDuration;
        var isAlreadyOn = gameObject.activeSelf;
        gameObject.SetActive(true);
        _canvasGroup = gameObject.GetOrAddComponent<CanvasGroup>();
        // An image already on screen stays at full opacity, so OnImageLoaded swaps the sprite and
        // resumes without fading again.
        _canvasGroup.alpha = isAlreadyOn ? 1 : 0;
        LoadImage(assetKey, overridePrefix);
    }

    protected virtual void LoadImage(string assetKey, bool overridePrefix = false)
    {
        isLoading = true;
        DialogView.Instance.ToggleClickInput(false);
        // Keys are looked up under "StageImages/" unless the caller passes a full key.
        string addressableKey = overridePrefix ? assetKey : "StageImages/" + assetKey;
        // The previous sprite is released before the new load starts, so only one handle is held
        // at a time.
        if (_asyncOperationHandle.IsValid())
            Addressables.Release(_asyncOperationHandle);
        _asyncOperationHandle = Addressables.LoadAssetAsync<Sprite>(addressableKey);
        _asyncOperationHandle.Completed += OnImageLoaded;
        AssetKey = addressableKey;
    }

    /// <summary>
    /// With immediate set, the callback runs before CloseView. Otherwise it runs after the
    /// fade-out, which takes half of fadeDuration.
    /// </summary>
    public virtual void HideImage(bool immediate = false, Action onComplete = null)
    {
        AssetKey = "";
        if (immediate)
        {
            onComplete?.Invoke();
            CloseView();
        }
        else
        {
            StartCoroutine(AnimateOut(onComplete));
        }
    }

    /// <summary>
    /// A one-shot flag: the next ResumeStory re-enables input but skips Continue, and then clears
    /// it.
    /// </summary>
    public void PreventContinue()
    {
        maintainState = true;
    }

    protected virtual void OnImageLoaded(AsyncOperationHandle<Sprite> handleToCheck)
    {
        if (handleToCheck.Status == AsyncOperationStatus.Succeeded)
        {
            image.sprite = handleToCheck.Result;
            if (_canvasGroup.alpha == 0f)
            {
                StartCoroutine(AnimateIn());
            }
            else
            {
                ResumeStory();
            }
        }
        else
        {
            Debug.LogError("Asset load unsuccessful: " + handleToCheck.DebugName + " - " + handleToCheck.Status);
            // A failed load still resumes, so the story is never left waiting on this image.
            ResumeStory();
        }
        isLoading = false;
    }

    protected void ResumeStory()
    {
        DialogView.Instance.ToggleClickInput(true);
        if (!maintainState)
            StoryManager.Instance.Continue();
        else
            maintainState = false;
    }

    protected virtual IEnumerator AnimateIn()
    {
        yield return _canvasGroup.DOFade(1f, fadeDuration).SetEase(Ease.OutQuad).WaitForCompletion();
        // After the fade there is a one-second hold before the story moves on.
        yield return new WaitForSeconds(1f);
        ResumeStory();
    }

    protected virtual IEnumerator AnimateOut(Action onComplete = null)
    {
        DialogView.Instance.ToggleClickInput(false);
        yield return _canvasGroup.DOFade(0f, fadeDuration / 2f).SetEase(Ease.OutQuad).WaitForCompletion();
        DialogView.Instance.ToggleClickInput(true);
        onComplete?.Invoke();
        CloseView();
    }

    /// <summary>
    /// Killing tweens first stops a fade still running from touching the group after the object is
    /// turned off.
    /// </summary>
    protected virtual void CloseView()
    {
        _canvasGroup.DOKill();
        image.sprite = null;
        AssetKey = "";
        if (_asyncOperationHandle.IsValid())
            Addressables.Release(_asyncOperationHandle);
        gameObject.SetActive(false);
    }
}
