/// <summary>
/// Enum declared with no members, so it has only the default value 0.
/// </summary>
public enum CompendiumMarkerEnum
{
}
