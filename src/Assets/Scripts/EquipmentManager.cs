/*
 * Drives two equipment choice screens inside a run: a pick-three offer, filled from item spawners,
 * a probability table or a transmutation roll, and a level-up screen that lists the run's
 * equipment. Awake pre-builds pooled visuals that showItem reuses and hideItems deactivates. The
 * show methods record where the offer came from, so reRoll can draw again from the same source,
 * and set m_bUpgrading or m_bPicking3. update then polls the clicked cursor target each frame to
 * apply the pick or the upgrade. exit, reached after a choice or on the "exit_run" event, hides
 * everything and clears that state.
 */
using UnityEngine;
using System.Collections.Generic;

public class EquipmentManager : SceneSingleton<EquipmentManager>
{
    /// <summary>
    /// Visuals shown on the level-up screen. update matches clicks against these, and both
    /// showLevelupEquipment and resetLastUsed empty the list.
    /// </summary>
    List<ItemVisual> m_aoUpgradeItems = new List<ItemVisual>();

    /// <summary>
    /// Mode flags read by update, which checks upgrading before picking. When both are false,
    /// isEquipmentManagerFinished returns true.
    /// </summary>
    private bool m_bUpgrading = false;
    private bool m_bPicking3 = false;

    [SerializeField] private GameObject m_oEquipmentPrefab;

    [SerializeField] private CursorTarget m_oRerollTarget;

    /// <summary>
    /// Pick-three slot visuals, one for each entry of m_aoEquipmentItemVisualsContainer, indexed by
    /// slot number.
    /// </summary>
    List<EquipmentVisual> m_aoPick3 = new List<EquipmentVisual>();

    /// <summary>
    /// Offer sources remembered for reRoll. Only one is used, checked in this order: transmutation,
    /// then probability table, then spawners.
    /// </summary>
    private List<ItemSpawner> m_aoLastSpawnersUsed = new List<ItemSpawner>();
    private EquipmentProbabilityTable m_oLastProbabilityTableUsed = null;
    private Equipment m_oTransmutatedEquipment = null;
    private PartyCharacterData m_oTransmutatedCharacter = null;

    protected override void Awake()
    {
        base.Awake();

        // Pre-creates 50 weapon and 50 robe visuals as a pool; showItem takes the first disabled
        // child of each parent instead of instantiating.
        for (int i = 0; i < 50; i++)
        {
            Utils.clone(m_oEquipmentPrefab, SceneSingleton<ManagementUI>.Instance.m_oInventoryWeaponsItems, true);
            Utils.clone(m_oEquipmentPrefab, SceneSingleton<ManagementUI>.Instance.m_oInventoryRobesItems, true);
        }

        // Deactivates the new clones so showItem can find them as disabled children, and hides the
        // pick-three slots.
        hideItems();

        for (int i = 0; i < SceneSingleton<ManagementUI>.Instance.m_aoEquipmentItemVisualsContainer.Count; i++)
            m_aoPick3.Add(SceneSingleton<ManagementUI>.Instance.m_aoEquipmentItemVisualsContainer[i].GetComponentInChildren<EquipmentVisual>(true));

    }

    private void OnEnable()
    {
        Singleton<EventManager>.Instance.StartListening("exit_run", exit);
    }

    private void OnDisable()
    {
        // Skips unregistering when no EventManager instance is present.
        if (Singleton<EventManager>.isNull())
            return;

        Singleton<EventManager>.Instance.StopListening("exit_run", exit);
    }

    /// <summary>
    /// Clears every reroll source. Spawners are appended with AddRange, so without this an earlier
    /// offer's spawners would stay at the front of the list and reRoll would keep drawing from
    /// them.
    /// </summary>
    private void resetLastUsed() {
        m_oTransmutatedEquipment = null;
        m_oTransmutatedCharacter = null;
        m_aoLastSpawnersUsed.Clear();
        m_oLastProbabilityTableUsed = null;
        m_aoUpgradeItems.Clear();
    }

