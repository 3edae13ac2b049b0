/// <summary>
/// Source bit flags FIRE 1 and WOOD 2, which combine.
/// </summary>
[System.Flags]
public enum eSource
{
    FIRE = 1 << 0,
    WOOD = 1 << 1
}
