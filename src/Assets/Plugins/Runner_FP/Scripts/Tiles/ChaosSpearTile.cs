/*
 * Hazard tile that darkens as the player approaches and fires its spear animation once, then hurts
 * a grounded, low player by 5.
 */
using UnityEngine;

public class ChaosSpearTile : Tile
{
    [SerializeField] private AnimationCurve blinkCurve;
    [SerializeField] private float startDistance = 10f;
    
    [SerializeField] private SimpleSpriteAnimator _animator;
    
    private bool hitTriggered;
    private float p;

    public override void Init(Color color, int levelRow = -1)
    {
        base.Init(color, levelRow);
        hurts = true;
        colliderSize = 0.5f;
        hitTriggered = false;
    }

    public override void OnMove(float playerDistance)
    {
        base.OnMove(playerDistance);
        // Blink based on distance
        if (!hitTriggered)
        {
            // p goes from 0 to 1 as the distance falls from 2.25 + startDistance down to 2.25.
            // With startDistance 10, a distance of 12.25 gives 0, 7.25 gives 0.5, and 2.25 or less
            // gives 1 and fires the spear.
            p = 1f - Mathf.Clamp01((playerDistance - 2.25f) / startDistance);
            sprite.color = Color.Lerp(defaultCol, darkenedCol, blinkCurve.Evaluate(p));

            if (p >= 1f)
            {
                _animator.StartOneShotAnimation("Fire");
                hitTriggered = true;
            }
        }
    }

    public override void OnPlayerCollided(Player player)
    {
        Player.StateData playerState = player.GetPlayerState();

        // Damage only applies to a player who is grounded and at a vertical position of 0.75 or
        // less.
        if (!playerState.grounded || playerState.verticalPos > 0.75f)
            return;
        
        player.Hurt(5);
    }
}
