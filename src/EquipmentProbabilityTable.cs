/*
 * Draws an equipment item in two steps: first it picks a rarity tier, then it asks that tier's
 * item interface for an item. Tier weights come from the interpolated table row, with m_f1 to m_f4
 * mapped to Common through Legendary. They are normalized, then adjusted for Rare, Epic and
 * Legendary by the game's equipment rarity values. The draw uses a luck value equal to the Luck100
 * modifier total plus any extra luck passed in. m_aoItemInterfaces is indexed by tier number, so
 * it must hold at least four entries in Common, Rare, Epic, Legendary order.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Clase para calcular el equipo otorgado a los personajes tras cada combate tomando en cuenta la luck
/// </summary>
public class EquipmentProbabilityTable : ProbabilityTable,ItemInterface
{
    
    /// <summary>
    /// Index 0 is Common, 1 Rare, 2 Epic and 3 Legendary, matching the tier numbers set in
    /// getEquipmentInterface.
    /// </summary>
    [SerializeField]
    public List<ItemInterfaceClass> m_aoItemInterfaces = new List<ItemInterfaceClass>();

    /// <summary>
    /// Devuelve un cálculo aleatorio de tier y luego a base de ello devuelve el equipo
    /// </summary>
    /// <param name="_fExtraLuck"></param>
    /// <returns></returns>
    public Item getItem(float _fExtraLuck = 0)
    {
        return getEquipment(_fExtraLuck);
    }
    /// <summary>
    /// Devuelve un cálculo aleatorio de tier y luego a base de ello devuelve el equipo
    /// </summary>
    /// <param name="_aoRepeated"></param>
    /// <param name="_fExtraLuck"></param>
    /// <returns></returns>
    public Item getItemWithoutRepeating(List<Item> _aoRepeated, float _fExtraLuck = 0)
    {
        return getEquipmentWithoutRepeating(_aoRepeated, _fExtraLuck);
    }
    
   

    public Item getEquipmentWithoutRepeating(List<Item> _aoRepeated, float _fExtraLuck = 0)
    {
        float extraLuck = SceneSingleton<GameCommon>.Instance.getTotalModifierValue(eModifierStat.Luck100) + _fExtraLuck;
        // The current run's progression is stored on the table before the tier draw; getEquipment
        // does the same.
        m_fRowProgression = GameCommon.CurrentRun.getProgression();
        ItemInterfaceClass equipment = getEquipmentInterface(extraLuck);
        // IndexOf recovers the tier number from the chosen entry; if one interface object appears
        // at several indices, the first index wins.
        int tier = m_aoItemInterfaces.IndexOf(equipment);

        Item item = equipment.getItemInterface().getItemWithoutRepeating(_aoRepeated);
        // Falls back to lower tiers when the chosen one has nothing new. For example, an empty
        // Epic (2) tries Rare (1) and then Common (0); if all are exhausted, the result is null.
        // Extra luck is not passed to these lower calls.
        while (item == null && tier > 0)
        {
            tier--;
            item = m_aoItemInterfaces[tier].getItemInterface().getItemWithoutRepeating(_aoRepeated);
        }

        return item;
    }

    private Item getEquipment(float _fExtraLuck = 0)
    {
        float extraLuck = SceneSingleton<GameCommon>.Instance.getTotalModifierValue(eModifierStat.Luck100) + _fExtraLuck;
        m_fRowProgression = GameCommon.CurrentRun.getProgression();
        // Unlike the non-repeating path, this one has no fallback if the chosen tier's interface
        // returns null.
        return getEquipmentInterface(extraLuck).getItemInterface().getItem();
    }

    private ItemInterfaceClass getEquipmentInterface(float _fLuck)
    {
        //interpolate the luck table for the given progression value
        TableRow luckRow = getInterpolatedRow();

        List<ProbabilityPair<eEquipmentTier>> eq_probabilities = new()
        {
            new (eEquipmentTier.Legendary, luckRow.m_f4),
            new (eEquipmentTier.Epic, luckRow.m_f3),
            new (eEquipmentTier.Rare, luckRow.m_f2),
            new (eEquipmentTier.Common, luckRow.m_f1),
        };

        // Normalizing first means the rarity modifiers act on weights that already sum to one.
        ProbabilityUtils.normalizeProbabilities(eq_probabilities);

        applyEquipmentRarityModifiers(eq_probabilities);

        eEquipmentTier selectedRarity = ProbabilityUtils.getRandomWithLuck(eq_probabilities, "NODE", "[EquipmentProbabilityTable] Select equipment rarity", _fLuck);

        // A rarity outside the four handled values leaves the tier at 0, so Common is used.
        int tier = 0;
        if (selectedRarity == eEquipmentTier.Common)
        {
            tier = 0;
        }
        else if (selectedRarity == eEquipmentTier.Rare)
        {
            tier = 1;
        }
        else if (selectedRarity == eEquipmentTier.Epic)
        {
            tier = 2;
        }
        else if (selectedRarity == eEquipmentTier.Legendary)
        {
            tier = 3;
        }

        return m_aoItemInterfaces[tier];
    }

    private void applyEquipmentRarityModifiers(List<ProbabilityPair<eEquipmentTier>> _aoPairs)
    {
        // Common is never adjusted here; only the three higher tiers can receive a rarity
        // modifier.
        foreach (eEquipmentTier eq_type in new eEquipmentTier[] { eEquipmentTier.Rare, eEquipmentTier.Epic, eEquipmentTier.Legendary })
        {
            float eq_value_modifier = SceneSingleton<GameCommon>.Instance.getTotalEquipmentRarityValue(eq_type);
            // A modifier of zero is skipped, leaving that tier's weight as it was after
            // normalization.
            if (eq_value_modifier != 0)
                ProbabilityUtils.applyLuckModifier(_aoPairs, eq_type, eq_value_modifier);
        }
    }
}
