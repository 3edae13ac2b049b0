/*
 * A store state where the player buys from child StoreModules or sells through StoreSellModules,
 * switching between a buy and a sell hierarchy. startStore resets to buy mode, initializes every
 * module with the discount, gathers the buy item visuals, reports the offered items to analytics
 * and shows the store UI. It also sets the static m_oCurrent that SkillStoreModule uses to charge
 * a finished skill service. updateStore is polled: it updates buy modules and refuses clicks while
 * a service or the equipment manager is busy. Otherwise it turns gamepad actions and clicked
 * cursor targets into a mode switch, exit or reroll. clickButton performs one buy or sell on an
 * item visual.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Store : StateMachine
{
    [SerializeField] private GameObject m_oVisual;
    [SerializeField] State m_oEndStore = null;
    
    [Header("Scene")]
    
    [SerializeField] GameObject m_oBuyMode;
    [SerializeField] GameObject m_oSellMode;
    
    [Header("Cursor Targets")]
    
    [SerializeField] CursorTarget m_oBuyModuleCursor;
    [SerializeField] CursorTarget m_oSellModuleCursor;
    [SerializeField] CursorTarget m_oBackCursor;
    [SerializeField] CursorTarget m_oRerollCursor;

    /// <summary>
    /// Every StoreItemVisual under the buy hierarchy, inactive ones included; updateBuyItemTexts
    /// walks this array.
    /// </summary>
    StoreItemVisual[] m_aoBuyItemVisuals;
    /// <summary>
    /// Every StoreModule under the store, inactive ones included; updateStore and
    /// isAnyServiceOnGoing iterate it, so startStore must have run first.
    /// </summary>
    StoreModule[] m_aoBuyModules;
    float m_fDiscount;

    /// <summary>
    /// The open store: set by startStore, cleared by exit, read by SkillStoreModule to call
    /// consumeService.
    /// </summary>
    public static Store m_oCurrent;

    /// <summary>
    /// Read from ManagementUI on each access rather than cached.
    /// </summary>
    CursorTarget m_oTeamButton { get => ManagementUI.Instance.m_oTeamButton; }

    bool m_bHasInitSellModules;
    /// <summary>
    /// Set when clickButton accepts a skill service. The accept press that caused it then finds a
    /// service ongoing in updateStore, and this flag keeps it from raising the "service on" popup.
    /// It is cleared at the end of every updateStore.
    /// </summary>
    bool m_bHasClickedThisFrameService = false;
    /// <summary>
    /// True for buy mode, false for sell mode.
    /// </summary>
    bool m_bBuyOrSell = true;

    [SerializeField] bool m_bIsRightStore = false;
    [SerializeField] private State m_oRemoveAdventurerState;

    /// <summary>
    /// The item visual whose skill service is running; consumeService charges its price once the
    /// skill completes.
    /// </summary>
    StoreItemVisual m_oItemVisualService;

    public override void Awake()
    {
        base.Awake();
        m_oVisual.SetActive(false);
    }

    public void startStore(float _fDiscount)
    {
        m_bHasInitSellModules = false;
        m_oCurrent = this;
        m_bBuyOrSell = true;
        m_fDiscount = _fDiscount;

        // A reroll calls startStore again, so every module is reinitialized with the same discount
        // each time.
        m_aoBuyModules = GetComponentsInChildren<StoreModule>(true);

        for (int i = 0; i < m_aoBuyModules.Length; ++i)
        {
            m_aoBuyModules[i].initialize(m_fDiscount);
        }

        m_aoBuyItemVisuals = m_oBuyMode.GetComponentsInChildren<StoreItemVisual>(true);

        // Analytics failures are only logged, so the store still opens if reporting throws.
        try
        {
            SceneSingleton<RiftAnalytics.AnalyticsManager>.Instance.m_asItemsBoughtInLastStore.Clear();
            SceneSingleton<RiftAnalytics.AnalyticsManager>.Instance.m_asItemsSoldInLastStore.Clear();

            List<Item> aoOfferedItems = new List<Item>();
            for (int i = 0; i < m_aoBuyModules.Length; ++i)
            {
                foreach (ItemVisual oVisual in m_aoBuyModules[i].UsedItemVisuals)
                {
                    aoOfferedItems.Add(oVisual.m_oItem);
                }
            }
            SceneSingleton<RiftAnalytics.AnalyticsManager>.Instance.handleRiftEvent(new start_store(aoOfferedItems));
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        showModules();

        ManagementUI.Instance.showButtons(true);
        ManagementUI.Instance.enableButtons(false, true, true, true);

        CombatManager.Instance.showStoreUI(true);
    }

    public void exit(bool _bForceQuit = false)
    {
        CombatManager.Instance.showStoreUI(false);
        m_oCurrent = null;

        if (_bForceQuit)
        {
            deactivate();
        }
        else
        {
            m_oEndStore.changeToMe(false);
        }
    }

    public void clickButton(StoreItemVisual _oItemVisual)
    {
        // Item clicks are ignored entirely while a skill service or equipment flow is running.
        if (isAnyServiceOnGoing())
        {
            return;
        }
        if (m_bBuyOrSell)
        {
            // A purchase needs stock left and gold at least the price. Example: price 50 with 49
            // gold is refused with the popup and fail-buy events.
            bool bBuy = _oItemVisual.m_iQuantity > 0 && DataManager.SaveDataRun.m_iGold >= _oItemVisual.m_iPrice;

            if (bBuy == false)
            {
                PopUpManager.Instance.setCursorPop(Utils.getTranslation("ui_store_enoughGold", "UI"), true, true);

                HOCUtils.playHOCEvents(_oItemVisual.m_oOnFailBuy);
                return;
            }

            if (bBuy)
            {
                if (_oItemVisual.m_oItem.isSkill())
                {
                    // A skill is checked before it is sold. setCurrentSkill clones it and tests
                    // availability; if it is unavailable, the reason is shown, fail events play
                    // and the module drops the reference.
                    SkillStoreModule oModule = _oItemVisual.GetComponentInParent<SkillStoreModule>();
                    bBuy = oModule.setCurrentSkill(_oItemVisual.m_oItem.m_oSkill);

                    if (bBuy)
                    {
                        m_bHasClickedThisFrameService = true;
                    }
                    else
                    {
                        string sPopMessage = oModule.getSkillUnavailableMessage();
                        PopUpManager.Instance.setCursorPop(sPopMessage, true, true);
                        HOCUtils.playHOCEvents(_oItemVisual.m_oOnFailBuy);
                        oModule.removeCurrentSkill();
                        return;
                    }
                }
            }

            if (bBuy)
            {
                // Equipment is logged by ID, other items by their numeric type, e.g. a type value
                // of 3 logs "3".
                string itemToSaveAnalytics;
                if (_oItemVisual.m_oItem.isEquipment())
                {
                    itemToSaveAnalytics = _oItemVisual.m_oItem.ID;
                }
                else
                {
                    itemToSaveAnalytics = ((int)_oItemVisual.m_oItem.m_iType).ToString();
                }
                SceneSingleton<RiftAnalytics.AnalyticsManager>.Instance.m_asItemsBoughtInLastStore.Add(itemToSaveAnalytics);

                if (_oItemVisual.m_oItem.isSkill())
                {
                    // Skills are not charged here: consumeService takes the payment and stock when
                    // the skill ends without being cancelled.
                    m_oItemVisualService = _oItemVisual;
                    _oItemVisual.GetComponentInParent<SkillStoreModule>().activateSkill();
                }
                else
                {
                    // Ordinary items are charged in the price's own resource, lose one unit of
                    // stock and add one copy to the run.
                    GameCommon.CurrentRun.consumeMaterials(_oItemVisual.m_oItem.m_oPrice.getResource(), _oItemVisual.m_iPrice);

                    _oItemVisual.m_iQuantity--;

                    _oItemVisual.updateQuantity();
                    GameCommon.CurrentRun.addItem(_oItemVisual.m_oItem, 1);
                }
            }

            updateBuyItemTexts();
            // Gives the spawn effect under the buy events this item's sprite before onBuy runs.
            changeLootVisualPopup(_oItemVisual.m_oOnBuy, _oItemVisual);

            _oItemVisual.onBuy();

            if (_oItemVisual.m_iQuantity == 0)
            {
                HOCUtils.playHOCEvents(_oItemVisual.m_oOnNoMoreItemsBuy);
            }

            if (_oItemVisual.m_oItem as Adventurer)
            {
                // Buying an Adventurer moves the state machine to the remove-adventurer state.
                m_oRemoveAdventurerState.changeToMe(false);
            }
        }
        else
        {
            // Selling needs only stock: it pays the price in gold, removes one copy from the run
            // and decrements the visual.
            if (_oItemVisual.m_iQuantity > 0)
            {
                GameCommon.CurrentRun.addMaterials(emItem.Gold, _oItemVisual.m_iPrice, false);

                _oItemVisual.m_iQuantity--;
                GameCommon.CurrentRun.removeItem(_oItemVisual.m_oItem, 1);
                _oItemVisual.updateQuantity();

                string itemToSaveAnalytics;
                if (_oItemVisual.m_oItem.isEquipment())
                {
                    itemToSaveAnalytics = _oItemVisual.m_oItem.ID;
                }
                else
                {
                    itemToSaveAnalytics = ((int)_oItemVisual.m_oItem.m_iType).ToString();
                }
                SceneSingleton<RiftAnalytics.AnalyticsManager>.Instance.m_asItemsSoldInLastStore.Add(itemToSaveAnalytics);

                HOCUtils.playHOCEvents(_oItemVisual.m_oOnSell);

                if (_oItemVisual.m_iQuantity == 0)
                {
                    HOCUtils.playHOCEvents(_oItemVisual.m_oOnNoMoreItemsSell);
                }
            }
        }
    }

    public void updateBuyItemTexts()
    {
        for (int i = 0; i < m_aoBuyItemVisuals.Length; ++i)
        {
            m_aoBuyItemVisuals[i].setTextPrice(true); 
        }
    }

    public void setBuy(bool _bValue)
    {
        // Rebuilds the shown modules only when the mode really changes.
        if (m_bBuyOrSell != _bValue)
        {
            m_bBuyOrSell = _bValue;
            showModules();
        }
    }

    public void switchBuySell()
    {
        setBuy(!m_bBuyOrSell);
    }

    private void showModules()
    {
        if (m_bBuyOrSell)
        {
            updateBuyItemTexts();

        }
        else
        {
            // Entering sell mode reinitializes every StoreSellModule, inactive ones included, each
            // time it is shown.
            StoreSellModule[] aoSell = GetComponentsInChildren<StoreSellModule>(true);
            for (int i = 0; i < aoSell.Length; ++i)
            {
                if (!m_bHasInitSellModules)
                {
                    aoSell[i].initialize(this);
                }
                else
                {
                    aoSell[i].initialize(this);
                }
                    
            }
            m_bHasInitSellModules = true;
        }
        // Exactly one of the two hierarchies is active after this.
        m_oBuyMode.SetActive(m_bBuyOrSell);
        m_oSellMode.SetActive(!m_bBuyOrSell);
    }

    public void updateStore()
    {
        if (m_bBuyOrSell)
        {
            for (int i = 0; i < m_aoBuyModules.Length; ++i)
            {
                m_aoBuyModules[i].update();
            }
        }

        if (isAnyServiceOnGoing())
        {
            // While busy, an accept press that isn't part of the running flow shows the "service
            // on" popup instead of acting.
            if (GameUtils.acceptButtonIgnoringLock(true) && checkServiceClicking() == false)
            {
                PopUpManager.Instance.setCursorPop(Utils.getTranslation("ui_store_serviceOn", "UI"), true, true);
            }
        }
        else
        {
            // Gamepad shortcuts: UIRandom presses back. UIDelete presses the first enabled, active
            // one of the team, buy and sell buttons, in that order. Setting TargetClicked lets the
            // shared handling below treat it as a click.
            if (RewiredManager.USING_GAMEPAD)
            {
                if (m_oBackCursor.enabled && m_oBackCursor.gameObject.activeInHierarchy && SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("UIRandom", true))
                {
                    m_oBackCursor.onMouseClick();
                    CursorManager.TargetClicked = m_oBackCursor;
                }
                else if (m_oTeamButton.enabled && m_oTeamButton.gameObject.activeInHierarchy && SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("UIDelete", true))
                {
                    m_oTeamButton.onMouseClick();
                    CursorManager.TargetClicked = m_oTeamButton;
                }
                else if (m_oBuyModuleCursor.enabled && m_oBuyModuleCursor.gameObject.activeInHierarchy && SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("UIDelete", true))
                {
                    m_oBuyModuleCursor.onMouseClick();
                    CursorManager.TargetClicked = m_oBuyModuleCursor;
                }
                else if (m_oSellModuleCursor.enabled && m_oSellModuleCursor.gameObject.activeInHierarchy && SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("UIDelete", true))
                {
                    m_oSellModuleCursor.onMouseClick();
                    CursorManager.TargetClicked = m_oSellModuleCursor;
                }
            }


            CursorTarget oClicked = CursorManager.TargetClicked;

            if (oClicked != null)
            {
                if (oClicked == m_oBuyModuleCursor || oClicked == m_oSellModuleCursor)
                {
                    // Either mode button toggles between buy and sell.
                    switchBuySell();
                }
                else if (oClicked == m_oBackCursor)
                {
                    exit(false);
                }
                else if (oClicked == m_oRerollCursor)
                {
                    // Spends a reroll and reopens the store with the same discount, which
                    // reinitializes modules and reports the offered items again.
                    GameCommon.CurrentRun.consumeReroll();
                    startStore(m_fDiscount);
                }
            }
        }
        m_bHasClickedThisFrameService = false;
    }

    public bool isAnyServiceOnGoing()
    {
        for (int i = 0; i < m_aoBuyModules.Length; ++i)
        {
            // A module counts as busy whenever its service has not ended; for SkillStoreModule
            // that is while it holds a skill.
            if (m_aoBuyModules[i].isServiceEnded() == false)
            {
                return true;
            }
        }
        if (SceneSingleton<EquipmentManager>.Instance.isEquipmentManagerFinished() == false)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Charges the item visual from the last accepted skill purchase. It decrements that visual's
    /// stock, plays its sold-out events at zero and refreshes the prices, so clickButton must have
    /// set m_oItemVisualService first.
    /// </summary>
    public void consumeService()
    {
        GameCommon.CurrentRun.consumeMaterials(m_oItemVisualService.m_oItem.m_oPrice.getResource(), m_oItemVisualService.m_iPrice);

        m_oItemVisualService.m_iQuantity--;
        m_oItemVisualService.updateQuantity();
        if (m_oItemVisualService.m_iQuantity == 0)
        {
            HOCUtils.playHOCEvents(m_oItemVisualService.m_oOnNoMoreItemsBuy);
        }
        updateBuyItemTexts();
    }

    /// <summary>
    /// True when the accept press belongs to the running flow. That is a service accepted this
    /// update, a game entity clicked during a skill, one of the three pick items while the pick-3
    /// screen is visible, or any active level-up screen.
    /// </summary>
    bool checkServiceClicking()
    {
        if (m_bHasClickedThisFrameService)
        {
            return true;
        }
        for (int i = 0; i < m_aoBuyModules.Length; ++i)
        {
            if (m_aoBuyModules[i].isServiceOnGoing())
            {
                return CursorManager.getClickedGameEntity() != null;
            }
        }

        if (ManagementUI.Instance.m_oEquipmentPick3Screen.gameObject.activeInHierarchy)
        {
            return CursorManager.TargetClicked == SceneSingleton<EquipmentManager>.Instance.getPick3Item(0) ||
                    CursorManager.TargetClicked == SceneSingleton<EquipmentManager>.Instance.getPick3Item(1) ||
                    CursorManager.TargetClicked == SceneSingleton<EquipmentManager>.Instance.getPick3Item(2);
        }

        if (LevelUpManager.Instance.anyLevelUpScreenActive())
        {
            return true;
        }

        return false;
    }

    void changeLootVisualPopup(GameObject _oObj, ItemVisual _oItemVisual)
    {

        if (_oObj == null)
        {
            return;
        }

        // Only the first StoreSpawnFXTimedEvent found under the object is updated; a null object
        // or no event leaves everything unchanged.
        StoreSpawnFXTimedEvent _oEvent = _oObj.GetComponentInChildren<StoreSpawnFXTimedEvent>();
        
        if (_oEvent != null)
        {
            _oEvent.m_ItemSprite = _oItemVisual.m_oItem.getSprite();
        }
    }
}
