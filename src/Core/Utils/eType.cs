/// <summary>
/// Lists two values, Normal and StopWhenPaused; no behavior is attached here.
/// </summary>
public enum eType
{
    Normal,
    StopWhenPaused,
}
