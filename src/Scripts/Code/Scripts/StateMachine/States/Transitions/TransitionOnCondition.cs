/*
 * Fires a state transition when GameUtils.areConditionsMet accepts the condition list, with
 * m_bAllConditions passed along to choose how the list combines.
 */
using System.Collections.Generic;
using UnityEngine;

public class TransitionOnCondition : StateTransition
{
    public bool m_bAllConditions = true;

    [SerializeReference]
    public List<Condition> m_aoConditions = new List<Condition>();

    public override bool update()
    {
        return GameUtils.areConditionsMet(m_aoConditions, m_bAllConditions);
    }
}
