/*
 * Serializable pair of a node prize type and an amount, exposed read-only through properties.
 */
using System;
using UnityEngine;

[System.Serializable]
public class SpecialLootPair
{
    [SerializeField]
    private eNodePrize m_eType;

    [SerializeField]
    private int m_iAmount;

    /// <summary>
    /// Leaves the type at its enum default and the amount at 0.
    /// </summary>
    public SpecialLootPair() { }

    public SpecialLootPair(eNodePrize _eType, int _iDesiredAmount)
    {
        this.m_eType = _eType;
        this.m_iAmount = _iDesiredAmount;
    }

    public eNodePrize Type
    {
        get { return this.m_eType; }
    }
    public int Amount
    {
        get { return this.m_iAmount; }
    }
}
