/*
 * Met when the current act in progression save data equals m_iValue, which defaults to the enum
 * value 0.
 */
using UnityEngine;
using static SystemManager;

public class IsInStoryArc : Condition
{
    [SerializeField]
    private eActs m_iValue = 0;

    public override bool isMet(ICondition iC = null)
    {
        return DataManager.SaveDataProgression.m_eCurrentAct == m_iValue;
    }

    public override object Clone()
    {
        var oReturn = new IsInStoryArc();
        oReturn.m_iValue = m_iValue;
        return oReturn;
    }
}
