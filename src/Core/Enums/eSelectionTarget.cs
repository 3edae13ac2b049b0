/// <summary>
/// Seven selection targets, from NONE zero through WeaponRobe six.
/// </summary>
public enum eSelectionTarget
{
    NONE,
    Adventurer,
    AdventurerCrystal,
    Crystal,
    Equipment,
    EquipmentAdventurer,
    WeaponRobe
}