    public void showPick3Equipment(ItemSpawner[] _oaSpawners)
    {
        // Spawners are appended, not replaced; reRoll later reads the first getPick3EquipmentCount
        // entries.
        m_aoLastSpawnersUsed.AddRange(_oaSpawners);

        List<Item> aoItems = new List<Item>();
        // Slot i takes its item from _oaSpawners[i], so the array needs at least
        // getPick3EquipmentCount entries.
        for (int i = 0; i < SceneSingleton<GameCommon>.Instance.getPick3EquipmentCount(); i++)
        {
            aoItems.Add(_oaSpawners[i].getItem());
        }
        
        setUpPick3Equipment(aoItems);

        GameUtils.setActive(SceneSingleton<ManagementUI>.Instance.m_oEquipmentPick3Screen.gameObject, true);
    }

    public void showPick3Equipment(ItemSpawner _oSpawner) {
        // Reuses the same spawner for every slot, so this overload covers at most three slots.
        showPick3Equipment(new ItemSpawner[] { _oSpawner, _oSpawner, _oSpawner });
    }

    public void showPick3Equipment(EquipmentProbabilityTable _oTable) {
        m_oLastProbabilityTableUsed = _oTable;

        List<Item> aoItems = new List<Item>();
        for (int i = 0; i < SceneSingleton<GameCommon>.Instance.getPick3EquipmentCount(); i++) {
            aoItems.Add(_oTable.getItem(0f));
        }

        setUpPick3Equipment(aoItems);

        GameUtils.setActive(SceneSingleton<ManagementUI>.Instance.m_oEquipmentPick3Screen.gameObject, true);
    }

    public void showPick3Transmutation(Equipment m_oTransmutatedItem, PartyCharacterData _oChar) {
        m_oTransmutatedEquipment = m_oTransmutatedItem;
        m_oTransmutatedCharacter = _oChar;

        List<Item> aoItems = new List<Item>();
        for (int i = 0; i < SceneSingleton<GameCommon>.Instance.getPick3EquipmentCount(); i++) {
            // Each slot rolls its own tier from the transmutation luck table, starting from the
            // source item's tier, and the items already chosen are passed to getRandomEquipment
            // along with it.
            eEquipmentTier eTier = SceneSingleton<CommonStats>.Instance.m_oTransmutationLuckTable.getNewTier(m_oTransmutatedItem.m_iTier);
            Item oItem = SceneSingleton<ContentManager>.Instance.getRandomEquipment(true, _oChar, "NODE", aoItems, eTier);
            aoItems.Add(oItem);
        }

        setUpPick3Equipment(aoItems);
        
        GameUtils.setActive(SceneSingleton<ManagementUI>.Instance.m_oEquipmentPick3Screen.gameObject, true);

    }

    /// <summary>
    /// Shared by every show path and by reRoll: fills the first getPick3EquipmentCount slot
    /// visuals, enters pick mode and reveals those slots. _aoItems needs at least that many
    /// entries.
    /// </summary>
    void setUpPick3Equipment(List<Item> _aoItems) {
        SceneSingleton<RewiredManager>.Instance.LockInputs(1);

        for (int i = 0; i < SceneSingleton<GameCommon>.Instance.getPick3EquipmentCount(); i++) {
            m_aoPick3[i].initialize(_aoItems[i]);
        }

        m_bPicking3 = true;

        for (int i = 0; i < SceneSingleton<GameCommon>.Instance.getPick3EquipmentCount(); i++) {
            SceneSingleton<ManagementUI>.Instance.m_aoEquipmentItemVisualsContainer[i].SetActive(true);
        }

        // Called once the slots hold their items, after the spawners have been read.
        ItemSpawner.cleanUsedItems();
    }

    void reRoll() {
        List<Item> aoItems = new List<Item>();
        // Draws a fresh offer from the same source as the current one: a pending transmutation is
        // checked first, then a probability table, then the remembered spawners.
        if (m_oTransmutatedEquipment != null) {
            for (int i = 0; i < SceneSingleton<GameCommon>.Instance.getPick3EquipmentCount(); i++) {
                eEquipmentTier eTier = SceneSingleton<CommonStats>.Instance.m_oTransmutationLuckTable.getNewTier(m_oTransmutatedEquipment.m_iTier);
                Item oItem = SceneSingleton<ContentManager>.Instance.getRandomEquipment(true, m_oTransmutatedCharacter, "NODE", aoItems, eTier);
                aoItems.Add(oItem);
            }
        }
        else if (m_oLastProbabilityTableUsed != null) {
            for (int i = 0; i < SceneSingleton<GameCommon>.Instance.getPick3EquipmentCount(); i++) {
                aoItems.Add(m_oLastProbabilityTableUsed.getItem(0f));
            }
        }
        else if (m_aoLastSpawnersUsed.Count > 0) {
            for (int i = 0; i < SceneSingleton<GameCommon>.Instance.getPick3EquipmentCount(); i++) {
                aoItems.Add(m_aoLastSpawnersUsed[i].getItem());
            }
        }

        setUpPick3Equipment(aoItems);
    }

