/// <summary>
/// Enum with one member, First, which equals 0.
/// </summary>
public enum eActs
{
    First
}
