/*
 * Asks GameCommon whether the configured act is unlocked; the clone copies only the act.
 */
using UnityEngine;

public class IsActUnlocked : Condition
{
    [SerializeField]
    private eActs m_eAct;

    public override bool isMet(ICondition iC = null)
    {
        return SceneSingleton<GameCommon>.Instance.isActUnlocked(m_eAct);
    }

    public override object Clone()
    {
        var oReturn = new IsActUnlocked();
        oReturn.m_eAct = m_eAct;
        return oReturn;
    }
}
