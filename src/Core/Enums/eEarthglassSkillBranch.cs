/// <summary>
/// Skill branches; None comes last at 3, so the default value 0 is Assault.
/// </summary>
public enum eEarthglassSkillBranch
{
    Assault,
    Bastion,
    Harmony,
    None
}
