/*
 * Drives one crystal in the Mirror of Night menu. The crystal holds a list of rune rewards indexed
 * by level, and the runes actually equipped live in the GameCommon scene singleton. initialize
 * plays the event for the rune's type and branch, sets m_iMaxLevel from the list and runs update.
 * update picks one state event and sets the icon and shader fill from the level. The unlock checks
 * compare GameCommon's equipped counts with its slot totals. equipRune and removeEquippedRune
 * change that shared list, then make the current mirror in MainMenuManager refresh every item and
 * fire "set_crystal_color".
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Each crystal can buff and debuff our character.
/// Depending on its state it can be:
/// 
/// Disabled
/// Inactive
/// Accessible
/// Equipped
/// </summary>
public class MirrorOfNightItem : MonoBehaviour
{
    /// <summary>
    /// One rune per level; its Count becomes m_iMaxLevel, and both getters index into it.
    /// </summary>
    [SerializeField]
    List<CrystalRune> m_aoRewardList = new List<CrystalRune>();

    public CursorTarget m_oCursorTarget;
    public CursorTarget m_oCursorSelect;
    public Image m_oImage;

    /// <summary>
    /// isEnabled compares this with CrystalData.MaxRuneLevel, so the crystal is enabled only while
    /// this value does not exceed it.
    /// </summary>
    [SerializeField]
    uint m_iLevelOnUI;

    [SerializeField]
    GameObject m_onStart;

    [SerializeField]
    GameObject m_onEquip;

    [SerializeField]
    GameObject m_onUnequip;

    [SerializeField]
    GameObject m_onBecomeAccessible;

    [SerializeField]
    GameObject m_onDisabled;


    /// <summary>
    /// Only one of these six type and branch events is played, chosen in initialize from the
    /// current item's Type and Branch.
    /// </summary>
    [SerializeField]
    GameObject m_oOnSquareAssault;

    [SerializeField]
    GameObject m_oOnSquareBastion;

    [SerializeField]
    GameObject m_oOnSquareHarmony;


    [SerializeField]
    GameObject m_oOnCircleAssault;

    [SerializeField]
    GameObject m_oOnCircleBastion;

    [SerializeField]
    GameObject m_oOnCircleHarmony;


    [SerializeField]
    GameObject m_oOnNewItem;

    [SerializeField]
    public GameObject m_oSelectedSkill;

    [SerializeField]
    uint m_iMirrorOfNightLayerLevel;

    /// <summary>
    /// Set only by getRewards; it stays 0 until initialize or an empty-list getter call assigns it.
    /// </summary>
    int m_iMaxLevel;

    /// <summary>
    /// With 3 rewards, level 0 gives item index 0 and reward index 0, level 2 gives item 1 and
    /// reward 2, and any level of 3 or more gives index 2 for both.
    /// </summary>
    [System.NonSerialized] // Set when lvling up. Does not match current
    public int m_iLevel = 0; //from 0 to m_iMaxLevel

    /// <summary>
    /// SerializeReference lets any Condition subtype be stored here; null means no condition, which
    /// meetsSkillCriteria treats as met.
    /// </summary>
    [SerializeReference]
    Condition m_oUnlockCondition;

    [SerializeField]
    MirrorOfNightItem[] m_aoItemsThatUnlocks;

    // helpers
    Material m_oMat;
    /// <summary>
    /// Set to true by update when the item is unlocked; nothing in this class sets it back to
    /// false.
    /// </summary>
    bool m_bIsUnlocked = false;
    public PopupContainers m_oPopupContainer;

    public void initialize()
    {
        // Keeps an assigned container; otherwise it clones the PopUpManager template as a child of
        // this transform.
        if (m_oPopupContainer==null)
        {
            m_oPopupContainer = Instantiate(SceneSingleton<PopUpManager>.Instance.m_oPopupContainerTemplate, transform);
        }
        // Read from getCurrentItem, so at level 0 the first reward decides which event plays.
        var type = getCurrentItem().Branch;
        if (getCurrentItem().Type == eEarthglassSkillType.Circle)
        {
            switch (type)
            {
                case eEarthglassSkillBranch.Assault:
                    HOCUtils.playHOCEvents(m_oOnCircleAssault, false);
                    break;

                case eEarthglassSkillBranch.Bastion:
                    HOCUtils.playHOCEvents(m_oOnCircleBastion, false);
                    break;

                case eEarthglassSkillBranch.Harmony:
                    HOCUtils.playHOCEvents(m_oOnCircleHarmony, true);
                    break;
            }
        }
        else
        {
            switch (type)
            {
                case eEarthglassSkillBranch.Assault:
                    HOCUtils.playHOCEvents(m_oOnSquareAssault, false);
                    break;

                case eEarthglassSkillBranch.Bastion:
                    HOCUtils.playHOCEvents(m_oOnSquareBastion, false);
                    break;

                case eEarthglassSkillBranch.Harmony:
                    HOCUtils.playHOCEvents(m_oOnSquareHarmony, true);
                    break;
            }
        }
        
        // The selection marker starts hidden each time the item is initialized.
        m_oSelectedSkill.SetActive(false);
        // Must run before update, which divides by m_iMaxLevel and indexes the reward list with
        // it.
        getRewards();
        update();
        // The popup is switched on only after the state and icon have been set.
        GetComponent<PopUpInfo>().m_bEnabled = true;
    }

    private void getRewards()
    {
        m_iMaxLevel = m_aoRewardList.Count;
    }
    /// <summary>
    /// Calculates state.
    /// </summary>
    public void update()
    {
        // Exactly one state event plays, with priority disabled, then equipped, then unlocked
        // (accessible), then the start event.
        if (!isEnabled())
        {
            HOCUtils.playHOCEvents(m_onDisabled, false);
        }
        else if (isEquipped())
        {
            HOCUtils.playHOCEvents(m_onEquip, false);
        }
        else
        {
            if (isUnlocked())
            {
                m_bIsUnlocked = true;
                // ReferenceEquals tests the plain reference, bypassing Unity's overloaded null
                // check.
                if (!ReferenceEquals(m_onBecomeAccessible, null))
                {
                    HOCUtils.playHOCEvents(m_onBecomeAccessible);
                }
            }
            else
            {
                if (!ReferenceEquals(m_onStart, null))
                {
                    HOCUtils.playHOCEvents(m_onStart);
                }
            }
        }

        ILevelUpReward reward = getCurrentReward();
        // The icon comes from getCurrentReward, which clamps to the last reward at or above max
        // level.
        m_oImage.sprite = reward.getIcon();

        m_oMat = m_oImage.material;
        // Fill fraction is level over max level, for example 1 of 4 gives 0.25; the image then
        // gets a new Material copied from the one that carries this value.
        m_oMat.SetFloat("_Height", (float)m_iLevel / (float)m_iMaxLevel);
        float percent = (float)m_iLevel / (float)m_iMaxLevel;
        m_oImage.material = new Material(m_oMat);
    }

    /// <summary>
    /// Determines if this element can appear on the screen. This depends on the player level.
    /// </summary>
    /// <returns><c>true</c>, if player level is equal or greater than this `element`, <c>false</c> otherwise.</returns>
    public bool isEnabled()
    {
        // Uses a plain comparison, so equal levels count as enabled.
        return m_iLevelOnUI <= SceneSingleton<GameCommon>.Instance.CrystalData.MaxRuneLevel;

    }

    private bool hasReachedMaxRunes()
    {
        // The cap is the sum of circle and square slots; with 2 circle and 3 square slots, 5
        // equipped runes means full whatever their types.
        return SceneSingleton<GameCommon>.Instance.getAllEquippedRunes().Count >= SceneSingleton<GameCommon>.Instance.getTotalCrystalRunesCircle() + SceneSingleton<GameCommon>.Instance.getTotalCrystalRunesSquare();
    }

    /// <summary>
    /// Determines if this element is unlocked or not.
    /// Equipped runes are always unlocked. Otherwise there must be
    /// a free slot for the rune's <see cref="eEarthglassSkillType"/>
    /// and the <see cref="m_oUnlockCondition"/> must be met.
    /// </summary>
    /// <returns><c>true</c>, if this element is unlocked, <c>false</c> otherwise.</returns>
    /// <param name="_oIgnore">An element to ignore during the calculation</param>
    public bool isUnlocked(MirrorOfNightItem _oIgnore=null)
    {
        // Checks run in order: equipped, the RunesPickedWithoutRestrictions modifier, the overall
        // cap, the per-type cap, then the unlock condition; the first match decides.
        if (isEquipped())
        {
            return true;
        }

        if (SceneSingleton<GameCommon>.Instance.hasModifierOfType(eModifierStat.RunesPickedWithoutRestrictions))
        {
            return true;
        }

        if (hasReachedMaxRunes())
        {
            return false;
        }

        eEarthglassSkillType currentType = getCurrentItem().Type;

        int numberOfEquippedRunes = SceneSingleton<GameCommon>.Instance.getNumberOfRunesEquippedFromType(currentType);

        // A square rune with 2 square slots and 2 squares equipped is locked even when circle
        // slots are free.
        if (currentType == eEarthglassSkillType.Square && numberOfEquippedRunes >= SceneSingleton<GameCommon>.Instance.getTotalCrystalRunesSquare())
        {
            return false;
        }
        else if (currentType == eEarthglassSkillType.Circle && numberOfEquippedRunes >= SceneSingleton<GameCommon>.Instance.getTotalCrystalRunesCircle())
        {
            return false;
        }
        return meetsSkillCriteria(_oIgnore);
    }

    public bool meetsSkillCriteria(MirrorOfNightItem _oIgnore = null)
    {
        // Reduces to the Condition's isMet when one is set.
        return m_oUnlockCondition == null || m_oUnlockCondition.isMet();
    }

    /// <summary>
    /// Determines if this element is unlocked or not.
    /// It is unlocked while the maximum number of runes has not been reached
    /// and the unlock condition is met.
    /// </summary>
    /// <returns><c>true</c>, if this element is unlocked, <c>false</c> otherwise.</returns>
    /// <param name="_aoIgnore">List with the objects to ignore.</param>
    public bool isUnlocked(List<MirrorOfNightItem> _aoIgnore)
    {
        // Unlike the other overload, this skips the equipped, modifier and per-type checks, so
        // even an equipped rune returns false once every slot is filled.
        if (hasReachedMaxRunes())
        {
            return false;
        }
        return meetsSkillCriteria();     
    }

    public CrystalRune getCurrentReward()
    {
        if(Utils.isNullOrEmpty(m_aoRewardList))
        {
            getRewards();
        }

        // Levels at or past m_iMaxLevel clamp to the last reward, so the level can exceed the list
        // without an out-of-range index.
        return m_iLevel >= m_iMaxLevel ? m_aoRewardList[m_iMaxLevel - 1] : m_aoRewardList[m_iLevel];
    }

    public CrystalRune getCurrentItem()
    {
        if (Utils.isNullOrEmpty(m_aoRewardList))
        {
            getRewards();
        }

        // Uses level minus one, so the item trails the reward by one index until the level reaches
        // the maximum.
        return m_iLevel <= 0 ? m_aoRewardList[0] : m_aoRewardList[m_iLevel-1];
    }

    /***********************************************************************
     * PROPERTY AREA                                                       
     ***********************************************************************/
    public int MaxLevel
    {
        get { return m_iMaxLevel; }
    }

    public int Level
    {
        get { return m_iLevel; }
    }

    /***********************************************************************
    * MIRROR OF NIGHT ACTION AREA                                                   
    ***********************************************************************/
    public void removeEquippedRune()
    {
        // Only equipped runes are removed; otherwise nothing changes and no event fires.
        if (!SceneSingleton<GameCommon>.Instance.hasEquippedRune(getCurrentItem()))
        {
            return;
        }

        removeRune();

        bool unequipMore = false;
        // Keeps asking the mirror to drop runes until a pass returns false, so removals that make
        // other runes invalid cascade fully before the items refresh.
        do
        {
            unequipMore = SceneSingleton<MainMenuManager>.Instance.CurrentMirrorOfNight.unequipWrongRunes();
        } while (unequipMore);

        SceneSingleton<MainMenuManager>.Instance.CurrentMirrorOfNight.updateAllItems();

        Singleton<EventManager>.Instance.TriggerEvent("set_crystal_color");

        // Generic runes also make GameCommon recompute the generic modifiers after the change.
        if (getCurrentItem().m_bIsGeneric)
        {
            SceneSingleton<GameCommon>.Instance.setGenericModifiers();
        }
    }

    /// <summary>
    /// Removes the rune menu.
    /// 
    /// It just removes the rune from the equippedRunes list.
    /// Other sideEffects (i.e. set max passive level) should
    /// be done after this call
    /// </summary>
    public void removeRune()
    {
        // The unequip event plays before the rune leaves the list, and the mirror's per-type
        // counter drops by the removed rune's type.
        HOCUtils.playHOCEvents(m_onUnequip);

        SceneSingleton<GameCommon>.Instance.removeEquippedRune(getCurrentItem());
        SceneSingleton<MainMenuManager>.Instance.CurrentMirrorOfNight.decreaseSelecteRunes(getCurrentItem().Type);
    }

    public void equipRune()
    {
        // Prevents adding the same rune twice.
        if (SceneSingleton<GameCommon>.Instance.hasEquippedRune(getCurrentItem()))
        {
            return;
        }

        SceneSingleton<GameCommon>.Instance.addEquippedRune(getCurrentItem());
        
        // Runs after the add so the selected text and every item's state reflect the new rune.
        SceneSingleton<MainMenuManager>.Instance.CurrentMirrorOfNight.updateRunesSelectedText();
        SceneSingleton<MainMenuManager>.Instance.CurrentMirrorOfNight.updateAllItems();

        
        Singleton<EventManager>.Instance.TriggerEvent("set_crystal_color");

        if (getCurrentItem().m_bIsGeneric)
        {
            SceneSingleton<GameCommon>.Instance.setGenericModifiers();
        }
    }

    public GameObject OnUnequipEvent
    {
        get { return m_onUnequip; }
    }

    public GameObject OnEquipEvent
    {
        get { return m_onEquip; }
    }

    public bool isEquipped()
    {
        return SceneSingleton<GameCommon>.Instance.hasEquippedRune(getCurrentItem());
    }

    public MirrorOfNightItem[] ItemsThatUnlocks
    {
        get { return m_aoItemsThatUnlocks; }
    }

    public CrystalRuneConnection[] Connections
    {
        // Always returns null.
        get { return null; }
    }

    public eEarthglassSkillBranch SkillBranch
    {
        get { return getCurrentItem().Branch; }
    }

    public uint MirrorOfNightLayerLevel
    {
        get { return m_iMirrorOfNightLayerLevel; }
    }

    public uint LevelOnUI
    {
        get { return m_iLevelOnUI; }
    }
}
