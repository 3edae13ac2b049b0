/*
 * Passes at random. Each check draws a value from RandomUtils and succeeds when that value is at
 * most m_fPercentage.
 */
using UnityEngine;

public class RandomCondition : Condition
{
    [SerializeField]
    private float m_fPercentage;

    public override bool isMet(ICondition iC = null)
    {
        return RandomUtils.value("NODE", "[RandomCondition] Check") <= m_fPercentage;
    }
    public override object Clone()
    {
        return new RandomCondition()
        {
            m_fPercentage = m_fPercentage,
        };
    }
}
