/// <summary>
/// Five skill rarities, rising from Common zero to Legendary four.
/// </summary>
public enum eSkillRarity
{
    Common,
    Rare,
    Epic,
    Heroic,
    Legendary
}
