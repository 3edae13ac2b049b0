/// <summary>
/// Nine game locations, valued from zero (Loading) to eight (Inventory).
/// </summary>
public enum eGameLocation
{
    Loading,
    MainMenu,
    XanderTower,
    Map,
    Node,
    Combat,
    Store,
    Campfire,
    Inventory
}
