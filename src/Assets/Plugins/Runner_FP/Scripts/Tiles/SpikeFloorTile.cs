using UnityEngine;

/// <summary>
/// Spike tile that hurts a grounded player by 5 on collision. Airborne players pass over it
/// unharmed.
/// </summary>
public class SpikeFloorTile : Tile
{
    public override void Init(Color color, int levelRow = -1)
    {
        base.Init(color, levelRow);
        hurts = true;
        colliderSize = 0.6f;
    }

    public override void OnPlayerCollided(Player player)
    {
        if (!player.GetPlayerState().grounded)
            return;
        
        player.Hurt(5);
    }
}
