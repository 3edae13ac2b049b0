/*
 * Plays a short visual reaction on an entity resolved from the performer string when the timed
 * event fires. FORWARD_TO is handled directly in play because it needs a second resolved entity as
 * target and uses m_fAmount. RECOIL and FORWARD go through doActionReaction, which takes its
 * direction from the performer's own facing point. A missing performer only logs a warning.
 */
using UnityEngine;
using Sirenix.OdinInspector;

public class PlayActionReaction : SkillTimedEvent
{
    /// <summary>
    /// NONE, and also FORWARD_TO when passed to doActionReaction, match no switch case, so nothing
    /// is animated.
    /// </summary>
    public eActionReaction m_eActionReaction = eActionReaction.NONE;
    public string m_sPerformer = StaticReferences.SELF;
    public string m_sTarget = StaticReferences.SELF;
    public float m_fAmount = 1f;

    public enum eActionReaction
    {
        NONE,
        RECOIL,
        FORWARD,
        FORWARD_TO
    }

    public override void play()
    {
        base.play();
        GameEntity oPerformer = GameUtils.parseEntity(m_sPerformer, m_oSkill, m_oPerformer, m_oOwner);
        if (oPerformer != null)
        {
            if (m_eActionReaction == eActionReaction.FORWARD_TO)
            {
                // The target is resolved only for FORWARD_TO. If it resolves to null, the reaction
                // is skipped without a warning.
                GameEntity oTarget = GameUtils.parseEntity(m_sTarget, m_oSkill, m_oPerformer, m_oOwner);
                if (oTarget != null)
                    oPerformer.m_oVisual.forwardAnimation(oTarget.getPosition() - oPerformer.getPosition(), m_fAmount, true);
            }
            else
            {
                doActionReaction(oPerformer, m_eActionReaction);
            }
        }
        else
            Deb.logWarning("ActionReaction in " + transform.name + " has no " + m_sPerformer + " available, ended before executing this?");
       
    }

    public void doActionReaction(GameEntity _oPerformer, eActionReaction _eActionReaction)
    {
        switch (_eActionReaction)
        {
            case eActionReaction.RECOIL:
                // The direction runs from the facing point to the performer, pointing away from
                // where it faces. FORWARD below uses the opposite vector and the visual's own
                // m_fForwardAmount.
                _oPerformer.m_oVisual.recoilAnimation(_oPerformer.getPosition() - _oPerformer.m_vFacingTo);
                break;
            case eActionReaction.FORWARD:
                _oPerformer.m_oVisual.forwardAnimation(_oPerformer.m_vFacingTo - _oPerformer.getPosition(), _oPerformer.m_oVisual.m_fForwardAmount, true);
                break;
        }

    }
}
