/*
 * Holds when getPathAPPoints, applied to the performer's current pathfinding path, returns no more
 * than the step target's getCost(); Clone builds a new condition around the same step target.
 */
using UnityEngine;
using static StateMachine;

public class IsPathValid : Condition
{
    [SerializeField]
    private StepTarget m_oStepTarget;

    public IsPathValid(StepTarget _oStepTarget)
    {
        m_oStepTarget = _oStepTarget;
    }

    public override bool isMet(ICondition iC = null)
    {
        EPathfinding oPathfinding = m_oStepTarget.m_oPerformer.m_oPathfinding;
        // Equality counts as met, so a path scoring exactly the cost passes.
        return m_oStepTarget.getPathAPPoints(oPathfinding.m_avPath) <= m_oStepTarget.getCost();
    }

    public override object Clone()
    {
        return new IsPathValid(m_oStepTarget);
    }
}
