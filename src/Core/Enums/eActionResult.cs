/// <summary>
/// Result of an action; NOT_CALCULATED is 0, so it is the default.
/// </summary>
public enum eActionResult
{
    NOT_CALCULATED,
    NONE,
    HIT,
    MISS,
    DODGE
}
