/*
 * Scrolls the credits upward every frame and returns to the title screen once they have scrolled
 * past their own height.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CreditsScreen : MonoBehaviour
{
    private bool creditsAnimating = true;

    [SerializeField] private RectTransform creditsRect;
    void Start()
    {
    }

    void Update()
    {
        // Holding the mouse button or Space speeds scrolling from 100 to 250 units per second.
        var scrollSpeed = Input.GetMouseButton(0) || Input.GetKey(KeyCode.Space) ? 250f : 100f;

        var curPos = creditsRect.anchoredPosition;
        curPos.y += scrollSpeed * Time.deltaTime;
        creditsRect.anchoredPosition = curPos;

        // Clearing the flag starts the return coroutine once. Scrolling keeps going during the
        // 1.5-second music fade before the screen switch.
        if (creditsAnimating)
        {
            if (curPos.y > creditsRect.rect.height)
            {
                creditsAnimating = false;
                StartCoroutine(MoveToTitleScreen());
            }
        }
    }

    private IEnumerator MoveToTitleScreen()
    {
        AudioManager.Instance.StopMusic(1.5f);
        yield return new WaitForSeconds(1.5f);
        GameManager.Instance.MoveToScreen("TitleScreen");
    }
}
