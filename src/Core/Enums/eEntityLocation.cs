/// <summary>
/// Where an entity is located; None is 0 and Glider is 4.
/// </summary>
public enum eEntityLocation
{
    None,
    Ground,
    Underground,
    Air,
    Glider
}
