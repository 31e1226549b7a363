/*
 * Opens and closes a pair of curtain images together with a CanvasGroup fade. It either snaps them
 * at once or animates them with a DOTween sequence. While animating it pauses story progression,
 * sets IsAnimating, and hides the object once a close finishes.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class CurtainAnimator : MonoBehaviour
{
    public bool IsAnimating { get; private set; }

    //Refs
    [SerializeField] private Image leftCurtain;
    [SerializeField] private Image rightCurtain;
    private RectTransform leftRect;
    private RectTransform rightRect;
    protected CanvasGroup _canvasGroup;

    private void Awake()
    {
        leftRect = leftCurtain.transform as RectTransform;
        rightRect = rightCurtain.transform as RectTransform;

        _canvasGroup = gameObject.GetComponent<CanvasGroup>();

        // Starts hidden and closed-off-screen without animating. The immediate path of
        // ToggleCurtain(false) also deactivates the object.
        _canvasGroup.alpha = 0;

        ToggleCurtain(false);
    }

    public void ToggleCurtain(bool flag, float transitionDuration = 0)
    {
        // Showing puts each curtain at ±333 on X. Hiding pushes each curtain out by its own rect
        // height.
        var leftEndPos = flag ? 333 : -leftRect.rect.height;
        var rightEndPos = flag ? -333 : rightRect.rect.height;

        // The object is activated first so the tween or snap is visible even when it is called
        // while hidden.
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        if (transitionDuration > 0)
        {
            // Story progression stays paused until OnComplete sends the matching unpause, so the
            // two events always come as a pair for an animated toggle.
            EventManager.TriggerEvent("PauseStoryProgression", new() { { "pauseStoryProgression", true } });

            IsAnimating = true;
            DOTween.Sequence()
                .Insert(0, leftRect.DOAnchorPosX(leftEndPos, transitionDuration))
                .Insert(0, rightRect.DOAnchorPosX(rightEndPos, transitionDuration))
                .Insert(0, _canvasGroup.DOFade(flag ? 1f : 0, transitionDuration))
                .OnComplete(() =>
                {
                    IsAnimating = false;
                    // When hiding, the object is deactivated only after the fade ends, so the
                    // closing animation stays visible.
                    if (!flag)
                    {
                        gameObject.SetActive(false);
                    }
                    EventManager.TriggerEvent("PauseStoryProgression", new() { { "pauseStoryProgression", false } });
                });
        }
        else
        {
            var curPos = leftRect.anchoredPosition;
            curPos.x = leftEndPos;
            leftRect.anchoredPosition = curPos;

            curPos = rightRect.anchoredPosition;
            curPos.x = rightEndPos;
            rightRect.anchoredPosition = curPos;
            _canvasGroup.alpha = flag ? 1f : 0;
            gameObject.SetActive(flag);
        }
    }
}
