/*
 * Holds serializable AI calculation data: a condition, a list of skill entries and repeat limits,
 * with usage counters kept per turn. reset clears the calculation's own counter and then each
 * skill entry's counter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AICustomCalculation
{
    public List<AICustomCalculationSkill> m_aoSkillsToDo = new();
    [SerializeReference] public Condition m_oCondition;
    public int m_iTimesToRepeat = 1;
    public int m_iTimesUsedThisTurn = 0; //no usar en el editor

    public void reset()
    {
        m_iTimesUsedThisTurn = 0;

        for (var iSkill = 0; iSkill < m_aoSkillsToDo.Count; iSkill++)
        {
            m_aoSkillsToDo[iSkill].reset();
        }
    }
}

[Serializable]
public class AICustomCalculationSkill
{
    public Skill m_oSkill = new();
    public int m_iTimesToRepeat = -1;
    public int m_iTimesUsedThisTurn = 0; //no usar en el editor

    public void reset()
    {
        m_iTimesUsedThisTurn = 0;
    }
}