    public void showLevelupEquipment()
    {
        // Cleared first, so clicks match only the visuals from this opening of the screen.
        m_aoUpgradeItems.Clear();

        GameUtils.setActive(SceneSingleton<ManagementUI>.Instance.m_oEquipmentLevelUpScreen.gameObject, true);
        // Called with the default filters, so only the weapon and robe split in
        // createUpgradeEquipment limits what is listed.
        createUpgradeEquipment();
        m_bUpgrading = true;
    }

    /// <summary>
    /// Lists each Equipment from getNonBasicEquipmentsEquippedOrAll that passes both filters.
    /// Example: with _iEquipmentFilter set to emItem.Weapon a robe fails; with an adventurer filter
    /// set, an item whose m_iRestriction is Null still passes.
    /// </summary>
    private void createUpgradeEquipment(emItem _iEquipmentFilter = emItem.None, eAdventurerClass _iAdventurerFilter = eAdventurerClass.Null)
    {
        List<Item> aoItems = GameCommon.CurrentRun.getNonBasicEquipmentsEquippedOrAll();

        for (int i = 0; i < aoItems.Count; i++)
        {
            bool bShow = true;

            Equipment oEquipment = aoItems[i] as Equipment;

            if (oEquipment != null)
            {
                bShow = (_iEquipmentFilter == emItem.None || _iEquipmentFilter.HasFlag(oEquipment.m_iType));

                if (bShow)
                    bShow = (_iAdventurerFilter == eAdventurerClass.Null || oEquipment.m_iRestriction == eAdventurerClass.Null || oEquipment.m_iRestriction.HasFlag(_iAdventurerFilter));
            }

            // Entries that are not Equipment are never shown. Weapon is tested before Robes, so an
            // item flagged as both goes to the weapons list, and one with neither flag is skipped.
            if (bShow && oEquipment != null)
            {
                if (oEquipment.m_iType.HasFlag(emItem.Weapon))
                    showItem(aoItems[i], SceneSingleton<ManagementUI>.Instance.m_oInventoryWeaponsItems, m_aoUpgradeItems);
                else if (oEquipment.m_iType.HasFlag(emItem.Robes))
                    showItem(aoItems[i], SceneSingleton<ManagementUI>.Instance.m_oInventoryRobesItems, m_aoUpgradeItems);
            }
        }
    }

    public bool isEquipmentManagerFinished()
    {
        // True only when neither screen is active; exit clears both flags.
        return !m_bUpgrading && !m_bPicking3;
    }

    /// <summary>
    /// Common teardown after a finished pick or upgrade and on the exit_run event.
    /// </summary>
    void exit()
    {
        resetLastUsed();
        hideItems();
        m_bUpgrading = false;
        m_bPicking3 = false;
        GameUtils.setActive(SceneSingleton<ManagementUI>.Instance.m_oEquipmentLevelUpScreen.gameObject, false);
        GameUtils.setActive(SceneSingleton<ManagementUI>.Instance.m_oEquipmentPick3Screen.gameObject, false);
    }

    public void showItem(Item _oItem, Transform _oParent, List<ItemVisual> _aoVisualList) {

        // Takes a pooled visual that Awake created and hideItems deactivated.
        EquipmentVisual oNewItem = Utils.getFirstDisabledChild(_oParent).GetComponent<EquipmentVisual>();
        oNewItem.initialize(_oItem);
        _aoVisualList.Add(oNewItem);

        // Shows the icon of the character who has the item equipped, or clears it when nobody
        // does.
        PartyCharacterData oCharacter = GameCommon.CurrentRun.getItemEquipper(_oItem);
        if (oCharacter != null)
            oNewItem.showIconEquipped(oCharacter.EntityPrefab, oCharacter);
        else
        {
            oNewItem.showIconEquipped(null, null);
        }

        // Activated last, so the next showItem call on this parent picks a different child.
        oNewItem.gameObject.SetActive(true);
    }

