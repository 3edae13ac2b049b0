/*
 * A damage popup that gathers amounts per damage type before showing them. setDamage and addDamage
 * merge entries of equal type. showNumbers then builds the text and total through sumDamageValues
 * and plays the first NumberEvent whose range fits the total, using the critical variant when any
 * shown entry was critical.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.TextCore;
using UnityEngine.UI;

public class DamageNumbersUI : NumbersUI
{
    /// <summary>
    /// Total of the rounded shown amounts; sumDamageValues sets it and it is compared against each
    /// event's range.
    /// </summary>
    private int m_iDamageSum = 0;

    [Serializable]
    public class DamageTypesNumbers
    {
        public float m_fDamage;
        public eDamageType m_eDamageType;
        public bool m_bCritical;

        public DamageTypesNumbers(float _fDamage, eDamageType _eDamageType, bool _bCritical)
        {
            m_fDamage = _fDamage;
            m_eDamageType = _eDamageType;
            m_bCritical = _bCritical;
        }
    }

    [Serializable]
    public class NumberEvent
    {
        /// <summary>
        /// Damage range passed to Utils.hasBetween together with the total.
        /// </summary>
        public Vector2 m_vValue;
        public GameObject m_oEvent;
        public GameObject m_oCriticalEvent;
    }

    public NumberEvent[] m_aoEventsPerDamage = new NumberEvent[0];
    bool m_bCritical = false;

    public List<DamageTypesNumbers> m_aoDamagesTypes = new List<DamageTypesNumbers>();

    public override void showNumbers()
    {
        sumDamageValues();
        base.showNumbers();

        for (int i = 0; i < m_aoEventsPerDamage.Length; i++)
        {
            // Events are checked in array order, and only the first match plays.
            if (Utils.hasBetween(m_aoEventsPerDamage[i].m_vValue, m_iDamageSum))
            {
                if (m_bCritical)
                {
                    HOCUtils.playHOCEvents(m_aoEventsPerDamage[i].m_oCriticalEvent);
                }
                else
                {
                    HOCUtils.playHOCEvents(m_aoEventsPerDamage[i].m_oEvent);
                }

                break;
            }
        }
    }

    void sumDamageValues()
    {
        string sFinalDamage = "";
        int count = 0;
        for (int i = 0; i < m_aoDamagesTypes.Count; i++)
        {
            // Near-zero entries are left out of the text, the total and the critical flag.
            if (!Utils.approximately(m_aoDamagesTypes[i].m_fDamage, 0))
            {
                if (count != 0)
                {
                    sFinalDamage += " + ";
                }
                if (m_aoDamagesTypes[i].m_bCritical)
                {
                    m_bCritical = true;
                }

                // Each amount is rounded once for both the total and the text: entries of 10.4 and
                // 4.6 give "10 + 5" plus any type sprites, and a total of 15.
                m_iDamageSum += Mathf.RoundToInt(m_aoDamagesTypes[i].m_fDamage);

                sFinalDamage += Mathf.RoundToInt(m_aoDamagesTypes[i].m_fDamage).ToString();
                // Non-normal types add a sprite tag for each flag the type contains, with NORMAL
                // excluded.
                if (m_aoDamagesTypes[i].m_eDamageType != eDamageType.NORMAL)
                {
                    sFinalDamage += " ";
                    foreach (eDamageType enumValue in Enum.GetValues(typeof(eDamageType)))
                    {
                        if (enumValue != eDamageType.NORMAL && m_aoDamagesTypes[i].m_eDamageType.HasFlag(enumValue))
                        {
                            sFinalDamage += "<sprite name=" + enumValue.ToString().ToLower() + ">";
                        }
                    }
                }

                count++;
            }

        }
        if (count > 1)
        {
            sFinalDamage.Remove(sFinalDamage.Length - 3);
        }

        setNumbers(sFinalDamage);
    }

    public void setDamage(Damage _oD)
    {
        for (int i = 0; i < m_aoDamagesTypes.Count; i++)
        {
            // A matching type adds to the existing amount, and the critical flag stays as it was
            // for the first Damage of that type.
            if (m_aoDamagesTypes[i].m_eDamageType == _oD.m_eDamageType)
            {
                m_aoDamagesTypes[i].m_fDamage += _oD.getValue();
                return;
            }
        }

        m_aoDamagesTypes.Add(new DamageTypesNumbers(_oD.getValue(), _oD.m_eDamageType, _oD.m_bCritical));
    }

    public void addDamage(DamageTypesNumbers _oD)
    {
        // Near-zero amounts are ignored; otherwise merging works as in setDamage.
        if (Utils.approximately(_oD.m_fDamage, 0))
        {
            return;
        }
        for (int i = 0; i < m_aoDamagesTypes.Count; i++)
        {
            if (m_aoDamagesTypes[i].m_eDamageType == _oD.m_eDamageType)
            {
                m_aoDamagesTypes[i].m_fDamage += _oD.m_fDamage;
                return;
            }
        }

        m_aoDamagesTypes.Add(new DamageTypesNumbers(_oD.m_fDamage, _oD.m_eDamageType, _oD.m_bCritical));
    }
}
