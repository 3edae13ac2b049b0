/*
 * Runs the crystal rune selection screen. initialize scans the rune items under the skill parent
 * once, summing item levels per branch and counting equipped runes by type. prepareRunesScreen
 * refreshes the items, the experience and level texts and the static crystal preview.
 * updateRunesScreen, called repeatedly while the screen is open, routes clicks either to equipping
 * and unequipping or to the unequip confirmation pop-up. The square and circle counters are shared
 * state: they limit equipping, drive the remaining-rune texts and events, and are lowered only
 * through decreaseSelecteRunes or resetSelectedRunes.
 */
using Plugins.Animate_UI_Materials;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MirrorOfNight : MonoBehaviour
{
    /// <summary>
    /// Summed item levels per branch, indexed by the branch cast to int and sized for three
    /// branches; items whose branch is None are left out.
    /// </summary>
    private int[] m_aiPointsSpendInBranch = new int[3];

    [SerializeField]
    private GameObject m_oUnequipNoRestrictionRunePopUp;

    [SerializeField]
    private CursorTarget m_oUnequipNoRestrictionRuneAcceptTarget;

    [SerializeField]
    private CursorTarget m_oUnequipNoRestrictionRuneCancelTarget;

    /// <summary>
    /// Stays null until initialize runs; prepareRunesScreen and getPointsSpentInBranch call
    /// initialize first for that reason.
    /// </summary>
    private MirrorOfNightItem[] m_aoItems;

    [SerializeField]
    private MirrorOfNightItem m_oCommonRune;

    /// <summary>
    /// Seeded in initialize from the saved equipped runes and raised on each successful equip;
    /// handleClickOnItemSelect does not lower them when it unequips.
    /// </summary>
    private int m_iSelectedRunesSquare = 0;
    private int m_iSelectedRunesCircle = 0;

    private bool m_bhasBeenInitialized = false;

    private GameEntity m_oCrystal;

    [SerializeField]
    private CharacterInUI m_oCrystalUI;

    public TextMeshProUGUI m_oLevelTMP;
    public TextMeshProUGUI m_oRunesSelectedSquareTMP;
    public TextMeshProUGUI m_oRunesSelectedCircleTMP;
    public TextMeshProUGUI m_oCrystalExpTMP;

    [SerializeField]
    private CursorTarget m_oBackButton;

    [SerializeField]
    private Transform m_oSkillParent;

    [SerializeField]
    public GraphicPropertyOverride<float> m_oEndRunCrystalExpBarFill;

    [SerializeField]
    private GameObject m_oJewelRewardMarker;

    [SerializeField]
    private RectTransform[] m_aoBackgroundFill;

    [SerializeField]
    private Image[] m_aoBackgroundImage;

    [SerializeField]
    private GameObject[] m_aoBackgroundFillTop;

    /// <summary>
    /// Fill heights indexed by branch layer level; the last entry is used as the full fill in
    /// no-restriction mode and marks the level at which the top piece is hidden.
    /// </summary>
    [SerializeField]
    [Range(0, 14)]
    private float[] m_aoLevelsFillValue;

    [SerializeField]
    private GameObject m_oOnStart;

    [SerializeField]
    private GameObject m_oOnMaxRunesEquipped;

    [SerializeField]
    private GameObject m_oOnUnequipRune;

    [SerializeField]
    private GameObject m_oOnLevelUp;

    [SerializeField]
    private GameObject m_oOnUnequipCircle;

    [SerializeField]
    private GameObject m_oOnUnequipSquare;

    [SerializeField]
    private GameObject m_oOnMaxCircleEquipped;

    [SerializeField]
    private GameObject m_oOnMaxSquareEquipped;

    [SerializeField]
    private GameObject m_onMaxRunesEquipped;

    [SerializeField]
    private bool m_bIsReadOnly;

    [SerializeField]
    private CursorTarget m_oCloseButton;

    public void initialize()
    {
        // The flag is set before the scan, so repeated calls never count items twice.
        if (m_bhasBeenInitialized)
        {
            return;
        }

        m_bhasBeenInitialized = true;

        m_aoItems = m_oSkillParent.GetComponentsInChildren<MirrorOfNightItem>();

        foreach (MirrorOfNightItem l_oItem in m_aoItems)
        {
            l_oItem.initialize();

            if (l_oItem.SkillBranch != eEarthglassSkillBranch.None)
            {
                m_aiPointsSpendInBranch[(int)l_oItem.SkillBranch] += l_oItem.Level;
            }

            // Any equipped reward that is not Square is counted as a circle.
            if (SceneSingleton<GameCommon>.Instance.hasEquippedRune(l_oItem.getCurrentItem()))
            {
                if (l_oItem.getCurrentReward().Type == eEarthglassSkillType.Square)
                {
                    m_iSelectedRunesSquare++;
                }
                else
                {
                    m_iSelectedRunesCircle++;
                }
            }
        }

        updateBranchBackgroundFill();
        updateRunesSelectedText();

        // Here the limit is the saved crystal level itself; for example, level 3 with two circles
        // and one square equipped plays the max event.
        if (m_iSelectedRunesCircle + m_iSelectedRunesSquare == DataManager.SaveDataProgression.m_iCrystalLevel)
        {
            // ReferenceEquals skips only a truly unassigned field and bypasses Unity's overloaded
            // null check.
            if (!ReferenceEquals(m_oOnMaxRunesEquipped, null))
            {
                HOCUtils.playHOCEvents(m_oOnMaxRunesEquipped);
            }
        }
    }

    public void prepareRunesScreen()
    {
        if (!m_bhasBeenInitialized)
        {
            initialize();
        }

        var l_bIsCommonRuneEquipped = m_oCommonRune.isEquipped();

        foreach (MirrorOfNightItem item in m_aoItems)
        {
            item.update();
        }

        // Shows the translated max-level label at max level, otherwise current and next-level
        // experience as "exp/next".
        m_oCrystalExpTMP.text = SceneSingleton<GameCommon>.Instance.isCrystalMaxLevel() ? Utils.getTranslation("ui_maxlevel", "UI") : string.Format("{0}/{1}", DataManager.SaveDataProgression.m_iCrystalExp, SceneSingleton<GameCommon>.Instance.CrystalNextLevelExp);

        // The saved level is zero-based, so level 0 displays as "1".
        m_oLevelTMP.text = (DataManager.SaveDataProgression.m_iCrystalLevel + 1).ToString();
        SceneSingleton<ManagementUI>.Instance.updateCrystalExpBar(DataManager.SaveDataProgression.m_iCrystalExp, m_oEndRunCrystalExpBarFill);

        // The jewel marker appears from saved level 3 onward, that is, displayed level 4.
        m_oJewelRewardMarker.gameObject.SetActive(DataManager.SaveDataProgression.m_iCrystalLevel > 2);

        // Any previous preview entity is destroyed before a new one is built, so repeated calls
        // leave only one; it is null on the first call.
        if (m_oCrystal != null)
        {
            m_oCrystal.destroyGameEntity();
        }

        // The first chosen character is used for the preview, and its animators are then disabled
        // so it stays still.
        m_oCrystalUI.createVisualEntity(DataManager.SaveDataProgression.m_aoInitialCharactersChosen[0], true);
        m_oCrystal = m_oCrystalUI.Entity;
        m_oCrystal.initializeEntity();
        m_oCrystal.m_oVisual.enableAnimator(false);
        m_oCrystal.m_oCrystal.CurrentCrystalVisual.GetComponent<Animator>().enabled = false;

        m_oCrystal.showHideOnDeathObject(false);
        m_oCrystal.m_oSelectable.enableCursorTarget(false);

        // Set Menu3D layer to the entity, it fixes the grid being shown in the UI
        GameUtils.setLayer(m_oCrystal.m_oElementUI.m_oMarkersContainer.transform, Layers.ms_iLayerMenu3D);
        m_oCrystal.m_oVisual.m_oAvatar.setLayers(Layers.ms_iLayerMenu3D, 128u);

        updateRunesSelectedText();

        if (!ReferenceEquals(m_oOnStart, null))
        {
            HOCUtils.playHOCEvents(m_oOnStart);
        }
    }

    public void updateRunesScreen()
    {
        // Read-only mode ignores item clicks, but an open pop-up is still handled below.
        if (!m_bIsReadOnly)
        {
            handleInput();
        }

        if (isRestrictionPopUpOpened())
        {
            handleNoRestrictionPopUp();
        }
    }

    public bool checkBackButtonClicked()
    {
        // A gamepad uses the cancel button; otherwise only a click on the close button counts.
        if (RewiredManager.USING_GAMEPAD)
        {
            return GameUtils.cancelButton();
        }
        else
        {
            return SceneSingleton<CursorManager>.Instance.isClicked(m_oCloseButton);
        }
    }

    /// <summary>
    /// Set on every handled item click; the pop-up's accept button removes the rune from this item.
    /// </summary>
    private MirrorOfNightItem m_oLastClickedItem;

    private void handleNoRestrictionPopUp()
    {
        // Accept removes the rune and closes the pop-up, cancel only closes it, and with neither
        // clicked it stays open.
        if (SceneSingleton<CursorManager>.Instance.isClicked(m_oUnequipNoRestrictionRuneAcceptTarget))
        {
            m_oLastClickedItem.removeEquippedRune();
            m_oUnequipNoRestrictionRunePopUp.gameObject.SetActive(false);
        }
        else if (SceneSingleton<CursorManager>.Instance.isClicked(m_oUnequipNoRestrictionRuneCancelTarget))
        {
            m_oUnequipNoRestrictionRunePopUp.gameObject.SetActive(false);
        }
    }

    private void handleInput()
    {
        // No click this frame means nothing to do.
        CursorTarget l_oTarget = CursorManager.TargetClicked;

        if (l_oTarget == null)
        {
            return;
        }

        // Only the first item whose select target matches is handled; a click on a locked item is
        // ignored.
        foreach (MirrorOfNightItem item in m_aoItems)
        {
            if (l_oTarget == item.m_oCursorSelect)
            {
                // Check if unlocked
                if (item.isUnlocked())
                {
                    handleClickOnItemSelect(item, l_oTarget);
                    return;
                }
                else
                {
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Toggles the clicked item: an equipped item is unequipped, otherwise it is equipped if its
    /// type has room and it is unlocked.
    /// </summary>
    private void handleClickOnItemSelect(MirrorOfNightItem _oItem, CursorTarget _oTarget)
    {
        m_oLastClickedItem = _oItem;
        if (_oItem.isEquipped())
        {
            // This path does not change the square and circle counters.
            _oItem.removeEquippedRune();
            updateBranchBackgroundFill();
        }
        else
        {
            // Checks the per-type limit; for example, with two square slots and two squares
            // selected, a square cannot be equipped.
            bool l_bMaxOfTypeNotReached = _oItem.getCurrentItem().Type == eEarthglassSkillType.Square ? m_iSelectedRunesSquare < SceneSingleton<GameCommon>.Instance.getTotalCrystalRunesSquare() : m_iSelectedRunesCircle < SceneSingleton<GameCommon>.Instance.getTotalCrystalRunesCircle();

            bool l_bCriteriaMet = _oItem.isUnlocked();

            if (l_bMaxOfTypeNotReached && l_bCriteriaMet)
            {
                if (_oItem.getCurrentReward().Type == eEarthglassSkillType.Square)
                {
                    m_iSelectedRunesSquare++;
                }
                else
                {
                    m_iSelectedRunesCircle++;
                }

                _oItem.equipRune();

                updateBranchBackgroundFill();

                // The max event plays when both types together fill every slot, for example five
                // runes against three circle and two square slots.
                if (m_iSelectedRunesCircle + m_iSelectedRunesSquare == SceneSingleton<GameCommon>.Instance.getTotalCrystalRunesCircle() + SceneSingleton<GameCommon>.Instance.getTotalCrystalRunesSquare())
                {
                    if (!ReferenceEquals(m_oOnMaxRunesEquipped, null))
                    {
                        HOCUtils.playHOCEvents(m_oOnMaxRunesEquipped);
                    }
                }
            }
            else
            {
                // A failed unlock check is reported ahead of a full slot count.
                string l_sMessage = !l_bCriteriaMet ? "Conditions not met" : "Maximum runes already selected";
                instantiatePopUpMessage(l_sMessage);
            }
        }

        // Texts and the event are refreshed on every path, including a refused equip.
        SceneSingleton<ManagementUI>.Instance.updateTextsAnimated();
        updateRunesSelectedText();
        Singleton<EventManager>.Instance.TriggerEvent("new_rune_checked");
    }

    /// <summary>
    /// Shows the remaining slots per type and plays a below-max or at-max event for each type; when
    /// both are full it also plays the combined max event.
    /// </summary>
    public void updateRunesSelectedText()
    {
        // Remaining is total minus selected and can go negative if the counters exceed the totals.
        int l_iRemaining = SceneSingleton<GameCommon>.Instance.getTotalCrystalRunesCircle() - m_iSelectedRunesCircle;
        m_oRunesSelectedCircleTMP.text = string.Format("{0}", l_iRemaining);

        l_iRemaining = SceneSingleton<GameCommon>.Instance.getTotalCrystalRunesSquare() - m_iSelectedRunesSquare;
        m_oRunesSelectedSquareTMP.text = string.Format("{0}", l_iRemaining);

        if (m_iSelectedRunesCircle < SceneSingleton<GameCommon>.Instance.getTotalCrystalRunesCircle())
        {
            HOCUtils.playHOCEvents(m_oOnUnequipCircle);
        }
        else
        {
            HOCUtils.playHOCEvents(m_oOnMaxCircleEquipped);
        }

        bool l_bSquareRunesBelowMax = m_iSelectedRunesSquare < SceneSingleton<GameCommon>.Instance.getTotalCrystalRunesSquare();
        if (l_bSquareRunesBelowMax)
        {
            HOCUtils.playHOCEvents(m_oOnUnequipSquare);
        }
        else
        {
            HOCUtils.playHOCEvents(m_oOnMaxSquareEquipped);
        }

        if (!l_bSquareRunesBelowMax && m_iSelectedRunesCircle >= SceneSingleton<GameCommon>.Instance.getTotalCrystalRunesCircle())
        {
            HOCUtils.playHOCEvents(m_onMaxRunesEquipped);
        }
    }

    private void instantiatePopUpMessage(string _sMessage)
    {
        // Places the message at the clicked target, which handleInput has already checked is not
        // null.
        SceneSingleton<PopUpManager>.Instance.setCursorPop(_sMessage, CursorManager.TargetClicked.transform.position, true);
    }

    public void updateAllItems()
    {
        foreach (MirrorOfNightItem item in m_aoItems)
        {
            item.update();
        }
    }

    /// <summary>
    /// Refreshes the three branches in turn, each in the mode chosen by the modifier check.
    /// </summary>
    private void updateBranchBackgroundFill()
    {
        updateBranchBackgroundFill(eEarthglassSkillBranch.Assault);
        updateBranchBackgroundFill(eEarthglassSkillBranch.Bastion);
        updateBranchBackgroundFill(eEarthglassSkillBranch.Harmony);
    }

    private void updateBranchBackgroundFill(eEarthglassSkillBranch _eBranch)
    {
        // With the no-restriction modifier, fill height no longer depends on layer level.
        if (SceneSingleton<GameCommon>.Instance.hasModifierOfType(eModifierStat.RunesPickedWithoutRestrictions))
        {
            updateBranchBackgroundNoRestriction(_eBranch);
        }
        else
        {
            updateBranchBackgroundDefault(_eBranch);
        }
    }

    private void updateBranchBackgroundNoRestriction(eEarthglassSkillBranch _eBranch)
    {
        RectTransform l_oFill = m_aoBackgroundFill[(int)_eBranch];
        int l_iBranchIndex = (int)_eBranch;

        // Opacity grows with equipped runes in the branch: four runes give an alpha of 0.4, and
        // ten or more give 1 or above. The fill is always full height with the top piece shown.
        float l_fEquippedRunes = SceneSingleton<GameCommon>.Instance.getNumberOfRunesEquippedFromBranch(_eBranch) / 10f;
        Utils.setAlpha(m_aoBackgroundImage[l_iBranchIndex], l_fEquippedRunes);
        m_aoBackgroundFillTop[l_iBranchIndex].gameObject.SetActive(true);
        float l_fMax = m_aoLevelsFillValue[m_aoLevelsFillValue.Length - 1];
        l_oFill.sizeDelta = new Vector2(l_oFill.sizeDelta.x, l_fMax);
    }

    private void updateBranchBackgroundDefault(eEarthglassSkillBranch _eBranch)
    {
        RectTransform l_oFill = m_aoBackgroundFill[(int)_eBranch];
        int l_iBranchIndex = (int)_eBranch;

        // get the level of the branch
        int l_iLevelReached = 0;
        // Finds the highest layer level among equipped items of this branch; it stays 0 when none
        // are equipped.
        for (int i = 0; i < m_aoItems.Length; i++)
        {
            MirrorOfNightItem l_oItem = m_aoItems[i];
            if (l_oItem.SkillBranch == _eBranch)
            {
                if (l_oItem.MirrorOfNightLayerLevel > l_iLevelReached)
                {
                    if (l_oItem.isEquipped())
                    {
                        l_iLevelReached = (int)l_oItem.MirrorOfNightLayerLevel;
                    }
                }
            }
        }

        // clamp the level because of the unlocked levels
        int l_iFillLevelToShow = Mathf.Clamp(l_iLevelReached, 0, SceneSingleton<GameCommon>.Instance.CrystalData.MaxRuneLevel - 1);

        // get the value and set it to the background
        float l_fValue = m_aoLevelsFillValue[l_iFillLevelToShow];
        // For example, with a maximum rune level of 3 and level 5 reached, the clamp gives 2, so
        // entry 2 sets the height and the top piece shows while 2 is below the last index.
        l_oFill.sizeDelta = new Vector2(l_oFill.sizeDelta.x, l_fValue);

        // if color, fix the alpha
        Utils.setAlpha(m_aoBackgroundImage[l_iBranchIndex], 1);

        // if not last, enable the Top part of the filled
        m_aoBackgroundFillTop[l_iBranchIndex].gameObject.SetActive(l_iFillLevelToShow < m_aoLevelsFillValue.Length - 1);
    }

    /// <summary>
    /// Strips every equipped rune whose skill criteria no longer hold and reports whether any was
    /// removed; the counters are not adjusted here.
    /// </summary>
    public bool unequipWrongRunes()
    {
        bool l_bNodeUnequipped = false;

        foreach (MirrorOfNightItem item in m_aoItems)
        {
            if (item.isEquipped() && !item.meetsSkillCriteria())
            {
                item.removeRune();
                l_bNodeUnequipped = true;
            }
        }
        return l_bNodeUnequipped;
    }

    public void startNoRestrictionPopUp()
    {
        // Opening the pop-up makes updateRunesScreen route clicks to its buttons.
        m_oUnequipNoRestrictionRunePopUp.gameObject.SetActive(true);
    }

    /// <summary>
    /// Lazily initializes; the sums are computed once there and are not updated by later equip
    /// changes.
    /// </summary>
    public int getPointsSpentInBranch(eEarthglassSkillBranch _eBranch)
    {
        if (!m_bhasBeenInitialized)
        {
            initialize();
        }
        return m_aiPointsSpendInBranch[(int)_eBranch];
    }

    /// <summary>
    /// Non-square types lower the circle counter; there is no floor at zero.
    /// </summary>
    public void decreaseSelecteRunes(eEarthglassSkillType _eType)
    {
        if (_eType == eEarthglassSkillType.Square)
        {
            m_iSelectedRunesSquare--;
        }
        else
        {
            m_iSelectedRunesCircle--;
        }

        updateRunesSelectedText();
    }

    /// <summary>
    /// Zeroes both counters, then refreshes texts and events so they show every slot free.
    /// </summary>
    public void resetSelectedRunes()
    {
        m_iSelectedRunesSquare = 0;
        m_iSelectedRunesCircle = 0;
        updateRunesSelectedText();
    }

    public bool isRestrictionPopUpOpened()
    {
        // activeSelf reflects only the pop-up's own active flag, not its parents'.
        return m_oUnequipNoRestrictionRunePopUp.activeSelf;
    }
}
