using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static NodeScene;

public class StoreTests : GameTest
{
    // The store visual prefab: a buy button on the item
    private static StoreItemVisual visualTemplate()
    {
        GameObject l_oTemplate = new GameObject("storeItemVisual");
        l_oTemplate.SetActive(false);
        StoreItemVisual l_oVisual = l_oTemplate.AddComponent<StoreItemVisual>();
        l_oVisual.m_oGoldIcon = l_oTemplate.AddComponent<Image>();
        l_oTemplate.AddComponent<PickStoreItem>();
        l_oVisual.m_oCursorTarget = l_oTemplate.AddComponent<CursorTarget>();
        l_oVisual.m_oCursorTarget.m_goSelectableTarget = l_oTemplate;
        return l_oVisual;
    }

    [Fact]
    public void aClickBuysAtTheDiscountedPriceOnlyWithEnoughGoldAndTheSellTabSellsForHalfTheValue()
    {
        new GameObject("SystemManager").AddComponent<SystemManager>();
        EngineLoop.runFrames(2);
        Item l_oSword = new GameObject("Sword").AddComponent<Item>();
        l_oSword.ID = "sword";
        l_oSword.m_iType = emItem.Weapon;
        l_oSword.m_oPrice = new ResourceCount(emItem.Gold, 10);
        set(l_oSword, "m_iBaseValue", 10);

        inactive<PopUpManager>().m_oPopSpecialClickFX = inactive<NumbersUI>();
        PopUpManager.Instance.m_oPopupContainerTemplate = inactive<PopupContainers>();
        cursor();
        inactive<CombatManager>();
        inactive<DialogueManager>();
        SceneSingleton<GameplayManager>.Instance.m_oStoreItemVisualTemplate = visualTemplate().gameObject;
        ManagementUI l_oUI = inactive<ManagementUI>();
        l_oUI.m_oButtons = new GameObject("buttons");
        l_oUI.m_oTeamButton = new GameObject("team").AddComponent<CursorTarget>();
        inactive<EquipmentManager>();
        inactive<RiftAnalytics.AnalyticsManager>();

        // The store of the node scene waits, switched off, for its dialogue
        Store l_oStore = inactive<Store>();
        l_oStore.enabled = false;
        child<State>(l_oStore, "Browsing").gameObject.AddComponent<UpdateStore>();
        GameObject l_oBuyMode = child(l_oStore, "buy");
        GameObject l_oSellMode = child(l_oStore, "sell");
        set(l_oStore, "m_oVisual", child(l_oStore, "visual"));
        set(l_oStore, "m_oBuyMode", l_oBuyMode);
        set(l_oStore, "m_oSellMode", l_oSellMode);
        CursorTarget l_oSellTab = button(l_oStore, "sellTab");
        set(l_oStore, "m_oSellModuleCursor", l_oSellTab);
        StoreModule l_oModule = l_oBuyMode.AddComponent<StoreModule>();
        l_oModule.m_oItemsParent = l_oBuyMode.transform;
        l_oModule.m_vSlots = new Vector2(1f, 1f);
        l_oModule.m_vNumberOfDiscountedTotal = new Vector2Int(1, 1);
        ItemSpawner l_oSpawner = new ItemSpawner();
        l_oSpawner.m_aoItemLists.Add(new ProbabilityPair<ItemInterfaceClass>(new ItemInterfaceClass { m_oItemInterface = l_oSword }, 1f));
        l_oModule.m_aoItemSpawners.Add(l_oSpawner);
        StoreSellModuleEquipment l_oSellModule = l_oSellMode.AddComponent<StoreSellModuleEquipment>();
        l_oSellModule.m_oItemsParent = l_oSellMode.transform;
        ItemVisualEmptyAndEquipment l_oSlot = inactive<ItemVisualEmptyAndEquipment>();
        l_oSlot.m_oItemVisual = visualTemplate();
        l_oSlot.m_oItemVisual.transform.SetParent(l_oSlot.transform);
        l_oSlot.m_oItemVisualEmpty = child(l_oSlot, "empty");
        l_oSellModule.m_oItemInventoryButton = l_oSlot;
        l_oStore.gameObject.SetActive(true);

        // The merchant's dialogue opens it at half price for the one discounted slot
        State l_oNode = inactive<StateMachine>();
        Dialogue l_oDialogue = child<Dialogue>(l_oNode, "Merchant");
        DialogueShowStore l_oShowStore = l_oDialogue.gameObject.AddComponent<DialogueShowStore>();
        l_oShowStore.m_oStore = l_oStore;
        l_oShowStore.m_fDiscount = 0.5f;
        l_oNode.gameObject.SetActive(true);
        EngineLoop.runFrames(2);
        StoreItemVisual l_oOffer = Assert.Single(l_oModule.UsedItemVisuals);
        Assert.Same(l_oSword, l_oOffer.m_oItem);
        Assert.Equal(5, l_oOffer.m_iPrice);
        Assert.True(l_oBuyMode.activeSelf);
        Assert.False(l_oSellMode.activeSelf);

        // Too little gold: refused, a pop-up says so
        GameCommon.CurrentRun.addMaterials(emItem.Gold, 4);
        click(l_oOffer);
        Assert.Equal(4, GameCommon.CurrentRun.getMaterialQuantity(emItem.Gold));
        Assert.Empty(DataManager.SaveDataRun.m_asInventory);
        Assert.Single(CursorManager.Instance.GetComponentsInChildren<NumbersUI>(true));

        GameCommon.CurrentRun.addMaterials(emItem.Gold, 3);
        click(l_oOffer);
        Assert.Equal(2, GameCommon.CurrentRun.getMaterialQuantity(emItem.Gold));
        Assert.Equal("sword", Assert.Single(DataManager.SaveDataRun.m_asInventory).ID);
        Assert.Equal(0, l_oOffer.m_iQuantity);
        Assert.Equal(new[] { ((int)emItem.Weapon).ToString() }, RiftAnalytics.AnalyticsManager.Instance.m_asItemsBoughtInLastStore);

        // Sold out: a further click takes nothing
        GameCommon.CurrentRun.addMaterials(emItem.Gold, 10);
        click(l_oOffer);
        Assert.Equal(12, GameCommon.CurrentRun.getMaterialQuantity(emItem.Gold));
        Assert.Single(DataManager.SaveDataRun.m_asInventory);

        // The sell tab: the owned sword is offered at half its value
        click(l_oSellTab);
        Assert.True(l_oSellMode.activeSelf);
        Assert.False(l_oBuyMode.activeSelf);
        StoreItemVisual l_oSale = Assert.Single(l_oSellMode.GetComponentsInChildren<StoreItemVisual>());
        Assert.Equal(5, l_oSale.m_iPrice);
        click(l_oSale);
        Assert.Equal(17, GameCommon.CurrentRun.getMaterialQuantity(emItem.Gold));
        Assert.Empty(DataManager.SaveDataRun.m_asInventory);
        Assert.Empty(EngineLoop.exceptions);
    }
}
