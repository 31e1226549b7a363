/*
 * Drives a train sprite in a battle: it drops from above onto its isometric spot, then flashes and
 * smokes more heavily with each hit. Init must run first because it caches the IsometricObject
 * that the IsometricPosition property reads. FallFromSky and TakeDamageCoroutine are coroutines
 * that signal camera shake and sound through EventManager. numHits counts hits across calls, and
 * it also picks which sound plays.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class TrainBattleBehavior : MonoBehaviour
{
    public Vector2 IsometricPosition
    {
        get { return isometricTransform.IsoPosition; }
        set { isometricTransform.SetPos(value); }
    }
    private IsometricObject isometricTransform;

    [SerializeField] private Transform trainSprite;
    [SerializeField] private ParticleSystem sparksParticles;
    [SerializeField] private ParticleSystem smokeParticles;
    [SerializeField] private OscillateLocalPosition trainWiggle;

    private int numHits = 0;

    /// <summary>
    /// Places the train at y = -8 in isometric space and lifts the sprite 10.49 local units so
    /// FallFromSky can drop it into place.
    /// </summary>
    public void Init(float cartesianXpos)
    {
        isometricTransform = GetComponent<IsometricObject>();
        isometricTransform.SetPos(new Vector2(cartesianXpos, -8));

        trainSprite.localPosition = new Vector3(0, 10.49f, trainSprite.localPosition.z);
    }

    public IEnumerator FallFromSky()
    {
        // DOMoveY tweens the world Y, so the local Y is then forced to 0 so the sprite sits on its
        // parent's origin whatever the parent's height.
        yield return trainSprite.DOMoveY(0, 0.3f).SetEase(Ease.InCubic).WaitForCompletion();
        Vector3 localPos = trainSprite.localPosition;
        localPos.y = 0;
        trainSprite.localPosition = localPos;

        EventManager.TriggerEvent("RunnerCameraShake", new()
        {
            {"intensity", 20f}
        });
        EventManager.TriggerEvent("RunnerSFX", new()
        {
            {"name", "LedgeBreak"}
        });
        // The idle wiggle starts only after a three-second pause following the landing.
        yield return new WaitForSeconds(3);
        trainWiggle.enabled = true;
    }

    public IEnumerator TakeDamageCoroutine()
    {
        SpriteRenderer spriteRenderer = trainSprite.GetComponent<SpriteRenderer>();

        float duration = 1f;
        float flashSpeed = 0.1f;
        float startTime = Time.time;

        Color spriteColor = spriteRenderer.color;
        EventManager.TriggerEvent("RunnerCameraShake", new()
        {
            {"intensity", 3f}
        });
        // numHits is incremented only at the end, so this check sees the number of earlier hits:
        // the third hit plays LedgeBreak and every other hit plays BossHit.
        if (numHits == 2)
            EventManager.TriggerEvent("RunnerSFX", new()
            {
                {"name", "LedgeBreak"}
            });
        else
            EventManager.TriggerEvent("RunnerSFX", new()
            {
                {"name", "BossHit"}
            });

        // Alpha toggles between 1 and 0.2 every 0.1 seconds for about one second, which is roughly
        // ten toggles.
        while (Time.time - startTime <= duration)
        {
            spriteColor = spriteRenderer.color;
            spriteColor.a = Mathf.Approximately(spriteColor.a, 1f) ? 0.2f : 1f;
            spriteRenderer.color = spriteColor;

            yield return new WaitForSeconds(flashSpeed);
        }

        // The alpha is reset to 1 because the loop can end on the 0.2 phase.
        spriteColor = spriteRenderer.color;
        spriteColor.a = 1f;
        spriteRenderer.color = spriteColor;

        var emission = sparksParticles.emission;
        // Emission grows with each hit. Sparks go 0 → 1 → 3 → 9 per second, and smoke goes 0 →
        // 0.25 → 0.75 → 2.25.
        emission.rateOverTime = emission.rateOverTime.constant == 0 ? 1f : emission.rateOverTime.constant * 3f;

        var smokeEmission = smokeParticles.emission;
        smokeEmission.rateOverTime = smokeEmission.rateOverTime.constant == 0 ? .25f : smokeEmission.rateOverTime.constant * 3f;
        numHits++;
    }
}
