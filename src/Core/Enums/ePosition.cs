/// <summary>
/// Two positioning modes: FixedColumn is zero and FixedRange is one.
/// </summary>
public enum ePosition
{
    FixedColumn,
    FixedRange
}
