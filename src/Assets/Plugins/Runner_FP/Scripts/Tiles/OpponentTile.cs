/// <summary>
/// Tile subclass with no members of its own, so it behaves exactly like the base Tile.
/// </summary>
public class OpponentTile : Tile
{
}
