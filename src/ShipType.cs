/// <summary>
/// The selectable ships. RankingManager stores scores under these member names, so renaming one
/// orphans its saved tables.
/// </summary>
public enum ShipType
{
    STANDARD,
    PIERCE,
    SPREAD
}
