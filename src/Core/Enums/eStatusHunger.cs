/// <summary>
/// Hunger states: OK is zero, HUNGRY one, STARVING two.
/// </summary>
public enum eStatusHunger
{
    OK,
    HUNGRY,
    STARVING
}
