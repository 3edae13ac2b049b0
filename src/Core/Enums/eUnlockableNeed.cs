/// <summary>
/// A single unlock requirement, CRYSTAL_LEVEL, with the value zero.
/// </summary>
public enum eUnlockableNeed
{
    CRYSTAL_LEVEL
}
