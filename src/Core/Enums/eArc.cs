/// <summary>
/// Enum with no declared members; only the default value 0 exists.
/// </summary>
public enum eArc
{

}
