/*
 * Runs one on-screen dialogue panel. The panel holds plain text, numbered choices, a loot button,
 * a pick-three popup and rows of loot visuals, and every one of them is instantiated under the
 * single popups container. Callers open the panel through showDialogue and fill it with one of the
 * show or set methods. They then poll updateOptions or updateOneOption each frame; a chosen option
 * hides the other options, asks its parent state to recalculate and closes the panel. Loot goes
 * from showLoot to loot(), which calls obtain on the stored loot, and picks go from setPick3 and
 * reRoll to pick. The m_bInDialogueLoot and m_bInDialoguePick flags record which of these steps is
 * pending.
 */
using Gameplay.Loot;
using GeneralConsts.Translations;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class DialogueManager : SceneSingleton<DialogueManager>
{
    [Header("dialogue")]
    public Transform m_oDialoguePopupsContainer;
    public TextMeshProUGUI m_oDialogueTitle;

    [Header("templates")]
    [SerializeField] private GameObject m_oLootButton;
    [SerializeField] private GameObject m_oItemTemplate;
    [SerializeField] private GameObject m_oElixirAndAStonesItemTemplate;
    [SerializeField] private GameObject m_oRecruitItemTemplate;
    [SerializeField] private GameObject m_oEquipmentItemTemplate;
    [SerializeField] private GameObject m_oCompendiumItemTemplate;
    [SerializeField] private GameObject m_oSpecialRowTemplate;
    [SerializeField] private GameObject m_oSpecialRowEquipmentTemplate;
    [SerializeField] private GameObject m_oVisual;
    [SerializeField] private Canvas m_oDialogueCanvas;
    /// <summary>
    /// Margin taken off a row's width in checkIfFilled, so a row counts as full a little before its
    /// content reaches the real edge.
    /// </summary>
    [SerializeField] private float m_fSpecialRowOffset = 2f;
    [SerializeField] private GameObject m_oContinue;
    [SerializeField] private GameObject m_oCinematicPickPrefab;
    [SerializeField] private GameObject m_oCinematicPickEquipmentPrefab;
    [SerializeField] private GameObject m_oCinematicPickButtonPrefab;
    [SerializeField] private GameObject m_oCinematicPickButtonEquipmentPrefab;
    [SerializeField] private GameObject m_oCinematicLootPopPrefab;
    /// <summary>
    /// Only exposed through CinematicPickExitTime; nothing in this class reads it.
    /// </summary>
    [SerializeField] private float m_fCinematicPickExitTime = 0.75f;

    public GameObject m_oMainText, m_oOptionText, m_oPick3PopUp;
    [Header("Anims")]
    public string m_sAnimationHideDialogePopup = "out";
    public string m_sAnimationShowDialogePopup = "in";

    /// <summary>
    /// Kept parallel with m_aoOptionsTexts: text i is the popup for option i, which is how a
    /// clicked text is mapped back to an option index.
    /// </summary>
    private List<DialogueOption> m_aoOptions = new List<DialogueOption>();
    private List<TMP_Text> m_aoOptionsTexts = new List<TMP_Text>();

    /// <summary>
    /// The pick popup belongs to ManagementUI, so every access goes through that singleton rather
    /// than a field of this class.
    /// </summary>
    private PickPopup m_oPickPopup
    {
        get
        {
            return ManagementUI.Instance.m_oPickPopup;
        }
    }

    [SerializeField] private State m_oStateEnd;
    [NonSerialized] public Loot m_oCurrentLoot;
    Dialogue m_oDialogue;
    [NonSerialized] public bool m_bInDialogueLoot, m_bInDialoguePick, m_bInDialogue;
    /// <summary>
    /// Holds the last visibility given to showDialogue, so only real transitions toggle the visual
    /// and play the appear sound.
    /// </summary>
    bool m_bDialogueVisible;
    [NonSerialized] public DialoguePositioner m_oDialoguePositioner;
    protected override void Awake()
    {
        base.Awake();
        // Found once here; prepareDialogue depends on this lookup having found a positioner.
        m_oDialoguePositioner = GetComponentInChildren<DialoguePositioner>();
    }


    public void setTitle(string _sKey)
    {
        m_oDialogueTitle.text = GeneralConsts.Translations.Utils.getTranslation(_sKey);
    }

    public void prepareDialogue()
    {
        // Places the panel using the popup position settings of the current scene's NodeInfo.
        m_oDialoguePositioner.setDialogue(NodeInfo.NodeInfoScene.m_ePopUpPositionOffset, NodeInfo.NodeInfoScene.m_ePopUpPosition);
    }

    public void setCurrentDialogue(Dialogue oDialogue)
    {
        m_oDialogue = oDialogue;
    }

    public void showDialogue(bool _bValue, eLayerDepth _eDepth = eLayerDepth.Default)
    {
        string sAudioEvent = _bValue ? "open_dialogue" : "close_dialogue";

        // Fires on every call, even when the visibility does not change.
        EventManager.Instance.TriggerEvent(sAudioEvent);

        // Set on every call: 2 for Default and 100 for any other depth, so a later call without a
        // depth argument drops the canvas back to 2.
        m_oDialogueCanvas.sortingOrder = _eDepth == eLayerDepth.Default ? 2 : 100;
        // Repeated showDialogue(true) calls skip this block, so the appear sound plays only when
        // the panel goes from hidden to shown.
        if (m_bDialogueVisible != _bValue)
        {
            m_bDialogueVisible = _bValue;
            GameUtils.setActive(m_oVisual, _bValue, true);
            if (m_bDialogueVisible)
            {
                SoundManager.Instance.m_oLootWindowAppearSound.play();
            }
        }
    }

    /// <summary>
    /// m_oDialogue must already be set through setCurrentDialogue or the Dialogue property, because
    /// deactivate is called on it and the field is then cleared.
    /// </summary>
    public void endDialogue(bool _bTriggerEndDialogueEvent = true)
    {
        m_bInDialogue = false;
        if (_bTriggerEndDialogueEvent)
        {
            EventManager.Instance.TriggerEvent("endDialogue");
        }
        showDialogue(false);
        m_oDialogue.deactivate();
        m_oDialogue = null;
    }

    public void showText(string _sText)
    {
        showDialogue(true);
        // Each call adds another text object to the container; nothing here removes the earlier
        // ones.
        TMP_Text oText = Instantiate(m_oMainText, m_oDialoguePopupsContainer).GetComponent<TMP_Text>();
        setText(oText, _sText);
    }

    public void showLoot(Loot _oLoot)
    {
        setTitle("ui_dialogue_loot_title");
        showDialogue(true);
        m_oCurrentLoot = _oLoot;
        // Uses the same prefab as setPick3; m_bIsLoot is set to true here and to false there.
        LootButton oLootButton = Instantiate(m_oLootButton, m_oDialoguePopupsContainer).GetComponent<LootButton>();
        oLootButton.m_bIsLoot = true;
        // The label depends on whether the loot contains a recruit.
        oLootButton.setText(GeneralConsts.Translations.Utils.getTranslation(_oLoot.hasRecruit() ? "ui_combat_loot_recruit" : "ui_combat_loot_normal"));
        m_bInDialogueLoot = true;

        MenuManager.Instance.recalculateCurrentModule();
    }

    public void setPick3(List<Item> _aoItemPool, string _sPickText)
    {
        m_bInDialoguePick = true;

        LootButton oLootButton = Instantiate(m_oLootButton, m_oDialoguePopupsContainer).GetComponent<LootButton>();
        oLootButton.m_bIsLoot = false;
        oLootButton.setText(_sPickText);

        showPick3(true);
        // Runs after the flag is set, because reRoll fills the slots only while m_bInDialoguePick
        // is true.
        reRoll(_aoItemPool);
    }

    public void reRoll(List<Item> _aoItemPool)
    {
        if (m_bInDialoguePick)
        {
            // The popup always has three slots, and pool item i fills slot i with quantity 1. With
            // a pool of two items, slots 0 and 1 are shown and slot 2 is hidden; items past the
            // third are ignored.
            for (int i = 0; i < 3; i++)
            {
                ItemVisual oPickItem = m_oPickPopup.m_aoPick3Items[i].GetComponent<ItemVisual>();

                if (i < _aoItemPool.Count)
                {
                    oPickItem.gameObject.SetActive(true);
                    oPickItem.initialize(_aoItemPool[i], 1);
                }
                else
                {
                    oPickItem.gameObject.SetActive(false);
                }
            }
        }

        // Runs even when no pick is in progress.
        MenuManager.Instance.recalculateCurrentModule();
    }

    public CursorTarget getPick3Cursor()
    {
        return m_oPickPopup.m_oRerollCursor;
    }

    public void showPick3(bool _bActive)
    {
        GameUtils.setActive(m_oPickPopup.gameObject, _bActive, true);
    }

    public void showOptions(GameObject _oParent)
    {
        setTitle("ui_dialogue_options_title");
        showDialogue(true);

        m_aoOptions.Clear();
        m_aoOptionsTexts.Clear();
        Utils.addComponentsInChildrenToList<DialogueOption>(_oParent.transform, ref m_aoOptions, 1);

        for (int i = 0; i < m_aoOptions.Count; i++)
        {
            TMP_Text oText = Instantiate(m_oOptionText, m_oDialoguePopupsContainer).GetComponent<TMP_Text>();

            // Numbering starts at 1 to match the UINum1, UINum2 and later actions read in
            // updateOptions.
            oText.GetComponent<DialogueOptionPopUp>().m_oNumberOption.text = (i + 1).ToString() + ".";
            setText(oText, m_aoOptions[i].getText());
            m_aoOptionsTexts.Add(oText);
            // Every call to showOptions moves each collected option down by one world unit.
            m_aoOptions[i].transform.position += Vector3.down;
            // Options whose condition is not met are still listed, but their cursor target is
            // disabled; updateOptions also skips them for number keys.
            if (!m_aoOptions[i].isConditionMet())
            {
                oText.GetComponent<CursorTarget>().disable();
            }
        }
        MenuManager.Instance.recalculateCurrentModule();
    }

    /// <summary>
    /// Writes fresh title and option texts into the popups that showOptions already created, so it
    /// relies on the two lists still being paired.
    /// </summary>
    public void updateOptionsTranslation()
    {
        setTitle("ui_dialogue_options_title");
        for (int i = 0; i < m_aoOptions.Count; i++)
        {
            TMP_Text oText = m_aoOptionsTexts[i];
            setText(oText, m_aoOptions[i].getText());
        }
        MenuManager.Instance.recalculateCurrentModule();

    }

    public void showOneOption(string _sText)
    {
        showDialogue(true);
        // Clears the options but not m_aoOptionsTexts, so texts added earlier stay clickable in
        // updateOneOption.
        m_aoOptions.Clear();
        TMP_Text oText = Instantiate(m_oOptionText, m_oDialoguePopupsContainer).GetComponent<TMP_Text>();
        setText(oText, _sText);
        m_aoOptionsTexts.Add(oText);


        MenuManager.Instance.recalculateCurrentModule();
    }

    public bool updateOptions()
    {
        // Each action name is this prefix plus the option's 1-based index; for example, the option
        // at index 2 answers to "UINum3".
        const string sInputAction = "UINum";

        for (int i = 0; i < m_aoOptions.Count; i++)
        {
            if (m_aoOptions[i].isConditionMet())
            {
                if (RewiredManager.Instance.GetActionDownAnyPlayer($"{sInputAction}{i + 1}"))
                {
                    optionSelected(i);
                    RiftAnalytics.AnalyticsManager.Instance.handleRiftEvent(new RiftAnalytics.Events.select_dialogue_option(i));
                    return true;
                }
            }
        }

        CursorTarget oTargetClicked = CursorManager.TargetClicked;

        if (oTargetClicked != null && m_aoOptionsTexts.Contains(oTargetClicked.GetComponent<TMP_Text>()))
        {
            // The index comes from the text list, and optionSelected checks it against the option
            // list before using it.
            int iIndex = m_aoOptionsTexts.IndexOf(oTargetClicked.GetComponent<TMP_Text>());
            optionSelected(iIndex);
            RiftAnalytics.AnalyticsManager.Instance.handleRiftEvent(new RiftAnalytics.Events.select_dialogue_option(iIndex));
            return true;
        }
        return false;
    }

    public bool updateOneOption()
    {
        const string sInputAction = "UINum";

        // Both the UINum1 action and a click on any tracked option text select index 0.
        if (RewiredManager.Instance.GetActionDownAnyPlayer($"{sInputAction}{1}"))
        {
            optionSelected(0);
            return true;
        }

        CursorTarget oTargetClicked = CursorManager.TargetClicked;

        if (oTargetClicked != null && m_aoOptionsTexts.Contains(oTargetClicked.GetComponent<TMP_Text>()))
        {
            optionSelected(0);
            return true;
        }

        return false;
    }

    /// <summary>
    /// The object is activated before the text is set, and ForceMeshUpdate rebuilds the TextMeshPro
    /// geometry right away, so the text's size is current in this frame.
    /// </summary>
    private void setText(TMP_Text _oText, string _sText)
    {
        _oText.gameObject.SetActive(true);

        _oText.text = _sText;

        _oText.ForceMeshUpdate();
    }

    private void optionSelected(int _iIndex)
    {
        if (Utils.validateIndex(m_aoOptions, _iIndex))
        {
            // The chosen option is moved to the first sibling and every other option is
            // deactivated. Its parent state then recalculates before the panel hides.
            m_aoOptions[_iIndex].transform.SetAsFirstSibling();
            for (int i = 0; i < m_aoOptions.Count; i++)
            {
                if (i != _iIndex)
                {
                    m_aoOptions[i].gameObject.SetActive(false);
                }
            }


            m_aoOptions[_iIndex].m_oParentState.recalculateStates();
            showDialogue(false);

        }
        // The list is cleared even when the index is invalid, so later polls of updateOptions do
        // nothing until showOptions runs again.
        m_aoOptions.Clear();
    }

    public LootVisual[] instantiateCinematicPick(Loot _oLoot)
    {
        showDialogue(true);
        List<LootVisual> aoInstances = new();
        // The equipment container is used when the list that mixWithLamba returns for the
        // equipment test is not empty.
        Transform oContainer = Instantiate(GameUtils.mixWithLamba<(Item, int)>(_oLoot.getItems(), (t) => t.Item1.isEquipment()).Count > 0 ?
            m_oCinematicPickEquipmentPrefab :
            m_oCinematicPickPrefab,
            m_oDialoguePopupsContainer
            ).transform;

        oContainer = getLootRowContainer(oContainer);

        // Caps the number of buttons. With a cap of 3 and five items, three buttons are made; with
        // two items, two are made.
        int iPickCount = Mathf.Min(GameCommon.Instance.getPick3EquipmentCount(), _oLoot.getItems().Count);

        for (int i = 0; i < iPickCount; i++)
        {
            var item = _oLoot.getItems()[i];


            LootVisual oInstance = Instantiate(
                item.Item1.isEquipment() ? m_oCinematicPickButtonEquipmentPrefab : m_oCinematicPickButtonPrefab,
                oContainer
                ).GetComponent<LootVisual>();
            // A button is still instantiated for an entry with a quantity of 0 or less, but it is
            // neither initialized nor returned.
            if (item.Item2 > 0)
            {
                oInstance.m_oItem = item.Item1;
                oInstance.initializeJustVisual(item.Item1, item.Item2, !item.Item1.isResource());


                aoInstances.Add(oInstance);
            }
        }

        MenuManager.Instance.recalculateCurrentModule();

        return aoInstances.ToArray();
    }

    /// <summary>
    /// Stores the given loot and obtains it. The overload without a parameter instead reuses the
    /// loot stored by showLoot or by an earlier call here.
    /// </summary>
    public void loot(Loot _oLoot)
    {
        m_oCurrentLoot = _oLoot;
        m_oCurrentLoot.obtain();
        m_bInDialogueLoot = false;
    }
    public void loot()
    {
        m_oCurrentLoot.obtain();
        m_bInDialogueLoot = false;
    }


    public void pick(Item _oItem, int _iQuantity)
    {

        // Adds the item to the run, records it for analytics, ends the pick step and then draws
        // the item in its own special row.
        GameCommon.CurrentRun.addItem(_oItem, _iQuantity);
        RiftAnalytics.AnalyticsManager.Instance.m_asLootInLastNode.Add((_oItem.ID, _iQuantity));
        m_bInDialoguePick = false;
        Transform oContainer = Instantiate(
            _oItem is Equipment ? m_oSpecialRowEquipmentTemplate : m_oSpecialRowTemplate,
            m_oDialoguePopupsContainer
            ).transform;

        getVisualLoot(getLootRowContainer(oContainer), _oItem, _iQuantity);
    }

    /// <summary>
    /// Removes every item it draws from the caller's list, so the items left over can be shown by a
    /// later call. Equipment goes to one equipment row, and other items go to one loot row until
    /// checkIfFilled reports overflow.
    /// </summary>
    public float showVisualLoot(List<(Item, int)> _aoItems, bool _bJustResource)
    {
        float fTotalLootAppearAnimtionTime = 0f;
        Transform oLootRow = null;
        Transform oEquipmentRow = null;
        List<LootVisual> aoItems = new();
        // The index moves forward only when an item is skipped, because RemoveAt shifts the next
        // item into slot i. For example, with [resource A, equipment E, resource B] and
        // _bJustResource false, A, then E, then B is read at index 0.
        for (int i = 0; i < _aoItems.Count;)
        {
            var item = _aoItems[i];

            if (item.Item1 is Equipment)
            {
                if (!_bJustResource)
                {
                    if (oEquipmentRow == null)
                    {
                        oEquipmentRow = Instantiate(m_oSpecialRowEquipmentTemplate, m_oDialoguePopupsContainer).transform;
                    }
                    aoItems.Add(getVisualLoot(getLootRowContainer(oEquipmentRow), item.Item1, item.Item2));
                    _aoItems.RemoveAt(i);
                }
                else
                {
                    // When only resources are wanted, equipment is left in the caller's list and
                    // the loop moves past it.
                    i++;
                }
            }
            else if (oLootRow != null && DialogueManager.Instance.checkIfFilled(oLootRow.GetComponent<RectTransform>(), item.Item1))
            {
                // Stops at the first item that would overflow the loot row, leaving that item and
                // everything after it, including any equipment, in the list.
                break;
            }
            else
            {
                if (oLootRow == null)
                {
                    oLootRow = Instantiate(m_oSpecialRowTemplate, m_oDialoguePopupsContainer).transform;
                }
                aoItems.Add(getVisualLoot(getLootRowContainer(oLootRow), item.Item1, item.Item2));
                _aoItems.RemoveAt(i);
            }
        }


        // Each visual gets its position as an animation index. The returned time is the sum of
        // every drawn visual's AppearTime.
        for (int i = 0; i < aoItems.Count; i++)
        {
            aoItems[i].setUpAnimation(i);
            fTotalLootAppearAnimtionTime += aoItems[i].AppearTime;
        }
        return fTotalLootAppearAnimtionTime;
    }

    /// <summary>
    /// Rows that carry a LootRow component place their children in its inner container; any other
    /// transform is used as it is.
    /// </summary>
    public Transform getLootRowContainer(Transform _oT)
    {
        if (_oT.GetComponent<LootRow>() != null)
        {
            return _oT.GetComponent<LootRow>().m_oContainer;
        }
        return _oT;
    }

    public LootVisual getVisualLoot(Transform _oT, Item _oItem, int _iQ)
    {
        LootVisual oLootVisual;
        // The checks run in order (character, compendium, equipment, elixir or stone, then
        // generic), so an item that passes two checks uses the earlier template.
        if(_oItem.isCharacter())
        {
            oLootVisual = Instantiate(m_oRecruitItemTemplate, _oT).GetComponent<LootVisual>();
        }
        else if(_oItem.isCompendium())
        {
            oLootVisual = Instantiate(m_oCompendiumItemTemplate, _oT).GetComponent<LootVisual>();
        }
        else if(_oItem.isEquipment())
        {
            oLootVisual = Instantiate(m_oEquipmentItemTemplate, _oT).GetComponent<LootVisual>();
        }
        else if(_oItem.isElixirOrStone())
        {
            oLootVisual = Instantiate(m_oElixirAndAStonesItemTemplate, _oT).GetComponent<LootVisual>();
        }
        else
        {
            oLootVisual = Instantiate(m_oItemTemplate, _oT).GetComponent<LootVisual>();
        }
        oLootVisual.initializeJustVisual(_oItem, _iQ, !_oItem.isResource());
        return oLootVisual;
    }

    public bool checkIfFilled(RectTransform _oRect, Item _oItem)
    {
   
        // Adds up the width of every existing child plus 0.3 per child, then the width of the
        // template the new item would use. For a row 20 wide with an offset of 2 and two children
        // of width 5, the sum is 10.6; adding a generic template of width 6 gives 16.6, which is
        // below 18, so the row is not full.
        float fWidth = 0f;
        for(int i = 0; i < _oRect.childCount; i++)
        {
            fWidth += _oRect.GetChild(i).gameObject.GetComponent<RectTransform>().rect.width;
            fWidth += 0.3f;
        }

        if(_oItem.isCharacter())
        {
            fWidth += m_oRecruitItemTemplate.GetComponent<RectTransform>().rect.width;
        }
        else if (_oItem.isCompendium())
        {
            fWidth += m_oCompendiumItemTemplate.GetComponent<RectTransform>().rect.width;
        }
        else if (_oItem.isEquipment())
        {
            fWidth += m_oEquipmentItemTemplate.GetComponent<RectTransform>().rect.width;
        }
        else
        {
            fWidth += m_oItemTemplate.GetComponent<RectTransform>().rect.width;
        }

        return fWidth >= _oRect.rect.width - m_fSpecialRowOffset;
    }

    public bool isPicking()
    {
        // Reports whether ManagementUI holds a pick popup reference, regardless of
        // m_bInDialoguePick or whether the popup is active.
        return m_oPickPopup != null;
    }

    public bool isShowingDialogue()
    {
        return m_bDialogueVisible;
    }

    /// <summary>
    /// Reads and writes the same field as setCurrentDialogue.
    /// </summary>
    public Dialogue Dialogue
    {
        get
        {
            return m_oDialogue;
        }
        set
        {
            m_oDialogue = value;
        }
    }

    public GameObject CinematicLootPopPrefab { get => m_oCinematicLootPopPrefab; }


    public float CinematicPickExitTime { get => m_fCinematicPickExitTime; }

    public void setContinueButtonTo(bool _bIsActive)
    {
        GameUtils.setActive(m_oContinue, _bIsActive);
    }

}
