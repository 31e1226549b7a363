/*
 * Collectible capsule that only an airborne player can take. It plays two sounds, hides its sprite
 * and shadow after the "ItemGet" animation, pops the player up and awards ringValue rings once per
 * Init.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemCapsuleTile : Tile
{
    [SerializeField] private SimpleSpriteAnimator _animator;
    [SerializeField] private GameObject _shadow;

    [SerializeField] private int ringValue = 10;
    private bool consumed;

    public override void Init(Color color, int levelRow = -1)
    { 
        // The object is activated before base Init runs, so a tile hidden earlier is visible again
        // when reused.
        gameObject.SetActive(true);
        base.Init(color, levelRow);
        hurts = false;
        colliderSize = 0.75f;
        consumed = false;
        _animator.gameObject.SetActive(true);
        _shadow.SetActive(true);
        _animator.StartAnimation("Default");
    }
    
    public override void OnPlayerCollided(Player player)
    {
        Player.StateData playerState = player.GetPlayerState();
                
        // Collection requires the player to be in the air with a vertical position between 0 and
        // 1.35 inclusive.
        if (playerState.grounded || playerState.verticalPos > 1.35f || playerState.verticalPos < 0)
            return;
                
        if(consumed)
            return;

        EventManager.TriggerEvent("RunnerSFX", 
            new Dictionary<string, object>(){{"name", "Ring"}});
        
        EventManager.TriggerEvent("RunnerSFX", 
            new Dictionary<string, object>(){{"name", "Destroy"}});
        
        _animator.StartOneShotAnimation("ItemGet", delegate
        {
            _animator.gameObject.SetActive(false);
            _shadow.gameObject.SetActive(false);
        });
            
        // Sets the player's vertical velocity to 5 and then adds rings. The consumed flag stops a
        // second award while the collision continues.
        player.SetVerticalVelocity(5f, false);
        player.GainRings(ringValue);
        consumed = true;
    }
}
