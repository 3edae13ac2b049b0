/// <summary>
/// Map part bit flags 1, 2 and 4; all three together make 7.
/// </summary>
[System.Flags]
public enum eMapPart
{
    First = 1,
    Second = 2,
    Third = 4
}
