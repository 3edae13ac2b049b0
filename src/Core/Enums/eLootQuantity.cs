/// <summary>
/// Eight loot quantity choices, VeryLow zero through Custom seven.
/// </summary>
public enum eLootQuantity
{
    VeryLow,
    Low,
    Mid,
    High,
    VeryHigh,
    Infinite,
    Probability,
    Custom
}
