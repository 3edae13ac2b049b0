/// <summary>
/// Seven tutorial event kinds, Continue zero through WoodButton six.
/// </summary>
public enum eTutorialEvent
{
    Continue,
    EntityTarget,
    Pathfinding,
    Position,
    Skill,
    SkillCustomPath,
    WoodButton
}
