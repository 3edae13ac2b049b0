/// <summary>
/// Facing enum with the single value Right, which equals 0.
/// </summary>
public enum eFacing
{
    Right
}
