/*
 * Asks GameplayManager whether the run is completed, inverting the answer when m_bNegate is set.
 */
using UnityEngine;

public class HasRunBeenWonCondition : Condition
{
    [SerializeField]
    private bool m_bNegate;

    public override bool isMet(ICondition iC = null)
    {
        bool bReturn = SceneSingleton<GameplayManager>.Instance.isRunCompleted();
        // This expression is true exactly when the run-completed result differs from m_bNegate.
        return (!m_bNegate && bReturn) || (m_bNegate && !bReturn);
    }

    public override object Clone()
    {
        var oReturn = new HasRunBeenWonCondition();
        oReturn.m_bNegate = m_bNegate;
        return oReturn;
    }
}
