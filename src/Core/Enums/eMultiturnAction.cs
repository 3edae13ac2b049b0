/// <summary>
/// Multiturn action outcomes: NONE is zero, CANCEL one, EXECUTE two.
/// </summary>
public enum eMultiturnAction
{
    NONE,
    CANCEL,
    EXECUTE
}
