/*
 * Hazard tile that reacts as the player approaches. Each OnMove call passes the player's distance:
 * inside startDistance the tile flickers its highlight, and at triggerDistance it plays a sound
 * event, starts the break-out animations and tweens a hand up out of the tile. This runs once,
 * because triggered blocks further updates until Init clears it. On collision the player is hurt
 * unless they are high enough in a jump.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class TrainHandTile : Tile
{
	[SerializeField]
	private float startDistance = 12f;

	[SerializeField]
	private float triggerDistance = 6f;

	[SerializeField]
	private SimpleSpriteAnimator tileAnimator;

	[SerializeField]
	private SimpleSpriteAnimator tileAnimatorFront;

	[SerializeField]
	private SimpleSpriteAnimator tileAnimatorBack;

	[SerializeField]
	private SimpleSpriteAnimator handAnimator;

	private float flickerRate = 0.1f;

	private bool triggered = false;
	private float timeStart = 0f;
	private float timeOfLastFlicker = 0f;
	private float finalHoldDuration = 0.5f;
	/// <summary>
	/// Current flicker state, toggled each flicker so highlight alternates on and off.
	/// </summary>
	private bool flag = false;


	public override void Init(Color color, int levelRow = -1)
	{
		// Base defaults go first so the hazard values below replace them.
		base.Init(color, levelRow);

		// Change tile color and jelly color
		tileAnimatorFront.GetComponent<SpriteRenderer>().color = color;
		tileAnimatorBack.GetComponent<SpriteRenderer>().color = color;

		hurts = true;
		colliderSize = 0.5f;
		triggered = false;

		tileAnimator.StartAnimation("Default");
		tileAnimatorFront.StartAnimation("Off");
		tileAnimatorBack.StartAnimation("Off");
		handAnimator.StartAnimation("Off");

		// Clearing flicker state lets a reused tile start its warning from scratch.
		flag = false;
		timeOfLastFlicker = 0f;
	}

	public override void LevelEditorPreviewInit(Color color, int levelRow = -1)
	{
		Init(color, levelRow);

		// Play hand sequence
		handAnimator.transform.localPosition = Vector3.zero;
		handAnimator.StartAnimation("HandActive");
		tileAnimator.StartAnimation("HandActive");
		tileAnimatorFront.StartAnimation("HandActive");
		tileAnimatorBack.StartAnimation("HandActive");
	}

	public override void OnMove(float playerDistance)
	{
		if (!triggered)
		{
			if (playerDistance < startDistance)
			{
				// With flickerRate 0.1 the highlight toggles at most ten times a second, giving
				// five on/off cycles.
				if (Time.time - timeOfLastFlicker >= flickerRate)
				{
					// Flicker tile
					flag = !flag;
					SetHighlighted(flag);
					timeOfLastFlicker = Time.time;
				}
			}

			// Both checks can pass in one call; from 12 down to just above 6 the tile only
			// flickers.
			if (playerDistance <= triggerDistance)
			{
				Dictionary<string, object> msg = new Dictionary<string, object>();

				// Listeners of RunnerSFX read the "name" entry to pick the sound.
				msg.Add("name", "Crusher");
                
                EventManager.TriggerEvent("RunnerSFX", msg);

                tileAnimator.StartAnimation("HandActive");
				tileAnimatorFront.StartAnimation("HandActive");
				tileAnimatorBack.StartAnimation("HandActive");
				tileAnimatorFront.StartOneShotAnimation("HandBreakOut", null);
				tileAnimatorBack.StartOneShotAnimation("HandBreakOut", null);

				// Play hand sequence
				handAnimator.StartAnimation("Punch");

				// From(-0.694f) starts the hand 0.694 below its rest position and rises to local y
				// 0 in 0.25s with an overshoot, then switches to the idle hand loop.
				handAnimator.transform.DOLocalMoveY(0, 0.25f).From(-0.694f).SetEase(Ease.OutBack).OnComplete(() =>
				{
					handAnimator.StartAnimation("HandActive");
            });

				// Clears any flicker left on so the tile returns to its default colour.
				SetHighlighted(false);

				triggered = true;
			}
		}
	}

	public override void OnPlayerCollided(Player player)
	{
		Player.StateData state = player.GetPlayerState();

		// Hurts on the ground or at a height strictly between 0 and 0.5; a player at 0.3 is hit,
		// one at 0.6 passes over.
		if(state.grounded || (state.verticalPos > 0f && state.verticalPos < 0.5f))
		{
			player.Hurt(5);
		}	
	}
}
