/*
 * Adapts a serialized table of enum values and target amounts to the ControlledRandom base. Each
 * value's weight is its amount times the correction the base passes in. Its expected count so far
 * is that amount times the share of all prizes already given.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class LootPair<T> {

    [SerializeField]
    private T m_eType;
    public T Type => m_eType;

    [SerializeField]
    private int m_iAmount;
    public int Amount => m_iAmount;


    public LootPair() {}

    public LootPair(T _eType, int _iDesiredAmount) {
        m_eType = _eType;
        m_iAmount = _iDesiredAmount;
    }
}

public class ControlledRandomLoot<T> : ControlledRandom<T> where T : Enum {

    [SerializeField]
    private LootPair<T>[] m_aoLootTable;

    #region ControlledRandom implementation

    protected override string getKey(T _oItem) {
        // Keys combine the enum type and value name, so equal names from different enum types stay
        // distinct.
        return $"{_oItem.GetType()}_{_oItem}";
    }

    protected override float getExpectedValue(T _oItem) {
        float l_fProgress = getProgress();
        float l_fAmount = getItemAmount(_oItem);
        // With 40 prizes in total, 10 already given and an amount of 8, the expected value is 10 /
        // 40 * 8 = 2.
        return l_fProgress * l_fAmount; // Más cerca del final, más valor esperado
    }

    protected override float calculateWeight(T _oItem, float _fCorrection) {
        float l_fAmount = getItemAmount(_oItem);
        return l_fAmount * _fCorrection;
    }

    public override T[] getItems() {
        List<T> l_aoItems = new List<T>();
        foreach (LootPair<T> l_oLootPair in m_aoLootTable) {
            l_aoItems.Add(l_oLootPair.Type);
        }
        return l_aoItems.ToArray();
    }
    #endregion

    public int getItemAmount(T _oItem) {
        string l_sKey = getKey(_oItem);
        foreach (LootPair<T> l_oLootPair in m_aoLootTable) {
            string l_sCurrentKey = getKey(l_oLootPair.Type);
            if (l_sKey == l_sCurrentKey) {
                return l_oLootPair.Amount;
            }
        }
        // Values missing from the table get amount 0, and therefore weight 0.
        return 0;
    }

    private int getTotalPrizes() {
        int l_iTotalPrizes = 0;
        for(int i = 0; i < m_aoLootTable.Length; i++) {
            l_iTotalPrizes += m_aoLootTable[i].Amount;
        }
        return l_iTotalPrizes;
    }


    protected float getProgress() {
        return getPrizesGiven() / (float)getTotalPrizes();
    }
}
