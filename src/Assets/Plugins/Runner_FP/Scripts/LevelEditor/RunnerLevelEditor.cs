/*
 * Provides an in-scene editor for runner levels: a grid of tiles, each with an optional
 * projectile, that can be edited, resized, play-tested and saved to a RunnerLevelsDB asset. Start
 * wires the input fields and buttons, builds the grid from a blank RunnerLevelData and then loads
 * the first level in the database, if there is one. Every edit path writes into the single working
 * copy _levelData and then rebuilds or updates the spawned tiles and labels. Toggling edit mode
 * swaps between the editor scene objects and the TrackManager, which replays that same working
 * copy. Grid cells are addressed as [row, lane] and are placed on screen through an isometric
 * projection of (-lane, row).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class RunnerLevelEditor : MonoBehaviour
{
    [Header("Database")]
    [SerializeField] private RunnerLevelsDB levelsDB;
    
    [Header("UI Elements")]
    [SerializeField] private Toggle editMode;
    [SerializeField] private GameObject editorUI;
    [SerializeField] private TMP_InputField levelName;
    [SerializeField] private TMP_InputField speed;
    [SerializeField] private TMP_InputField ringsToWin;
    [SerializeField] private TMP_Dropdown tileTypeDropDown;
    [SerializeField] private TMP_Dropdown levelSelectDropDown;
    [SerializeField] private TextMeshProUGUI dbIdText;
    [SerializeField] private TextMeshProUGUI rowsText;
    [SerializeField] private TextMeshProUGUI timeEstText;
    [SerializeField] private Button saveBtn;
    [SerializeField] private Button saveAsNewBtn;
    [SerializeField] private GameObject gameUI;
    
    [Header("References")]
    [SerializeField] private Transform levelRoot;
    [SerializeField] private Transform levelTileRoot;
    [SerializeField] private Transform levelProjectileRoot;
    [SerializeField] private Transform tileTypePreview;
    
    [SerializeField] private GameObject runnerGameRoot;
    [SerializeField] private TrackManager runnerGameTrack;
    /// <summary>
    /// Captured once in Start and restored every time a level is selected, so arrow-key panning is
    /// reset when you switch levels.
    /// </summary>
    private Vector3 levelRootStartPos;
    
    /// <summary>
    /// The one working copy of the level. Field listeners, tile clicks and resizes all mutate it,
    /// and save and play both read it. Loading a level replaces it with an instance built from the
    /// stored entry.
    /// </summary>
    private RunnerLevelData _levelData;

    [SerializeField] private Color tileColor1, tileColor2;

    private int tilesSpawned = 0;
    private TileType selectedTileType;
    [SerializeField] private ProjectileType selectedProjectileType = ProjectileType.BouncingBall;
    
    /// <summary>
    /// Indexed [row, lane]. BuildLevel fills it and tile replacement updates it, so that it matches
    /// _levelData.TileData cell for cell.
    /// </summary>
    private Tile[,] levelTileObjects;
    private Projectile[,] levelProjectileObjects;
    
    
    private void Start()
    {
        // Created before any listener is added, so the listeners and BuildLevel always have data
        // to write to and read from.
        _levelData = new RunnerLevelData();
        levelRootStartPos = levelRoot.localPosition;
        
        
        levelName.onValueChanged.AddListener(arg0 =>
        {
            _levelData.name = arg0;
            ValidateSaveable();
        });
        
        // If the text does not parse, such as an empty string or a lone "-", the previous speed is
        // kept, but saveability is still checked again.
        speed.onValueChanged.AddListener(arg0 =>
        {
            float newSpeed;
            if(float.TryParse(arg0, out newSpeed))
            {
                _levelData.speed = newSpeed;
            }
            ValidateSaveable();
        });
        
        ringsToWin.onValueChanged.AddListener(arg0 =>
        {
            int newRtw;
            if(int.TryParse(arg0, out newRtw))
            {
                _levelData.ringsToWin = newRtw;
            }
            ValidateSaveable();
        });

        editMode.onValueChanged.AddListener(t =>
        {
            OnEditModeToggled(editMode);
        });
        
        // Enum.GetValues returns the values sorted by value. TileDropdownChanged casts the
        // dropdown index straight back to TileType, so the enum values must run 0, 1, 2 and so on
        // with no gaps.
        var idOptions = new List<TMP_Dropdown.OptionData>();
        foreach (TileType tileType in Enum.GetValues(typeof(TileType)))
        {
            TMP_Dropdown.OptionData opt = new TMP_Dropdown.OptionData(tileType.ToString());
            idOptions.Add(opt);
        }
        tileTypeDropDown.AddOptions(idOptions);

        saveBtn.onClick.AddListener(SaveLevel);
        saveAsNewBtn.onClick.AddListener(SaveLevelAsNew);
        
        // The grid is built from blank data before the track is initialised and the mode is
        // applied. The level select then replaces the data with database entry 0, if it exists,
        // and rebuilds the grid.
        BuildLevel();
        runnerGameTrack.Init(null, false);
        OnEditModeToggled(editMode);
        
        PopulateLevelSelect();
        LevelSelectDropdownChanged(levelSelectDropDown);
    }

    private void Update()
    {
        // Hotkeys are ignored while any of the three text fields has focus, so that typing a name
        // containing W, S, A or D does not resize the level.
        if (editMode.isOn && !levelName.isFocused && !speed.isFocused && !ringsToWin.isFocused)
        {
            if (Input.GetKeyUp(KeyCode.Q))
            {
                // Q and E step the tile selection and clamp it to the option range. Setting value
                // raises the dropdown's onValueChanged event.
                if(tileTypeDropDown.value > 0)
                    tileTypeDropDown.value--;
            }
            if (Input.GetKeyUp(KeyCode.E))
            {
                if(tileTypeDropDown.value < tileTypeDropDown.options.Count - 1)
                    tileTypeDropDown.value++;
            }
            if (Input.GetKeyUp(KeyCode.W))
            {
                AddRow();
            }
            if (Input.GetKeyUp(KeyCode.S))
            {
                RemoveRow();
            }
            if (Input.GetKeyUp(KeyCode.D))
            {
                AddLane();
            }
            if (Input.GetKeyUp(KeyCode.A))
            {
                RemoveLane();
            }
            
            float moveSpeed = 8f;
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                moveSpeed = 50f;
            }
            Vector3 pos = levelRoot.localPosition;
            if (Input.GetKey(KeyCode.LeftArrow))
            {
                // CartesianToIso((0, -1)) gives (-1, -0.5), so the arrows pan the level root along
                // the row axis. Right adds the vector and Left subtracts it, at 8 units per
                // second, or 50 while either Shift key is held.
                pos -= Time.deltaTime * moveSpeed * (Vector3)CartesianToIso(new Vector2(0f, -1f));
            }
            if (Input.GetKey(KeyCode.RightArrow))
            {
                pos += Time.deltaTime * moveSpeed * (Vector3)CartesianToIso(new Vector2(0f, -1f));
            }

            if (Vector3.Distance(pos, levelRoot.localPosition) > 0.00001f)
            {
                levelRoot.localPosition = pos;
            }
        }
    }

    /// <summary>
    /// In play mode the track is reset and started with the current _levelData, so unsaved edits
    /// can be tested. Entering edit mode just stops the track.
    /// </summary>
    public void OnEditModeToggled(Toggle toggle)
    {
        var isOn = toggle.isOn;
        editorUI.SetActive(isOn);
        gameUI.SetActive(!isOn);
        
        levelRoot.gameObject.SetActive(isOn);
        runnerGameRoot.gameObject.SetActive(!isOn);
        tileTypePreview.gameObject.SetActive(isOn);
        
        if (toggle.isOn)
        {
            runnerGameTrack.StopLevel();
        }
        else
        {
            runnerGameTrack.ResetGameToEmpty();
            runnerGameTrack.StartLevel(_levelData, false, true);
        }
    }

    private void BuildLevel()
    {
        // The array is sized from numRows and numLanes, but the loops read TileData's dimensions.
        // Both must agree, or indexing runs out of range.
        levelTileObjects = new Tile[_levelData.numRows, _levelData.numLanes];
        
        
        Debug.Log($"Building level with {_levelData.TileData.GetLength(0)} rows and {_levelData.TileData.GetLength(1)} lanes");
        for (int i = 0; i < _levelData.TileData.GetLength(0); i++)
        {
            for (int j = 0; j < _levelData.TileData.GetLength(1); j++)
            {
                Color targetCol;
                // This gives a checkerboard: (0,0) and (1,1) get tileColor1, while (0,1) and (1,0)
                // get tileColor2.
                if (i % 2 == j % 2)  targetCol = tileColor1;
                else targetCol = tileColor2;

                Tile newTile = CreateTileAt((TileType)_levelData.TileData[i, j], j, i, targetCol);
                levelTileObjects[i, j] = newTile;
                tilesSpawned++;

                // A stored value of 0 means the cell has no projectile.
                if (_levelData.ProjectileData[i, j] > 0)
                {
                    Projectile newProjectile = CreateProjectileAt((ProjectileType)_levelData.ProjectileData[i, j], j, i);
                    newTile.GetComponent<EditorTile>().SetProjectile(newProjectile);
                }
            }
        }
    }

    /// <summary>
    /// Deletes every child of both roots and builds again from _levelData. Destroy only takes
    /// effect at the end of the frame, so the old objects linger until then.
    /// </summary>
    private void RebuildLevel()
    {
        foreach (Transform o in levelTileRoot)
        {
            Destroy(o.gameObject);
        }
        foreach (Transform o in levelProjectileRoot)
        {
            Destroy(o.gameObject);
        }
        BuildLevel();
    }

    private Tile CreateTileAt(TileType type, int lane, int row, Color tileCol)
    {
        Tile newTile = Instantiate(runnerGameTrack.GetTilePrefab(type));
        newTile.LevelEditorPreviewInit(tileCol, row);
        newTile.gameObject.SetActive(true);
        newTile.transform.SetParent(levelTileRoot);
        // Lane is negated before projection. For example, lane 2 and row 3 give (3 - (-2), (-2 +
        // 3) / 2) = (5, 0.5).
        newTile.transform.localPosition = CartesianToIso(new Vector2(-lane, row));

        EditorTile tileEditor = newTile.gameObject.AddComponent<EditorTile>();
        // The click handler captures this tile's lane, row, colour and component. Every click
        // updates _levelData and then refreshes the labels.
        tileEditor.Init(lane, row, delegate
        {
            Debug.Log($"you clicked tile {row}, {lane}!");
            
            // if we're holding the projectile button add a projectile here!
            if (Input.GetKey(KeyCode.LeftShift))
            {
                Projectile newProjectile = CreateProjectileAt(selectedProjectileType, lane, row);
                tileEditor.SetProjectile(newProjectile);
                _levelData.SetProjectileValueAtIndex(row, lane, (int)selectedProjectileType);
            }
            else
            {
                // else we're placing stuff on rows
                
                Debug.Log($"We'll now destroy it and replace it with a {selectedTileType}");
                // The replacement is created through this same method, so it gets its own click
                // handler and can be edited again. It takes over the old tile's projectile before
                // the old tile is destroyed.
                Tile replacementTile = CreateTileAt(selectedTileType, lane, row, tileCol);
                replacementTile.GetComponent<EditorTile>().SetProjectile(tileEditor.tileProjectile);
                zSortTile(replacementTile);
                _levelData.SetTileValueAtIndex(row, lane, (int)selectedTileType);
                levelTileObjects[row, lane] = replacementTile;
                Destroy(newTile.gameObject);
            }
            
            UpdateUI();
            
        });
        zSortTile(newTile);
        return newTile;
    }

    private Projectile CreateProjectileAt(ProjectileType type, int lane, int row)
    {
        // The track may return null. In that case nothing is positioned, and null is handed to the
        // caller's SetProjectile.
        Projectile newProjectile = runnerGameTrack.CreateProjectileOfType(type);
        if (newProjectile != null)
        {
            newProjectile.gameObject.SetActive(true);
            newProjectile.transform.SetParent(levelProjectileRoot);
            // The projectile receives the same unprojected (-lane, row) coordinates that tiles
            // project through CartesianToIso.
            newProjectile.IsometricTransform.SetPos(new Vector2(-lane, row));
            zSortTransform(newProjectile.transform);
            newProjectile.Init();
        }
        return newProjectile;
    }

    /// <summary>
    /// Assigning the field texts fires their onValueChanged listeners, which parse the values back
    /// into _levelData and check saveability again.
    /// </summary>
    private void UpdateUI()
    {
        levelName.text = _levelData.name;
        speed.text = _levelData.speed.ToString("N5");
        ringsToWin.text = _levelData.ringsToWin.ToString("N0");
        dbIdText.text = $"DBID: {_levelData.databaseID}";
        rowsText.text = $"Rows: {_levelData.TileData.GetLength(0)}";
        // The estimate is rows divided by speed. For example, 60 rows at speed 4 shows 15.
        timeEstText.text = $"Est time: {_levelData.TileData.GetLength(0) / _levelData.speed}";
        
        ValidateSaveable();
    }

    private void PopulateLevelSelect()
    {
        levelSelectDropDown.ClearOptions();
        var idOptions = new List<TMP_Dropdown.OptionData>();
        foreach (RunnerLevelData data in levelsDB.levels)
        {
            TMP_Dropdown.OptionData opt = new TMP_Dropdown.OptionData($"[{data.databaseID}] {data.name}");
            idOptions.Add(opt);
        }
        levelSelectDropDown.options = idOptions;
        // Restores the remembered index without raising the change event, so the level is not
        // reloaded when the labels are refreshed.
        levelSelectDropDown.SetValueWithoutNotify(dropdownIndex);
    }

    private void ValidateSaveable()
    {
        // Both save buttons need a name that is not blank and a speed greater than 0.
        saveBtn.interactable = saveAsNewBtn.interactable = !String.IsNullOrWhiteSpace(_levelData.name) && _levelData.speed > 0;
    }

    private void ResizeLevel(int newRows, int newLanes)
    {
        // Cells that fit in both sizes are kept. New cells hold 0, which BuildLevel reads as
        // TileType 0 with no projectile.
        int[,] newTileMap = ResizeArray<int>(_levelData.TileData, newRows, newLanes);
        int[,] newProjectileMap = ResizeArray<int>(_levelData.ProjectileData, newRows, newLanes);
        
        _levelData.SetLevelData(newTileMap, newProjectileMap);
        
        RebuildLevel();
        UpdateUI();
    }
    
    public void AddRow()
    {
        ResizeLevel(_levelData.numRows + 1, _levelData.numLanes);
    }
    
    public void RemoveRow()
    {
        // Rows never drop below 3. RemoveLane keeps the same floor for lanes.
        if (_levelData.numRows > 3)
        {
            ResizeLevel(_levelData.numRows - 1, _levelData.numLanes);
        }
    }
    
    public void AddLane()
    {
        ResizeLevel(_levelData.numRows, _levelData.numLanes + 1);
    }
    
    public void RemoveLane()
    {
        if (_levelData.numLanes > 3)
        {
            ResizeLevel(_levelData.numRows, _levelData.numLanes - 1);
        }
    }

    public void TileDropdownChanged(TMP_Dropdown dropdown)
    {
        selectedTileType = (TileType)dropdown.value;
        
        foreach (Transform o in tileTypePreview)
        {
            Destroy(o.gameObject);
        }

        Tile previewTile = Instantiate(runnerGameTrack.GetTilePrefab(selectedTileType));
        previewTile.LevelEditorPreviewInit(Color.white);
        previewTile.gameObject.SetActive(true);
        previewTile.transform.SetParent(tileTypePreview);
        previewTile.transform.localPosition = Vector3.zero;
    }

    int dropdownIndex = 0;
    /// <summary>
    /// When the index is past the end of the list, the current data is kept but the grid is still
    /// rebuilt and the view re-centred.
    /// </summary>
    public void LevelSelectDropdownChanged(TMP_Dropdown dropdown)
    {
        dropdownIndex = dropdown.value;
        if (dropdownIndex < levelsDB.levels.Count)
            _levelData = new RunnerLevelData(levelsDB.levels[dropdownIndex]);
        RebuildLevel();
        UpdateUI();
        levelRoot.localPosition = levelRootStartPos;
    }

    /// <summary>
    /// For a new level the database writes the assigned ID into _levelData, so later saves
    /// overwrite that entry. The dropdown is then rebuilt so its labels show the current names and
    /// IDs.
    /// </summary>
    public void SaveLevel()
    {
        levelsDB.Savelevel(_levelData);
        PopulateLevelSelect();
    }

    public void SaveLevelAsNew()
    {
        // An ID of -1 fails both the ID lookup and the name-overwrite check in the database, so
        // the level is always added with a fresh ID.
        _levelData.databaseID = -1;
        SaveLevel();
    }
    
    public void LoadLevel(int id)
    {
        // Replaces the working copy with data built from the stored entry and rebuilds the grid.
        _levelData = new RunnerLevelData(levelsDB.GetlevelByID(id));
        RebuildLevel();
    }
    
    public void ToggleLevelBrowser()
    {
        
    }
    
    public RunnerLevelData[] GetLevelsFromDB()
    {
        return levelsDB.levels.ToArray();
    }

    /// <summary>
    /// Maps grid coordinates to isometric ones as (y - x, (x + y) / 2). For example, (0, -1) maps
    /// to (-1, -0.5).
    /// </summary>
    Vector2 CartesianToIso(Vector2 cartesan)
    {
        return new Vector2(cartesan.y - cartesan.x, (cartesan.x + cartesan.y) / 2);
    }
    
    /// <summary>
    /// Inverts CartesianToIso. With iso = (y - x, (x + y) / 2), c.y = (y - x + x + y) / 2 = y and
    /// c.x = -(y - x) + y = x.
    /// </summary>
    Vector2 IsoToCartesian(Vector2 iso)
    {
        Vector2 c = default(Vector2);
        c.y = (iso.x + 2 * iso.y) / 2;
        c.x = -iso.x + c.y;
 
        return c;
    }
    
    /// <summary>
    /// Copies only the top-left block that both sizes share. For example, shrinking a 5x3 array to
    /// 4x3 keeps rows 0 to 3 and drops row 4, and growing it leaves the new cells at default(T).
    /// </summary>
    public static T[,] ResizeArray<T>(T[,] original, int rows, int cols)
    {
        var newArray = new T[rows, cols];
        int minRows = Mathf.Min(rows, original.GetLength(0));
        int minCols = Mathf.Min(cols, original.GetLength(1));
        for (int i = 0; i < minRows; i++)
            for (int j = 0; j < minCols; j++)
                newArray[i, j] = original[i, j];
        return newArray;
    }

    /// <summary>
    /// Sorts by the tile's top point rather than its pivot. Only z changes; x and y stay where they
    /// were.
    /// </summary>
    void zSortTile(Tile tile)
    {
        var tempPos = tile.transform.position;
        tempPos.z = zSortWorldPoint(tile.GetTopPoint());

        tile.transform.position = tempPos;
    }
    void zSortTransform(Transform subject)
    {
        var tempPos = subject.transform.position;
        tempPos.z = zSortWorldPoint(tempPos);

        subject.position = tempPos;
    }
    /// <summary>
    /// Passes the point's world y, a window from 14 units below levelRoot up to levelRoot's own y,
    /// and the target range 0 to 1 to MathUtils.Map. The result is used as the z position.
    /// </summary>
    float zSortWorldPoint(Vector3 pointIn)
    {
        float maxTargetZ = 1;
        float minTargetZ = 0;
        float minY = levelRoot.position.y - 14f;
        float maxY = levelRoot.position.y;

        return MathUtils.Map(pointIn.y, minY, maxY, minTargetZ, maxTargetZ);
    }

}
