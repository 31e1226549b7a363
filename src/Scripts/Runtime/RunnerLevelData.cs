/*
 * Holds one runner level's settings plus its tile and projectile grids, which are stored as
 * row-major flat int arrays so they can be serialized. TileData and ProjectileData build a fresh
 * numRows by numLanes array on every get. Setting TileData also rewrites numRows and numLanes from
 * the shape of the new array. The copy constructor and SetLevelData go through these setters, and
 * the per-cell setters write into the flat arrays using the same indexing.
 */
using UnityEngine;

[System.Serializable]
public class RunnerLevelData
{

    public string name = "";
    public int databaseID = -1;

    public int numLanes = 3;
    public int numRows = 3;

    public float speed;
    public int ringsToWin;

    public Color tileColor1 = new Color(0.6705883f, 0.5254902f, 0.2352941f);
    public Color tileColor2 = new Color(0.4156863f, 0.3098039f, 0.09411766f);

    /// <summary>
    /// The default length of 9 matches the 3x3 default shape; the length must equal
    /// numRows*numLanes, or To2DArray reads out of range.
    /// </summary>
    [SerializeField] private int[] _oneDtemplate = new int[9] { 2, 2, 2, 0, 0, 0, 2, 2, 2 };
    [SerializeField] private int[] _oneDprojectiles = new int[9];
    /// <summary>
    /// Each get returns a new array, so editing the result does not change the stored data.
    /// </summary>
    public int[,] TileData { get { return To2DArray(_oneDtemplate); } private set { numRows = value.GetLength(0); numLanes = value.GetLength(1); _oneDtemplate = To1DArray(value); } }
    /// <summary>
    /// This setter leaves numRows and numLanes unchanged, so the grid is read back with the shape
    /// last set through TileData.
    /// </summary>
    public int[,] ProjectileData { get { return To2DArray(_oneDprojectiles); } private set { _oneDprojectiles = To1DArray(value); } }

    public Material backgroundMaterial1;
    public Material backgroundMaterial2;

    public RunnerLevelData() { }

    public RunnerLevelData(RunnerLevelData originalLevel)
    {
        name = originalLevel.name;
        databaseID = originalLevel.databaseID;

        numLanes = originalLevel.numLanes;
        numRows = originalLevel.numRows;

        speed = originalLevel.speed;
        ringsToWin = originalLevel.ringsToWin;

        // Goes through the properties, so the grids become new arrays rather than being shared
        // with originalLevel; the materials remain shared references.
        TileData = originalLevel.TileData;
        ProjectileData = originalLevel.ProjectileData;

        tileColor1 = originalLevel.tileColor1;
        tileColor2 = originalLevel.tileColor2;

        backgroundMaterial1 = originalLevel.backgroundMaterial1;
        backgroundMaterial2 = originalLevel.backgroundMaterial2;
    }

    public void SetLevelData(int[,] tileDataIn, int[,] projectileDataIn)
    {
        // TileData is set first, so that later reads of ProjectileData use the new shape.
        TileData = tileDataIn;
        ProjectileData = projectileDataIn;
    }

    public void SetTileValueAtIndex(int row, int lane, int val)
    {
        // Row-major index: with 3 lanes, row 2 lane 1 maps to 1 + 3*2 = 7.
        _oneDtemplate[lane + numLanes * (row)] = val;
    }

    public void SetProjectileValueAtIndex(int row, int lane, int val)
    {
        _oneDprojectiles[lane + numLanes * (row)] = val;
    }

    int[,] To2DArray(int[] oneDarray)
    {
        int[,] temp = new int[numRows, numLanes];
        for (int i = 0; i < numRows; i++)
        {
            for (int j = 0; j < numLanes; j++)
            {
                temp[i, j] = oneDarray[j + numLanes * (i)];
            }
        }
        return temp;
    }

    int[] To1DArray(int[,] twoDarray)
    {
        int x = twoDarray.GetLength(0);
        int y = twoDarray.GetLength(1);

        int[] temp = new int[x * y];

        for (int i = 0; i < x; i++)
        {
            for (int j = 0; j < y; j++)
            {
                // Uses the incoming array's own width y instead of numLanes, so it matches the
                // dimensions the TileData setter stores.
                temp[j + y * (i)] = twoDarray[i, j];
            }
        }

        return temp;
    }
}
