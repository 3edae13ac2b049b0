/// <summary>
/// Five zone states, from Normal zero through Activated four.
/// </summary>
public enum eZoneState
{
    Normal,
    Ignited,
    Burning,
    Destroyed,
    Activated
}
