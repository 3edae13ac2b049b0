/// <summary>
/// Four tiers in order, from Common at 0 to Legendary at 3.
/// </summary>
public enum eEquipmentTier
{
    Common,
    Rare,
    Epic,
    Legendary
}
