/*
 * Drives the store through clicks the way a player would: buying at a discount, being refused
 * without enough gold, rerolling, selling from the sell tab, and buying a recruit past the party
 * limit. openStore builds the node scene by hand. It creates a Store with browsing and
 * remove-adventurer states and buy and sell modes, wired into its fields by name through set, plus
 * one StoreModule slot whose spawner holds only the given offer and a sell module with an
 * equipment slot. A node state machine then has its merchant DialogueShowStore open the store with
 * the discount. The fields keep the modes and the sell-tab and reroll buttons so tests can click
 * them.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static NodeScene;

public class StoreTests : GameTest
{
    private Store m_oStore;
    private StoreModule m_oModule;
    private GameObject m_oBuyMode, m_oSellMode;
    private CursorTarget m_oSellTab, m_oReroll;

    // The store visual prefab: a buy button on the item
    private static StoreItemVisual visualTemplate()
    {
        GameObject l_oTemplate = new GameObject("storeItemVisual");
        // The template stays inactive like a prefab; GameplayManager's template field points at
        // it.
        l_oTemplate.SetActive(false);
        StoreItemVisual l_oVisual = l_oTemplate.AddComponent<StoreItemVisual>();
        l_oVisual.m_oGoldIcon = l_oTemplate.AddComponent<Image>();
        l_oTemplate.AddComponent<PickStoreItem>();
        l_oVisual.m_oCursorTarget = l_oTemplate.AddComponent<CursorTarget>();
        // The cursor target selects its own object, which the click helper aims at.
        l_oVisual.m_oCursorTarget.m_goSelectableTarget = l_oTemplate;
        return l_oVisual;
    }

    private static Item offer(Item _oItem, string _sID, emItem _eType, int _iPrice)
    {
        _oItem.ID = _sID;
        _oItem.m_iType = _eType;
        _oItem.m_oPrice = new ResourceCount(emItem.Gold, _iPrice);
        set(_oItem, "m_iBaseValue", _iPrice);
        return _oItem;
    }

    // The node scene: its store, switched off until the merchant's dialogue opens it with the discount
    private void openStore(Item _oOffer, float _fDiscount)
    {
        SceneSingleton<GameplayManager>.Instance.m_oStoreItemVisualTemplate = visualTemplate().gameObject;
        // Recruit offers use the same template, so one visual serves both kinds of offer.
        SceneSingleton<GameplayManager>.Instance.m_oStoreRecruitmentVisualTemplate = SceneSingleton<GameplayManager>.Instance.m_oStoreItemVisualTemplate;
        m_oStore = inactive<Store>();
        // The store is disabled before its object is activated below, so activation alone does not
        // start it.
        m_oStore.enabled = false;
        State l_oBrowsing = child<State>(m_oStore, "Browsing");
        l_oBrowsing.gameObject.AddComponent<UpdateStore>();
        State l_oRemove = child<State>(m_oStore, "RemoveAdventurer");
        set(l_oRemove.gameObject.AddComponent<UpdateRemoveCharacters>(), "m_oOnEndState", l_oBrowsing);
        set(m_oStore, "m_oRemoveAdventurerState", l_oRemove);
        m_oBuyMode = child(m_oStore, "buy");
        m_oSellMode = child(m_oStore, "sell");
        set(m_oStore, "m_oVisual", child(m_oStore, "visual"));
        set(m_oStore, "m_oBuyMode", m_oBuyMode);
        set(m_oStore, "m_oSellMode", m_oSellMode);
        m_oSellTab = button(m_oStore, "sellTab");
        set(m_oStore, "m_oSellModuleCursor", m_oSellTab);
        m_oReroll = button(m_oStore, "reroll");
        set(m_oStore, "m_oRerollCursor", m_oReroll);
        m_oModule = m_oBuyMode.AddComponent<StoreModule>();
        m_oModule.m_oItemsParent = m_oBuyMode.transform;
        m_oModule.m_vSlots = new Vector2(1f, 1f);
        m_oModule.m_vNumberOfDiscountedTotal = new Vector2Int(1, 1);
        ItemSpawner l_oSpawner = new ItemSpawner();
        // The only entry has probability 1, so stocking and rerolling can only pick this offer.
        l_oSpawner.m_aoItemLists.Add(new ProbabilityPair<ItemInterfaceClass>(new ItemInterfaceClass { m_oItemInterface = _oOffer }, 1f));
        m_oModule.m_aoItemSpawners.Add(l_oSpawner);
        StoreSellModuleEquipment l_oSellModule = m_oSellMode.AddComponent<StoreSellModuleEquipment>();
        l_oSellModule.m_oItemsParent = m_oSellMode.transform;
        // The sell module's slot template is an item visual plus an empty-slot child, built
        // inactive.
        ItemVisualEmptyAndEquipment l_oSlot = inactive<ItemVisualEmptyAndEquipment>();
        l_oSlot.m_oItemVisual = visualTemplate();
        l_oSlot.m_oItemVisual.transform.SetParent(l_oSlot.transform);
        l_oSlot.m_oItemVisualEmpty = child(l_oSlot, "empty");
        l_oSellModule.m_oItemInventoryButton = l_oSlot;
        // The store object is activated only after all its references are set.
        m_oStore.gameObject.SetActive(true);

        State l_oNode = inactive<StateMachine>();
        DialogueShowStore l_oShowStore = child<Dialogue>(l_oNode, "Merchant").gameObject.AddComponent<DialogueShowStore>();
        l_oShowStore.m_oStore = m_oStore;
        l_oShowStore.m_fDiscount = _fDiscount;
        l_oNode.gameObject.SetActive(true);
        // The node machine is activated last, and two frames let the merchant dialogue open the
        // store.
        EngineLoop.runFrames(2);
    }

    [Fact]
    public void aClickBuysAtTheDiscountedPriceOnlyWithEnoughGoldARerollRestocksAndTheSellTabSellsForHalfTheValue()
    {
        managers();
        hud();
        Item l_oSword = offer(new GameObject("Sword").AddComponent<Item>(), "sword", emItem.Weapon, 10);
        openStore(l_oSword, 0.5f);
        StoreItemVisual l_oOffer = Assert.Single(m_oModule.UsedItemVisuals);
        Assert.Same(l_oSword, l_oOffer.m_oItem);
        // A price of 10 with a 0.5 discount gives 5.
        Assert.Equal(5, l_oOffer.m_iPrice);
        Assert.True(m_oBuyMode.activeSelf);
        Assert.False(m_oSellMode.activeSelf);

        // Too little gold: refused, a pop-up says so
        GameCommon.CurrentRun.addMaterials(emItem.Gold, 4);
        // 4 gold is below the price of 5, so the click is refused: gold and inventory are
        // unchanged and one NumbersUI pop-up appears under the cursor manager.
        click(l_oOffer);
        Assert.Equal(4, GameCommon.CurrentRun.getMaterialQuantity(emItem.Gold));
        Assert.Empty(DataManager.SaveDataRun.m_asInventory);
        Assert.Single(CursorManager.Instance.GetComponentsInChildren<NumbersUI>(true));

        GameCommon.CurrentRun.addMaterials(emItem.Gold, 3);
        click(l_oOffer);
        // With 7 gold the purchase costs 5 and leaves 2; the offer's quantity drops to 0 and
        // analytics records the weapon type as its integer text.
        Assert.Equal(2, GameCommon.CurrentRun.getMaterialQuantity(emItem.Gold));
        Assert.Equal("sword", Assert.Single(DataManager.SaveDataRun.m_asInventory).ID);
        Assert.Equal(0, l_oOffer.m_iQuantity);
        Assert.Equal(new[] { ((int)emItem.Weapon).ToString() }, RiftAnalytics.AnalyticsManager.Instance.m_asItemsBoughtInLastStore);

        // Sold out: a further click takes nothing
        GameCommon.CurrentRun.addMaterials(emItem.Gold, 10);
        click(l_oOffer);
        // The 12 is 2 plus the 10 just added, so nothing was charged for the sold-out offer.
        Assert.Equal(12, GameCommon.CurrentRun.getMaterialQuantity(emItem.Gold));
        Assert.Single(DataManager.SaveDataRun.m_asInventory);

        // A reroll stocks the stall again
        int l_iRerolls = GameCommon.CurrentRun.m_iRerollsUsed;
        click(m_oReroll);
        Assert.Equal(l_iRerolls + 1, GameCommon.CurrentRun.m_iRerollsUsed);
        // The reroll adds one to the counter and replaces the visual with a new one holding
        // quantity 1.
        Assert.NotSame(l_oOffer, Assert.Single(m_oModule.UsedItemVisuals));
        Assert.Equal(1, m_oModule.UsedItemVisuals[0].m_iQuantity);

        // The sell tab: the owned sword is offered at half its value
        click(m_oSellTab);
        Assert.True(m_oSellMode.activeSelf);
        Assert.False(m_oBuyMode.activeSelf);
        StoreItemVisual l_oSale = Assert.Single(m_oSellMode.GetComponentsInChildren<StoreItemVisual>());
        // 5 is half the sword's value of 10; selling it gives 12 + 5 = 17 gold and empties the
        // inventory.
        Assert.Equal(5, l_oSale.m_iPrice);
        click(l_oSale);
        Assert.Equal(17, GameCommon.CurrentRun.getMaterialQuantity(emItem.Gold));
        Assert.Empty(DataManager.SaveDataRun.m_asInventory);
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void aRecruitBoughtPastTheMaxPartySizeJoinsThenTheClickedAdventurerLeaves()
    {
        managers();
        ManagementUI l_oUI = hud();
        removeScreen(l_oUI);
        // The limit is set to 2 and two fighters are already in the party, so buying the recruit
        // goes past it.
        SceneSingleton<CommonStats>.Instance.m_iMaxCharactersIncludingCrystal = 2;
        GameEntity l_oFighter = hero("hero_fighter");
        PartyCharacterData l_oFirst = PartyCharacterData.createCharacter(l_oFighter, true, true);
        DataManager.SaveDataRun.addCharacter(l_oFirst);
        DataManager.SaveDataRun.addCharacter(PartyCharacterData.createCharacter(l_oFighter, true, true));
        Adventurer l_oRecruit = (Adventurer)offer(new GameObject("Recruit").AddComponent<Adventurer>(), "recruit_fighter", emItem.Character, 10);
        l_oRecruit.m_oEntity = l_oFighter;
        // With no discount the recruit costs its full 10, leaving 0 gold after the purchase.
        openStore(l_oRecruit, 0f);

        GameCommon.CurrentRun.addMaterials(emItem.Gold, 10);
        click(Assert.Single(m_oModule.UsedItemVisuals));
        Assert.Equal(0, GameCommon.CurrentRun.getMaterialQuantity(emItem.Gold));
        // The recruit joins first, making 3 characters, and a remove button is shown for each of
        // them.
        Assert.Equal(3, DataManager.SaveDataRun.m_aoCharacters.Count);
        RemoveCharacter[] l_aoButtons = l_oUI.m_oRemoveCharactersButtonContainer.GetComponentsInChildren<RemoveCharacter>();
        Assert.Equal(3, l_aoButtons.Length);

        // Clicking the first button removes l_oFirst, clears the buttons and returns the store to
        // its browsing state.
        click(l_aoButtons[0].Target);
        Assert.Equal(2, DataManager.SaveDataRun.m_aoCharacters.Count);
        Assert.DoesNotContain(l_oFirst, DataManager.SaveDataRun.m_aoCharacters);
        Assert.Empty(l_oUI.m_oRemoveCharactersButtonContainer.GetComponentsInChildren<RemoveCharacter>());
        Assert.True(m_oStore.GetComponentInChildren<UpdateStore>().m_oState.enabled);
        Assert.Empty(EngineLoop.exceptions);
    }
}
