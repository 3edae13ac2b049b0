/*
 * Tests CinematicLoot, the loot act of a node dialogue. Guaranteed spawners pay gold into the run
 * save's m_iGold and items into its inventory within two frames. With m_bFollowUpWithPlayerChoice
 * set, choice cards appear in the dialogue pop-ups container and are clicked through
 * CursorManager. lootDialogue builds the asleep managers, the LootManager's gold item, and a
 * DialogueManager whose template fields hold test cards. Further cases cover a card template that
 * appears at once and a spawner whose most likely pool is empty.
 */
using TMPro;
using UnityEngine;
using Xunit;
using static NodeScene;

public class LootTests : GameTest
{
    private static Item item(string _sID, emItem _eType)
    {
        Item l_oItem = inactive<Item>();
        l_oItem.ID = _sID;
        l_oItem.m_iType = _eType;
        return l_oItem;
    }

    private static ItemSpawner spawner(Item _oItem, int _iQuantity = 1)
    {
        // The Custom quantity range has both ends at _iQuantity, so spawner(gold, 15) pays the 15
        // gold the first test expects.
        ItemSpawner l_oSpawner = new ItemSpawner();
        ResourcesGroup l_oQuantity = new ResourcesGroup { m_eLootQuantity = eLootQuantity.Custom, m_vResourcesCustom = new Vector2(_iQuantity, _iQuantity) };
        l_oSpawner.m_aoItemLists.Add(new ProbabilityPair<ItemInterfaceClass>(new ItemInterfaceClass { m_oItemInterface = _oItem, m_eLootQuantity = l_oQuantity }, 1f));
        return l_oSpawner;
    }

    // A loot card prefab: the visual, and a button on it for the cards to pick from
    private static LootVisual card(string _sName)
    {
        // fill gives the LootVisual's empty serialized references their children. The Pick button
        // is a child CursorTarget, which the tests later find with GetComponentInChildren.
        LootVisual l_oCard = fill(inactive<LootVisual>());
        l_oCard.name = _sName;
        l_oCard.gameObject.AddComponent<RectTransform>().sizeDelta = new Vector2(2f, 2f);
        button(l_oCard, "Pick");
        return l_oCard;
    }

    // The node's managers and HUD, the loot manager with its gold, and the dialogue manager with its canvas, pop-ups
    // container and templates (loot row, the given item card, pick button, loot pop)
    private static DialogueManager lootDialogue(LootVisual _oItemCard)
    {
        managers();
        hud();
        fill(inactive<SoundManager>()).m_oLootWindowAppearSound = ScriptableObject.CreateInstance<SoundUnit>();
        // The gold item lives on LootManager, where the tests read it back to build gold spawners.
        inactive<LootManager>().m_oGoldItem = item("gold", emItem.Gold);
        // This DialogueManager is the inactive one from managers(). fill creates its empty
        // references, and the set calls below overwrite the references this flow reads with chosen
        // objects.
        DialogueManager l_oDialogue = fill(SceneSingleton<DialogueManager>.Instance);
        set(l_oDialogue, "m_oDialogueCanvas", l_oDialogue.gameObject.AddComponent<Canvas>());
        l_oDialogue.m_oDialoguePopupsContainer = new GameObject("DialoguePopups").transform;
        RectTransform l_oRow = inactive<RectTransform>();
        l_oRow.sizeDelta = new Vector2(10f, 2f);
        set(l_oDialogue, "m_oSpecialRowTemplate", l_oRow.gameObject);
        set(l_oDialogue, "m_oItemTemplate", _oItemCard.gameObject);
        set(l_oDialogue, "m_oCinematicPickButtonPrefab", card("pick").gameObject);
        set(l_oDialogue, "m_oCinematicLootPopPrefab", fill(inactive<LootPopVisual>()).gameObject);
        return l_oDialogue;
    }

