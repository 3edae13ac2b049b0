using UnityEngine;
using Xunit;
using static NodeScene;

public class TeamScreenTests : GameTest
{
    // An item button of the team screen: the visual, its click target (with its hover events) and its drag
    private static InventoryItemVisual itemButton(Component _oParent, string _sName, eInventoryItemDraggableType _eType)
    {
        GameObject l_oObject = child(_oParent, _sName);
        l_oObject.SetActive(false);
        InventoryItemVisual l_oVisual = fill(l_oObject.AddComponent<InventoryItemVisual>());
        set(l_oObject.AddComponent<InventoryItemDraggable>(), "m_eType", _eType);
        l_oVisual.m_oCursorTarget = l_oObject.AddComponent<CursorTarget>();
        l_oVisual.m_oCursorTarget.m_goSelectableTarget = l_oObject;
        l_oVisual.m_oCursorTarget.m_oOnCursorEnter = child(l_oVisual, "OnEnter");
        l_oVisual.m_oCursorTarget.m_oOnCursorExit = child(l_oVisual, "OnExit");
        l_oObject.SetActive(true);
        return l_oVisual;
    }

    private static Weapon weapon(string _sID, bool _bBasic)
    {
        Weapon l_oWeapon = inactive<Weapon>();
        l_oWeapon.ID = _sID;
        l_oWeapon.m_iType = emItem.Weapon;
        l_oWeapon.m_bBasicEquipment = _bBasic;
        Object.FindObjectOfType<ContentManager>().m_aoAllItems.Add(l_oWeapon);
        return l_oWeapon;
    }

