/*
 * Starts a named animation on each entity resolved from the performer string and skips any entity
 * without a visual or animator. When a skill exists, each animated entity is added to its
 * m_aoAnimatedEntities list. A positive m_fDuration also calls playAnimationIdle with that
 * duration.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

public class PlayAnimation : SkillTimedEvent
{
    public string m_sAnimation;
    public string m_sPerformer = StaticReferences.SELF;
    /// <summary>
    /// Zero or negative means no playAnimationIdle call is made after the animation starts.
    /// </summary>
    public float m_fDuration = 0;

    public override void play()
    {
        base.play();
        List<GameEntity> aoPerformer = GameUtils.parseEntities(m_sPerformer, m_oSkill, m_oPerformer, m_oOwner);
        if (!Utils.isNullOrEmpty(aoPerformer))
        {
            for (int i = 0; i < aoPerformer.Count; i++)
            {
                // The null-conditional covers a missing visual as well as a missing animator. Both
                // cases only warn and continue with the next entity.
                if (aoPerformer[i].m_oVisual?.m_oAnimator == null)
                {
                    Deb.logWarning("Object " + aoPerformer[i] + " should play animation " + m_sAnimation + " but it doesn't have animator!");
                    continue;
                }
                if (m_oSkill != null)
                    m_oSkill.m_aoAnimatedEntities.Add(aoPerformer[i]);
                aoPerformer[i].m_oVisual.playAnimation(m_sAnimation, false);
                if (m_fDuration > 0)
                {
                    aoPerformer[i].m_oVisual.playAnimationIdle(m_fDuration);
                }
            }
        }
        else
            Deb.logWarning("PlayAnimation in " + transform.name + " has no " + m_sPerformer + " available, ended before executing this?");
        
    }
}
