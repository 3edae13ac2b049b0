/// <summary>
/// When played, sets the named Animator trigger on the owning member's visual, or resets it if the
/// reset flag is on.
/// </summary>
public class SetTriggerTeamMember : TeamMemberTimedEvent
{
    public string m_sTrigger;
    public bool m_bReset;

    public override void play()
    {
        base.play();
        if (m_bReset)
        {
            m_oMember.m_oVisual.m_oAnimator.ResetTrigger(m_sTrigger);
        }
        else
        {
            m_oMember.m_oVisual.m_oAnimator.SetTrigger(m_sTrigger);
        }
    }
}
