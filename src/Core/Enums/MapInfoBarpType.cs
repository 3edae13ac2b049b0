/// <summary>
/// Two-valued enum: First is 0 and Second is 1.
/// </summary>
public enum MapInfoBarpType
{
    First,
    Second
}
