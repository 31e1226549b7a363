using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Launch tile that, on collision with a grounded player, sets the player's vertical velocity to
/// 7.5, plays its spring animation and sends a "Spring" sound event.
/// </summary>
public class SpringTile : Tile
{
    [SerializeField] private SimpleSpriteAnimator skinAnimator;

    public override void Init(Color color, int levelRow = -1)
    {
        base.Init(color, levelRow);
        hurts = false;
        colliderSize = 0.5f;
    }

    /// <summary>
    /// There is no consumed flag, so every grounded collision launches the player again.
    /// </summary>
    public override void OnPlayerCollided(Player player)
    {
        Player.StateData playerState = player.GetPlayerState();

        if (!playerState.grounded)
        {
            return;
        }
        
        player.SetVerticalVelocity(7.5f, true);
        
        skinAnimator.StartOneShotAnimation("Spring");

        EventManager.TriggerEvent("RunnerSFX", 
            new Dictionary<string, object>(){{"name", "Spring"}});
    }
}
