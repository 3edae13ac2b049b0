/// <summary>
/// Visual states: Normal is zero, Hidden one, XRAY two.
/// </summary>
public enum eVisualState
{
    Normal,
    Hidden,
    XRAY
}