    private void hideItems()
    {
        for (int i = SceneSingleton<ManagementUI>.Instance.m_oInventoryRobesItems.childCount - 1; i >= 0; i--)
        {
            SceneSingleton<ManagementUI>.Instance.m_oInventoryRobesItems.GetChild(i).gameObject.SetActive(false);
        }

        for (int i = SceneSingleton<ManagementUI>.Instance.m_oInventoryWeaponsItems.childCount - 1; i >= 0; i--)
        {
            SceneSingleton<ManagementUI>.Instance.m_oInventoryWeaponsItems.GetChild(i).gameObject.SetActive(false);
        }

        for (int i = 0; i < SceneSingleton<ManagementUI>.Instance.m_aoEquipmentItemVisualsContainer.Count; i++)
        {
            SceneSingleton<ManagementUI>.Instance.m_aoEquipmentItemVisualsContainer[i].SetActive(false);
        }
    }

    public override void update()
    {
        base.update();

        if (m_bUpgrading)
        {
            // TargetClicked is compared with each upgrade visual's cursor target; with no match
            // this frame, the screen stays open.
            CursorTarget oTarget = CursorManager.TargetClicked;
            for (int i = 0; i < m_aoUpgradeItems.Count; i++)
            {
                if (m_aoUpgradeItems[i].m_oCursorTarget == oTarget)
                {
                    Item oItem = m_aoUpgradeItems[i].m_oItem;

                    // The upgrade goes to the inventory entry found by the item's InstanceID, not
                    // to the visual's Item object.
                    SceneSingleton<GameCommon>.Instance.getItemDataFromInventory(oItem.InstanceID).m_iUpgrade++;
                    SceneSingleton<RiftAnalytics.AnalyticsManager>.Instance.handleRiftEvent(new upgrade_item(oItem));
                    Singleton<EventManager>.Instance.TriggerEvent("item_visual_checked");

                    // exit followed by return ends the frame here, so the reroll check below never
                    // runs after an upgrade.
                    exit();
                    return;
                }
            }
        }
        else if (m_bPicking3)
        {
            CursorTarget oTarget = CursorManager.TargetClicked;
            for (int i = 0; i < SceneSingleton<GameCommon>.Instance.getPick3EquipmentCount(); i++)
            {
                if (m_aoPick3[i].m_oCursorTarget == oTarget)
                {
                    // selectPick3Item adds the item and calls exit, so the analytics event below
                    // reads the visual's item after the screens are hidden.
                    selectPick3Item(i);

                    Equipment oItem = m_aoPick3[i].m_oItem as Equipment;
                    if (oItem != null)
                        SceneSingleton<RiftAnalytics.AnalyticsManager>.Instance.handleRiftEvent(new select_equipment(oItem));
                    return;
                }
            }
        }

        // Reached only when no choice was made this frame; a click consumes a reroll and redraws
        // from the remembered source.
        if (SceneSingleton<CursorManager>.Instance.isClicked(m_oRerollTarget))
        {
            GameCommon.CurrentRun.consumeReroll();
            reRoll();
        }
    }

    public void selectPick3Item(int _iIndex)
    {
        var oVisual = m_aoPick3[_iIndex];

        // The chosen item joins the run before exit clears the reroll sources.
        GameCommon.CurrentRun.addItem(oVisual.m_oItem);

        exit();

        // Fired after exit, so listeners run with both screens hidden and both flags cleared.
        Singleton<EventManager>.Instance.TriggerEvent("pick3pickedEquipment");
    }

    public CursorTarget getPick3Item(uint _iIndex)
    {
        // Slot indices at or beyond getPick3EquipmentCount yield null; with a count of 3, index 3
        // returns null.
        if (_iIndex < SceneSingleton<GameCommon>.Instance.getPick3EquipmentCount())
        {
            return m_aoPick3[(int)_iIndex].GetComponent<CursorTarget>();
        }

        return null;
    }
}
