/*
 * Describes a serializable loot pack: its kind, biome and item spawners, plus an optional
 * condition that gates whether the pack applies.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class LootPack
{
    public eLootPack m_eLootPack;
    public List<ItemSpawner> m_aoItemSpawners = new List<ItemSpawner>();
    public eBiome m_eBiome;

    [SerializeReference, ConditionSearcher]
    private Condition m_oCondition;

    public bool isConditionMet()
    {
        // A missing condition counts as met.
        return this.m_oCondition == null || this.m_oCondition.isMet();
    }
}
