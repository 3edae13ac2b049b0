/*
 * Moves an entity's visual along a curve toward a target, or returns it to place. It keeps the
 * skill's m_aoMovedEntityVisuals list in step with which visuals are displaced. The move vector is
 * the target's position minus the performer's, and it is passed to startEvent with the curve,
 * duration and m_fAmount.
 */
using UnityEngine;
using Sirenix.OdinInspector;

public class PlayMoveVisualTo : SkillTimedEvent
{
    public string m_sPerformer = StaticReferences.SELF;
    public float m_fCurrentDuration = 1f;
    public AnimationCurve m_oCurrentCurve; //wow this actually changes the actor move curve
    public string m_sTarget = StaticReferences.SELF;
    public float m_fAmount = 1f;
    public bool m_bReturnAnimation = false;

    public override void play()
    {
        base.play();
        GameEntity oGObj = GameUtils.parseEntity(m_sPerformer, m_oSkill, m_oPerformer, m_oOwner);
        if (oGObj != null)
        {
            if (m_bReturnAnimation)
            {
                oGObj.m_oVisual.returnAnimation(m_fCurrentDuration);
                // Removal here pairs with addIfNotContains below, so an entity appears at most
                // once in the list per outward move.
                m_oSkill.m_aoMovedEntityVisuals.remove(oGObj);
            }
            else
            {
                GameEntity oTarget = GameUtils.parseEntity(m_sTarget, m_oSkill, m_oPerformer, m_oOwner);
                if (oTarget != null)
                {
                    oGObj.m_oVisual.startEvent(m_oCurrentCurve, m_fCurrentDuration, m_fAmount, oTarget.getPosition() - oGObj.getPosition());
                    m_oSkill.m_aoMovedEntityVisuals.addIfNotContains(oGObj);
                }
            }
        }
    }
}
