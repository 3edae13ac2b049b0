/*
 * Steps through the current map node's special prizes after combat, one prize per pass.
 * prepareScreen collects the prize types and rewinds to the first. Each pass then expects this
 * order: prepareNextNodePrize picks the prize at the index and grants its loot, showNextReward
 * fills in the icon, name and description, showLootTypeScreen optionally switches to that prize's
 * screen, and hideCurrentLoot hides the panel and advances. The m_bHasCurrentPrize flag makes the
 * show methods do nothing once the prizes run out.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EndCombatGiveSpecialLoot : SequencedState
{
    [Serializable]
    public class PrizeLoot
    {
        public eNodePrize m_ePrize;
        public List<ItemSpawner> m_aoSpawners = new List<ItemSpawner>();
        public State m_oScreen;
    }

    public GameObject m_oPrizeRoot;
    public Image m_oPrizeIcon;
    public TMP_Text m_oPrizeName;
    public TMP_Text m_oPrizeDescription;
    public List<PrizeLoot> m_aoPrizeLoots = new List<PrizeLoot>();

    private List<eNodePrize> m_aePrizes = new List<eNodePrize>();
    private int m_iCurrentIndex;
    private bool m_bHasCurrentPrize;
    private eNodePrize m_eCurrentPrize;

    public void prepareScreen()
    {
        m_aePrizes.Clear();
        MapNode l_oNode = StateMachineSingleton<MapManager>.Instance.CurrentNode;
        // With no current node, or no special loot for its type, the prize list stays empty.
        if (l_oNode != null && SceneSingleton<LootManager>.Instance.hasSpecialLoot(l_oNode.MapNodeType))
        {
            m_aePrizes.AddRange(SceneSingleton<LootManager>.Instance.getNodePrizeType(l_oNode));
        }
        resetCurrentIndex();
        m_oPrizeRoot?.SetActive(false);
    }

    public void prepareNextNodePrize()
    {
        // The flag is false once the index passes the end, e.g. at index 2 when there are two
        // prizes.
        m_bHasCurrentPrize = m_iCurrentIndex < m_aePrizes.Count;
        if (!m_bHasCurrentPrize)
        {
            return;
        }
        m_eCurrentPrize = m_aePrizes[m_iCurrentIndex];
        PrizeLoot l_oPrize = getCurrentPrizeLoot();
        // The spawners come from the matching PrizeLoot entry when it has any. Otherwise an
        // EquipmentCache prize uses the LootManager's special equipment spawners, and any other
        // prize grants nothing.
        List<ItemSpawner> l_aoSpawners = l_oPrize != null && l_oPrize.m_aoSpawners.Count > 0 ? l_oPrize.m_aoSpawners
            : m_eCurrentPrize == eNodePrize.EquipmentCache ? SceneSingleton<LootManager>.Instance.m_oSpecialLootEquipmentSpawner : null;
        if (l_aoSpawners != null)
        {
            // The loot is granted here, when the prize is prepared, before it is shown.
            SceneSingleton<LootManager>.Instance.getLoot(l_aoSpawners).obtain();
        }
    }

    public void showNextReward()
    {
        if (!m_bHasCurrentPrize)
        {
            return;
        }
        m_oPrizeRoot?.SetActive(true);
        if (m_oPrizeIcon != null)
        {
            m_oPrizeIcon.sprite = SceneSingleton<LootManager>.Instance.getNodePrizeIcon(m_eCurrentPrize, eSize.Big);
        }
        if (m_oPrizeName != null)
        {
            m_oPrizeName.text = Utils.getTranslation(LootManager.getNodePrizeNameKey(m_eCurrentPrize));
        }
        if (m_oPrizeDescription != null)
        {
            m_oPrizeDescription.text = Utils.getTranslation(LootManager.getNodePrizeDescriptionKey(m_eCurrentPrize));
        }
    }

    public void showLootTypeScreen()
    {
        if (!m_bHasCurrentPrize)
        {
            return;
        }
        PrizeLoot l_oPrize = getCurrentPrizeLoot();
        if (l_oPrize != null && l_oPrize.m_oScreen != null)
        {
            l_oPrize.m_oScreen.changeToMe();
        }
    }

    private PrizeLoot getCurrentPrizeLoot()
    {
        // Returns the first entry for the current prize type, or null if none is configured.
        return m_aoPrizeLoots.Find(p => p.m_ePrize == m_eCurrentPrize);
    }

    public void hideCurrentLoot()
    {
        m_oPrizeRoot?.SetActive(false);
        // The index advances only while a prize is current, so a repeated hide does not skip a
        // prize.
        if (m_bHasCurrentPrize)
        {
            ++m_iCurrentIndex;
            m_bHasCurrentPrize = false;
        }
    }

    public void resetCurrentIndex()
    {
        m_iCurrentIndex = 0;
        m_bHasCurrentPrize = false;
    }
}
