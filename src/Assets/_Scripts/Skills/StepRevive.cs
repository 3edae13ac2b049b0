/*
 * Revives each entity parsed from m_sTargets in checkStrings once the optional timeline finishes.
 * Each one is healed by either a fraction or a flat amount, and its action points are drained
 * unless m_bKeepEntityAPs is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class StepRevive : Step
{
    public string m_sTargets = "spawner";
    List<GameEntity> m_aoTargets;

    public bool m_bUsePercentage = true;
    public float m_fHealthReceivedPercentage = .5f;
    public float m_fHealthReceived = 1;

    public bool m_bKeepEntityAPs;

    public override void checkStrings()
    {
        base.checkStrings();
        m_aoTargets = GameUtils.parseEntities(m_sTargets, m_oSkill,m_oHolder, m_oOwner);
    }

    public override void update()
    {
        if (m_oTimeline == null)
        {
            doStep();
            m_bFinished = true;
            return;
        }

        m_oTimeline.update();

        if (m_oTimeline.m_iTimedEventsLeft <= 0)
        {
            if (m_oTimeline.GetComponent<PlayStep>() == null)
            {
                doStep();
            }
            m_bFinished = true;
        }
    }

    public override void doStep()
    {
        for (int i = 0; i < m_aoTargets.Count; i++)
        {
            // With the percentage flag on, m_fHealthReceivedPercentage (0.5 by default) is passed;
            // otherwise the flat m_fHealthReceived is passed.
            m_aoTargets[i].m_oCombat.revive(m_bUsePercentage, m_bUsePercentage ? m_fHealthReceivedPercentage : m_fHealthReceived);

            if (!m_bKeepEntityAPs)
                m_aoTargets[i].m_oCombat.consumeAllAPs();
        }
    }

}
