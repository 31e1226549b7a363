/*
 * Slides two letterbox bars in and out by tweening their anchored Y positions with DOTween, or
 * sets them directly when no duration is given. Awake caches the bars' RectTransforms, which every
 * other method uses, and starts with the bars hidden. IsAnimating is true from the start of a
 * timed move until its sequence completes.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class LetterboxAnimator : MonoBehaviour
{
    [SerializeField]
    private Image topBar;

    [SerializeField]
    private Image bottomBar;

    private RectTransform topRect;
    private RectTransform bottomRect;

    public bool IsAnimating { get; private set; }

    private void Awake()
    {
        topRect = topBar.transform as RectTransform;
        bottomRect = bottomBar.transform as RectTransform;
        ToggleLetterbox(false);
    }

    public void ToggleLetterbox(bool flag, float transitionDuration = 0f)
    {
        // Shown means y 0 for both bars. Hidden moves each bar by its own height; for example, a
        // 100-unit bar goes to y 100 at the top and y -100 at the bottom.
        var newTopy = flag ? 0 : topRect.rect.height;
        var newBottomY = flag ? 0 : -bottomRect.rect.height;
        
        // A zero or negative duration takes the instant path, which leaves IsAnimating as it was.
        if (transitionDuration > 0f)
        {
            IsAnimating = true;
            // Both tweens are inserted at time 0, so the bars move together over the same
            // duration.
            var s = DOTween.Sequence();
            s.Insert(0f, topRect.DOAnchorPosY(newTopy, transitionDuration));
            s.Insert(0f, bottomRect.DOAnchorPosY(newBottomY, transitionDuration));
            s.OnComplete(() => IsAnimating = false);
        }
        else
        {
            var newPos = topRect.anchoredPosition;
            newPos.y = newTopy;
            topRect.anchoredPosition = newPos;

            newPos = bottomRect.anchoredPosition;
            newPos.y = newBottomY;
            bottomRect.anchoredPosition = newPos;
        }
    }

    public void ActivateInterrogationLetterbox(float transitionDuration = 0f)
    {
        if (transitionDuration > 0f)
        {
            IsAnimating = true;
            // The bottom bar first jumps to y 175 and then tweens up to 265. Every timed call
            // therefore starts from the same point, whatever the bar's current position.
            var newPos = bottomRect.anchoredPosition;
            newPos.y = 175f;
            bottomRect.anchoredPosition = newPos;
            
            var s = DOTween.Sequence();
            s.Insert(0f, topRect.DOAnchorPosY(0f, transitionDuration));
            s.Insert(0f, bottomRect.DOAnchorPosY(265, transitionDuration));
            s.OnComplete(() => IsAnimating = false);
        }
        else
        {
            var newPos = topRect.anchoredPosition;
            newPos.y = 0f;
            topRect.anchoredPosition = newPos;

            newPos = bottomRect.anchoredPosition;
            newPos.y = 265f;
            bottomRect.anchoredPosition = newPos;
        }
    }
    
    
}
