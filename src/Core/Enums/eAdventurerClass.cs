/// <summary>
/// Flags enum whose two names, None and Null, both equal 0.
/// </summary>
[System.Flags]
public enum eAdventurerClass
{
    None = 0,
    Null = 0
}
