/*
 * Transition that fires once the linked animation's duration, read at activation, has elapsed in
 * frame time; e.g. 0.5 s passes after roughly 30 frames at 60 fps.
 */
using UnityEngine;

public class TransitionOnTeamMemberAnimationFinished : StateTransition
{
    public PlayAnimationTeamMember m_oPlayAnimation;

    private float m_fTime;
    private float m_fTimeLeft;

    public override void activate()
    {
        m_fTime = m_oPlayAnimation.getDuration();
        m_fTimeLeft = m_fTime;
    }

    public override bool update()
    {
        m_fTimeLeft -= Time.deltaTime;

        return m_fTimeLeft <= 0;
    }
}
