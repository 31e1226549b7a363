/*
 * Runs the runner character's vertical motion, jump input, ring count and death. Update reads
 * Space while input is allowed and no conversation is active. It applies gravity to the skin's
 * anchored y, lands the player at y 0 when there is a floor, or kills the player after a fall to
 * -1 without one, then sizes and shows the shadow. Projectiles call Hurt and read GetPlayerState.
 * Ring changes go out as "RunnerUpdateRings" events and sounds as "RunnerSFX" events.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Player : MonoBehaviour
{
    [SerializeField] private RectTransform playerSkin;

	[SerializeField] private Transform playerShadow;
	[SerializeField] private SimpleSpriteAnimator skinAnimator;
    [SerializeField] private ParticleSystem ringLossParticle;

	public Transform PlayerSkin { get => playerSkin; }

	private float velY = 0.0f;
    /// <summary>
    /// Pressing jump sets velY to maxJump, and an early release caps it at minJump. With gravity
    /// 26.25, a full jump peaks after about 9.75 / 26.25 ≈ 0.37 s, at roughly 1.8 units.
    /// </summary>
    private float maxJump = 9.75f;
    private float minJump = 6f;

	private float gravity = 26.25f;

    private bool grounded = true;
    private bool hasFloor = true;
	private int rings = 0;

	private bool hurting = false;
    private bool dead = false;

	public bool playerCanInput = true;
    /// <summary>
    /// Read from PlayerPrefs on enable, and read again when a "PlayerPrefUpdated" event names this
    /// key. While it is set, Hurt does nothing.
    /// </summary>
    private bool isInvincible;

    private void OnEnable()
    {
	    EventManager.StartListening("PlayerPrefUpdated", OnPlayerPrefUpdated);
	    isInvincible = PlayerPrefs.GetInt("MinigameInvincibility", 0) > 0;
    }

    private void OnDisable()
    {
	    EventManager.StopListening("PlayerPrefUpdated", OnPlayerPrefUpdated);
    }

    private void OnPlayerPrefUpdated(Dictionary<string, object> message)
    {
	    if (!message.ContainsKey("PlayerPrefKey"))
	    {
		    return;
	    }

	    if ((string) message["PlayerPrefKey"] == "MinigameInvincibility")
	    {
		    isInvincible = PlayerPrefs.GetInt("MinigameInvincibility", 0) > 0;
	    }
    }
    void Start()
	{
		playerSkin.anchoredPosition = new Vector2(0f,1f);
		// Starting one unit up and not grounded makes the player drop to the floor, so the landing
		// branch in Update starts the run animation.
		grounded = false;
		// Initialize rings
		UpdateRingsUI();
	}

	void Update()
	{
		if (playerSkin == null) 
			return;

		Vector2 nPos = playerSkin.anchoredPosition;

		if (!dead && playerCanInput)
		{
			if (GameManager.Instance == null || !GameManager.Instance.inConversation)
			{
				if (Input.GetKeyDown(KeyCode.Space))
				{
					PressJump();
				}

				if (Input.GetKeyUp(KeyCode.Space))
				{
					ReleaseJump();
				}
			}
		}

		if (!grounded)
		{
			nPos.y += velY * Time.deltaTime;
			velY -= gravity * Time.deltaTime;
			// Falling speed is capped at 10 units per second.
			if (velY < -10f)
				velY = -10f;
		}

		if (hasFloor)
		{
			// Landing requires the player to be airborne and alive, so a dead player keeps falling
			// even when there is a floor.
			if (!grounded && nPos.y <= 0 && !dead)
			{
				velY = 0;
				nPos.y = 0;

				if (GameManager.Instance?.GetEnvironmentName() == "Final_Push")
				{
					skinAnimator.StartAnimation("RunOutfit");
				}
				else
				{
					skinAnimator.StartAnimation("Run");
				}

				grounded = true;
			}
		}
		else
		{
			grounded = false;
			// Without a floor the player keeps falling and dies at y -1. The dead check stops
			// PlayerDied from running again.
			if (nPos.y <= -1f && !dead)
			{
				PlayerDied();
			}
		}

		playerSkin.anchoredPosition = nPos;

		// The shadow shrinks as the skin rises, using a height range of 0 to 3 against a scale of
		// 1 to 0, clamped to 0..1. It is hidden while the player is dead or below the floor line.
		float shadowScale = Mathf.Clamp01(MathUtils.Map(playerSkin.localPosition.y, 0, 3, 1f, 0f));
		playerShadow.localScale = new Vector3(shadowScale, shadowScale, 1f);

		playerShadow.gameObject.SetActive(!dead && (playerSkin.anchoredPosition.y >= 0));
    }

	private float RemapRange(float value, float istart, float istop, float ostart, float ostop)
	{
		return ostart + (ostop - ostart) * ((value - istart) / (istop - istart));
	}

	public void SetVerticalVelocity(float newYVel, bool checkGrounded = true)
	{
		if (checkGrounded && !grounded)
		{
			return;
		}

		// The given velocity is doubled, so 4 gives velY 8. With checkGrounded false, it also
		// launches a player who is already airborne.
		velY = newYVel * 2f;
		skinAnimator.StartAnimation("Jump");
		grounded = false;
    }

	public void GainRings(int numRings)
	{
		rings += numRings;
		UpdateRingsUI();
	}

	public void Hurt(int ringsLost)
	{
		if (hurting || isInvincible)
			return;

		// With no rings, any hit kills. Otherwise rings drop by ringsLost but not below 0, so a
		// player with 3 rings hit for 5 is left with 0 and the next hit kills. hurting blocks
		// further hits until HurtRoutine finishes.
		if (rings == 0)
		{
			// Player dies
			PlayerDied();
		}
		else
		{
			rings = Mathf.Clamp(rings - ringsLost, 0, 9999);
			StartCoroutine(HurtRoutine());
		}
		UpdateRingsUI();
	}

	public void SetRings(int numRings)
	{
		rings = numRings;
		
		UpdateRingsUI();
	}

	public void SetFloor(bool flag)
	{
		// Restoring the floor is refused once the player has sunk below -0.1, so a player already
		// falling into a gap cannot land again.
		if (!hasFloor & flag)
		{
			if (playerSkin.anchoredPosition.y < -0.1f)
				return;
		}
		hasFloor = flag;
	}

	public void SetRunSpeed(int fps)
	{
		skinAnimator.SetFPS("Run", fps);
        skinAnimator.SetFPS("RunOutfit", fps);

    }

	public void Reset()
	{
		SetRings(0);
		dead = false;
		playerSkin.anchoredPosition = new Vector2(0f, 0f);
		grounded = true;
		velY = 0;


		if (GameManager.Instance?.GetEnvironmentName() == "Final_Push")
		{
			skinAnimator.StartAnimation("RunOutfit");
		}
		else
		{
			skinAnimator.StartAnimation("Run");
		}

	}

	private void UpdateRingsUI()
	{
		EventManager.TriggerEvent("RunnerUpdateRings", new Dictionary<string, object>{{"rings", rings}});
	}

	private IEnumerator HurtRoutine()
	{
		hurting = true;

		float duration = 1f;
		float flashSpeed = 0.1f;

		float startTime = Time.time;

		EventManager.TriggerEvent("RunnerSFX", new Dictionary<string, object>{{"name", "LoseRings"}});
        ringLossParticle.Play();

        SpriteRenderer sonicRenderer = skinAnimator.GetComponent<SpriteRenderer>();

        Color col = sonicRenderer.color;

		EventManager.TriggerEvent("RunnerCameraShake", new Dictionary<string, object>{{"intensity", 1f}});

        // Alpha switches between 1 and 0.2 every 0.1 s for about 1 s, roughly ten switches, and is
        // then reset to fully opaque.
        while (Time.time - startTime <= duration)
		{
			col = sonicRenderer.color;
			col.a = Mathf.Approximately(col.a, 1f) ? 0.2f : 1f;
			sonicRenderer.color = col;

			yield return new WaitForSeconds(flashSpeed);
		}

		col = sonicRenderer.color;
		col.a = 1f;
		sonicRenderer.color = col;

		hurting = false;
	}

	public void PressJump()
	{
		if (grounded)
		{
			velY = maxJump;
			skinAnimator.StartAnimation("Jump");
			grounded = false;
			EventManager.TriggerEvent("RunnerSFX", new Dictionary<string, object>{{"name", "Jump"}});
		}
	}

	public void ReleaseJump()
	{
		// Only a rising speed between minJump and maxJump is cut to minJump, which gives a shorter
		// jump. A faster launch from SetVerticalVelocity, or a falling player, is left unchanged.
		if (!grounded && velY > minJump)
		{
			if (velY <= maxJump)
			{
				velY = minJump;
			}
		}
	}

    private void PlayerDied()
    {
		dead = true;
		EventManager.TriggerEvent("RunnerSFX", new Dictionary<string, object>{{"name", "Hurt"}});

		if (GameManager.Instance?.GetEnvironmentName() == "Final_Push")
		{
			skinAnimator.StartAnimation("DeathOutfit");
		}
		else
		{
			skinAnimator.StartAnimation("Death");
		}

        // Death gives an upward hop at maxJump and removes the floor. The body arcs up and then
        // keeps falling, while the dead checks in Update skip both landing and a second death.
        velY = maxJump;
		grounded = false;
		hasFloor = false;

		EventManager.TriggerEvent("RunnerPlayerDied", null);
	}

	public StateData GetPlayerState()
	{
		return new StateData()
		{
			grounded = this.grounded,
			hurting = this.hurting,
			verticalPos = this.playerSkin.anchoredPosition.y,
			rings = this.rings,
			isDead = this.dead
		};
	}

	public struct StateData
	{
		public bool grounded;
		public bool hurting;
		public float verticalPos;
		public int rings;
		public bool isDead;
	}

}
