/*
 * Tile whose Init marks it as not floor.
 */
using UnityEngine;

public class GapTile : Tile
{
    public override void Init(Color color, int levelRow = -1)
    {
        base.Init(color, levelRow);
        floor = false;
    }
}
