/*
 * TimedEvent that carries runtime-only skill, performer and owner references.
 */
using System;

public class SkillTimedEvent : TimedEvent
{
    [NonSerialized] public Skill m_oSkill;
    [NonSerialized] public GameEntity m_oPerformer;
    [NonSerialized] public GameEntity m_oOwner;
}
