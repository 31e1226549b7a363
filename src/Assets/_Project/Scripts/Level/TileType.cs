/// <summary>
/// Level tile kinds. The explicit numbers keep each member's value fixed even if the entries are
/// reordered.
/// </summary>
public enum TileType
{
    Standard = 0,
    Spring = 1,
    Ring = 2,
    SpikeFloor = 3,
    Opponent = 4,
    EmptyGap = 5,
    FallingStar = 6,
    ChaosSpear = 7,
    StarBreakingUp = 8,
    HandBreakOut = 9,
    RingCapsule = 10,
    BreakDown = 11
}
