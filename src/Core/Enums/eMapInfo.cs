/// <summary>
/// Eight map info kinds in alphabetical order, valued zero to seven.
/// </summary>
public enum eMapInfo
{
    Campfire,
    Extra,
    HiddenNode,
    ItemHint,
    NodeInfo,
    Quest,
    Shortcut,
    TreasureMap
}
