/// <summary>
/// Connection state, with Filled at 0 as the default and Unfilled at 1.
/// </summary>
public enum eCrystalConnectionState
{
    Filled,
    Unfilled
}
