/// <summary>
/// Attribute without members that can only be placed on fields.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Field)]
public class ConditionSearcherAttribute : System.Attribute
{
}
