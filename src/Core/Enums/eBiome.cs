/// <summary>
/// Biome kinds; None is 0 and the default, and Corruption is 7.
/// </summary>
public enum eBiome
{
    None,
    Moor,
    Forest,
    Mountain,
    Desert,
    Fields,
    Water,
    Corruption
}
