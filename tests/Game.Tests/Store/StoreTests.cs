using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StoreTests : GameTest
{
    private static void set(object _oTarget, string _sField, object _oValue)
    {
        _oTarget.GetType().GetField(_sField, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).SetValue(_oTarget, _oValue);
    }

    // Scene managers (found through their singletons) and prefabs: inactive, as their Awake wants the whole scene
    private static T inactive<T>() where T : Component
    {
        GameObject l_oObject = new GameObject(typeof(T).Name);
        l_oObject.SetActive(false);
        return l_oObject.AddComponent<T>();
    }

    private static GameObject child(Component _oParent, string _sName)
    {
        GameObject l_oObject = new GameObject(_sName);
        l_oObject.transform.SetParent(_oParent.transform);
        return l_oObject;
    }

    private static StoreItemVisual visualTemplate()
    {
        GameObject l_oTemplate = new GameObject("storeItemVisual");
        l_oTemplate.SetActive(false);
        StoreItemVisual l_oVisual = l_oTemplate.AddComponent<StoreItemVisual>();
        l_oVisual.m_oGoldIcon = l_oTemplate.AddComponent<Image>();
        return l_oVisual;
    }

    [Fact]
    public void buyingTakesTheDiscountedPriceOnlyWithEnoughGoldAndSellingGivesHalfTheValueBack()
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
        inactive<CursorManager>();
        GameplayManager l_oGameplay = inactive<GameplayManager>();
        l_oGameplay.m_oManagementCamera = new GameObject("camera").AddComponent<Camera>();
        l_oGameplay.m_oStoreItemVisualTemplate = visualTemplate().gameObject;
        ManagementUI l_oUI = inactive<ManagementUI>();
        l_oUI.m_oButtons = new GameObject("buttons");
        l_oUI.m_oTeamButton = new GameObject("team").AddComponent<CursorTarget>();
        inactive<CombatManager>();
        inactive<EquipmentManager>();
        inactive<RiftAnalytics.AnalyticsManager>();

        Store l_oStore = inactive<Store>();
        GameObject l_oBuyMode = child(l_oStore, "buy");
        GameObject l_oSellMode = child(l_oStore, "sell");
        set(l_oStore, "m_oVisual", child(l_oStore, "visual"));
        set(l_oStore, "m_oBuyMode", l_oBuyMode);
        set(l_oStore, "m_oSellMode", l_oSellMode);
        CursorTarget l_oSellCursor = child(l_oStore, "sellTab").AddComponent<CursorTarget>();
        set(l_oStore, "m_oSellModuleCursor", l_oSellCursor);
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
        EngineLoop.runFrames(2);

        // As DialogueShowStore opens it, at half price for the one discounted slot
        l_oStore.activate();
        l_oStore.startStore(0.5f);
        StoreItemVisual l_oOffer = Assert.Single(l_oModule.UsedItemVisuals);
        Assert.Same(l_oSword, l_oOffer.m_oItem);
        Assert.Equal(5, l_oOffer.m_iPrice);
        Assert.True(l_oBuyMode.activeSelf);
        Assert.False(l_oSellMode.activeSelf);

        // A buy button with too little gold: refused, a pop-up says so
        GameCommon.CurrentRun.addMaterials(emItem.Gold, 4);
        Store.m_oCurrent.clickButton(l_oOffer);
        Assert.Equal(4, GameCommon.CurrentRun.getMaterialQuantity(emItem.Gold));
        Assert.Empty(DataManager.SaveDataRun.m_asInventory);
        Assert.Single(CursorManager.Instance.GetComponentsInChildren<NumbersUI>(true));

        GameCommon.CurrentRun.addMaterials(emItem.Gold, 3);
        Store.m_oCurrent.clickButton(l_oOffer);
        Assert.Equal(2, GameCommon.CurrentRun.getMaterialQuantity(emItem.Gold));
        Assert.Equal("sword", Assert.Single(DataManager.SaveDataRun.m_asInventory).ID);
        Assert.Equal(0, l_oOffer.m_iQuantity);
        Assert.Equal(new[] { ((int)emItem.Weapon).ToString() }, RiftAnalytics.AnalyticsManager.Instance.m_asItemsBoughtInLastStore);

        // Sold out: a further click takes nothing
        GameCommon.CurrentRun.addMaterials(emItem.Gold, 10);
        Store.m_oCurrent.clickButton(l_oOffer);
        Assert.Equal(12, GameCommon.CurrentRun.getMaterialQuantity(emItem.Gold));
        Assert.Single(DataManager.SaveDataRun.m_asInventory);

        // The sell tab, as UpdateStore passes the click on: the owned sword is offered at half its value
        CursorManager.TargetClicked = l_oSellCursor;
        l_oStore.updateStore();
        Assert.True(l_oSellMode.activeSelf);
        Assert.False(l_oBuyMode.activeSelf);
        StoreItemVisual l_oSale = Assert.Single(l_oSellMode.GetComponentsInChildren<StoreItemVisual>());
        Assert.Equal(5, l_oSale.m_iPrice);
        Store.m_oCurrent.clickButton(l_oSale);
        Assert.Equal(17, GameCommon.CurrentRun.getMaterialQuantity(emItem.Gold));
        Assert.Empty(DataManager.SaveDataRun.m_asInventory);
        Assert.Empty(EngineLoop.exceptions);
    }
}
