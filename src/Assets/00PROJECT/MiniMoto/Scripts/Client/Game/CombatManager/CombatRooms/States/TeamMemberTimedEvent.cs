/*
 * Timed event that caches the nearest GameEntity up its hierarchy at initialization, for
 * subclasses to act on.
 */
using UnityEngine;

public class TeamMemberTimedEvent : TimedEvent
{
    protected GameEntity m_oMember;

    public override void initialize()
    {
        base.initialize();
        m_oMember = GetComponentInParent<GameEntity>();
    }
}
