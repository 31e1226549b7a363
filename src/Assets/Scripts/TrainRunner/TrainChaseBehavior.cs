/*
 * Moves a chasing train along the isometric Y axis between backY (18) and frontY (-16) as level
 * progress arrives on the RunnerUpdateProgress event. Each frame the actual Y eases toward a
 * target and a small sine wobble is added. The level start and end values bound the part of the
 * level the chase spans.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrainChaseBehavior : MonoBehaviour
{
    [SerializeField] public IsometricObject isometricTransform;

    [SerializeField] private float backY = 18;
    [SerializeField] private float frontY = -16;

    [SerializeField] private float levelStartP;
    [SerializeField] private float levelEndP = 1;

    private float oscRange = 0.01f;
    private float oscSpeed = 0.5f;
    private float oscValue;

    private float targetY;
    private float actualY;

    private float scaledTime;

    private void OnEnable()
    {
        EventManager.StartListening("RunnerUpdateProgress", OnLevelProgress);
        // Re-enabling snaps the train back to the rear position with no easing.
        actualY = targetY = backY;
    }
    private void OnDisable()
    {
        EventManager.StopListening("RunnerUpdateProgress", OnLevelProgress);
    }

    private void Update()
    {
        scaledTime += Time.deltaTime;
        oscValue = Mathf.Sin(oscSpeed * scaledTime) * oscRange;

        // While paused, deltaTime is 0, so the Lerp holds still. Without zeroing, the frozen sine
        // value would still be added every frame and the train would drift.
        if (Time.timeScale == 0)
        {
            oscValue = 0;
        }

        // Each frame closes a deltaTime fraction of the gap, about 1/60 of it at 60 fps, which
        // gives an eased approach.
        actualY = Mathf.Lerp(actualY, targetY, 1 * Time.deltaTime) + oscValue;
        isometricTransform.SetPos(new Vector2(isometricTransform.CartesianRect.center.x, actualY));
    }

    public void SetStartEnd(float levelStartVal, float levelEndVal)
    {
        levelStartP = levelStartVal;
        levelEndP = levelEndVal;
        Reset();
    }
    public void Reset()
    {
        SetTargetY(0f);
    }

    private void OnLevelProgress(Dictionary<string, object> message)
    {
        float progress = (float)message["progress"];
        SetTargetY(progress);
    }

    private void SetTargetY(float p)
    {
        // Mathf.Lerp clamps its factor, so the target stays between 18 and -16. A factor of 0
        // gives 18, 0.5 gives 1, and 1 gives -16.
        targetY = Mathf.Lerp(backY, frontY, MathUtils.Map(p, 0, 1, levelStartP, levelEndP));
    }
}
