/// <summary>
/// Eight node prize kinds in alphabetical order, valued zero through seven.
/// </summary>
public enum eNodePrize
{
    EarthglassPiecesChest,
    EquipmentCache,
    NewCrystalSkill,
    NewHeroSkill,
    ResourcesChest,
    UpgradeCrystalSkill,
    UpgradeHeroSkill,
    UpgradeHeroStat
}
