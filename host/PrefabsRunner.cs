// Stand-in for the runner prefab (Minigames/Runner): track, tile and projectile templates, player, input check, trains, prize, fade.
using UnityEngine;
using UnityEngine.UI;

static partial class Prefabs
{
	/// <summary>
	/// TrackManager's serialized fields all point into the hierarchy built here; the TrackManager
	/// is returned, and Build registers its root.
	/// </summary>
	public static TrackManager Runner(Transform parent)
	{
		var root = B.Obj("RunnerGame", parent);
		var canvas = B.Go("RunnerCanvas", root.transform);
		canvas.AddComponent<Canvas>();
		var fade = B.Img("CameraFade", canvas.transform);
		// Black at alpha 0, so the fade starts invisible.
		fade.color = new Color(0, 0, 0, 0);
		var lose = B.Text("LoseText", canvas.transform, "Hai perso!", false);
		Scenes.RunnerHud(canvas.transform, "");

		// The input check starts inactive, with its own CanvasGroup assigned as _canvasGroup.
		var icGo = B.Go("InputCheck", canvas.transform, false);
		var ic = icGo.AddComponent<RunnerInputCheck>();
		B.Set(ic, "_canvasGroup", icGo.AddComponent<CanvasGroup>());
		var arrows = B.Img("ArrowKeys", icGo.transform, "keys_arrows_0");
		var space = B.Img("SpaceBar", icGo.transform, "keys_space_0");
		var arrowsOk = B.Img("ArrowKeysOK", arrows.transform, "check");
		var spaceOk = B.Img("SpaceBarOK", space.transform, "check");
		// Both check marks start hidden by disabling their Images, not their objects.
		arrowsOk.enabled = spaceOk.enabled = false;
		B.Set(ic, "_arrowKeysImg", arrows);
		B.Set(ic, "_spaceBarImg", space);
		B.Set(ic, "_arrowKeysOK", arrowsOk);
		B.Set(ic, "_spaceBarOK", spaceOk);
		var keySprites = new Sprite[10];
		// Indices 0 to 4 hold arrow-key frames and 5 to 9 WASD frames, index modulo 5 picking the
		// frame: i = 7 gives "keys_wasd_2".
		for (int i = 0; i < 10; i++) keySprites[i] = B.Spr((i < 5 ? "keys_arrows_" : "keys_wasd_") + (i % 5));
		B.Set(ic, "arrowKeysSprites", keySprites);
		B.Set(ic, "spaceBarSprites", new[] { B.Spr("keys_space_0"), B.Spr("keys_space_1") });
		// The text's Transform is stored; the start text begins inactive, the ready text active.
		B.Set(ic, "readyText", B.Text("ReadyText", icGo.transform, "Pronto?").transform);
		B.Set(ic, "startText", B.Text("StartText", icGo.transform, "Via!", false).transform);

		var bg = B.Obj("Background", root.transform);
		var trackGo = B.Obj("Track", root.transform);
		var tm = trackGo.AddComponent<TrackManager>();
		B.Set(tm, "_inputCheck", ic);
		B.Set(tm, "cameraFade", fade);
		B.Set(tm, "loseText", lose.gameObject);
		B.Set(tm, "placeholderBackground", bg);
		// The two background layers are MeshRenderers on separate children of the placeholder
		// background.
		B.Set(tm, "backgroundLayer1", B.Obj("BackgroundFar", bg.transform).AddComponent<MeshRenderer>());
		B.Set(tm, "backgroundLayer2", B.Obj("BackgroundNear", bg.transform).AddComponent<MeshRenderer>());
		var blackout = B.Obj("BackgroundBlackout", bg.transform).AddComponent<SpriteRenderer>();
		// Fully transparent black, like the camera fade.
		blackout.color = new Color(0, 0, 0, 0);
		B.Set(tm, "backgroundBlackout", blackout);
		B.Set(tm, "tileColor1", new Color(0.67f, 0.53f, 0.24f));
		B.Set(tm, "tileColor2", new Color(0.42f, 0.31f, 0.09f));
		var destroy = B.Obj("DestroyPoint", trackGo.transform);
		// Placed at local (-22, -11) relative to the track.
		destroy.transform.localPosition = new Vector3(-22, -11, 0);
		B.Set(tm, "destoyPoint", destroy.transform);
		B.Set(tm, "_tilePoolTransform", B.Obj("TilePool", trackGo.transform).transform);
		B.Set(tm, "projectilesRoot", B.Obj("Projectiles", trackGo.transform).transform);
		var prize = B.Obj("Prize", trackGo.transform);
		prize.AddComponent<SpriteRenderer>().sprite = B.Spr("prize_emerald");
		B.Set(tm, "winnerPrize", prize.transform);

		var pGo = B.Obj("Player", trackGo.transform);
		var player = pGo.AddComponent<Player>();
		// The skin is built with rect true so it has the RectTransform the playerSkin cast needs;
		// its clips give frames like "PlayerSkin_Run_0".
		var skin = B.Anim("PlayerSkin", pGo.transform, true, "Run", "RunOutfit", "Jump", "Death", "DeathOutfit");
		B.Set(player, "playerSkin", (RectTransform)skin.transform);
		B.Set(player, "skinAnimator", skin);
		var shadow = B.Obj("PlayerShadow", pGo.transform);
		shadow.AddComponent<SpriteRenderer>().sprite = B.Spr("shadow");
		B.Set(player, "playerShadow", shadow.transform);
		B.Set(player, "ringLossParticle", B.Obj("RingLoss", pGo.transform).AddComponent<ParticleSystem>());
		B.Set(tm, "_player", player);

		// Both trains start inactive; TrainBack's isometricTransform is assigned directly rather
		// than through B.Set.
		var chase = B.Obj("TrainBack", trackGo.transform, false);
		chase.AddComponent<SpriteRenderer>().sprite = B.Spr("train_back");
		var tcb = chase.AddComponent<TrainChaseBehavior>();
		tcb.isometricTransform = chase.AddComponent<IsometricObject>();
		B.Set(tm, "trainBack", tcb);
		var battle = B.Obj("TrainFront", trackGo.transform, false);
		battle.AddComponent<IsometricObject>();
		var tbb = battle.AddComponent<TrainBattleBehavior>();
		var tSprite = B.Obj("TrainSprite", battle.transform);
		tSprite.AddComponent<SpriteRenderer>().sprite = B.Spr("train_front");
		var wiggle = tSprite.AddComponent<OscillateLocalPosition>();
		// The wiggle starts disabled, but its range and speed are set now for when it is turned
		// on.
		wiggle.enabled = false;
		B.Set(wiggle, "range", new Vector2(0.05f, 0.05f));
		B.Set(wiggle, "speed", new Vector2(3f, 5f));
		B.Set(tbb, "trainSprite", tSprite.transform);
		B.Set(tbb, "trainWiggle", wiggle);
		B.Set(tbb, "sparksParticles", B.Obj("Sparks", battle.transform).AddComponent<ParticleSystem>());
		B.Set(tbb, "smokeParticles", B.Obj("Smoke", battle.transform).AddComponent<ParticleSystem>());
		B.Set(tm, "trainFront", tbb);

		// Tile templates sit under an inactive holder, so in an active clone of the runner they
		// stay inactive while TrackManager refers to them.
		var tiles = B.Obj("TileTemplates", root.transform, false).transform;
		B.Set(tm, "templateTile", Tile<Tile>(tiles, "Tile", TileType.Standard));
		var spring = Tile<SpringTile>(tiles, "Spring", TileType.Spring);
		// Extra animated skins are separate children, and the field holding them varies by tile
		// type: skinAnimator, _animator or tileAnimator.
		B.Set(spring, "skinAnimator", B.Anim("SpringSkin", spring.transform, false, "Default", "Spring"));
		B.Set(tm, "templateSpringTile", spring);
		var ring = Tile<RingTile>(tiles, "Ring", TileType.Ring);
		B.Set(ring, "_animator", B.Anim("RingSkin", ring.transform, false, "Default", "RingGet"));
		B.Set(tm, "templateRingTile", ring);
		B.Set(tm, "templateSpikeFloorTile", Tile<SpikeFloorTile>(tiles, "SpikeFloor", TileType.SpikeFloor));
		B.Set(tm, "templateOpponentTile", Tile<OpponentTile>(tiles, "Opponent", TileType.Opponent));
		B.Set(tm, "templateGapTile", Tile<GapTile>(tiles, "Gap", TileType.EmptyGap));
		B.Set(tm, "templateChaosSpearTile", Meteor(tiles, "ChaosSpear", TileType.ChaosSpear));
		B.Set(tm, "temlateFallingStarTile", Meteor(tiles, "FallingStar", TileType.FallingStar));
		// Only the star variant gets the meteor star child; BreakDown passes false and has none.
		B.Set(tm, "templateStarBreakingTile", Breaking(tiles, "StarBreakingUp", TileType.StarBreakingUp, true));
		B.Set(tm, "templateBreakDownTile", Breaking(tiles, "BreakDown", TileType.BreakDown, false));
		var hand = Tile<TrainHandTile>(tiles, "HandBreakOut", TileType.HandBreakOut);
		// The hand tile has four animators on separate children, each with its own clip list.
		B.Set(hand, "tileAnimator", B.Anim("HandTile", hand.transform, false, "Default", "HandActive"));
		B.Set(hand, "tileAnimatorFront", B.Anim("HandTileFront", hand.transform, false, "Off", "HandActive", "HandBreakOut"));
		B.Set(hand, "tileAnimatorBack", B.Anim("HandTileBack", hand.transform, false, "Off", "HandActive", "HandBreakOut"));
		B.Set(hand, "handAnimator", B.Anim("Hand", hand.transform, false, "Off", "Punch", "HandActive"));
		B.Set(tm, "templateHandBreakoutTile", hand);
		var capsule = Tile<ItemCapsuleTile>(tiles, "RingCapsule", TileType.RingCapsule);
		B.Set(capsule, "_animator", B.Anim("Capsule", capsule.transform, false, "Default", "ItemGet"));
		var capShadow = B.Obj("CapsuleShadow", capsule.transform);
		capShadow.AddComponent<SpriteRenderer>().sprite = B.Spr("shadow");
		B.Set(capsule, "_shadow", capShadow);
		B.Set(tm, "ringCapsuleTile", capsule);

		// Projectile templates are also kept under an inactive holder, like the tile templates.
		var projectiles = B.Obj("ProjectileTemplates", root.transform, false).transform;
		// The ball has no launch delay and extra speed 3; the warning projectiles below use delays
		// 1.5 and 2 and speeds 8 and 12.
		var ball = Projectile<BouncingBallProjectile>(projectiles, "BouncingBall", ProjectileType.BouncingBall, 0f, 3f);
		var ballT = B.Obj("Ball", ball.transform);
		ballT.AddComponent<SpriteRenderer>().sprite = B.Spr("projectile_ball");
		var ballShadow = B.Obj("BallShadow", ball.transform).AddComponent<SpriteRenderer>();
		ballShadow.sprite = B.Spr("shadow");
		B.Set(ball, "ball", ballT.transform);
		B.Set(ball, "shadow", ballShadow.transform);
		B.Set(ball, "shadowRenderer", ballShadow);
		// Rises from 0 to 1 at half time and falls back to 0 at time 1, a single arc.
		B.Set(ball, "bounceCurve", B.Curve(0, 0, 0.5f, 1, 1, 0));
		B.Set(tm, "templateBouncingBall", ball);
		B.Set(tm, "templateNinjaStar", Warning(projectiles, "NinjaStar", ProjectileType.NinjaStar, 1.5f, 8f));
		B.Set(tm, "templateShootingStar", Warning(projectiles, "ShootingStar", ProjectileType.ShootingStar, 2f, 12f));
		return tm;
	}

