/*
 * Serves inspector-set experience thresholds per level, plus the level and rune caps.
 */
using UnityEngine;
using System;


public class CrystalData : MonoBehaviour
{
    [SerializeField] private int[] m_aoExperienceNeeded;
    [SerializeField] private int m_iMaxLevel;
    [SerializeField] private int m_iMaxRuneLevel;

    public int getExperienceToLevel(int _iLevel)
    {
        // Out-of-range levels are clamped to 0..m_iMaxLevel, so the array needs m_iMaxLevel + 1
        // entries.
        int iCurrentLevel = Math.Clamp(_iLevel, 0, m_iMaxLevel);
        return m_aoExperienceNeeded[iCurrentLevel];
    }

    public int MaxLevel
    {
        get { return m_iMaxLevel - 1; }
    }

    public int MaxRuneLevel
    {
        get { return m_iMaxRuneLevel; }
    }
}
