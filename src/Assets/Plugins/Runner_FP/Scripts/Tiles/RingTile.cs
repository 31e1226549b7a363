/*
 * Ring pickup that the player collects on or near the ground. It sends a "Ring" sound event, hides
 * its sprite after the "RingGet" animation and awards ringValue rings, once per Init.
 */
using System.Collections.Generic;
using UnityEngine;

public class RingTile : Tile
{ 
    [SerializeField] private SimpleSpriteAnimator _animator;

    [SerializeField] private int ringValue = 1;
    private bool consumed;

    public override void Init(Color color, int levelRow = -1)
    { 
        base.Init(color, levelRow);
        hurts = false;
        colliderSize = 0.75f;
        // Clearing consumed and re-enabling the sprite lets a reused tile be collected again.
        consumed = false;
        _animator.gameObject.SetActive(true);
    }
    
    public override void OnPlayerCollided(Player player)
    {
        Player.StateData playerState = player.GetPlayerState();
                
        // Collection happens when the player is grounded or at a vertical position of 0.015 or
        // less. Higher airborne players pass over it.
        if (!playerState.grounded && playerState.verticalPos > 0.015f)
            return;
                
        if(consumed)
            return;

        EventManager.TriggerEvent("RunnerSFX", 
            new Dictionary<string, object>(){{"name", "Ring"}});
        
        _animator.StartOneShotAnimation("RingGet", delegate
        {
            _animator.gameObject.SetActive(false);
        });
            
        player.GainRings(ringValue);
        consumed = true;
    }
}
