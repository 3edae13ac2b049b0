/*
 * Base for conditions that compare a number with a configured target. Subclasses supply
 * getRealValue, and isMet compares it with m_fValue by the chosen operator. The modulo case
 * instead tests whether the remainder after m_fDivisor equals m_fValue. An unlisted operator gives
 * false.
 */
using System;
using UnityEngine;

[Serializable]
public abstract class ValueComparison : Condition
{
    private enum eComparison
    {
        Greater,
        GreaterOrEqual,
        Lower,
        LowerOrEqual,
        Equal,
        EqualModuleOperator,
    }

    [SerializeField]
    private float m_fValue;
    [SerializeField]
    private float m_fDivisor;
    [SerializeField]
    private eComparison m_eType;

    public abstract float getRealValue();

    public float Value => m_fValue;

    public override bool isMet(ICondition iC = null)
    {
        float fRealValue = getRealValue();
        switch (m_eType)
        {
            case eComparison.Greater:
                return fRealValue > m_fValue;
            case eComparison.GreaterOrEqual:
                return fRealValue >= m_fValue;
            case eComparison.Lower:
                return fRealValue < m_fValue;
            case eComparison.LowerOrEqual:
                return fRealValue <= m_fValue;
            case eComparison.Equal:
                // Exact float equality, so computed values must match m_fValue exactly.
                return fRealValue == m_fValue;
            case eComparison.EqualModuleOperator:
                // Example: a real value of 7, a divisor of 3 and a value of 1 give 7 % 3 = 1,
                // which passes.
                return fRealValue % m_fDivisor == m_fValue;
            default:
                return false;
        }
    }
}