    [Fact]
    public void aLootActGivesItsGuaranteedLootAndTheClickedChoiceToTheRunSave()
    {
        DialogueManager l_oDialogue = lootDialogue(card("item"));
        set(l_oDialogue, "m_oElixirAndAStonesItemTemplate", card("elixir").gameObject);
        LootManager l_oLoot = SceneSingleton<LootManager>.Instance;

        // A chest of the node scene: gold and a tome for sure, then one of two elixirs to choose
        Item l_oTome = item("tome", emItem.SkillTome);
        Item l_oElixir = item("elixir", emItem.HeroElixir);
        StateMachine l_oNode = inactive<StateMachine>();
        CinematicLoot l_oAct = child<Dialogue>(l_oNode, "Chest").gameObject.AddComponent<CinematicLoot>();
        l_oAct.m_aoGuaranteedItemSpawners.Add(spawner(l_oLoot.m_oGoldItem, 15));
        l_oAct.m_aoGuaranteedItemSpawners.Add(spawner(l_oTome));
        l_oAct.m_bFollowUpWithPlayerChoice = true;
        l_oAct.m_aoChoiceItemSpawners.Add(spawner(item("other_elixir", emItem.HeroElixir)));
        l_oAct.m_aoChoiceItemSpawners.Add(spawner(l_oElixir));
        l_oNode.gameObject.SetActive(true);
        // Two frames are enough for the guaranteed loot: 15 gold and the tome reach the save
        // before any choice is shown.
        EngineLoop.runFrames(2);
        Assert.Equal(15, DataManager.SaveDataRun.m_iGold);
        Assert.Equal("tome", Assert.Single(DataManager.SaveDataRun.m_asInventory).ID);

        // The choice cards come in spawner order, other_elixir first, so index 1 below is the
        // elixir.
        EngineLoop.runFrames(120);
        LootVisual[] l_aoChoices = l_oDialogue.m_oDialoguePopupsContainer.GetComponentsInChildren<LootVisual>();
        Assert.Equal(new[] { "other_elixir", "elixir" }, System.Array.ConvertAll(l_aoChoices, c => c.m_oItem.ID));
        // Clicking the second card's Pick target must leave the inventory as tome then elixir,
        // with other_elixir absent.
        click(l_aoChoices[1].GetComponentInChildren<CursorTarget>());
        EngineLoop.runFrames(60);
        Assert.Empty(EngineLoop.exceptions);
        Assert.Equal(new[] { "tome", "elixir" }, DataManager.SaveDataRun.m_asInventory.ConvertAll(i => i.ID));
        Assert.True(l_oAct.m_bFinished);
    }

    [Fact]
    public void aLootActWhoseCardsAppearAtOnceStillOffersItsChoice()
    {
        LootVisual l_oCard = card("item");
        set(l_oCard, "m_fTimeToAppear", 0f);
        DialogueManager l_oDialogue = lootDialogue(l_oCard);
        LootManager l_oLoot = SceneSingleton<LootManager>.Instance;

        // Gold for sure, its card shown at once, then the elixir to choose
        StateMachine l_oNode = inactive<StateMachine>();
        CinematicLoot l_oAct = child<Dialogue>(l_oNode, "Chest").gameObject.AddComponent<CinematicLoot>();
        l_oAct.m_aoGuaranteedItemSpawners.Add(spawner(l_oLoot.m_oGoldItem, 15));
        l_oAct.m_bFollowUpWithPlayerChoice = true;
        l_oAct.m_aoChoiceItemSpawners.Add(spawner(item("elixir", emItem.HeroElixir)));
        l_oNode.gameObject.SetActive(true);
        EngineLoop.runFrames(30);
        // Found by ID rather than by index, since the gold card shown at once can sit in the same
        // container.
        LootVisual l_oChoice = System.Array.Find(l_oDialogue.m_oDialoguePopupsContainer.GetComponentsInChildren<LootVisual>(), c => c.m_oItem.ID == "elixir");
        Assert.NotNull(l_oChoice);
        click(l_oChoice.GetComponentInChildren<CursorTarget>());
        EngineLoop.runFrames(60);
        Assert.Empty(EngineLoop.exceptions);
        // Gold goes to m_iGold, not to the inventory, so the elixir is the only inventory item.
        Assert.Equal("elixir", Assert.Single(DataManager.SaveDataRun.m_asInventory).ID);
        Assert.True(l_oAct.m_bFinished);
    }

    [Fact]
    public void aLootSpawnerWhoseLikelyPoolIsEmptyGivesAnItemOfItsOtherPool()
    {
        lootDialogue(card("item"));

        // A chest whose tome pool is far less likely than a pool left empty
        ItemSpawner l_oSpawner = spawner(item("tome", emItem.SkillTome));
        // An ItemPool with no items is put first with weight 1000 against the tome entry's 1, so
        // the draw almost always lands on the empty pool. The test still expects the tome.
        l_oSpawner.m_aoItemLists.Insert(0, new ProbabilityPair<ItemInterfaceClass>(new ItemInterfaceClass { m_oItemInterface = inactive<ItemPool>() }, 1000f));
        StateMachine l_oNode = inactive<StateMachine>();
        child<Dialogue>(l_oNode, "Chest").gameObject.AddComponent<CinematicLoot>().m_aoGuaranteedItemSpawners.Add(l_oSpawner);
        // The NODE seed is set before the node is activated, so it is in place when the act rolls
        // its spawner.
        RandomUtils.initializeSeed("NODE", 4242);
        l_oNode.gameObject.SetActive(true);
        EngineLoop.runFrames(2);
        Assert.Empty(EngineLoop.exceptions);
        Assert.Equal("tome", Assert.Single(DataManager.SaveDataRun.m_asInventory).ID);
    }
}
