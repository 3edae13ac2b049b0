/// <summary>
/// Enum with the single value Default, which equals 0.
/// </summary>
public enum eAICalculationType
{
    Default
}
