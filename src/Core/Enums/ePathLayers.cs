/// <summary>
/// Three path layers: Default zero, Teleport one, Zones two.
/// </summary>
public enum ePathLayers
{
    Default,
    Teleport,
    Zones
}
