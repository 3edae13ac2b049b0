/// <summary>
/// Ten zone types in alphabetical order, valued zero to nine.
/// </summary>
public enum eZoneType
{
    BlightedFlux,
    Hole,
    OilPuddle,
    Pond,
    Precipice,
    QuickSand,
    Sand,
    Spikes,
    Vegetation,
    WaterPuddle
}
