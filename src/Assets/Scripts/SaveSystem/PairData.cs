/*
 * Pairs a serializable ID with an amount. The ID is fixed at construction, while Amount stays
 * writable through its setter.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class PairData
{
    [SerializeField] string m_iID;
    [SerializeField] int m_iAmount;

    public PairData(string _iID, int _iAmount) {
        m_iID = _iID;
        m_iAmount = _iAmount;
    }

    public string ID {
        get { return m_iID; }
    }

    public int Amount {
        get { return m_iAmount; }
        set { m_iAmount = value; }
    }
}
