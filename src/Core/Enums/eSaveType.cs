/// <summary>
/// A single save kind, Progression, with the value zero.
/// </summary>
public enum eSaveType
{
    Progression
}
