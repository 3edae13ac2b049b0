/// <summary>
/// Teams where FRIEND is another name for ALLY (2), so ELSE is 3.
/// </summary>
public enum eTeam
{
    PLAYER,
    OPPONENT,
    ALLY,
    FRIEND = ALLY,
    ELSE
}
