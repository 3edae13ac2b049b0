/// <summary>
/// Log category bit flags that combine; NONE and None both equal zero.
/// </summary>
[System.Flags]
public enum eLogFlags
{
    NONE = 0,
    None = 0,
    SYSTEM = 1 << 0,
    MAP = 1 << 1,
    AI = 1 << 2,
    ANALYTICS = 1 << 3,
    RANDOM = 1 << 4,
    MAKI = 1 << 5,
    ALSAVIO = 1 << 6
}