    [Fact]
    public void clickingAnInventoryWeaponThenTheHerosWeaponSlotEquipsIt()
    {
        managers();
        ManagementUI l_oUI = hud();
        SoundManager l_oSounds = fill(inactive<SoundManager>());
        l_oSounds.m_oEquipSound = l_oSounds.m_oUnEquipSound = ScriptableObject.CreateInstance<SoundUnit>();
        SceneSingleton<GameCommon>.Instance.m_oFormationRotation = new GameObject("FormationRotation").transform;
        SceneSingleton<GameplayManager>.Instance.setGameLocation(eGameLocation.Node);
        GameEntity l_oFighter = hero("hero_fighter");
        l_oFighter.m_oHero.m_oInitialWeapon = weapon("stick", true);
        PartyCharacterData l_oHero = PartyCharacterData.createCharacter(l_oFighter, true, true);
        DataManager.SaveDataRun.addCharacter(l_oHero);
        Weapon l_oSword = weapon("sword", false);
        GameCommon.CurrentRun.addItem(l_oSword);

        // The team screen of the HUD
        Canvas l_oCanvas = new GameObject("TeamCanvas").AddComponent<Canvas>();
        l_oCanvas.worldCamera = SceneSingleton<GameplayManager>.Instance.m_oManagementCamera;
        TeamScreenNS l_oTeam = child<TeamScreenNS>(l_oCanvas, "TeamScreen");
        l_oTeam.enabled = false;
        l_oTeam.gameObject.SetActive(false);
        l_oUI.m_oTeamScreen = l_oTeam;
        l_oUI.m_oInventoryItemDraggedParent = l_oCanvas.transform;
        FormationComponent l_oFormation = l_oTeam.gameObject.AddComponent<FormationComponent>();
        l_oFormation.m_oFormationRoot = child(l_oTeam, "Formation").transform;
        set(l_oFormation, "m_oFormationRing", child(l_oTeam, "Ring"));
        set(l_oTeam, "m_oFormationComponent", l_oFormation);
        set(l_oTeam, "m_oVisualRoot", child(l_oTeam, "Visual"));
        l_oTeam.m_oEquipment = child(l_oTeam, "Equipment");
        l_oTeam.m_oItemsParent = child(l_oTeam, "PersonalItems").transform;
        l_oTeam.m_oWeapon = itemButton(l_oTeam, "WeaponSlot", eInventoryItemDraggableType.Equipped);
        l_oTeam.m_oRobes = itemButton(l_oTeam, "RobesSlot", eInventoryItemDraggableType.Equipped);
        l_oTeam.m_oArtifact = itemButton(l_oTeam, "ArtifactSlot", eInventoryItemDraggableType.Equipped);
        set(l_oTeam, "m_aoEquippedItemsButtons", new ItemVisual[] { l_oTeam.m_oWeapon, l_oTeam.m_oRobes, l_oTeam.m_oArtifact });
        set(l_oTeam, "m_oCloseButton", button(l_oTeam, "Close"));
        set(l_oTeam, "m_oInventoryButton", button(l_oTeam, "InventoryTab"));
        set(l_oTeam, "m_oSkillsButton", button(l_oTeam, "SkillsTab"));
        State l_oInventory = child<State>(l_oTeam, "Inventory");
        set(l_oTeam, "m_oInventoryState", l_oInventory);
        set(l_oTeam, "m_oSkillsState", child<State>(l_oTeam, "Skills"));
        UpdateTeamScreenInventory l_oItems = l_oInventory.gameObject.AddComponent<UpdateTeamScreenInventory>();
        l_oUI.m_oInventoryScreen = l_oItems;
        set(l_oItems, "m_oTeamScreen", l_oTeam);
        set(l_oItems, "m_oItemsGridLayout", child<CustomGridLayoutGroup>(l_oInventory, "Grid"));
        set(l_oItems, "m_oInventoryTarget", button(l_oInventory, "InventoryArea"));
        l_oItems.m_oParent = child(l_oInventory, "Items").transform;
        for (int i = 0; i < 2; i++)
        {
            ItemVisualEmptyAndEquipment l_oSlot = child<ItemVisualEmptyAndEquipment>(l_oItems.m_oParent, "Slot" + i);
            l_oSlot.m_oItemVisualEmpty = child(l_oSlot, "Empty");
            l_oSlot.m_oItemVisual = itemButton(l_oSlot, "Item", eInventoryItemDraggableType.Inventory);
        }
        State l_oIdle = child<State>(l_oInventory, "Idle");
        State l_oDrag = child<State>(l_oInventory, "Drag");
        UpdateInventoryEquipAction l_oEquip = child<UpdateInventoryEquipAction>(l_oInventory, "EquipByClick");
        set(l_oIdle.gameObject.AddComponent<UpdateInventoryIdle>(), "m_oEquipmentByDragState", l_oDrag);
        set(l_oIdle.GetComponent<UpdateInventoryIdle>(), "m_oEquipmentByClickState", l_oEquip);
        set(l_oDrag.gameObject.AddComponent<UpdateInventoryDragAction>(), "m_oIdleState", l_oIdle);
        set(l_oDrag.GetComponent<UpdateInventoryDragAction>(), "m_oEquipmentByClickState", l_oEquip);
        set(l_oEquip, "m_oTeamScreen", l_oTeam);
        set(l_oEquip, "m_oTransitionTo", l_oIdle);
        set(l_oEquip, "m_oEquipmentDragState", l_oDrag);
        set(l_oEquip, "m_oInventoryScreen", l_oItems);
        l_oTeam.gameObject.SetActive(true);

        // The team button opens the team screen (InventoryButton) and the node's team state prepares and shows it
        GameObject l_oTeamButton = new GameObject("TeamButton");
        l_oTeamButton.SetActive(false);
        l_oTeamButton.AddComponent<InventoryButton>();
        l_oUI.m_oTeamButton = l_oTeamButton.AddComponent<CursorTarget>();
        l_oUI.m_oTeamButton.m_goSelectableTarget = l_oTeamButton;
        l_oTeamButton.SetActive(true);
        StateMachine l_oNode = inactive<StateMachine>();
        child<State>(l_oNode, "Idle");
        State l_oTeamState = child<State>(l_oNode, "Team");
        l_oTeamState.gameObject.AddComponent<PrepareTeamScreenTimedEvent>();
        l_oTeamState.gameObject.AddComponent<ShowTeamScreenTimedEvent>();
        l_oNode.gameObject.SetActive(true);
        EngineLoop.runFrame();

        click(l_oUI.m_oTeamButton);
        l_oTeamState.changeToMe();  // as UpdateStore and UpdateCampfireSkills answer that click
        EngineLoop.runFrames(3);
        Assert.True(l_oTeam.isActiveAndEnabled);
        Assert.Equal(l_oHero, l_oTeam.getSelectedGameEntity().m_oCharacter);
        Assert.True(l_oIdle.enabled);
        InventoryItemVisual l_oSwordButton = System.Array.Find(l_oItems.getItemsVisuals(), v => v.m_oItem.ID == "sword");
        Assert.Equal("stick", l_oHero.m_oWeapon.Item.ID);

        click(l_oSwordButton.m_oCursorTarget, 3);
        Assert.True(l_oEquip.enabled);
        click(l_oTeam.m_oWeapon.m_oCursorTarget, 3);
        Assert.Equal("sword", l_oHero.m_oWeapon.Item.ID);
        Assert.True(l_oIdle.enabled);
        Assert.Empty(EngineLoop.exceptions);
    }
}
