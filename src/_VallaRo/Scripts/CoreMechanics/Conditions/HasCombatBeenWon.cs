/*
 * Compares the victory flag in the combat manager's current combat data with m_bValue.
 */
using UnityEngine;
using static StateMachine;

public class HasCombatBeenWon : Condition
{
    [SerializeField]
    private bool m_bValue;
    public override bool isMet(ICondition iC = null)
    {
        // Setting m_bValue to false makes the condition match a combat that was lost.
        return m_bValue == StateMachineSingleton<CombatManager>.Instance.m_oCombatData.m_bVictoryOrDefeat;
    }

    public override object Clone()
    {
        var oReturn = new HasCombatBeenWon();
        oReturn.m_bValue = m_bValue;
        return oReturn;
    }
}
