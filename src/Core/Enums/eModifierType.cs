/// <summary>
/// Four modifier kinds, from Stat zero through SkillVariant three.
/// </summary>
public enum eModifierType
{
    Stat,
    Passive,
    AddSkill,
    SkillVariant
}
