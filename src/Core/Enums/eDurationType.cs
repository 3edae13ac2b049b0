/// <summary>
/// Seven duration kinds; Permanent is 0 and the default.
/// </summary>
public enum eDurationType
{
    Permanent,
    Turns,
    NodeAndTurns,
    DaysStart,
    DaysEnd,
    SkillUses,
    Uses
}
