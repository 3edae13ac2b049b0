/*
 * Finds the first ally marked as a crystal in the current combat and compares its alive state with
 * m_bValue.
 */
using UnityEngine;
using static StateMachine;

public class IsCrystalAliveCondition : Condition
{
    [SerializeField]
    private bool m_bValue;

    public override bool isMet(ICondition iC = null)
    {
        var aoAllies = StateMachineSingleton<CombatManager>.Instance.getAllAllies().ToArray();
        for (var i = 0; i < aoAllies.Length; i++)
        {
            if (aoAllies[i].isCrystal())
            {
                return m_bValue == aoAllies[i].m_oCombat.isAlive();
            }
        }
        // With no crystal among the allies the result is false, whatever m_bValue is set to.
        return false;
    }

    public override object Clone()
    {
        var oReturn = new IsCrystalAliveCondition();
        oReturn.m_bValue = m_bValue;
        return oReturn;
    }
}
