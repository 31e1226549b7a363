using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Tutorial gate. It finishes only after space has been pressed and a direction has been held for
/// holdDuration. Both ready flags stay set once earned.
/// </summary>
public class RunnerInputCheck : MonoBehaviour
{
    [SerializeField] private CanvasGroup _canvasGroup;
    [SerializeField] private Image _arrowKeysImg, _spaceBarImg, _arrowKeysOK, _spaceBarOK;
    [SerializeField] private Sprite[] arrowKeysSprites, spaceBarSprites;
    [SerializeField] private Transform readyText, startText;

    bool arrowKeysReady, spaceBarReady;
    bool awaitingInput;

    float arrowWasdSwitchRate = 2f;
    float lastArrowKeyWasdSwitch;

    /// <summary>
    /// This is 0 for the arrow set or 5 for the WASD set. Within a set, +0 is idle, +1 down, +2
    /// left, +3 right and +4 up, so arrowKeysSprites needs 10 entries.
    /// </summary>
    int arrowKeySpriteOffset;

    // a direction counts as ready once it has been held long enough
    float timeArrowPressStart = -1f;
    /// <summary>
    /// A press starting at Time.time 3.0 counts from 3.25. The check uses &gt; 0, so -1 means no
    /// hold in progress.
    /// </summary>
    float holdDuration = 0.25f;

    void Update()
    {
        if (awaitingInput)
        {

            #region Space Bar

            // Space Bar Image
            if (Input.GetKey(KeyCode.Space))
            {
                // just entered "ready" state, so play a sick transition
                if (!spaceBarReady)
                {
                    _spaceBarOK.transform.parent.DOPunchScale(new Vector3(1.15f, 1.15f, 1f), 0.25f, 10, 1f);
                }
                // This stays true after space is released. Only the sprite reverts.
                spaceBarReady = _spaceBarOK.enabled = true;
                _spaceBarImg.sprite = spaceBarSprites[1];
            }

            else
            {
                _spaceBarImg.sprite = spaceBarSprites[0];
            }

            #endregion

            #region Arrow Keys

            bool arrowKeyPressed = Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.DownArrow);
            bool wasdKeyPressed = Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.D);

            // if user hasn't pressed an arrow key yet, display switching between arrow key image and WaSd image

            // (need several checks before switch so that if player presses arrow, we don't keep switching images)
            if (!arrowKeysReady && (!arrowKeyPressed) && (!wasdKeyPressed) && Time.time - lastArrowKeyWasdSwitch >= arrowWasdSwitchRate)
            {
                lastArrowKeyWasdSwitch = Time.time;
                // While nothing is held, the picture swaps between the arrow and WASD sets every
                // arrowWasdSwitchRate seconds.
                arrowKeySpriteOffset = (arrowKeySpriteOffset == 0) ? 5 : 0;
                _arrowKeysImg.sprite = arrowKeysSprites[arrowKeySpriteOffset];
            }

            // Holding WASD pins the WASD set and restarts the swap timer, so it doesn't flip
            // straight after release.
            if (wasdKeyPressed) {
                arrowKeySpriteOffset = 5;
                lastArrowKeyWasdSwitch = Time.time;
            }

            // arrow key pressed? swap back to arrow key vis
            if (arrowKeyPressed)
            {
                arrowKeySpriteOffset = 0;
                lastArrowKeyWasdSwitch = Time.time;
            }

            // User pressed a key! Let's figure out which one...
            if (Input.GetKeyDown(KeyCode.S) || Input.GetKeyDown(KeyCode.DownArrow))
            {
                timeArrowPressStart = Time.time;
                _arrowKeysImg.sprite = arrowKeysSprites[1 + arrowKeySpriteOffset];
            }

            if (Input.GetKeyDown(KeyCode.A) || Input.GetKeyDown(KeyCode.LeftArrow))
            {
                timeArrowPressStart = Time.time;
                _arrowKeysImg.sprite = arrowKeysSprites[2 + arrowKeySpriteOffset];
            }

            if (Input.GetKeyDown(KeyCode.D) || Input.GetKeyDown(KeyCode.RightArrow))
            {
                timeArrowPressStart = Time.time;
                _arrowKeysImg.sprite = arrowKeysSprites[3 + arrowKeySpriteOffset];
            }

            if (Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.UpArrow))
            {
                timeArrowPressStart = Time.time;
                _arrowKeysImg.sprite = arrowKeysSprites[4 + arrowKeySpriteOffset];
            }

            if (Input.GetKeyUp(KeyCode.RightArrow) || Input.GetKeyUp(KeyCode.LeftArrow) || Input.GetKeyUp(KeyCode.UpArrow) || Input.GetKeyUp(KeyCode.DownArrow) || Input.GetKeyUp(KeyCode.W) || Input.GetKeyUp(KeyCode.A) || Input.GetKeyUp(KeyCode.S) || Input.GetKeyUp(KeyCode.D))
            {
                // Releasing any direction key cancels the hold, even if another direction is still
                // down.
                timeArrowPressStart = -1f;
                _arrowKeysImg.sprite = arrowKeysSprites[arrowKeySpriteOffset];
            }


            if (!arrowKeysReady && timeArrowPressStart > 0f && Time.time - timeArrowPressStart >= holdDuration)
            {
                arrowKeysReady = _arrowKeysOK.enabled = true;
                _arrowKeysOK.transform.parent.DOPunchScale(new Vector3(1.15f, 1.15f, 1f), 0.25f, 10, 1f);
            }

            #endregion

        }
    }


    // called by track manager when its time to start
    public IEnumerator WaitForInputCheck()
    {
        readyText.gameObject.SetActive(true);
        startText.gameObject.SetActive(false);

        // reset input booleans
        _spaceBarOK.enabled = _arrowKeysOK.enabled = false;
        arrowKeysReady = spaceBarReady = false;
        timeArrowPressStart = -1f;
        // The swap cycle starts fresh so the first flip comes a full interval after the check
        // opens.
        lastArrowKeyWasdSwitch = Time.time;

        // reset alpha
        _canvasGroup.alpha = 0f;

        yield return _canvasGroup.DOFade(1f, 0.3f).WaitForCompletion();
        // Input is ignored until the fade-in finishes.
        awaitingInput = true;

        while (!arrowKeysReady || !spaceBarReady)
        {
            yield return null;
        }

        // wait a tick before switching text - more satisfying
        yield return new WaitForSeconds(0.5f);
        readyText.gameObject.SetActive(false);
        startText.gameObject.SetActive(true);
        startText.DOPunchScale(new Vector3(1.15f, 1.15f, 1f), 0.25f, 10, 1f);

        // let player read "START!" for a bit before starting game
        yield return new WaitForSeconds(1.25f);
        // The fade-out isn't awaited. The caller resumes, and starts the level, as the panel
        // begins fading.
        _canvasGroup.DOFade(0f, 0.3f).OnComplete(() => this.gameObject.SetActive(false));
    }
}
