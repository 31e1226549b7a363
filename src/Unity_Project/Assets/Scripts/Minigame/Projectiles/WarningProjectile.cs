/*
 * A hazard that first has its TrackManager parent run a flicker warning for it. After that it
 * plays its sound and starts accepting movement. It hurts a living player whose height is 0.7 or
 * lower.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WarningProjectile : Projectile
{
    private bool readyToLaunch;
    [SerializeField]
    private AudioSource audio;

    public override void Init()
    {
        ColliderSize = 0.5f;
        StartCoroutine(LaunchCoroutine());
        audio.volume = AudioManager.Instance.sfxVolume;
    }

    private IEnumerator LaunchCoroutine()
    {
        TrackManager manager = GetComponentInParent<TrackManager>();
        if (manager == null)
        {
            Debug.LogError("Tried to launch a projectile, but wasn't a child of track manager");
            yield break;
        }

        // The first argument is the negated, rounded x. For example, x = -2.4 rounds to -2 and
        // passes 2.
        yield return manager.FlickerCoroutine(-Mathf.RoundToInt(CartesianPos.x), ProjectileLaunchDelay);

        readyToLaunch = true;
        audio.Play();
    }

    public override void OnMove(Vector2 moveAmount)
    {
        // Until the warning finishes, the projectile ignores movement and stays where it was
        // spawned.
        if (!readyToLaunch)
        {
            return;
        }
        base.OnMove(moveAmount);
    }
    
    public override void OnPlayerCollided(Player player)
    {
        var playerState = player.GetPlayerState();
		
        if (playerState.verticalPos > 0.7f || playerState.isDead)
            return;

        player.Hurt(5);
	}
}
