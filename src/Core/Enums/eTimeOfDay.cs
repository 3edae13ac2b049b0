/// <summary>
/// Time-of-day bit flags; All is 15, every other flag combined.
/// </summary>
[System.Flags]
public enum eTimeOfDay
{
    None = 0,
    Morning = 1,
    Noon = 2,
    Evening = 4,
    Night = 8,
    All = 15
}
