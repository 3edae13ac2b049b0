/*
 * Returns m_bNegate directly, so this is met only when m_bNegate is set.
 */
using UnityEngine;

public class IsDemoCondition : Condition
{
    [SerializeField]
    private bool m_bNegate;
    public override bool isMet(ICondition iC = null)
    {
        return m_bNegate;
    }

    public override object Clone()
    {
        var oReturn = new IsDemoCondition();
        oReturn.m_bNegate = m_bNegate;
        return oReturn;
    }
}
