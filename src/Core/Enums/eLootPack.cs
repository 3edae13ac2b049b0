/// <summary>
/// Two loot-pack bit flags, Biome 1 and Combat 2, which combine.
/// </summary>
[System.Flags]
public enum eLootPack
{
    Biome = 1 << 0,
    Combat = 1 << 1
}
