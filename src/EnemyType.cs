/// <summary>
/// Enemy kinds. Enemy gives stats to Basic, Fast, Tank, Split and SplitChild; any other member
/// falls back to the Basic stats there.
/// </summary>
public enum EnemyType
{
    Basic,
    Fast,
    Tank,
    Split,
    SplitChild,
    ELITE_SPEED_CROSS,
    ELITE_FORTRESS
}
