/*
 * Holds one hit's damage and computes its final amount. The constructors chain from copy to
 * five-argument to two-argument, each filling more fields. getValue and getValueAsInt apply the
 * multiplier, vital link, armor and the optional not-deadly cap in the same order.
 */
using System;
using UnityEngine;

[Serializable]
public class Damage
{
    /// <summary>
    /// The chained constructors set value, type, accuracies and the not-deadly pair; this body then
    /// copies multiplier, crit extras, vital link and armor.
    /// </summary>
    public Damage(Damage _oDamage) : this(_oDamage.m_fValue, _oDamage.m_eDamageType, _oDamage.m_fAccuracy, _oDamage.m_fAccuracyForCritic, _oDamage.m_bNotDeadly)
    {
        this.m_fValueMultiplier = _oDamage.m_fValueMultiplier;
        this.m_fExtraCritDamage = _oDamage.m_fExtraCritDamage;
        this.m_fExtraCritChance = _oDamage.m_fExtraCritChance;
        this.m_fVitalLink = _oDamage.m_fVitalLink;
        this.m_fArmor = _oDamage.m_fArmor;
    }

    public Damage(float _fValue, eDamageType _eDamageType, float _fAccuracy, float _fAccuracyForCritic, (bool, float) bNotDeadly) : this(_fValue, _eDamageType)
    {
        this.m_fAccuracy = _fAccuracy;
        this.m_fAccuracyForCritic = _fAccuracyForCritic;
        this.m_bNotDeadly = bNotDeadly;
    }

    public float m_fValue;
    public float m_fValueMultiplier = 1;
    public float m_fAccuracy = 1;
    public float m_fAccuracyForCritic = 1;
    public eDamageType m_eDamageType;
    public float m_fExtraCritDamage;
    public float m_fExtraCritChance;
    public float m_fVitalLink = 1f;
    public float m_fArmor;
    public bool m_bCritical;
    private (bool, float) m_bNotDeadly = (false, 0);

    public Damage(float _fValue, eDamageType _eDamageType)
    {
        m_fValue = _fValue;
        m_eDamageType = _eDamageType;
    }

    /// <summary>
    /// Adds to the multiplier and clamps it at 0, e.g. 1 + (−1.5) = −0.5 becomes 0.
    /// </summary>
    public void addMultiplier(float _fValue)
    {
        m_fValueMultiplier += _fValue;

        if (m_fValueMultiplier < 0)
        {
            m_fValueMultiplier = 0;
        }
    }

    public void addValue(float _fValue)
    {
        m_fValue += _fValue;
    }

    /// <summary>
    /// Replaces, rather than adds to, the armor that getValue subtracts.
    /// </summary>
    public void reduceDamageFromArmor(float _fValue)
    {
        m_fArmor = _fValue;
    }

    /// <summary>
    /// Computes value × multiplier × vital link − armor, rounds with Utils.customRound and clamps
    /// at 0, e.g. 10 × 1.5 × 1 − 3 = 12 before rounding. When the not-deadly flag is set, the
    /// result is capped at Item2 − 1, rounded and kept at 0 or above.
    /// </summary>
    public float getValue()
    {
        float fFinalValue = Mathf.Max(Utils.customRound(m_fValue * m_fValueMultiplier * m_fVitalLink - m_fArmor, 0.495f), 0);
        if (m_bNotDeadly.Item1)
        {
            fFinalValue = Mathf.Min(fFinalValue, Mathf.Max(0, Utils.customRound(m_bNotDeadly.Item2 - 1, 0.495f)));
        }
        return fFinalValue;
    }
    /// <summary>
    /// Follows the same steps as getValue, with an extra integer rounding of the clamped result.
    /// </summary>
    public int getValueAsInt()
    {
        int iFinalValue = Utils.customRoundInt(Mathf.Max(Utils.customRound(m_fValue * m_fValueMultiplier * m_fVitalLink - m_fArmor, 0.495f), 0), 0.495f);
        if (m_bNotDeadly.Item1)
        {
            iFinalValue = Mathf.Min(iFinalValue, Utils.customRoundInt(Mathf.Max(0, m_bNotDeadly.Item2 - 1), 0.495f));
        }
        return iFinalValue;
    }

    public bool armorPopupCanBeShown()
    {
        return m_fArmor > 0 && m_fVitalLink == 1;
    }
}
