/*
 * Inverts the result of one nested condition and passes the same argument through to it.
 */
using UnityEngine;

public class NotCondition : Condition
{
    [SerializeReference]
    private Condition m_oCondition = null;

    public override bool isMet(ICondition iC = null)
    {
        return !m_oCondition.isMet(iC);
    }
    public override object Clone()
    {
        // The inner condition is cloned as well, so copies never share it.
        return new NotCondition()
        {
            m_oCondition = (m_oCondition == null) ? null : (Condition)m_oCondition.Clone(),
        };
    }
}
