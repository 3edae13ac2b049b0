/*
 * Checks that ending a combat on a node whose saved prize list holds an equipment cache puts an
 * item into the run's inventory. The set-up builds an item spawner holding only the sword and a
 * map with one combat node at index 0, which the run save marks as current. It also builds the
 * end-of-combat state with one timed event wrapper per prize stage, each pointing back at the
 * prize state. After ten frames the inventory must hold exactly the sword, and the prize root must
 * be shown.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static NodeScene;

public class SpecialLootTests : GameTest
{
    [Fact]
    public void theEndOfACombatGivesTheNodesEquipmentCacheToTheRunSave()
    {
        managers();
        hud();
        Weapon l_oSword = inactive<Weapon>();
        l_oSword.ID = "sword";
        l_oSword.m_iType = emItem.Weapon;
        Object.FindObjectOfType<ContentManager>().m_aoAllItems.Add(l_oSword);
        ItemSpawner l_oSpawner = new ItemSpawner();
        // The custom quantity is Vector2.one, so both of its components are 1. With weight 1 and a
        // single list, the sword is the only item the spawner can pick.
        l_oSpawner.m_aoItemLists.Add(new ProbabilityPair<ItemInterfaceClass>(new ItemInterfaceClass { m_oItemInterface = l_oSword, m_eLootQuantity = new ResourcesGroup { m_eLootQuantity = eLootQuantity.Custom, m_vResourcesCustom = Vector2.one } }, 1f));
        inactive<LootManager>().m_oSpecialLootEquipmentSpawner = new List<ItemSpawner> { l_oSpawner };

        // The combat node the party stands on, its prize as the map drew it
        MapNode l_oNode = inactive<MapNode>();
        l_oNode.m_iIndexInMap = 0;
        set(l_oNode, "m_eMapNodeType", eMapNodeType.Combat);
        set(inactive<MapManager>(), "m_aoNodes", new List<MapNode> { l_oNode });
        DataManager.SaveDataRun.m_iCurrentNodeIndex = 0;
        // Key 0 matches both the node's m_iIndexInMap and the run's current node index, which are
        // also set to 0 above.
        DataManager.SaveDataRun.m_dNodeToSpecialLoot[0] = new SaveDataRun.SpecialLootTypeList(new[] { eNodePrize.EquipmentCache });

        // The end-of-combat prize state and its timeline
        StateMachine l_oEnd = inactive<StateMachine>();
        EndCombatGiveSpecialLoot l_oPrize = child<EndCombatGiveSpecialLoot>(l_oEnd, "GiveSpecialLoot");
        l_oPrize.m_oPrizeRoot = child(l_oPrize, "Prize");
        // The stages are added in the order PrepareScreen, PrepareNextPrize, ShowNextPrize.
        foreach (GiveSpecialLootTimedEventWrapper.eGiveSpecialLootStages l_eStage in new[] { GiveSpecialLootTimedEventWrapper.eGiveSpecialLootStages.PrepareScreen, GiveSpecialLootTimedEventWrapper.eGiveSpecialLootStages.PrepareNextPrize, GiveSpecialLootTimedEventWrapper.eGiveSpecialLootStages.ShowNextPrize })
        {
            GiveSpecialLootTimedEventWrapper l_oStage = l_oPrize.gameObject.AddComponent<GiveSpecialLootTimedEventWrapper>();
            set(l_oStage, "m_eGiveSpecialLootStages", l_eStage);
            set(l_oStage, "m_oGivePrizeState", l_oPrize);
        }
        l_oEnd.gameObject.SetActive(true);
        // Ten frames give the stages time to run before the inventory is checked.
        EngineLoop.runFrames(10);
        Assert.Empty(EngineLoop.exceptions);
        Assert.Equal("sword", Assert.Single(DataManager.SaveDataRun.m_asInventory).ID);
        Assert.True(l_oPrize.m_oPrizeRoot.activeSelf);
    }
}
