/*
 * Serializable lookup table that maps a strength difference to push distance, throw distance,
 * throw height and damage. Each getter takes the row whose threshold is the largest one not above
 * the given difference. It returns 0 when no row qualifies.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class PushThrowTable
{
    [Serializable]
    public class Row
    {
        public float m_fStrengthDifference;
        public float m_fPushDistance;
        public float m_fThrowDistance;
        public float m_fThrowHeight;
        public float m_fDamage;
    }

    public List<Row> m_aoRows = new List<Row>();

    /// <summary>
    /// Rows need not be sorted, since a linear scan keeps the best threshold. Example: with
    /// thresholds 0, 5 and 10, input 7 picks 5 and input -1 picks none. When thresholds are equal,
    /// the first row is kept.
    /// </summary>
    private Row getRow(float _fStrengthDifference)
    {
        Row l_oBest = null;
        for (int i = 0; i < m_aoRows.Count; ++i)
        {
            if (m_aoRows[i].m_fStrengthDifference <= _fStrengthDifference && (l_oBest == null || m_aoRows[i].m_fStrengthDifference > l_oBest.m_fStrengthDifference))
            {
                l_oBest = m_aoRows[i];
            }
        }
        return l_oBest;
    }

    public float getPushDistance(float _fStrengthDifference) => getRow(_fStrengthDifference)?.m_fPushDistance ?? 0f;
    public float getThrowDistance(float _fStrengthDifference) => getRow(_fStrengthDifference)?.m_fThrowDistance ?? 0f;
    public float getThrowHeight(float _fStrengthDifference) => getRow(_fStrengthDifference)?.m_fThrowHeight ?? 0f;
    public float getDamageStrength(float _fStrengthDifference) => getRow(_fStrengthDifference)?.m_fDamage ?? 0f;
}
