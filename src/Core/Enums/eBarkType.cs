/// <summary>
/// Single bark type, ADVENTURER, which is 0 and the default.
/// </summary>
public enum eBarkType
{
    ADVENTURER
}
