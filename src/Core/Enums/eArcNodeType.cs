/// <summary>
/// Single-member enum; Fixed is 0 and therefore the default value.
/// </summary>
public enum eArcNodeType
{
    Fixed
}
