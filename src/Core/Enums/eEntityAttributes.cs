/// <summary>
/// Nine independent bit flags, bits 0 to 8, combinable with |; no member is named for zero.
/// </summary>
[System.Flags]
public enum eEntityAttributes
{
    STATUSIMMUNE = 1 << 0,
    UNBLIGHTABLE = 1 << 1,
    UNHEALABLE = 1 << 2,
    UNMODIFIABLE = 1 << 3,
    UNMOVABLE = 1 << 4,
    UNPUSHABLE = 1 << 5,
    UNSTUMBLEABLE = 1 << 6,
    UNTHROWABLE = 1 << 7,
    UNTRAPPABLE = 1 << 8
}