	static T Tile<T>(Transform parent, string name, TileType type) where T : Tile
	{
		var go = B.Obj(name, parent);
		var t = go.AddComponent<T>();
		// No SpriteRenderer is added here, so one must already be on the object once T is added;
		// the sprite is "tile_" plus the lowercased name, such as "tile_spikefloor".
		go.GetComponent<SpriteRenderer>().sprite = B.Spr("tile_" + name.ToLower());
		B.Set(t, "_tileType", type);
		return t;
	}

	static MeteorTile Meteor(Transform parent, string name, TileType type)
	{
		var t = Tile<MeteorTile>(parent, name, type);
		var meteor = B.Obj(name + "Meteor", t.transform);
		meteor.AddComponent<SpriteRenderer>().sprite = B.Spr("meteor_" + name.ToLower());
		// The meteor sprite sits 0.5 above the tile, and its start point 8 above.
		meteor.transform.localPosition = new Vector3(0, 0.5f, 0);
		var start = B.Obj(name + "MeteorStart", t.transform);
		start.transform.localPosition = new Vector3(0, 8f, 0);
		var shadow = B.Obj(name + "Shadow", t.transform).AddComponent<SpriteRenderer>();
		shadow.sprite = B.Spr("shadow");
		B.Set(t, "meteor", meteor.transform);
		B.Set(t, "meteorStartPoint", start.transform);
		B.Set(t, "shadow", shadow);
		B.Set(t, "explosionAnim", B.Anim(name + "Explosion", t.transform, false, "Default", "Explode"));
		// Keys (0,0), (0.25,1), (0.5,0), (0.75,1), (1,1): it blinks twice, then holds at 1.
		B.Set(t, "blinkCurve", B.Curve(0, 0, 0.25f, 1, 0.5f, 0, 0.75f, 1, 1, 1));
		return t;
	}

