/*
 * Animates a ball bouncing in place over a shadow. On contact it hurts the player, unless the
 * player is dead or higher than the ball's current top.
 */
using System.Collections.Generic;
using UnityEngine;

public class BouncingBallProjectile : Projectile
{
    [SerializeField]
    private AnimationCurve bounceCurve;

    [SerializeField]
    private Transform ball;

    [SerializeField]
    private Transform shadow;

    [SerializeField]
    private SpriteRenderer shadowRenderer;

    private SpriteRenderer _ballSprite;

    private SpriteRenderer ballSprite
    {
        get
        {
            if (_ballSprite == null)
            {
                _ballSprite = ball.GetComponent<SpriteRenderer>();
            }
            return _ballSprite;
        }
    }

    private float bouncespeed = 1f;

    private float p = 0;

    public override void Init()
    {
        ColliderSize = 0.6f;
    }

    private void Update()
    {
        // p is the bounce phase. At speed 1 it wraps once per second and plays the "Crusher" sound
        // on each wrap.
        p += Time.deltaTime * bouncespeed;

        if (p > 1)
        {
            p -= 1;
            EventManager.TriggerEvent("RunnerSFX", new Dictionary<string, object> { { "name", "Crusher" } });
        }

        var pos = ball.localPosition;
        // The curve value drives the ball height, from 0 to 0.4, and the shadow, which shrinks to
        // half size as the ball rises. Lerp clamps curve values outside 0 to 1.
        pos.y = Mathf.Lerp(0, 0.4f, bounceCurve.Evaluate(p));
        ball.localPosition = pos;

        shadow.localScale = Vector3.Lerp(Vector3.one, new Vector3(0.5f, 0.5f, 1), bounceCurve.Evaluate(p));
    }

    public override void OnPlayerCollided(Player player)
    {
        var playerState = player.GetPlayerState();
		
        if (playerState.verticalPos > GetBallTopPoint().y || playerState.isDead)
            return;

        player.Hurt(5);
	}

    public Vector3 GetBallTopPoint()
    {
        // The top is the ball's local position raised by half the sprite's height. ballSprite
        // fetches the renderer on first use and caches it.
        var pos = ball.localPosition;
        pos.y += ballSprite.bounds.extents.y;
        return pos;
    }
}
