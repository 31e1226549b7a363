/*
 * Hazard tile whose meteor falls onto it as the player approaches. OnMove turns the distance into
 * a progress value p. Separate sub-ranges of p drive a darkening blink, the meteor's fall from
 * meteorStartPoint to the meteor's authored spot, and a growing, fading-in shadow. When p reaches
 * 1 the meteor and shadow are hidden, a "BossHit" sound event is sent and the explosion plays,
 * once per Init. Collisions hurt the player by 5 while the player is low.
 */
using System.Collections.Generic;
using UnityEngine;

public class MeteorTile : Tile
{
    [SerializeField] private AnimationCurve blinkCurve;
    [SerializeField] private float startDistance = 10f;
    [SerializeField] private Transform meteor;
    [SerializeField] private Transform meteorStartPoint;
    [SerializeField] private SpriteRenderer shadow;
    [SerializeField] private SimpleSpriteAnimator explosionAnim;

    private Vector3 meteorTarget;
    
    private bool hitTriggered;
    
    public override void Init(Color color, int levelRow = -1)
    {
        base.Init(color, levelRow);
        hurts = true;
        colliderSize = 0.5f;
        // The meteor's authored local position is recorded as its landing point before OnMove
        // starts moving it.
        meteorTarget = meteor.localPosition;
        hitTriggered = false;
        meteor.gameObject.SetActive(true);
        shadow.gameObject.SetActive(true);
    }

    public override void OnMove(float playerDistance)
    {
        base.OnMove(playerDistance);
        // Blink based on distance
        if (!hitTriggered)
        {
            // p is 0 at a distance of 0.75 + startDistance or more, and 1 at 0.75 or less. With
            // startDistance 10, a distance of 5.75 gives p = 0.5, which is where the blink range
            // (0 to 0.5) hands over to the fall range (0.5 to 1).
            var p = 1f - Mathf.Clamp01((playerDistance - 0.75f) / startDistance);
            sprite.color = Color.Lerp(defaultCol, darkenedCol, blinkCurve.Evaluate(Mathf.Clamp01(MathUtils.Map(p, 0f, 0.5f, 0f, 1f))));
            var t = Mathf.Clamp01(MathUtils.Map(p, 0.5f, 1f, 0f, 1f));
            meteor.localPosition = Vector3.Lerp(meteorStartPoint.localPosition, meteorTarget, t);
            var t2 = Mathf.Clamp01(MathUtils.Map(p, 0.05f, 1f, 0f, 1f));
            // The shadow works over p from 0.05 to 1. It grows from zero to (0.5, 0.25) in scale
            // while its alpha rises from 0 to 0.6.
            shadow.color = Color.Lerp(new Color(0, 0, 0, 0), new Color(0, 0, 0, 0.6f), t2);
            shadow.transform.localScale = Vector3.Lerp(Vector3.zero, new Vector3(0.5f, 0.25f, 1f), t2);

            // Impact happens only once, because hitTriggered stops all further updates until Init
            // runs again.
            if (p >= 1f)
            {
                meteor.gameObject.SetActive(false);
                shadow.gameObject.SetActive(false);

                EventManager.TriggerEvent("RunnerSFX", 
                    new Dictionary<string, object>(){{"name", "BossHit"}});
                
                explosionAnim.StartOneShotAnimation("Explode");
                hitTriggered = true;
            }
        }
    }

    public override void OnPlayerCollided(Player player)
    {
        Player.StateData playerState = player.GetPlayerState();

        // Damage applies when the player is grounded or just off the ground, with a vertical
        // position strictly between 0 and 0.3.
        if (playerState.grounded || (playerState.verticalPos > 0f && playerState.verticalPos < 0.3f))
            player.Hurt(5);
    }
}
