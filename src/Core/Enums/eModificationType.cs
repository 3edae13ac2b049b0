/// <summary>
/// Two modification kinds: Generic is zero and Specific is one.
/// </summary>
public enum eModificationType
{
    Generic,
    Specific
}
