/*
 * Runs an isometric lane-runner minigame: tiles and projectiles scroll toward the player along
 * cartesian y, and the player only moves sideways across lanes. Init builds the level data and a
 * starting floor of plain tiles. StartLevel queues projectiles with precomputed spawn times and
 * points levelRow at row 0. Each frame, Update moves everything, tests collisions against
 * playerCartPos, spawns the next TileData row when the newest row drifts below y=1, and reads
 * keyboard input. When the last level row reaches the player, CheckLevelComplete starts the win or
 * lose coroutine, and results go out as EventManager events. Update reads _levelData,
 * projectilesToSpawn and tilesRoot's first child, so Init must run before it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Pool;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class TrackManager : MonoBehaviour
{
    [SerializeField]
    private RunnerInputCheck _inputCheck;

    public RunnerInputCheck InputReadyCheck { get { return _inputCheck; } }

    [Header("Tile Prefabs")]
    [SerializeField]
    private Tile templateTile;
    [SerializeField]
    private SpringTile templateSpringTile;
    [SerializeField]
    private RingTile templateRingTile;
    [SerializeField]
    private SpikeFloorTile templateSpikeFloorTile;
    [SerializeField]
    private OpponentTile templateOpponentTile;
    [SerializeField]
    private GapTile templateGapTile;
    [SerializeField]
    private MeteorTile templateChaosSpearTile;
    [SerializeField]
    private MeteorTile temlateFallingStarTile;
    [SerializeField]
    private BreakingTile templateStarBreakingTile;
    [SerializeField]
    private TrainHandTile templateHandBreakoutTile;
    [SerializeField]
    private ItemCapsuleTile ringCapsuleTile;
    [SerializeField]
    private BreakingTile templateBreakDownTile;

    [Header("Projectile Prefabs")]
    [SerializeField]
    private BouncingBallProjectile templateBouncingBall;
    [SerializeField]
    private WarningProjectile templateNinjaStar;
    [SerializeField]
    private WarningProjectile templateShootingStar;

    [Header("End Game Elements")]
    [SerializeField]
    private Transform winnerPrize;
    [SerializeField]
    private Graphic cameraFade;
    [SerializeField]
    private GameObject loseText;

    [Header("Train")]
    [SerializeField]
    public TrainChaseBehavior trainBack;
    [SerializeField]
    private TrainBattleBehavior trainFront;

    [Header("Other Data")]
    [SerializeField]
    private Color tileColor1;
    [Header("Other Data")]
    [SerializeField]
    private Color tileColor2;

    /// <summary>
    /// Any tile or projectile whose world x falls below this point's x is destroyed. Its y is also
    /// the low end of the z-sort range in zSortWorldPoint.
    /// </summary>
    [SerializeField]
    private Transform destoyPoint;

    [Header("Background")]
    [SerializeField]
    private GameObject placeholderBackground;
    [SerializeField]
    private MeshRenderer backgroundLayer1, backgroundLayer2;
    /// <summary>
    /// Faded in by LoadLevelBG to hide a background material swap during final-push levels.
    /// </summary>
    [SerializeField]
    private SpriteRenderer backgroundBlackout;

    /// <summary>
    /// Selects which branch WinCoroutine plays and whether LoadLevelBG fades the background swap.
    /// </summary>
    private bool isFinalPush = false;
    /// <summary>
    /// Level's ringsToWin scaled by the "MinigameRingsRequired" pref and rounded. For example, 15
    /// rings with a factor of 0.8 gives 12.
    /// </summary>
    private int ringsToWin = 0;

    /// <summary>
    /// Index of the next TileData row that Update spawns. Any value outside TileData makes Update
    /// spawn Standard tiles. Those tiles carry an out-of-range levelRowIndex, so they never trigger
    /// the level start or level complete checks. StopLevel uses the same trick.
    /// </summary>
    private int levelRow = 999999;

    /// <summary>
    /// The player stands at cartesian y = -18. Tiles and projectiles are only tested against the
    /// player inside a one-unit window around that row.
    /// </summary>
    private int playerDistanceFromLevelStart = 18;

    /// <summary>
    /// Stays -1 until a tile with levelRowIndex 0 reaches the player row. Projectile spawn times
    /// and level progress are both measured from this moment.
    /// </summary>
    private float levelStartTime = -1;
    /// <summary>
    /// Recorded the first time the last level row reaches the player, then left as is.
    /// </summary>
    private float levelEndTime = -1;

    private ObjectPool<Tile> _tilePool;
    [SerializeField]
    private Transform _tilePoolTransform;
    private float _distanceTraveled;
    [SerializeField]
    private Player _player;

    private RunnerLevelData _levelData;

    /// <summary>
    /// Works out when a projectile must be launched so that it reaches the player just as its level
    /// row does.
    /// </summary>
    private class QueuedProjectile
    {
        public float SpawnTime { get; private set; }
        public int Row { get; private set; }
        public int Lane { get; private set; }
        public ProjectileType ProjectileType { get; private set; }

        public QueuedProjectile(int row, int lane, Projectile projectilePrefab, float levelSpeed, float playerDistanceFromSpawn)
        {
            Row = row;
            Lane = lane;
            ProjectileType = projectilePrefab.ProjectileType;

            float timeToReachRow = row / levelSpeed;
            // Flight time covers the distance from spawn row y=0 to the player, minus half a unit,
            // at the combined floor and projectile speed, plus the projectile's launch delay.
            float projectileFlightTime = (Mathf.Abs(playerDistanceFromSpawn) - 0.5f) / (projectilePrefab.AdditionalSpeed + levelSpeed) + projectilePrefab.ProjectileLaunchDelay;

            // Example: row 20 at speed 5 arrives after 4 s. With distance 18, AdditionalSpeed 3
            // and delay 0.5, flight takes 17.5/8 + 0.5 = 2.6875 s, so SpawnTime is 1.3125 s. Early
            // rows can get a negative SpawnTime, which Update spawns on the first frame after
            // levelStartTime is set.
            SpawnTime = timeToReachRow - projectileFlightTime;
        }
    }

    /// <summary>
    /// Lane n sits at x = -n, so x is clamped to [-(lanes-1), 0]. y stays at
    /// -playerDistanceFromLevelStart except while WinCoroutine tweens it.
    /// </summary>
    Vector2 playerCartPos;

    /// <summary>
    /// Floor scroll speed in cartesian units per second. It is taken from the level data and zeroed
    /// by StopLevel.
    /// </summary>
    public float speed = 1;

    /// <summary>
    /// Counts every spawned row, including the initial layout. Its parity plus the lane index picks
    /// tileColor1 or tileColor2 to form a checkerboard.
    /// </summary>
    private int rowsSpawned;
    /// <summary>
    /// Filled by StartLevel in row-then-lane order. Update stops scanning at the first entry that
    /// is not yet due, so a later entry with an earlier SpawnTime waits until the scan reaches it.
    /// </summary>
    private List<QueuedProjectile> projectilesToSpawn;

    private List<(Vector3, String)> debugCoordinates;

    private void OnEnable()
    {
        EventManager.StartListening("RunnerPlayerDied", OnPlayerDied);
        EventManager.StartListening("PlayerPrefUpdated", OnPlayerPrefUpdated);

        // Any stored value above 0 turns gap-type tiles into Standard tiles in GetTilePrefab.
        noFloorGaps = PlayerPrefs.GetInt("MinigameNoFloorGaps", 0) > 0;
    }

    private void OnDisable()
    {
        EventManager.StopListening("RunnerPlayerDied", OnPlayerDied);
        EventManager.StopListening("PlayerPrefUpdated", OnPlayerPrefUpdated);
    }

    /// <summary>
    /// Applies settings changed while running. A new rings factor is recomputed from _levelData,
    /// which Init must already have set, and re-broadcast to listeners.
    /// </summary>
    private void OnPlayerPrefUpdated(Dictionary<string, object> message)
    {
        if(!message.ContainsKey("PlayerPrefKey")) {
            return;
        }

        string key = (string)message["PlayerPrefKey"];
        if(key == "MinigameNoFloorGaps") {
            noFloorGaps = PlayerPrefs.GetInt("MinigameNoFloorGaps", 0) > 0;
        }
        if(key == "MinigameRingsRequired") {
            ringsToWin = Mathf.RoundToInt(_levelData.ringsToWin * PlayerPrefs.GetFloat("MinigameRingsRequired", 1.0f));

            string message2 = "RunnerSetRingsToWin";
            var data2 = new Dictionary<string, object>();
            data2.Add("RingsToWin", ringsToWin);
            EventManager.TriggerEvent(message2, data2);
        }
    }

    public void Init(RunnerLevelData levelData = null, bool finalPushLevel = false)
    {
        // Pool callbacks: create clones templateTile under _tilePoolTransform, get reactivates,
        // release parks the tile inactive under _tilePoolTransform at local zero, and destroy
        // removes the GameObject once the pool exceeds 100.
        _tilePool = new ObjectPool<Tile>(
            () =>
            {
                var tile = Instantiate(templateTile);
                tile.gameObject.SetActive(true);
                tile.transform.parent = _tilePoolTransform;
                tile.transform.localPosition = Vector3.zero;
                return tile;
            },
            obj =>
            {
                obj.gameObject.SetActive(true);
            },
            obj =>
            {
                obj.transform.parent = _tilePoolTransform;
                obj.transform.localPosition = Vector3.zero;
                obj.gameObject.SetActive(false);
            },
            obj =>
            {
                Destroy(obj.gameObject);
            },
            defaultCapacity: 50,
            maxSize: 100);


        // With no level supplied, falls back to the built-in test level from GetLevelData.
        if (levelData == null)
        {
            _levelData = GetLevelData();
        }
        else
        {
            _levelData = new RunnerLevelData(levelData);
        }

        ringsToWin = Mathf.RoundToInt(_levelData.ringsToWin * PlayerPrefs.GetFloat("MinigameRingsRequired", 1.0f));

        // forceImmediate swaps the background at once, with no blackout fade, even for final-push
        // levels.
        LoadLevelBG(_levelData, true);

        isFinalPush = finalPushLevel;

        speed = _levelData.speed;

        // Shifts the whole track up half a unit for every lane beyond three. For example, 5 lanes
        // gives an offset of 1 and 3 lanes gives 0.
        float offset = (_levelData.TileData.GetLength(1) - 3) * 0.5f;
        var pos = transform.localPosition;
        pos.y += offset;
        transform.localPosition = pos;

        // Fills tilesRoot, which Update requires because it reads GetChild(0) every frame.
        LayoutTiles();

        projectilesToSpawn = new List<QueuedProjectile>();

        SetPlayerPosToCenter();

        string message = "RunnerSetRingsToWin";
        var data = new Dictionary<string, object>();
        data.Add("RingsToWin", ringsToWin);
        EventManager.TriggerEvent(message, data);

        EventManager.TriggerEvent("RunnerResetLevel", null);
    }

    public void RestartLevel()
    {
        StartLevel(_levelData, isFinalPush, true);
    }

    /// <summary>
    /// Clears endCoroutineRunning and re-enables input so a fresh end sequence can run. A null
    /// levelData keeps the current _levelData and speed.
    /// </summary>
    public void StartLevel(RunnerLevelData levelData = null, bool finalPushLevel = false, bool centerSonic = true)
    {
        endCoroutineRunning = false;
        _player.playerCanInput = true;

        if (levelData != null)
        {
            _levelData = new RunnerLevelData(levelData);
            speed = _levelData.speed;
        }

        ringsToWin = Mathf.RoundToInt(_levelData.ringsToWin * PlayerPrefs.GetFloat("MinigameRingsRequired", 1.0f));

        // StartLevel calls this before isFinalPush is assigned below, so the fade choice follows
        // the previously set flag.
        LoadLevelBG(_levelData);

        isFinalPush = finalPushLevel;

        projectilesToSpawn = new List<QueuedProjectile>();
        for (int row = 0; row < _levelData.ProjectileData.GetLength(0); ++row)
        {
            for (int lane = 0; lane < _levelData.ProjectileData.GetLength(1); ++lane)
            {
                // Values of 0 or below mean no projectile. Any other value is cast to
                // ProjectileType.
                if (_levelData.ProjectileData[row, lane] <= 0)
                {
                    continue;
                }

                QueuedProjectile projectileToSpawn = new QueuedProjectile(
                    row,
                    lane,
                    GetProjectilePrefab((ProjectileType)_levelData.ProjectileData[row, lane]),
                    speed,
                    Mathf.Abs(playerDistanceFromLevelStart));
                projectilesToSpawn.Add(projectileToSpawn);
            }
        }

        // MathUtils.Map gets speed with source range 5–12 and target range 12–22, and the result
        // is rounded for the player's run animation speed.
        _player.SetRunSpeed(Mathf.RoundToInt(MathUtils.Map(speed, 5, 12, 12, 22)));
        _player.Reset();

        if (centerSonic)
        {
            SetPlayerPosToCenter();
        }

        string message = "RunnerSetRingsToWin";
        var data = new Dictionary<string, object>();
        data.Add("RingsToWin", ringsToWin);
        EventManager.TriggerEvent(message, data);

        EventManager.TriggerEvent("RunnerResetLevel", null);
        // The next row Update spawns is TileData row 0. levelStartTime is reset so the clock
        // restarts when that row reaches the player.
        levelRow = 0;
        levelStartTime = -1.0f;
    }

    /// <summary>
    /// The out-of-range levelRow means only Standard rows are spawned from now on, and speed 0
    /// freezes the floor.
    /// </summary>
    public void StopLevel() {
        levelRow = 99999;
        speed = 0;
    }

    public void RestartFinalPushLevel()
    {
        StartCoroutine(RestartCoroutine());
    }

    /// <summary>
    /// Fades to opaque over 2 s, rebuilds the track while hidden, waits, then fades back in over 1
    /// s. StartLevel is called with centerSonic false because the player was already centered
    /// during the rebuild.
    /// </summary>
    private IEnumerator RestartCoroutine()
    {
        // Vector4.zero sets the fade graphic to fully transparent black before it is faded up.
        cameraFade.color = Vector4.zero;
        yield return cameraFade.DOFade(1, 2).WaitForCompletion();

        ClearLevel();
        LayoutTiles();
        _player.Reset();
        SetPlayerPosToCenter();
        speed = _levelData.speed;
        trainBack.Reset();
        levelStartTime = -1;
        loseText.gameObject.SetActive(false);

        yield return new WaitForSeconds(1);

        yield return cameraFade.DOFade(0, 1).WaitForCompletion();

        yield return new WaitForSeconds(0.5f);

        StartLevel(_levelData, isFinalPush, false);
    }

    /// <summary>
    /// Same rebuild as RestartCoroutine, without the fade and without starting a level.
    /// </summary>
    public void ResetGameToEmpty() {
        ClearLevel();
        LayoutTiles();
        _player.Reset();
        SetPlayerPosToCenter();
        speed = _levelData.speed;
        levelStartTime = -1;
        loseText.gameObject.SetActive(false);
    }

    private void SetPlayerPosToCenter() {
        // x is minus half the lane count, floored: 3 lanes give -1, the middle lane, and 4 lanes
        // give -2. y is -18.
        playerCartPos = new Vector2(-Mathf.FloorToInt(_levelData.TileData.GetLength(1) / 2.0f), -playerDistanceFromLevelStart);
    }

    /// <summary>
    /// Unity's Destroy takes effect at the end of the frame, so the old children are still under
    /// tilesRoot while the new layout is built in the same frame.
    /// </summary>
    private void ClearLevel()
    {
        projectilesToSpawn.Clear();

        foreach (Transform child in projectilesRoot)
        {
            Destroy(child.gameObject);
        }

        foreach (Transform child in tilesRoot)
        {
            Destroy(child.gameObject);
        }

    }

    /// <summary>
    /// Takes a lane index and negates it, because tiles sit at x = -lane. It toggles the lane's
    /// highlight every 0.1 s or more, then holds it on for the last 0.5 s and clears it. For
    /// example, a duration of 2 flickers for 1.5 s. Only tiles present at each toggle are affected.
    /// </summary>
    public IEnumerator FlickerCoroutine(int lane, float duration)
    {
        float flickerRate = 0.1f;
        float finalHoldDuration = 0.5f;

        float timeStart = Time.time;
        float timeOfLastFlicker = timeStart;
        bool currentFlag = false;

        ToggleLaneHighlight(-lane, true);

        while (Time.time - timeStart < duration - finalHoldDuration)
        {
            if ((Time.time - timeOfLastFlicker) >= flickerRate)
            {
                ToggleLaneHighlight(-lane, currentFlag);
                currentFlag = !currentFlag;
                timeOfLastFlicker = Time.time;
            }

            yield return null;
        }

        ToggleLaneHighlight(-lane, true);
        yield return new WaitForSeconds(finalHoldDuration);
        ToggleLaneHighlight(-lane, false);
    }

    /// <summary>
    /// Exact float comparison works here because tiles are placed at whole-number x and only ever
    /// move along y.
    /// </summary>
    void ToggleLaneHighlight(float cartXPos, bool flag)
    {
        foreach (Transform child in tilesRoot)
        {
            if(child.GetComponent<Tile>().CartesianPos.x == cartXPos)
                child.GetComponent<Tile>().SetHighlighted(flag);
        }
    }

    void Update()
    {
        // Distance the floor scrolls this frame. The same amount is added to _distanceTraveled.
        float distance = speed * Time.deltaTime;

        _distanceTraveled += distance;

        debugCoordinates = new List<(Vector3, String)>();

        int i = 0;
        // Nothing spawns before levelStartTime is set. RemoveAt does not advance i, so several
        // projectiles that fall due in the same frame all spawn.
        while (!_player.GetPlayerState().isDead && i < projectilesToSpawn.Count)
        {
            var queuedProjectile = projectilesToSpawn[i];

            if (levelStartTime > 0 && Time.time - levelStartTime >= queuedProjectile.SpawnTime)
            {
                var projectile = CreateProjectileOfType(queuedProjectile.ProjectileType);
                // Projectiles start at y = 0 in their lane, 18 units ahead of the player, which
                // matches the flight distance used in QueuedProjectile.
                projectile.IsometricTransform.SetPos(new Vector2(-queuedProjectile.Lane, 0));
                projectile.Init();
                zSortTransform(projectile.transform);

                projectilesToSpawn.RemoveAt(i);
            }
            else
            {
                //break out if the next projectile won't spawn yet
                if (levelStartTime < 0 || Time.time - levelStartTime < queuedProjectile.SpawnTime)
                {
                    break;
                }

                ++i;
            }
        }

        // The floor only moves while the player is alive, so a death freezes the tiles in place.
        if (!_player.GetPlayerState().isDead)
        {
            foreach (Transform child in tilesRoot)
            {
                var tile = child.GetComponent<Tile>();
                tile.drawGizmo = false;
                tile.IsometricTransform.Move(new Vector2(0, -1) * distance);
                zSortTile(tile);
                Vector2 cartesianPos = tile.CartesianPos;

                debugCoordinates.Add((child.transform.position, $"{cartesianPos.x}, {cartesianPos.y}"));

                // Passes the tile's forward distance from the player's row, so each tile can react
                // as it approaches.
                tile.OnMove(cartesianPos.y - playerCartPos.y);

                // Only tiles within half a unit of the player row are tested. The floor comes from
                // the tile whose unit square contains the player's point.
                if (cartesianPos.y < (-playerDistanceFromLevelStart + 0.5f) && cartesianPos.y > (-playerDistanceFromLevelStart - 0.5f))
                {
                    if (tile.IsometricTransform.PointOverlapsUnit(playerCartPos))
                    {
                        _player.SetFloor(tile.floor);
                        tile.drawGizmo = true;
                    }

                    // A hit needs x within one lane and also within colliderSize, and y within
                    // half of colliderSize. For example, a colliderSize of 0.6 allows y within
                    // ±0.3 and x within 0.6.
                    if ((Mathf.Abs(cartesianPos.x - playerCartPos.x) <= 1f)
                        && cartesianPos.y < (-playerDistanceFromLevelStart + tile.colliderSize / 2.0f)
                        && cartesianPos.y > (-playerDistanceFromLevelStart - tile.colliderSize / 2.0f)
                        && Mathf.Abs(cartesianPos.x - playerCartPos.x) <= tile.colliderSize)
                    {
                        tile.OnPlayerCollided(_player);
                    }

                    //level complete check
                    if (cartesianPos.x == 0 && tile.levelRowIndex >= 0 && tile.levelRowIndex < _levelData.TileData.GetLength(0))
                    {
                        CheckLevelComplete(tile.levelRowIndex);
                    }

                    //level start check
                    if (tile.levelRowIndex == 0 && levelStartTime < 0)
                    {
                        levelStartTime = Time.time;
                        _player.SetRings(0);
                    }

                }

                // Iso x equals y - x, so tiles moving down in y also move left on screen until
                // they pass destoyPoint.
                if (child.transform.position.x < destoyPoint.position.x)
                {
                    Destroy(child.gameObject);
                }
            }
        }

        foreach (Transform child in projectilesRoot)
        {
            var proj = child.GetComponent<Projectile>();

            if (_player.GetPlayerState().isDead)
            {
                // While the player is dead the floor is stopped, so projectiles advance only by
                // their own AdditionalSpeed.
                proj.OnMove(new Vector2(0, -1) * (proj.AdditionalSpeed * Time.deltaTime));
            }
            else
            {
                proj.OnMove(new Vector2(0, -1) * ((speed + proj.AdditionalSpeed) * Time.deltaTime));
            }

            //collider check
            if (proj.CartesianPos.y < (-playerDistanceFromLevelStart + 0.5f)
                && proj.CartesianPos.y > (-playerDistanceFromLevelStart - 0.5f)
                && (Mathf.Abs(proj.CartesianPos.x - playerCartPos.x) <= 1f)
                && proj.CartesianPos.y < (-playerDistanceFromLevelStart + proj.ColliderSize / 2.0f)
                && proj.CartesianPos.y > (-playerDistanceFromLevelStart - proj.ColliderSize / 2.0f)
                && Mathf.Abs(proj.CartesianPos.x - playerCartPos.x) <= proj.ColliderSize)
            {
                proj.OnPlayerCollided(_player);
            }

            zSortTransform(child);

            if (child.position.x < destoyPoint.position.x)
            {
                Destroy(proj.gameObject);
            }
        }

        //move player Z
        var playerIsoPos = CartesianToIso(playerCartPos);
        // The Vector2 assignment sets z to 0, and zSortTransform then sets the real depth.
        // Example: cartesian (-1, -18) becomes iso (-17, -9.5).
        _player.transform.localPosition = playerIsoPos;
        zSortTransform(_player.transform);

        //sonic movement code
        float movementSpeed = 5.0f;
        // Left/Up/A/W move toward x = 0 (lane 0), and Right/Down/D/S move toward the last lane.
        // The speed is 5 units/s, or 2.5 while airborne.
        if (_player.playerCanInput && !_player.GetPlayerState().isDead)
        {
            if (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.W))
            {
                if (!_player.GetPlayerState().grounded)
                {
                    movementSpeed *= .5f;
                }

                playerCartPos.x += Time.deltaTime * movementSpeed;
            }
            if (Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.S))
            {
                if (!_player.GetPlayerState().grounded)
                {
                    movementSpeed *= .5f;
                }

                playerCartPos.x -= Time.deltaTime * movementSpeed;
            }
        }
        // For 3 lanes the player's x stays in [-2, 0].
        playerCartPos.x = Mathf.Clamp(playerCartPos.x, -(_levelData.TileData.GetLength(1) - 1), 0);

        // New tiles are inserted as first siblings, so child 0 is always from the newest row. Once
        // it drops below y = 1, a full row is placed one unit beyond it, which keeps the floor
        // unbroken.
        var firstTile = tilesRoot.GetChild(0).GetComponent<Tile>();
        if (firstTile.CartesianPos.y < 1)
        {
            for (int lane = 0; lane < _levelData.TileData.GetLength(1); ++lane)
            {
                Color tileColor = ((rowsSpawned + lane) % 2 == 0) ?
                    _levelData.tileColor1 : _levelData.tileColor2;

                int[,] data = _levelData.TileData;
                TileType tileType = TileType.Standard;
                // levelRow outside TileData, before StartLevel or after the level ends, yields
                // Standard tiles.
                if(levelRow >= 0 && levelRow < data.GetLength(0)) {
                    tileType = (TileType)data[levelRow, lane];
                }

                var tile = CreateTileOfType(tileType, levelRow, tileColor);
                Transform tileTrans = tile.transform;
                tileTrans.SetParent(tilesRoot);
                tileTrans.gameObject.SetActive(true);
                tile.IsometricTransform.SetPos(new Vector2(-lane, firstTile.CartesianPos.y + 1));
                tileTrans.SetAsFirstSibling();
            }
            levelRow++;
            rowsSpawned++;
        }

    }


    /// <summary>
    /// Acts only when the new level has a material that differs from the current one. For
    /// final-push levels that are not forced, the blackout fades in over 1 s after a 0.5 s delay,
    /// both layers swap, and it fades out over 1.5 s.
    /// </summary>
    void LoadLevelBG(RunnerLevelData levelDataIn, bool forceImmediate = false)
    {
        if (levelDataIn.backgroundMaterial1 != null && levelDataIn.backgroundMaterial1 != backgroundLayer1.sharedMaterial)
        {
            if (isFinalPush && !forceImmediate)
            {
                backgroundBlackout.DOFade(1, 1).SetDelay(.5f).OnComplete(() =>
                {
                    backgroundLayer1.sharedMaterial = levelDataIn.backgroundMaterial1;
                    backgroundLayer2.sharedMaterial = levelDataIn.backgroundMaterial2;
                    backgroundBlackout.DOFade(0, 1.5f);
                });
            }
            else
            {
                backgroundLayer1.sharedMaterial = levelDataIn.backgroundMaterial1;
                backgroundLayer2.sharedMaterial = levelDataIn.backgroundMaterial2;
            }
        }
    }

    /// <summary>
    /// Lays 20 Standard rows at y = -19 through 0 across every lane, tagged with the current
    /// levelRow. Because of SetAsFirstSibling, row 0 ends up as child 0.
    /// </summary>
    private void LayoutTiles()
    {
        const int tileOffset = -19;
        for (int i = tileOffset; i <= 0; ++i)
        {
            for (int x = 0; x < _levelData.TileData.GetLength(1); ++x)
            {
                Color tileColor = ((rowsSpawned + x) % 2 == 0) ?
                    _levelData.tileColor1 : _levelData.tileColor2;

                var tile = CreateTileOfType(TileType.Standard, levelRow, tileColor);
                Transform tileTrans = tile.transform;
                tileTrans.SetParent(tilesRoot);
                tileTrans.gameObject.SetActive(true);
                tile.IsometricTransform.SetPos(new Vector2(-x, i));
                tileTrans.SetAsFirstSibling();
            }
            rowsSpawned++;
        }

        // Hides the scene's template tile once the clones exist.
        templateTile.gameObject.SetActive(false);
    }

    public Tile CreateTileOfType(TileType tileType, int levelRow, Color tileCol)
    {
        Tile prefab = GetTilePrefab(tileType);
        Tile tile = Instantiate(prefab);
        tile.Init(tileCol,levelRow);
        return tile;
    }

    bool noFloorGaps = false;

    /// <summary>
    /// With noFloorGaps on, BreakDown, EmptyGap and StarBreakingUp fall through to the Standard
    /// prefab. Unlisted types also get templateTile.
    /// </summary>
    public Tile GetTilePrefab(TileType type) {
        if(noFloorGaps) {
            switch(type) {
                case TileType.BreakDown:
                case TileType.EmptyGap:
                case TileType.StarBreakingUp:
                    type = TileType.Standard;
                    break;
            }
        }

        switch (type)
        {
            case TileType.BreakDown:
                return templateBreakDownTile;
            case TileType.RingCapsule:
                return ringCapsuleTile;
            case TileType.HandBreakOut:
                return templateHandBreakoutTile;
            case TileType.StarBreakingUp:
                return templateStarBreakingTile;
            case TileType.ChaosSpear:
                return templateChaosSpearTile;
            case TileType.FallingStar:
                return temlateFallingStarTile;
            case TileType.EmptyGap:
                return templateGapTile;
            case TileType.Opponent:
                return templateOpponentTile;
            case TileType.SpikeFloor:
                return templateSpikeFloorTile;
            case TileType.Ring:
                return templateRingTile;
            case TileType.Spring:
                return templateSpringTile;
            default:
                return templateTile;
        }
    }

    [SerializeField]
    private Transform projectilesRoot;

    /// <summary>
    /// Returns null for any ProjectileType that has no mapped prefab.
    /// </summary>
    public Projectile CreateProjectileOfType(ProjectileType type)
    {
        var projectilePrefab = GetProjectilePrefab(type);
        if (projectilePrefab != null)
        {
            return Instantiate(projectilePrefab, projectilesRoot);
        }

        return null;
    }

    private Projectile GetProjectilePrefab(ProjectileType type)
    {
        switch (type)
        {
            case ProjectileType.BouncingBall:
                return templateBouncingBall;
            case ProjectileType.NinjaStar:
                return templateNinjaStar;
            case ProjectileType.ShootingStar:
                return templateShootingStar;

            default:
                return null;
        }
    }

    /// <summary>
    /// Fallback level grid: each row is a level row in order, each column a lane from 0 to 2, and
    /// each value is cast to TileType by Update.
    /// </summary>
    int[,] levelDataCollect = new int[,] {
        {2, 2, 2},
        {0, 0, 0},
        {0, 2, 0},
        {0, 2, 0},
        {2, 0, 1},
        {2, 0, 0},
        {0, 0, 1},
        {0, 0, 0},
        {2, 3, 2},
        {2, 0, 2},
        {2, 0, 2},
        {0, 2, 0},
        {0, 2, 0},
        {0, 2, 0},
        {0, 0, 0},
        {0, 3, 0},
        {0, 0, 0},
        {1, 0, 1},
        {3, 3, 3},
        {3, 3, 3},
        {3, 3, 3},
        {0, 0, 0},
        {0, 2, 0},
        {0, 2, 0},
        {0, 2, 0},
        {0, 2, 0},
        {5, 5, 5},
        {5, 5, 5},
        {0, 0, 0},
        {2, 3, 2},
        {0, 0, 0},
        {3, 0, 0},
        {0, 0, 0},
        {5, 5, 5},
        {0, 0, 0},
        {0, 0, 0},
        {0, 3, 3},
        {0, 0, 0},
        {0, 2, 0},
        {1, 0, 0},
        {3, 3, 0},
        {0, 0, 0},
        {0, 1, 0},
        {0, 3, 3},
        {0, 0, 0},
        {0, 3, 0},
        {0, 0, 0},
        {0, 0, 0},
        {0, 3, 0},
        {2, 2, 2},
        {0, 0, 0}
    };

    RunnerLevelData GetLevelData()
    {
        var data = new RunnerLevelData
        {
            name = "collect test",
            numLanes = 3,
            speed = 5,
            ringsToWin = 15
        };

        // A same-shaped all-zero grid passed as the second data set.
        int[,] emptyData = new int[levelDataCollect.GetLength(0), levelDataCollect.GetLength(1)];
        data.SetLevelData(levelDataCollect, emptyData); //no effects or collectables are used in the running levels

        return data;
    }

    /// <summary>
    /// Progress is elapsed time over numRows / speed. For example, 50 rows at speed 5 take 10 s, so
    /// 4 s elapsed reports 0.4. Row 0 always reports 0. Past that, only the last row continues. The
    /// RunnerWorkbench scene stops short of any end sequence, and endCoroutineRunning blocks
    /// repeats while the last row stays in the window.
    /// </summary>
    void CheckLevelComplete(int rowIndex)
    {
        int[,] rowData = _levelData.TileData;

        float timeByLevelEndFromStart = _levelData.numRows / _levelData.speed;
        float progress = rowIndex > 0 ? Mathf.Clamp01((Time.time - levelStartTime) / timeByLevelEndFromStart) : 0;

        string message2 = "RunnerUpdateProgress";
        var data2 = new Dictionary<string, object>();
        data2.Add("progress", progress);
        EventManager.TriggerEvent(message2, data2);

        if (levelStartTime < 0 || rowIndex < rowData.GetLength(0) - 1)
        {
            return;
        }

        if (levelEndTime < 0)
        {
            levelEndTime = Time.time;
        }

        if (SceneManager.GetActiveScene().name == "RunnerWorkbench")
        {
            return;
        }

        if (endCoroutineRunning)
        {
            return;
        }

        _player.playerCanInput = false;

        // Rings are compared against the pref-scaled ringsToWin, not the level's raw value.
        if (_player.GetPlayerState().rings >= ringsToWin)
        {
            StartCoroutine(WinCoroutine());
        }
        else
        {
            StartCoroutine(LoseCoroutine());
        }
    }

    bool endCoroutineRunning = false;

    /// <summary>
    /// Waits 0.5 s, shows the lose text for 2.5 s, clears the running flag, then reports a loss.
    /// </summary>
    IEnumerator LoseCoroutine()
    {
        endCoroutineRunning = true;

        yield return new WaitForSeconds(0.5f);

        loseText.SetActive(true);

        yield return new WaitForSeconds(2.5f);

        endCoroutineRunning = false;

        string message = "MinigameFinished";
        var data = new Dictionary<string, object>();
        data.Add("playerWon", false);

        EventManager.TriggerEvent(message, data);
    }

    /// <summary>
    /// Only the first branch clears endCoroutineRunning. In the other two it stays set until
    /// StartLevel clears it. Every branch ends by reporting a win.
    /// </summary>
    IEnumerator WinCoroutine()
    {
        endCoroutineRunning = true;

        if (!isFinalPush)
        {
            // Recenters the player over 3 s without waiting, while the prize animation below runs.
            DOTween.To(() => playerCartPos.x, (value) => playerCartPos.x = value, -Mathf.Floor(_levelData.TileData.GetLength(1) / 2.0f), 3).SetEase(Ease.OutQuad);

            //gramma prize moves over
            var prizeCartPos = new Vector2(-1, 0);
            Vector3 prizeIso = CartesianToIso(prizeCartPos);
            prizeIso.z = winnerPrize.localPosition.z;
            winnerPrize.localPosition = prizeIso;

            // With a distance of 18, the prize walks from y = 0 to -16 at half the floor speed. At
            // speed 5 that takes 6.4 s.
            int cartEndPosY = -playerDistanceFromLevelStart + 2;
            cameraFade.color = new Color(1, 1, 1, 0);
            bool triggeredExitSFX = false;

            while (prizeCartPos.y > cartEndPosY)
            {
                float prizeDistance = speed * 0.5f * Time.deltaTime;

                prizeCartPos += new Vector2(0, -1) * prizeDistance;
                Vector3 isoPos = CartesianToIso(prizeCartPos);
                isoPos.z = winnerPrize.localPosition.z;
                winnerPrize.localPosition = isoPos;

                // Past y = -10, music stop and exit SFX fire once. The fade alpha follows the
                // prize from -10 to -16, from 0 to 1.
                float fadeBeginBound = -playerDistanceFromLevelStart + 8;
                if (prizeCartPos.y < fadeBeginBound)
                {
                    if (!triggeredExitSFX)
                    {
                        string message = "StopRunnerMusic";
                        var data = new Dictionary<string, object>();
                        data.Add("fadeoutDuration", 1f);
                        EventManager.TriggerEvent(message, data);

                        string message2 = "RunnerSFX";
                        var data2 = new Dictionary<string, object>();
                        data2.Add("name", "Exit_SS");
                        EventManager.TriggerEvent(message2, data2);

                        triggeredExitSFX = true;
                    }

                    float newAlpha = MathUtils.Map(prizeCartPos.y, fadeBeginBound, cartEndPosY, 0, 1);
                    var fadeColor = cameraFade.color;
                    fadeColor.a = Mathf.Clamp01(newAlpha);
                    cameraFade.color = fadeColor;
                }

                yield return null;
            }

            var fadedColor = cameraFade.color;
            fadedColor.a = 1f;
            cameraFade.color = fadedColor;

            endCoroutineRunning = false;
        }
        else if (trainFront.gameObject.activeSelf)
        {
            // Moves the player to the centre lane at y = -14 over 3 s, waits 1 s, then jumps.
            yield return DOTween.To(() => playerCartPos, (value) => playerCartPos = value, new Vector2(-Mathf.Floor(_levelData.TileData.GetLength(1) / 2.0f), -14), 3).SetEase(Ease.InOutQuad).WaitForCompletion();

            yield return new WaitForSeconds(1.0f);

            _player.PressJump();

            float lastVerticalPos = _player.GetPlayerState().verticalPos;

            // Loops until verticalPos stops rising, so the code below runs at the top of the jump.
            while (_player.GetPlayerState().verticalPos >= lastVerticalPos)
            {
                lastVerticalPos = _player.GetPlayerState().verticalPos;

                yield return null;
            }

            // Disabling the Player component keeps its own update from fighting the tweens while
            // it lands on trainFront.
            _player.enabled = false;

            _player.PlayerSkin.DOLocalMoveY(0.8f, 0.1f).SetEase(Ease.Linear);

            yield return DOTween.To(() => playerCartPos, (value) => playerCartPos = value, trainFront.IsometricPosition, 0.1f).SetEase(Ease.Linear).WaitForCompletion();

            StartCoroutine(trainFront.TakeDamageCoroutine());

            _player.enabled = true;

            // Re-enabled with an upward velocity for a bounce, then tweened back to the player row
            // over 3 s.
            _player.SetVerticalVelocity(5.0f);

            yield return DOTween.To(() => playerCartPos, (value) => playerCartPos = value, new Vector2(-Mathf.Floor(_levelData.TileData.GetLength(1) / 2.0f), -playerDistanceFromLevelStart), 3).SetEase(Ease.OutQuad).WaitForCompletion();
        }
        else
        {
            // Recenters the player over 1 s without waiting before reporting the win.
            DOTween.To(() => playerCartPos.x, (value) => playerCartPos.x = value, -Mathf.Floor(_levelData.TileData.GetLength(1) / 2.0f), 1).SetEase(Ease.OutQuad);
        }

        string message3 = "MinigameFinished";
        var data3 = new Dictionary<string, object>();
        data3.Add("playerWon", true);

        EventManager.TriggerEvent(message3, data3);
    }

    /// <summary>
    /// Disables the chase behaviour so only the tweens move trainBack. It glides to y = -9 over 4
    /// s, dips 0.1, and shoots up 10.49 in 0.3 s. Then trainFront replaces it in the centre lane
    /// and the coroutine waits for its fall.
    /// </summary>
    public IEnumerator KickflipTrainCoroutine()
    {
        trainBack.enabled = false;
        
        yield return DOTween.To(() => trainBack.isometricTransform.IsoPosition, (x) => trainBack.isometricTransform.IsoPosition = x, new Vector2(trainBack.isometricTransform.CartesianRect.center.x, -9), 4).SetEase(Ease.InOutQuad).WaitForCompletion();

        yield return trainBack.transform.DOLocalMoveY(trainBack.transform.localPosition.y - 0.1f, 0.05f).WaitForCompletion();

        yield return trainBack.transform.DOLocalMoveY(trainBack.transform.localPosition.y + 10.49f, 0.3f).SetEase(Ease.OutCubic).WaitForCompletion();

        trainBack.gameObject.SetActive(false);
        trainFront.gameObject.SetActive(true);

        trainFront.Init(-Mathf.Floor(_levelData.TileData.GetLength(1) / 2.0f));

        yield return StartCoroutine(trainFront.FallFromSky());
    }

    private void OnPlayerDied(Dictionary<string, object> message) {
        StartCoroutine(PlayerDeathCoroutine());
    }

    /// <summary>
    /// Freezes the track, waits 1.5 s, then reports a loss.
    /// </summary>
    private IEnumerator PlayerDeathCoroutine() {
        StopLevel();

        yield return new WaitForSeconds(1.5f);

        string message2 = "MinigameFinished";
        var data2 = new Dictionary<string, object>();
        data2.Add("playerWon", false);

        EventManager.TriggerEvent(message2, data2);
    }

    Vector2 CartesianToIso(Vector2 cartesan)
    {
        // Each cartesian step forward in y moves one unit right and half a unit up. For example,
        // (0, 1) maps to (1, 0.5).
        return new Vector2(cartesan.y - cartesan.x, (cartesan.x + cartesan.y) / 2f);
    }

    void zSortTile(Tile tile)
    {
        var pos = tile.transform.position;
        // Tiles sort by their top point rather than their pivot.
        pos.z = zSortWorldPoint(tile.GetTopPoint());
        tile.transform.position = pos;
    }

    void zSortTransform(Transform subject)
    {
        var pos = subject.transform.position;
        pos.z = zSortWorldPoint(pos);
        subject.position = pos;
    }

    /// <summary>
    /// MathUtils.Map pairs destoyPoint's y with z = 0 and this object's y with z = 1, so depth
    /// follows screen height.
    /// </summary>
    float zSortWorldPoint(Vector3 pointIn)
    {
        float minValue = transform.position.y;
        float maxValue = destoyPoint.position.y;

        float zMaxValue = 1;
        float zMinValue = 0;

        return MathUtils.Map(pointIn.y, maxValue, minValue, zMinValue, zMaxValue);
    }

    Transform _tilesRoot;
    /// <summary>
    /// Created on first access as a child named TilesRoot at local zero. Every tile row is parented
    /// under it.
    /// </summary>
    Transform tilesRoot { 
        get {
            if(_tilesRoot != null) {
                return _tilesRoot;
            }
            var root = new GameObject();
            root.name = "TilesRoot";
            root.transform.parent = transform;
            root.transform.localPosition = Vector3.zero;
            _tilesRoot = root.transform;
            return _tilesRoot;
        } 
    }

    void OnDrawGizmos()
    {
    }
}
