/*
 * Holds a skill list and visible-cell count passed to setup, then on play hands both to the
 * serialized grid component, so setup must run before play.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FillSkillGridEvent : TimedEvent
{

    [SerializeField]
    private SkillGridComponent m_oSkillGridComponent;

    private List<ILevelUpReward> m_aoSkills;
    private int m_iVisibleCellsCount;

    public void setup(List<ILevelUpReward> _aoSkills, int _iVisibleCellsCount)
    {
        m_aoSkills = _aoSkills;
        m_iVisibleCellsCount = _iVisibleCellsCount;
    }

    public override void play()
    {
        base.play();
        m_oSkillGridComponent.setup(m_aoSkills, m_iVisibleCellsCount);
    }
}
