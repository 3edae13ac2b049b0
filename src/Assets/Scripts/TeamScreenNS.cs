/*
 * Runs the team screen state, which shows one selected party member's equipment and lets the
 * player change the selection or switch to the inventory or skills sub-states. prepareTeamScreen
 * picks the first member and unlocks gamepad input, and showTeamScreen then opens the inventory
 * tab and reveals the visual root. Each update handles selection changes before close and tab
 * input, reading either the gamepad or the cursor. Selecting a member rebuilds the personal
 * inventory: old children are destroyed, equipped-item buttons are filled, slot icons and frames
 * are set, and a GameEntitySelected event is fired.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Rewired;

public class TeamScreenNS : StateMachine
{
    [SerializeField] private GameObject m_oVisualRoot;

    [SerializeField] private FormationComponent m_oFormationComponent;
    [SerializeField] private CharacterInfoComponent m_oCharacterInfoComponent;

    public InventoryItemVisual m_oWeapon;
    public InventoryItemVisual m_oRobes;
    public InventoryItemVisual m_oArtifact;
    public GameObject m_oEquipment;

    [SerializeField] private CursorTarget m_oCloseButton;

    /// <summary>
    /// Set only through setGameEntitiesUsed, and read back as an array by GameEntitiesUsed.
    /// </summary>
    private List<PartyCharacterData> m_aoGameEntities;
    private GameEntity m_oSelectedGameEntity;
    public Transform m_oItemsParent;
    public GameObject m_oItemVisual;

    /// <summary>
    /// Indexed by showItem as weapon 0, robes 1 and any other type 2, so it needs at least three
    /// entries in that order.
    /// </summary>
    [SerializeField] private ItemVisual[] m_aoEquippedItemsButtons;

    [NonSerialized] public ItemVisual m_oClickedItemVisual;
    [NonSerialized] public Item m_oFocusItem;

    [SerializeField] private CursorTarget m_oInventoryButton;
    [SerializeField] private CursorTarget m_oSkillsButton;

    [SerializeField] private State m_oSkillsState;
    [SerializeField] private State m_oInventoryState;

    /// <summary>
    /// While true, gamepad cancel, tab switching and shoulder-button selection are all ignored;
    /// prepareTeamScreen sets it back to false.
    /// </summary>
    [NonSerialized] public bool m_bLockedGamepad = false;

    public void prepareTeamScreen()
    {
        selectBigCharacter(checkWhomToSelectFirst());

        m_bLockedGamepad = false;
    }

    public void showTeamScreen()
    {
        simulateInventoryTabButtonPressed();

        GameUtils.setActive(m_oVisualRoot, true);
    }

    /// <summary>
    /// New items are the outer loop, so the first new item in list order decides, and the first
    /// entity in formation order that can equip it wins. With no match, a formation of more than
    /// one picks index 1, otherwise index 0, so the formation must hold at least one entity.
    /// </summary>
    GameEntity checkWhomToSelectFirst()
    {
        GameEntity[] aoEntities = m_oFormationComponent.EntitiesInFormation;

        List<Item> aoItems = SceneSingleton<GameCommon>.Instance.getAllNewItems();

        for (int i = 0; i < aoItems.Count; i++)
        {
            for (int j = 0; j < aoEntities.Length; j++)
            {
                if (aoEntities[j].m_oCharacter.canEquip(aoItems[i]))
                    return aoEntities[j];
            }
        }

        if (aoEntities.Length != 1) return aoEntities[1];
        return aoEntities[0];
    }

    public override void deactivate()
    {
        base.deactivate();

        GameUtils.setActive(m_oVisualRoot, false);
    }

    /// <summary>
    /// Selection is updated before any tab or close input, so a shoulder press and a tab press in
    /// the same frame both take effect.
    /// </summary>
    public override void update()
    {
        base.update();

        updateSelectedEntity();

        // The gamepad branch always returns, so cursor clicks are never read while a gamepad is in
        // use.
        if (RewiredManager.USING_GAMEPAD)
        {
            if (m_bLockedGamepad) return;

            if (GameUtils.cancelButton())
                deactivate();
            else if (!m_oInventoryState.isActiveAndEnabled && SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("UIDelete", true))
            {
                // The tab button's click handler runs before the state change so the tab visuals
                // match the newly active state, and the menu manager then recalculates its current
                // module.
                m_oInventoryButton.onMouseClick();
                toInventory();
                SceneSingleton<MenuManager>.Instance.recalculateCurrentModule();
            }
            else if (!m_oSkillsState.isActiveAndEnabled && SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("UIDelete", true))
            {
                m_oSkillsButton.onMouseClick();
                toSkills();
                SceneSingleton<MenuManager>.Instance.recalculateCurrentModule();
            }

            return;
        }

        if (SceneSingleton<CursorManager>.Instance.isClicked(m_oCloseButton))
            deactivate();
        else if (SceneSingleton<CursorManager>.Instance.isClicked(m_oInventoryButton))
            toInventory();
        else if (SceneSingleton<CursorManager>.Instance.isClicked(m_oSkillsButton))
            toSkills();
    }

    void toInventory()
    {
        m_oInventoryState.changeToMe();
    }

    void toSkills()
    {
        m_oSkillsState.changeToMe();
    }

    private void updateSelectedEntity()
    {
        if (RewiredManager.USING_GAMEPAD)
        {
            if (m_bLockedGamepad) return;

            if (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("LB", true))
            {
                List<GameEntity> aoEntities = new List<GameEntity>();

                aoEntities.AddRange(m_oFormationComponent.SpawnedEntities);

                // Starts from 0 when nothing is selected; IndexOf gives -1 if the selected entity
                // is not among the spawned entities.
                int iSelectedIndex = 0;
                if (m_oSelectedGameEntity != null)
                    iSelectedIndex = aoEntities.IndexOf(m_oSelectedGameEntity);

                for (int i = 0; i < aoEntities.Count; i++)
                {
                    // Walks backwards and wraps past the start, skipping followers. For example,
                    // with three entities and index 0 selected, i = 0 gives 3 - 0 - 1 = 2, i = 1
                    // gives 1, and i = 2 gives 0.
                    var iIndex = ((iSelectedIndex - 1 - i) < 0) ? aoEntities.Count - i - 1 : iSelectedIndex - 1 - i;

                    if (!aoEntities[iIndex].isFollower())
                    {
                        selectBigCharacter(aoEntities[iIndex]);
                        break;
                    }
                }
            }
            else if (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("RB", true))
            {
                List<GameEntity> aoEntities = new List<GameEntity>();

                aoEntities.AddRange(m_oFormationComponent.SpawnedEntities);

                int iSelectedIndex = 0;
                if (m_oSelectedGameEntity != null)
                    iSelectedIndex = aoEntities.IndexOf(m_oSelectedGameEntity);

                for (int i = 0; i < aoEntities.Count; i++)
                {
                    // Walks forwards with modulo wrap-around, skipping followers. For example,
                    // with three entities and index 2 selected, it tries 0, then 1, then 2.
                    int iIndex = (iSelectedIndex + 1 + i) % aoEntities.Count;

                    if (!aoEntities[iIndex].isFollower())
                    {
                        selectBigCharacter(aoEntities[iIndex]);
                        break;
                    }
                }
            }
        }
        else
        {
            // A clicked follower is redirected to its leader inside selectBigCharacter.
            GameEntity oActor = CursorManager.getClickedGameEntity();

            if (oActor != null)
                selectBigCharacter(oActor);
        }

    }

    /// <summary>
    /// Returns null for any type other than weapon, robes or artifact.
    /// </summary>
    public ItemVisual getEquipmentVisual(emItem _eItemType)
    {
        ItemVisual oSelectedequipment = null;

        switch (_eItemType)
        {
            case emItem.Weapon:
                oSelectedequipment = m_oWeapon;
                break;
            case emItem.Robes:
                oSelectedequipment = m_oRobes;
                break;
            case emItem.Artifact:
                oSelectedequipment = m_oArtifact;
                break;
        }

        return oSelectedequipment;
    }

    /// <summary>
    /// Requires a selected entity. It does nothing if that character cannot equip the item or the
    /// item's type has no slot. Turning the highlight off plays the slot's cursor-exit events to
    /// restore its normal look.
    /// </summary>
    public void highlightOnOffItem(Item _oEquipment, bool _bHighlight)
    {
        if (!m_oSelectedGameEntity.m_oCharacter.canEquip(_oEquipment))
            return;

        InventoryItemVisual oEquipmentVisual = null;

        switch (_oEquipment.m_iType)
        {
            case emItem.Weapon:
                oEquipmentVisual = m_oWeapon;
                break;
            case emItem.Robes:
                oEquipmentVisual = m_oRobes;
                break;
            case emItem.Artifact:
                oEquipmentVisual = m_oArtifact;
                break;
        }

        if (Utils.isNull(oEquipmentVisual))
            return;

        if (_bHighlight)
            oEquipmentVisual.playOnEquipmentTargetHocEvents();
        else
            HOCUtils.playHOCEvents(oEquipmentVisual.m_oCursorTarget.m_oOnCursorExit);
    }

    /// <summary>
    /// The previous selection is cleared only when a different actor is chosen. Followers are
    /// replaced by their leader, so the stored selection is never a follower.
    /// </summary>
    public void selectBigCharacter(GameEntity _oActor, bool _bForce = false)
    {
        SceneSingleton<PopUpManager>.Instance.hidePopUp();
        if (m_oSelectedGameEntity != null && m_oSelectedGameEntity != _oActor)
            unSelectBigCharacter();

        if (_oActor.isFollower())
            m_oSelectedGameEntity = _oActor.m_oLeader;
        else
            m_oSelectedGameEntity = _oActor;

        showPersonalInventory();

        Singleton<EventManager>.Instance.TriggerEvent("GameEntitySelected");
    }

    public void unSelectBigCharacter()
    {
        m_oSelectedGameEntity = null;
    }

    /// <summary>
    /// Refreshes only when there is a selection, because showPersonalInventory dereferences it.
    /// </summary>
    public void updatePersonalInventory()
    {
        if (m_oSelectedGameEntity != null)
            showPersonalInventory();
    }

    private void showPersonalInventory()
    {
        // Children are destroyed from the last index down to 0.
        int childs = m_oItemsParent.childCount;

        for (int i = childs - 1; i >= 0; i--)
        {
            GameObject.Destroy(m_oItemsParent.GetChild(i).gameObject);
        }

        // Cleared so the clicked item does not carry over from the previous selection.
        m_oClickedItemVisual = null;

        // Crystals hide the equipment panel and return early, leaving slot icons and frames as
        // they were.
        bool bIsCharacter = !m_oSelectedGameEntity.isCrystal();

        m_oEquipment.gameObject.SetActive(bIsCharacter);
        if (!bIsCharacter)
            return;

        var oCharacter = m_oSelectedGameEntity.m_oCharacter;

        // Each equipped slot is shown only when the character has something in it.
        if (oCharacter.m_oWeapon != null)
            showItem(oCharacter.m_oWeapon.Item, m_oSelectedGameEntity);
        if (oCharacter.m_oRobes != null)
            showItem(oCharacter.m_oRobes.Item, m_oSelectedGameEntity);
        if (oCharacter.m_oArtifact != null)
            showItem(oCharacter.m_oArtifact.Item, m_oSelectedGameEntity);

        updateIconesAndFramesPersonalInventory();

        this.gameObject.SetActive(true);
    }

    /// <summary>
    /// Casts the item to Equipment and assigns the actor as owner of its modifiers, so only
    /// equipment items may be passed here.
    /// </summary>
    void showItem(Item _oItem, GameEntity _oActor)
    {
        int iindex;
        if (_oItem.m_iType == emItem.Weapon) iindex = 0;
        else if (_oItem.m_iType == emItem.Robes) iindex = 1;
        else iindex = 2;

        m_aoEquippedItemsButtons[iindex].initialize(_oItem);

        GameUtils.setPerksSkillOwner(_oActor, _oActor, ((Equipment)_oItem).m_aoModifiers, false);
    }

    /// <summary>
    /// Icons and frames both come from getEquipedItem, so an empty slot has its image and its
    /// default frame hidden together.
    /// </summary>
    private void updateIconesAndFramesPersonalInventory()
    {
        var oPartyData = m_oSelectedGameEntity.m_oCharacter;

        setIcon(m_oWeapon, oPartyData.getEquipedItem(emItem.Weapon));
        setIcon(m_oRobes, oPartyData.getEquipedItem(emItem.Robes));
        setIcon(m_oArtifact, oPartyData.getEquipedItem(emItem.Artifact));

        setFrame(m_oWeapon, oPartyData.getEquipedItem(emItem.Weapon));
        setFrame(m_oRobes, oPartyData.getEquipedItem(emItem.Robes));
        setFrame(m_oArtifact, oPartyData.getEquipedItem(emItem.Artifact));
    }

    void setFrame(ItemVisual _oItemVisual, Item _oItem)
    {
        _oItemVisual.m_oDefaultFrame.enabled = (_oItem != null);
    }


    void setIcon(ItemVisual _oItemVisual, Item _oItem)
    {
        // The item is stored even when null, so the visual reflects an empty slot.
        _oItemVisual.m_oItem = _oItem;
        _oItemVisual.m_oImage.enabled = (_oItem != null);
        if (_oItem != null)
            _oItemVisual.m_oImage.sprite = _oItem.m_oSprite;
    }

    /// <summary>
    /// Disables the tab button, then runs its click handler before changing to the skills state,
    /// matching the order used for a real gamepad tab press.
    /// </summary>
    public void simulateSkillTabButtonPressed()
    {
        m_oSkillsButton.enable(false);
        m_oSkillsButton.onMouseClick();
        toSkills();
    }

    public void simulateInventoryTabButtonPressed()
    {
        m_oInventoryButton.enable(false);
        m_oInventoryButton.onMouseClick();
        toInventory();
    }

    public GameEntity getSelectedGameEntity()
    {
        return m_oSelectedGameEntity;
    }

    public GameEntity[] GameEntities => m_oFormationComponent.EntitiesInFormation;

    public FormationComponent FormationComponent => m_oFormationComponent;

    public CharacterInfoComponent CharacterInfoComponent => m_oCharacterInfoComponent;

    /// <summary>
    /// Stores the list reference without copying it, and must be called before GameEntitiesUsed is
    /// read.
    /// </summary>
    public void setGameEntitiesUsed(List<PartyCharacterData> _aoEntities) {
        m_aoGameEntities = _aoEntities;
    }

    /// <summary>
    /// Returns a new array on each read, so changes to it do not reach the stored list.
    /// </summary>
    public PartyCharacterData[] GameEntitiesUsed => m_aoGameEntities.ToArray();
}
