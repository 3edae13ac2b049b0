/// <summary>
/// Interface that declares no members; implementing it adds only the type.
/// </summary>
public interface ITriggerOrZone
{
}
