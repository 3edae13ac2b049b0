/*
 * Runs the target-picking step that follows clicking a usable item in the team-screen inventory.
 * The step becomes active through the "start_inventory_target_selection" event. activate reads the
 * clicked item and marks valid targets: party entities for adventurer and crystal items, inventory
 * equipment for the other kinds. Each update checks cancel first and then dispatches on the item's
 * selection target to a check method. A check that accepts a target starts the matching level-up
 * or upgrade screen and consumes the item. deactivate clears the markers and unlocks the cursor
 * targets, the gamepad and the menu flags.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using RiftAnalytics;

public class UpdateItemTargetSelectionInventory : Behavior
{
    #region Variables
    /// <summary>
    /// State entered on cancel, when no equipment can be marked, and after an upgrade stone has
    /// been applied.
    /// </summary>
    [SerializeField] private State m_oGoBackTo;
    /// <summary>
    /// State that consumeItem switches to after every use of an item.
    /// </summary>
    [SerializeField] private State m_oUpgradeState;
    [SerializeField] private TransmutationStoneScreen m_oTransmutationStoneState;
    [SerializeField] private TeamScreenNS m_oTeamScreen;
    [SerializeField] private UpdateTeamScreenInventory m_oInventoryScreen;
    /// <summary>
    /// Set in activate from the inventory screen's clicked visual; every check method reads its
    /// type and selection target.
    /// </summary>
    private Item m_oSelectedItem;
    /// <summary>
    /// First pick in the two-step EquipmentAdventurer flow. Null means the equipment has not been
    /// chosen yet, and activate resets it so each use starts at that step.
    /// </summary>
    private Equipment m_oSelectedEquipment;

    /// <summary>
    /// Filled only by setEntitiesMarkersTo(true, ...); gamepad cycling walks it and
    /// stopForcingMarkers iterates it.
    /// </summary>
    private List<GameEntity> m_aoEntitiesAvailable = new List<GameEntity>();
    private List<ItemVisual> m_aoItemsAvailable = new List<ItemVisual>();

    /// <summary>
    /// Cursor targets disabled while a target is being chosen so they cannot catch the click;
    /// deactivate re-enables them.
    /// </summary>
    [SerializeField] private CursorTarget[] m_aoTargetsToIgnore;

    /// <summary>
    /// Current gamepad choice, which starts on the first marked entity.
    /// </summary>
    private GameEntity m_oEntitySelected;
    /// <summary>
    /// First equipment visual marked; activate treats null as "nothing to upgrade".
    /// </summary>
    private ItemVisual m_oItemSelected;

    [SerializeField] private GameObject m_oPopUp;
    [SerializeField] private TextMeshProUGUI m_oPopUpText;

    [SerializeField] private Transform m_oAdventurer;
    [SerializeField] private Transform m_oEquipment;

    [SerializeField] private string m_sAdventurerText;
    [SerializeField] private string m_sCrystalText;
    [SerializeField] private string m_sEquipmentText;
    [SerializeField] private string m_sAdventurerTransmutationText;
    #endregion

    #region Main Methods
    private void OnEnable()
    {
        Singleton<EventManager>.Instance.StartListening("start_inventory_target_selection", startTargetSelection);
    }

    private void OnDisable()
    {
        // Skips unsubscribing when the event manager singleton already reports null.
        if (Singleton<EventManager>.isNull())
            return;

        Singleton<EventManager>.Instance.StopListening("start_inventory_target_selection", startTargetSelection);
    }

    private void startTargetSelection()
    {
        // Only makes this behaviour's state current; the selection set-up is done in activate.
        m_oState.changeToMe();
    }

    public override void activate()
	{
		base.activate();

        // Clears any equipment picked in an earlier use so the two-step flow begins at its
        // equipment step.
        m_oSelectedEquipment = null;

        m_oSelectedItem = m_oInventoryScreen.getClickedItem().m_oItem;

        m_oPopUp.gameObject.SetActive(true);

        eSelectionTarget eSelectionTarget = m_oSelectedItem.getSelectionTarget();

        // Adventurer, Crystal and AdventurerCrystal pick among party entities; Equipment,
        // WeaponRobe and EquipmentAdventurer all begin by picking equipment.
        if (eSelectionTarget == eSelectionTarget.Adventurer || eSelectionTarget == eSelectionTarget.Crystal || eSelectionTarget == eSelectionTarget.AdventurerCrystal)
        {
            setEntitiesMarkersTo(true, eSelectionTarget);

            m_oPopUp.transform.position = m_oAdventurer.position;
            // Only Adventurer gets the adventurer prompt; Crystal and AdventurerCrystal both show
            // the crystal prompt.
            m_oPopUpText.text = eSelectionTarget == eSelectionTarget.Adventurer ? Utils.getTranslation("teamscreen_selectAdventurer") : Utils.getTranslation("teamscreen_selectCrystal");

            // Blocks the current menu while an entity is picked; deactivate clears the flag.
            if(SceneSingleton<MenuManager>.Instance.m_oCurrentMenu != null)
                SceneSingleton<MenuManager>.Instance.m_oCurrentMenu.m_bBlock = true;
        }
        else
        {
            setItemMarkersTo(true);

            // With no equipment to mark, the step returns to m_oGoBackTo at once, and the return
            // skips the cursor and gamepad locks below.
            if (m_oItemSelected == null)
			{
                m_oGoBackTo.changeToMe();
                return;    
            }
            
            m_oPopUp.transform.position = m_oEquipment.position;
            m_oPopUpText.text = Utils.getTranslation("teamscreen_selectEquipment");
        }

        // Disables the ignored cursor targets and locks team-screen gamepad input until
        // deactivate.
        setCursorTargetsTo(false);
        m_oTeamScreen.m_bLockedGamepad = true;

        if (SceneSingleton<MenuManager>.Instance.m_oCurrentMenu != null)
            SceneSingleton<MenuManager>.Instance.getCurrentModule().m_bForceFocus = true;
    }

	public override void deactivate()
	{
		base.deactivate();

        // A gamepad pick leaves a targeted marker and cursor target that a mouse pick does not, so
        // only the gamepad path resets them.
        if(RewiredManager.USING_GAMEPAD)
        {
            if (m_oEntitySelected != null)
                m_oEntitySelected.m_oSelectable.resetMarkersUI();

            SceneSingleton<CursorManager>.Instance.setGamepadCursorTarget(null);
        }

        m_oPopUp.gameObject.SetActive(false);

        // Runs before setEntitiesMarkersTo(false, ...) below clears m_aoEntitiesAvailable, so it
        // still reaches the entities that were marked.
        if (m_oSelectedItem.getSelectionTarget() == eSelectionTarget.Adventurer || m_oSelectedItem.getSelectionTarget() == eSelectionTarget.EquipmentAdventurer)
            stopForcingMarkers();

        setItemMarkersTo(false);
        // AdventurerCrystal lets every non-follower pass the filter, so markers are cleared on
        // adventurers and crystals alike.
        setEntitiesMarkersTo(false, eSelectionTarget.AdventurerCrystal);
        setCursorTargetsTo(true);
        stopForcingMarkers();

        m_oTeamScreen.m_bLockedGamepad = false;

        // NOTE: el problema es que estamos en el combatManager que pertenece a otro bloque
        if (SceneSingleton<MenuManager>.Instance.m_oCurrentMenu != null)
        {
            SceneSingleton<MenuManager>.Instance.m_oCurrentMenu.m_bBlock = false;
            SceneSingleton<MenuManager>.Instance.getCurrentModule().m_bForceFocus = false;
        }
    }
	
	public override void update()
	{
		base.update();

        // Cancel is checked before any target, so it wins over a click in the same frame.
        if (GameUtils.cancelButton())
        {
            m_oGoBackTo.changeToMe();
            return;
        }

        if (updateTargetSelection())
            return;
    }
    
    /// <summary>
    /// Marks the entities valid for _eTarget. Followers are always skipped. AdventurerCrystal
    /// passes every other entity. For Crystal, bCrystal is true and bCharacter false, so only
    /// entities with isCrystal() true pass. For Adventurer the flags are flipped, so only
    /// non-crystals pass. The item's canBeUsed then filters each character. With _bValue false the
    /// list is cleared and left empty.
    /// </summary>
    public void setEntitiesMarkersTo(bool _bValue, eSelectionTarget _eTarget)
    {
        GameEntity[] aoEntities = m_oTeamScreen.GameEntities;
        m_aoEntitiesAvailable.Clear();

        bool bCrystal = _eTarget == eSelectionTarget.Crystal || _eTarget == eSelectionTarget.AdventurerCrystal;
        bool bCharacter = _eTarget == eSelectionTarget.Adventurer || _eTarget == eSelectionTarget.AdventurerCrystal;

        foreach (GameEntity oEntity in aoEntities)
        {
            if (oEntity.isFollower())
                continue;

            if (_eTarget == eSelectionTarget.AdventurerCrystal || (bCrystal == oEntity.isCrystal() && bCharacter != oEntity.isCrystal()))
            {
                if (m_oSelectedItem.canBeUsed(oEntity.m_oCharacter))
                {
                    oEntity.m_oSelectable.forcePossibleMarker(_bValue);
                    oEntity.m_oSelectable.resetMarkersUI();

                    if (_bValue)
                        m_aoEntitiesAvailable.Add(oEntity);
                }
            }
        }

        if (_bValue)
            m_oEntitySelected = m_aoEntitiesAvailable.Count > 0 ? m_aoEntitiesAvailable[0] : null;
    }

    /// <summary>
    /// RB moves to the next entity and wraps around the list, and LB uses Utils.getPreviousSafe.
    /// Accept stores the chosen entity's CursorTarget in CursorManager.TargetClicked, which turns
    /// the gamepad pick into a click.
    /// </summary>
    private void checkGamepadEntities()
    {
        if (RewiredManager.USING_GAMEPAD && m_oEntitySelected != null)
        {
            if (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("RB"))
            {
                m_oEntitySelected.m_oSelectable.resetMarkersUI();
                int iIndex = m_aoEntitiesAvailable.IndexOf(m_oEntitySelected);
                m_oEntitySelected = Utils.getNextCircular(m_aoEntitiesAvailable, iIndex);
                m_oEntitySelected.showUIAsTargeted(false);
            }
            if (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("LB"))
            {
                m_oEntitySelected.m_oSelectable.resetMarkersUI();
                int iIndex = m_aoEntitiesAvailable.IndexOf(m_oEntitySelected);
                m_oEntitySelected = Utils.getPreviousSafe(m_aoEntitiesAvailable, iIndex);
                m_oEntitySelected.showUIAsTargeted(false);
            }

            if (GameUtils.acceptButton(true, true))
            {
                m_oEntitySelected.m_oSelectable.resetMarkersUI();
                CursorManager.TargetClicked = m_oEntitySelected.GetComponentInChildren<CursorTarget>();
            }
        }
    }

    /// <summary>
    /// Marks only equipment items, leaving out artifacts when the item is WeaponRobe, and selects
    /// the first one marked. Unmarking clears the list but keeps m_oItemSelected.
    /// </summary>
    public void setItemMarkersTo(bool _bValue)
    {
        m_aoItemsAvailable.Clear();

        foreach (InventoryItemVisual oItem in m_oInventoryScreen.getItemsVisuals())
        {
            if (!oItem.m_oItem.isEquipment())
                continue;

            if (m_oSelectedItem.getSelectionTarget() == eSelectionTarget.WeaponRobe && oItem.m_oItem.m_iType == emItem.Artifact)
                continue;

            oItem.setSelectionTargetTo(_bValue);

            if (_bValue)
                m_aoItemsAvailable.Add(oItem);
        }

        if (_bValue)
        {
            // When no equipment qualifies, the selection is nulled; activate reads that null to
            // leave this step.
            if (Utils.isNullOrEmpty(m_aoItemsAvailable))
            {
                m_oItemSelected = null;
                return;
            }

            m_oItemSelected = m_aoItemsAvailable[0];
        }
    }

    /// <summary>
    /// Acts only on entities still held in m_aoEntitiesAvailable.
    /// </summary>
    public void stopForcingMarkers()
    {
        for (int i = 0; i < m_aoEntitiesAvailable.Count; i++)
        {
            m_aoEntitiesAvailable[i].m_oSelectable.stopForcingMarkers();
        }
    }

    // Main logic to know what to do when clicking on an enemy/ally
    private bool updateTargetSelection()
    {
        switch (m_oSelectedItem.getSelectionTarget())
        {
            case eSelectionTarget.Adventurer:
                return checkAdventurerTarget();
            case eSelectionTarget.Crystal:
                return checkCrystalTarget();
            case eSelectionTarget.AdventurerCrystal:
                // The clicked entity decides the branch, with the gamepad choice as fallback. A
                // crystal goes to the crystal check, and anything else, null included, goes to the
                // adventurer check.
                GameEntity oTarget = CursorManager.getClickedGameEntity() ?? m_oEntitySelected;
                return oTarget != null && oTarget.isCrystal() ? checkCrystalTarget() : checkAdventurerTarget();
            case eSelectionTarget.Equipment:
            case eSelectionTarget.WeaponRobe:
                return checkEquipmentTarget();
            case eSelectionTarget.EquipmentAdventurer:
                return checkEquipmentAdventurerTarget();
            default:
                return false;
        }
    }

    // Check when the target has to be an adventurer
    private bool checkAdventurerTarget()
    {
        // Gamepad input is read first so that an accept in this frame is seen by the click lookup
        // below.
        checkGamepadEntities();

        GameEntity oEntity = CursorManager.getClickedGameEntity();
        if (oEntity == null)
            return false;

        // This check runs before the crystal and follower checks, so any entity failing canBeUsed
        // shows the error popup and is not used.
        if (!m_oSelectedItem.canBeUsed(oEntity.m_oCharacter))
        {
            PopUpManager.instantiatePopUpMessage(Utils.getTranslation("ui_adventurerMaxLevelError"));
            return false;
        }

        if (oEntity.isCrystal())
            return false;

        if (oEntity.isFollower())
            return false;

        // This is a separate if, outside the else-if chain that starts below; a HeroElixir matches
        // none of the chain's types, so only the Common stat upgrade runs.
        if (m_oSelectedItem.m_iType == emItem.HeroElixir)
            initStatSkill(oEntity, eSkillRarity.Common);

        if (m_oSelectedItem.m_iType == emItem.StatCore)
            initStatSkill(oEntity, eSkillRarity.Rare);

        else if (m_oSelectedItem.m_iType == emItem.SkillTome)
            initNewSkill(oEntity);

        else if (m_oSelectedItem.m_iType == emItem.SkillElixir)
            initUpgradeSkill(oEntity);

        else if (m_oSelectedItem.m_iType == emItem.TransmutationStone)
            initTransmutationStone(oEntity);
        
        // Unmarks using the item's own target, then consumeItem switches to m_oUpgradeState.
        setEntitiesMarkersTo(false, m_oSelectedItem.getSelectionTarget());
        consumeItem();

        return true;
    }

    // Check when the target has to be a crystal
    private bool checkCrystalTarget()
    {
        checkGamepadEntities();

        GameEntity oEntity = CursorManager.getClickedGameEntity();
        // Non-crystal clicks are ignored silently, with no popup.
        if (oEntity == null || !oEntity.isCrystal())
            return false;

        // UpgradeJewel opens the Epic skill upgrade; Gem offers a pick of new skills.
        if (m_oSelectedItem.m_iType == emItem.UpgradeJewel)
            initUpgradeSkill(oEntity);

        else if(m_oSelectedItem.m_iType == emItem.Gem)
            initNewSkill(oEntity);

        setEntitiesMarkersTo(false, m_oSelectedItem.getSelectionTarget());
        consumeItem();

        return true;
    }

    // Check when the target has to be an equipment item
    private bool checkEquipmentTarget()
    {
        Equipment oEquipment = CursorManager.getClickedEquipment();
        if (oEquipment == null)
            return false;

        // WeaponRobe items can never upgrade artifacts, matching the filter in setItemMarkersTo.
        if (m_oSelectedItem.getSelectionTarget() == eSelectionTarget.WeaponRobe && oEquipment.m_iType == emItem.Artifact)
            return false;

        // Rejects the team screen's equipped weapon, robes and artifact slots.
        if (isFromInventory())
            return false;

        initUpgradeStone(oEquipment);
        consumeItem();
        // Runs after consumeItem, so the step ends in m_oGoBackTo and not in the upgrade state.
        m_oGoBackTo.changeToMe();

        return true;
    }

    private bool isFromInventory()
    {
        // Returns true when the clicked target's ItemVisual is one of the three equipped-slot
        // visuals.
        ItemVisual oItemVisual = CursorManager.TargetClicked.GetComponent<ItemVisual>();

        if (oItemVisual == m_oTeamScreen.getEquipmentVisual(emItem.Weapon))
            return true;

        if(oItemVisual == m_oTeamScreen.getEquipmentVisual(emItem.Robes))
            return true;
        
        if(oItemVisual == m_oTeamScreen.getEquipmentVisual(emItem.Artifact))
            return true;

        return false;
    }

    // Check when the target has to be an equipment item and then an adventurer
    private bool checkEquipmentAdventurerTarget()
    {
        // First step: store the clicked equipment, then switch the markers and popup to
        // adventurers. Returning true ends this frame, and later frames go on to the second step.
        if (m_oSelectedEquipment == null)
        {
            m_oSelectedEquipment = CursorManager.getClickedEquipment();
            if (m_oSelectedEquipment == null)
                return false;

            if (isFromInventory())
            {
                m_oSelectedEquipment = null;
                return false;
            }

            m_oPopUp.transform.position = m_oAdventurer.position;
            m_oPopUpText.text = Utils.getTranslation("teamscreen_selectTransmutation");

            setItemMarkersTo(false);
            setEntitiesMarkersTo(true, eSelectionTarget.Adventurer);

            if (SceneSingleton<MenuManager>.Instance.m_oCurrentMenu != null)
                SceneSingleton<MenuManager>.Instance.m_oCurrentMenu.m_bBlock = true;

            return true;
        }

        checkGamepadEntities();

        GameEntity oEntity = CursorManager.getClickedGameEntity();
        if (oEntity == null)
            return false;

        // consumeItem switches to the upgrade state. initTransmutationStone runs after it, so the
        // transmutation screen is the state left active.
        setEntitiesMarkersTo(false, eSelectionTarget.Adventurer);
        consumeItem();

        initTransmutationStone(oEntity);
        return true;
    }

    private void initStatSkill(GameEntity _oEntity, eSkillRarity _eRarity)
    {
        // The rarity comes from the caller: Common for HeroElixir, Rare for StatCore.
        SceneSingleton<LevelUpManager>.Instance.showUpgradeStats(_oEntity.m_oCharacter, _eRarity);
    }

    private void initUpgradeSkill(GameEntity _oEntity)
    {
        // Skill upgrades opened here always use Epic rarity, whatever the item.
        SceneSingleton<LevelUpManager>.Instance.showUpgradeSkills(_oEntity.m_oCharacter, eSkillRarity.Epic);
    }

    private void initNewSkill(GameEntity _oEntity)
    {
        SceneSingleton<LevelUpManager>.Instance.showPick3Skills(_oEntity.m_oCharacter);
    }

    private void initTransmutationStone(GameEntity _oEntity)
    {
        m_oTransmutationStoneState.changeToMe();
        // Passes m_oSelectedEquipment, which stays null when this is reached from
        // checkAdventurerTarget.
        m_oTransmutationStoneState.init(_oEntity, m_oSelectedEquipment);
    }

    private void initUpgradeStone(Equipment _oEquipment)
    {
        string sInstanceID = _oEquipment.InstanceID;

        // Finds the stored inventory data by the equipment's instance id and raises its upgrade
        // level by one.
        ItemData oItem = SceneSingleton<GameCommon>.Instance.getItemDataFromInventory(sInstanceID);
        oItem.m_iUpgrade++;

        SceneSingleton<AnalyticsManager>.Instance.handleRiftEvent(new upgrade_item(_oEquipment));

        // Refreshes the entities in formation so they reflect the upgraded item.
        GameUtils.updateEntities(m_oTeamScreen.FormationComponent.EntitiesInFormation);
    }

    private void setCursorTargetsTo(bool _bIsActive)
    {
        // Toggles a target only when its state differs, and uses the variants that play no events.
        for(int i = 0; i < m_aoTargetsToIgnore.Length; i++)
        {
            CursorTarget oTarget = m_aoTargetsToIgnore[i];
            if(_bIsActive && !oTarget.isEnabled())
              oTarget.enableWithoutPlayingEvents();

            else if (!_bIsActive && oTarget.isEnabled())
              oTarget.disableWithoutPlayingEvents();
        }
    }

    private void consumeItem()
    {
        m_oSelectedItem.consume();
        // Refreshes the inventory view after consuming, so a used-up item stops showing.
        m_oInventoryScreen.updateItems();

        m_oUpgradeState.changeToMe();
    }
    #endregion
}
