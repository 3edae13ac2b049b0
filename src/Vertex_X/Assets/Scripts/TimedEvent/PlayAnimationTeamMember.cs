/*
 * Plays a named animation state on a team member's visual; getDuration reads that state's length
 * from the same animator.
 */
using System;
using UnityEngine;

public class PlayAnimationTeamMember : TeamMemberTimedEvent
{
    public String m_sAnimationState;

    public override void play()
    {
        base.play();
        m_oMember.m_oVisual.playAnimation(m_sAnimationState);
    }

    public float getDuration() {
        return Utils.getStateDuration(m_oMember.m_oVisual.m_oAnimator, m_sAnimationState);
    }
}