	static BreakingTile Breaking(Transform parent, string name, TileType type, bool star)
	{
		var t = Tile<BreakingTile>(parent, name, type);
		B.Set(t, "tileAnimator", B.Anim(name + "Skin", t.transform, false, "Default", "Invisible", "Break"));
		if (star)
		{
			var m = B.Obj(name + "Star", t.transform);
			m.AddComponent<SpriteRenderer>().sprite = B.Spr("meteor_star");
			B.Set(t, "meteor", m.transform);
		}
		return t;
	}

	static T Projectile<T>(Transform parent, string name, ProjectileType type, float delay, float speed) where T : Projectile
	{
		var p = B.Obj(name, parent).AddComponent<T>();
		// These names may be fields or auto-properties; B.Set finds either.
		B.Set(p, "ProjectileType", type);
		B.Set(p, "ProjectileLaunchDelay", delay);
		B.Set(p, "AdditionalSpeed", speed);
		return p;
	}

	static WarningProjectile Warning(Transform parent, string name, ProjectileType type, float delay, float speed)
	{
		var p = Projectile<WarningProjectile>(parent, name, type, delay, speed);
		// Warning projectiles also get the sprite "projectile_" plus the lowercased name and an
		// AudioSource stored as audio.
		p.gameObject.AddComponent<SpriteRenderer>().sprite = B.Spr("projectile_" + name.ToLower());
		B.Set(p, "audio", p.gameObject.AddComponent<AudioSource>());
		return p;
	}
}
