/// <summary>
/// Constant reference keys "self", "owner" and "t1", shared as strings.
/// </summary>
public static class StaticReferences
{
    public const string SELF = "self";
    public const string OWNER = "owner";
    public const string T1 = "t1";
}
