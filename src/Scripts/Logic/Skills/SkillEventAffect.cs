/// <summary>
/// A SkillTimedEvent that adds no members of its own.
/// </summary>
public class SkillEventAffect : SkillTimedEvent
{
}
