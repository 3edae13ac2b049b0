/*
 * Holds one game entity's combat state and keeps its UI in step: life (real, preview "tentative"
 * and max), three armor pools each with a preview copy, regular, swift and conditioned action
 * points, grab links, navmesh obstacle state and team membership. Preview calls change only the
 * tentative values, the action point "spending" markers and the damage readout. Real changes write
 * the real value and then reset the tentative copies to match, so the next preview starts from the
 * real state. Most changes end by pushing values to GameEntityUI through delayed setters.
 * initialize gathers the armor slot lists that afterInitialized and every later armor redraw
 * depend on. Death, falling into a hole and reviving each tear down or restore modifiers, grabs,
 * collisions and UI in a fixed sequence.
 */
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Unity.AI.Navigation;
using UnityEngine.Rendering.Universal;
using UnityEngine.Scripting;
using static CommonMechanicSkillDysarm;
using UnityEngine.Rendering;
using UnityEngine.Animations;


/// <summary>
/// GameEntity and GameEntityUI are not declared here and are reached through the EComponent base;
/// nearly every method assumes both are set.
/// </summary>
public class ECombat : EComponent
{
    /// <summary>
    /// Base regular action points per turn; getStatActionPoints adds every ActionPoints effect that
    /// has no condition.
    /// </summary>
    public int m_iActionPoints = 2;
    /// <summary>
    /// Base swift action points; getStatSwiftActionsPoints adds the SwiftActionPoints effect value.
    /// </summary>
    public int m_iSwiftActionPoints = 1;
    public int m_iXPGiven = 100;
    /// <summary>
    /// Starting value for both max and current life in initialize, and the base that the percentage
    /// life effects in reCalculateMaxLife multiply.
    /// </summary>
    public float m_fBaseLife;
    /// <summary>
    /// -1 means "not set since the last resetDamageData"; setHitChanceData accepts a value only
    /// while it is -1, so the first caller in a preview wins.
    /// </summary>
    private float m_fHitChance = -1;
    private float m_fCriticalChance = -1;
    /// <summary>
    /// When set, initialize forces base life to 99999 and hides the life frame, and setLifeBarMax
    /// and both updateLifebar overloads return at once.
    /// </summary>
    public bool m_bInfinite;
    [HideInInspector]
    public float m_fCurrentLife; // the real life that this GameEntity has
    [HideInInspector]
    public float m_fTentativeLife; // the life that this GameEntity would have in preview
    [HideInInspector]
    public float m_fMaxLife; // the maximum life that this GameEntity can have
    public List<DamageHistory> m_aoDamageDealtHistory = new List<DamageHistory>();
    /// <summary>
    /// Preview counterpart of the damage history; resetCombatEntity clears it, the real list is
    /// never cleared here.
    /// </summary>
    public List<DamageHistory> m_aoDamageDealtPreviewHistory = new List<DamageHistory>();

    public int m_iArmor = 0;
    /// <summary>
    /// Preview copies of the three armor pools; resetTentativeArmor copies the real values into
    /// them and updateArmor draws the difference.
    /// </summary>
    private int m_iTentativeArmor = 0;
    private int m_iUnshredabbleArmor = 0;
    private int m_iTemporaryArmor = 0;
    private int m_iTentativeTemporaryArmor = 0;
    private int m_iTentativeUnshredabbleArmor = 0;

    private int m_iActionPointsLeft = 0;
    private int m_iSwiftActionPointsLeft = 0;
    /// <summary>
    /// Set only through ActionPointsAboutToBeCosumedGuard and subtracted in getActionPointsLeft, so
    /// a caller can ask how many points would remain after a pending cost.
    /// </summary>
    private int m_iActionPointsAboutToBeConsumed = 0;

    [NonSerialized]
    public bool m_bVitalLinkedChecked;
    [NonSerialized]
    public bool m_bWaitDying;
    /// <summary>
    /// These three flags make onHitCalculate and onHitPreview run their body once until
    /// resetCombatEntity clears them again.
    /// </summary>
    private bool m_bHitPreviewedThisFrame;
    private bool m_bHitOnDieCalculatedThisFrame;
    private bool m_bHitMultiturnCalculatedThisFrame;
    [HideInInspector]
    public float m_fDodge = 0;
    public List<GameObject> m_aoCoveredObstacles = new List<GameObject>();

    public NavMeshObstacle m_oNavMeshObstacle;
    [NonSerialized]
    public Team m_oTeam;
    public float m_fThreat = 25;
    /// <summary>
    /// Records the last value passed to enableNavMeshObstacle, even when the checks there skip
    /// toggling the components.
    /// </summary>
    private bool m_bIsNavmeshEnabled = true;

    [NonSerialized]
    public Dictionary<string, GameEntity> m_aoGrabActionTargets = new Dictionary<string, GameEntity>();
    [NonSerialized]
    public GameEntity m_oPreviewGrabActionTarget;

    public int m_iSmartness;
    public bool m_bSmartAI;
    public bool m_bAIAvoided;
    public bool m_bAICheckAvailableSkillsFirst;
    public eAICalculationType m_oAICalculationType;
    public HitFXs[] m_aoHitFX; 
    public HitFXs[] m_aoBloodFX; 
    public eReceivedHitType m_eHitType;

    public float m_fSelfPreservationMultiplier = 1;
    public float m_fScoreMultiplier = 1;
    public List<AICustomCalculation> m_aoAICustomCalculations = new List<AICustomCalculation>();

    /////////////
    public ActionPointsAboutToBeCosumedGuard setPointsAboutToBeCosumed(int _iActionPointsAboutToBeConsumed)
    {
        // Meant for a using block: the guard sets the pending cost now and Dispose sets it back to
        // 0. Example: with 3 regular points left, inside using (setPointsAboutToBeCosumed(1))
        // getActionPointsLeft returns 2.
        return new ActionPointsAboutToBeCosumedGuard(this, _iActionPointsAboutToBeConsumed);
    }

    /////////////
    public override void initialize()
    {
        base.initialize();

        // An infinite entity gets a fixed large life, and its life frame is hidden since the bar
        // code skips it.
        if (m_bInfinite)
        {
            m_fBaseLife = 99999;
            if (m_bInfinite)
                GameEntityUI.m_oLifeFrame?.gameObject.SetActive(false);
        }
        // Max and current start equal; reCalculateMaxLife can later change both.
        m_fMaxLife = m_fBaseLife;
        m_fCurrentLife = m_fBaseLife;

        // The true argument also collects inactive slots. Slot 0 of each list is the template that
        // the armor UI setters clone when more slots are needed, so each root needs at least one
        // ArmorUI child.
        GameEntityUI.m_aoArmorSlots = GameEntityUI.m_oArmorRoot.GetComponentsInChildren<ArmorUI>(true).toList();
        GameEntityUI.m_aoArmorSlotsPreview = GameEntityUI.m_oArmorRootPreview.GetComponentsInChildren<ArmorUI>(true).toList();

        GameEntityUI.m_aoTemporaryArmorSlots = GameEntityUI.m_oTemporaryArmorRoot.GetComponentsInChildren<ArmorUI>(true).toList();
        GameEntityUI.m_aoTemporaryArmorSlotsPreview = GameEntityUI.m_oTemporaryArmorRootPreview.GetComponentsInChildren<ArmorUI>(true).toList();

        GameEntityUI.m_aoUnshredabbleArmorSlots = GameEntityUI.m_oUnshredabbleArmorRoot.GetComponentsInChildren<ArmorUI>(true).toList();
        GameEntityUI.m_aoUnshredabbleArmorSlotsPreview = GameEntityUI.m_oUnshredabbleArmorRootPreview.GetComponentsInChildren<ArmorUI>(true).toList();
    }
    public override void afterInitialized()
    {
        base.afterInitialized();

        // Order matters below: the bar width is set from max life before resetTargetsAndTentatives
        // refreshes the bar values.
        GameEntityUI.m_oLifeBarNumbers.gameObject.setActiveDelayed(false);
        GameEntityUI.setHeight(GameEntity.m_oShapeC.m_oShape, GameEntity.getUIHeight());

        setLifeBarMax(m_fMaxLife);
        // m_fTentativeLife is still 0 here while current life is the base life, so for any nonzero
        // life resetTentativeLife sees a difference, copies current into tentative and draws the
        // bar.
        resetTargetsAndTentatives();
        // Clears all four real and preview armor rows to zero slots before updateArmor draws them
        // from the real values.
        setArmorUI(true, 0);
        setArmorUI(false, 0);
        setTemporaryArmorUI(true, 0);
        setTemporaryArmorUI(false, 0);
        resetPointsSpending();
        showActionPoints(false);
        showMultiturnOrder(false);
        showTargetOrder(false);
        showLifeBar(true);
        updateArmor();

        GameEntityUI.setBarksPopUpHeight(GameEntity.getUIHeight());

        // Shows zero action points until resetAPs fills them.
        GameUtils.setTotalActionPoints(GameEntityUI, GameEntity.m_oVisual, 0, 0, 0);

        if (GameEntity.isBoss())
            HOCUtils.playHOCEvents(GameEntityUI.m_oHideUI, false);
    }
    public void resetTargetsAndTentatives()
    {
        m_oPreviewGrabActionTarget = null;
        resetTentativeLife();
        resetTentativeArmor();
        resetDamageData();
    }

    /////////////
    public void resetAPs()
    {
        // Refills regular and swift points from base plus effects, and refills every conditioned
        // effect's counter to its full value.
        m_iActionPointsLeft = getStatActionPoints();
        m_iSwiftActionPointsLeft = getStatSwiftActionsPoints();
        resetConditionedAPs();
        updateAPs();
    }
    /// <summary>
    /// Overwrites only the regular points; swift and conditioned points stay as they are.
    /// </summary>
    public void setAPs(int _iAPs)
    {
        m_iActionPointsLeft = _iAPs;
        updateAPs();
    }
    public void addAPs(int _iAPs)
    {
        m_iActionPointsLeft += _iAPs;
        updateAPs();
    }
    public void addSAPs(int _iSAPs)
    {
        m_iSwiftActionPointsLeft += _iSAPs;
        updateAPs();
    }
    public void addCAPs(int _iCAPs)
    {
        updateAPs();
    }

    /// <summary>
    /// A stunned entity reports 0 whatever it holds. Otherwise the pending guard cost is subtracted
    /// and floored at 0. Example: 2 left with 3 pending gives 0, plus 1 conditioned point when
    /// asked gives 1.
    /// </summary>
    public int getActionPointsLeft(bool _bCountConditional = false)
    {
        if (GameEntity.m_oModifiers.hasStatus(eStatus.Stunned))
        {
            return 0;
        }
        return Mathf.Max(m_iActionPointsLeft - m_iActionPointsAboutToBeConsumed, 0) + (_bCountConditional ? getConditionedAPs() : 0);
    }
    public int getSwiftActionPointsLeft()
    {
        if (GameEntity.m_oModifiers.hasStatus(eStatus.Stunned))
        {
            return 0;
        }
        return Mathf.Max(m_iSwiftActionPointsLeft, 0);
    }
    /// <summary>
    /// With _bJustGetTheAPsleft the counters are summed whether or not their conditions are met;
    /// the default counts only effects whose condition holds now.
    /// </summary>
    public int getConditionedActionPointsLeft(bool _bJustGetTheAPsleft = false)
    {
        if (GameEntity.m_oModifiers.hasStatus(eStatus.Stunned))
        {
            return 0;
        }
        return getConditionedAPs(true, _bJustGetTheAPsleft);
    }
    /// <summary>
    /// Conditions can depend on the active skill, so _oSkill is swapped in for the isMet checks and
    /// the previous active skill is put back before returning.
    /// </summary>
    public int getSkillConditionedAPs(Skill _oSkill)
    {
        var oTemp = GameEntity.m_oSkills.m_oActiveSkill;
        GameEntity.m_oSkills.m_oActiveSkill = _oSkill;
        int iRet = getConditionedAPs();
        GameEntity.m_oSkills.m_oActiveSkill = oTemp;
        return iRet;
    }

    /// <summary>
    /// Only ActionPoints effects that carry a condition count here. Default mode sums the remaining
    /// counters of effects whose counter is above 0 and whose condition is met; just-left mode sums
    /// every counter; with _bCheckConditions false it sums the full effect values, the totals shown
    /// by updateAPs.
    /// </summary>
    private int getConditionedAPs(bool _bCheckConditions = true, bool _bJustGetTheAPsleft = false)
    {
        int iConditionedAPs = 0;
        List<ImpassEffect> aoEffect = GameEntity.m_oModifiers.getEffectsOfType(eModifierStat.ActionPoints, false, false);
        for (int i = 0; i < aoEffect.Count; ++i)
        {
            if (aoEffect[i].m_oAPsCondition != null)
            {
                if (_bCheckConditions)
                {
                    if (_bJustGetTheAPsleft || (aoEffect[i].m_iConditionedAPsLeft > 0 && aoEffect[i].m_oAPsCondition.isMet()))
                    {
                        iConditionedAPs += aoEffect[i].m_iConditionedAPsLeft;
                    }
                }
                else
                {
                    iConditionedAPs += aoEffect[i].getValueAsInt(false);
                }
            }
        }
            return iConditionedAPs;
    }
    /// <summary>
    /// Sets each conditioned effect's counter back to its full value; effects without a condition
    /// are left alone.
    /// </summary>
    private void resetConditionedAPs()
    {
        List<ImpassEffect> aoEffect = GameEntity.m_oModifiers.getEffectsOfType(eModifierStat.ActionPoints, false, false);
        for (int i = 0; i < aoEffect.Count; ++i)
        {
            if (aoEffect[i].m_oAPsCondition != null)
            {
                aoEffect[i].m_iConditionedAPsLeft = aoEffect[i].getValueAsInt(false);
            }
        }
    }
    /// <summary>
    /// Drains counters one point at a time in list order, emptying one effect before moving on.
    /// Example: counters [2, 1] and 2 used gives [0, 1]. Zero or negative input changes nothing,
    /// and 99 from consumeAllAPs drains everything.
    /// </summary>
    private void setConditionedAPsUsed(int _iUsed)
    {
        if (_iUsed <= 0)
        {
            return;
        }
        List<ImpassEffect> aoEffect = GameEntity.m_oModifiers.getEffectsOfType(eModifierStat.ActionPoints, false, false);
        for (int i = 0; i < aoEffect.Count; ++i)
        {
            if (aoEffect[i].m_oAPsCondition != null)
            {
                while (aoEffect[i].m_iConditionedAPsLeft > 0)
                {
                    aoEffect[i].m_iConditionedAPsLeft--;
                    _iUsed--;
                    if (_iUsed == 0)
                    {
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Conditioned effects are left out here because they are tracked in their own counters and
    /// shown as a separate row.
    /// </summary>
    private int getStatActionPoints()
    {
        int iTotalPoints = m_iActionPoints;
        List<ImpassEffect> aoEffect = GameEntity.m_oModifiers.getEffectsOfType(eModifierStat.ActionPoints, false, false);
        for (int i = 0; i < aoEffect.Count; ++i)
        {
            if (aoEffect[i].m_oAPsCondition == null)
            {
                iTotalPoints += aoEffect[i].getValueAsInt(false);
            }
        }
        return iTotalPoints;
    }
    private int getStatSwiftActionsPoints()
    {
        int iStatSwiftPoints = m_iSwiftActionPoints + GameEntity.m_oModifiers.getEffectValueAsInt(eModifierStat.SwiftActionPoints, false, false);
        return iStatSwiftPoints;
    }

    /// <summary>
    /// Totals are drawn first from stats and full conditioned values, then the remaining points,
    /// where conditioned points are counted from their counters whatever their conditions.
    /// </summary>
    public void updateAPs()
    {
        GameUtils.setTotalActionPoints(GameEntityUI, GameEntity.m_oVisual, getStatActionPoints(), getConditionedAPs(false), getStatSwiftActionsPoints());
        GameUtils.setLeftActionPoints(GameEntityUI, GameEntity.m_oVisual, getActionPointsLeft(), getConditionedActionPointsLeft(true), getSwiftActionPointsLeft());
    }
    /// <summary>
    /// Clears every spending marker but leaves the preview scale; resetScaleAps restores that.
    /// </summary>
    public void resetPointsSpending()
    {
        setPointsSpending(0, 0, 0, false);
        updateAPs();
    }

    /// <summary>
    /// In preview, 99 of each kind marks every filled pip as about to be spent. The real path
    /// zeroes regular and swift points and drains every conditioned counter.
    /// </summary>
    public void consumeAllAPs(bool _bPreview = false)
    {
        if (_bPreview)
            setPointsSpending(99, 99, 99, true);
        else
        {
            m_iActionPointsLeft = 0;
            m_iSwiftActionPointsLeft = 0;
            setConditionedAPsUsed(99);
            updateAPs();
        }
    }

    /// <summary>
    /// Conditioned points are spent before regular ones: each requested point moves to the
    /// conditioned side while any are left. Example: asking 3 with 1 conditioned point available
    /// leaves 2 regular and 1 conditioned to spend.
    /// </summary>
    public void consumeAP(bool _bPreview, int _iActionPoints, int _iSwiftPoints = 0, bool _bUseConditioned = true)
    {
        // Only conditioned points whose condition is met now can absorb the cost.
        int iConditionedAPsLeft = getConditionedActionPointsLeft();
        int iConditionedAPsToUse = iConditionedAPsLeft;
        int iRegularAPsToConsume = _iActionPoints;
        if (_bUseConditioned)
        {
            for (int i = 0; i < iRegularAPsToConsume; i++)
            {
                if (iConditionedAPsToUse > 0)
                {
                    _iActionPoints--;
                    iConditionedAPsToUse--;
                }
            }
        }

        if (_bPreview)
        {
            // iConditionedAPsLeft - iConditionedAPsToUse is the number of conditioned points this
            // action uses.
            setPointsSpending(_iActionPoints, iConditionedAPsLeft - iConditionedAPsToUse, _iSwiftPoints, true);
        }
        else
        {
            // Negative requests are floored at 0 so they cannot add points back.
            m_iActionPointsLeft -= Mathf.Max(0, _iActionPoints);
            setConditionedAPsUsed(iConditionedAPsLeft - iConditionedAPsToUse);
            m_iSwiftActionPointsLeft -= Mathf.Max(0, _iSwiftPoints);
            updateAPs();
            Deb.log("Consume: " + _iActionPoints + "( " + getActionPointsLeft(true) + " left )", eLogFlags.SYSTEM);
        }
    }
    /////////////
    public void showActionPoints(bool _bValue = true)
    {
        GameEntityUI.m_oActionPoints.setActiveDelayed(_bValue);
    }
    /// <summary>
    /// Each pip row is walked from its end, skipping empty pips, so the last N filled pips of a row
    /// get the spending mark. Example: 4 pips with 3 filled and 2 to spend marks the 2nd and 3rd
    /// pips.
    /// </summary>
    public void setPointsSpending(int _iActionPoints, int _iConditionedAPs, int _iSwiftPoints, bool _bScale)
    {
        for (int i = GameEntityUI.m_aoActionPoints.Count - 1; i >= 0; --i)
        {
            if (!GameEntityUI.m_aoActionPoints[i].isEmpty())
            {
                GameEntityUI.m_aoActionPoints[i].setSpending(_iActionPoints > 0);
                _iActionPoints--;
            }
        }
        for (int i = GameEntityUI.m_aoConditionedPoints.Count - 1; i >= 0; --i)
        {
            if (!GameEntityUI.m_aoConditionedPoints[i].isEmpty())
            {
                GameEntityUI.m_aoConditionedPoints[i].setSpending(_iConditionedAPs > 0);
                _iConditionedAPs--;
            }
        }
        for (int i = GameEntityUI.m_aoSwiftPoints.Count - 1; i >= 0; --i)
        {
            if (!GameEntityUI.m_aoSwiftPoints[i].isEmpty())
            {
                GameEntityUI.m_aoSwiftPoints[i].setSpending(_iSwiftPoints > 0);
                _iSwiftPoints--;
            }
        }
        // The preview scale stays until resetScaleAps sets it back to one.
        if (_bScale)
        {
            GameEntityUI.m_oActionPoints.transform.localScale = new Vector3(SceneSingleton<CombatUI>.Instance.m_fActionPointsScaleInPreview, SceneSingleton<CombatUI>.Instance.m_fActionPointsScaleInPreview, SceneSingleton<CombatUI>.Instance.m_fActionPointsScaleInPreview);
        }
    }
    public void resetScaleAps()
    {
        GameEntityUI.m_oActionPoints.transform.localScale = Vector3.one;
    }
    /////////////
    public void addArmor(int _iExtraArmor, bool _bPreview = false)
    {
        if (_bPreview)
        {
            m_iTentativeArmor = Mathf.Max(m_iTentativeArmor + _iExtraArmor, 0);
        }
        else
        {
            m_iArmor = Mathf.Max(m_iArmor + _iExtraArmor, 0);
            resetTentativeArmor();
        }
        updateArmor();
    }
    public void addUnshredabbleArmor(int _iExtraArmor, bool _bPreview)
    {
        if (_bPreview)
        {
            m_iTentativeUnshredabbleArmor = Mathf.Max(m_iTentativeUnshredabbleArmor + _iExtraArmor, 0);
        }
        else
        {
            m_iUnshredabbleArmor = Mathf.Max(m_iUnshredabbleArmor + _iExtraArmor, 0);
            resetTentativeArmor();
        }
        updateArmor();
    }
    public void addTemporaryArmor(int _iExtraArmor, bool _bPreview = false)
    {
        if (_bPreview)
        {
            m_iTentativeTemporaryArmor = Mathf.Max(m_iTentativeTemporaryArmor + _iExtraArmor, 0);
        }
        else
        {
            m_iTemporaryArmor = Mathf.Max(m_iTemporaryArmor + _iExtraArmor, 0);
            resetTentativeArmor();
        }
        updateArmor();
    }
    /// <summary>
    /// Regular and unshredabble armor together are capped at m_iMaxArmorUsable, and temporary armor
    /// is added after the cap. Example: cap 5, regular 4, unshredabble 3, temporary 2 gives min(5,
    /// 7) + 2 = 7.
    /// </summary>
    public int getTotalArmor(bool _bPreview)
    {
        return Mathf.Min(SceneSingleton<CommonStats>.Instance.m_iMaxArmorUsable, (getArmor(_bPreview) + getUnshredabbleArmor(_bPreview))) + getTemporaryArmor(_bPreview);
    }
    public int getArmor(bool _bPreview = false)
    {
        if (!_bPreview)
            return m_iArmor;
        else
            return m_iTentativeArmor;
    }
    public int getTemporaryArmor(bool _bPreview = false)
    {
        if (!_bPreview)
            return m_iTemporaryArmor;
        else
            return m_iTentativeTemporaryArmor;
    }
    public int getUnshredabbleArmor(bool _bPreview = false)
    {
        if (!_bPreview)
            return m_iUnshredabbleArmor;
        else
            return m_iTentativeUnshredabbleArmor;
    }
    /// <summary>
    /// Hides the three preview rows and sets each tentative pool to its real value before
    /// redrawing.
    /// </summary>
    public void resetTentativeArmor()
    {
        GameEntityUI.m_oArmorRootPreview.setActiveDelayed(false);
        GameEntityUI.m_oTemporaryArmorRootPreview.setActiveDelayed(false);
        GameEntityUI.m_oUnshredabbleArmorRootPreview.setActiveDelayed(false);
        m_iTentativeArmor = m_iArmor;
        m_iTentativeTemporaryArmor = m_iTemporaryArmor;
        m_iTentativeUnshredabbleArmor = m_iUnshredabbleArmor;
        updateArmor();
    }
    /// <summary>
    /// Each pool compares its tentative and real values. For regular armor, a preview loss keeps
    /// the real row at full size and marks the lost slots as destroyed; a preview gain shows only
    /// the extra slots in the preview row. Example: armor 4, tentative 1 draws 4 slots with 3
    /// marked destroyed. Preview rows are not hidden here when the values match;
    /// resetTentativeArmor hides them.
    /// </summary>
    private void updateArmor()
    {
        int iArmor = m_iArmor;
        int iDestroyedArmor = 0;

        if (m_iTentativeArmor < m_iArmor)
        {
            iDestroyedArmor = m_iArmor - m_iTentativeArmor;
        }
        else if (m_iTentativeArmor > m_iArmor)
        {
            int iReinforcedArmor = m_iTentativeArmor - m_iArmor;

            setArmorUI(true, iReinforcedArmor);
        }
        setArmorUI(false, iArmor, iDestroyedArmor);

        // For temporary armor a preview loss shrinks the real row to the tentative count instead
        // of marking slots as destroyed.
        iArmor = m_iTemporaryArmor;
        
        if (m_iTentativeTemporaryArmor < m_iTemporaryArmor)
        {
            iArmor = m_iTentativeTemporaryArmor;
        }
        else if (m_iTentativeTemporaryArmor > m_iTemporaryArmor)
        {
            int iReinforcedArmor = m_iTentativeTemporaryArmor - m_iTemporaryArmor;

            setTemporaryArmorUI(true, iReinforcedArmor);
        }
        setTemporaryArmorUI(false, iArmor);

        iArmor = m_iUnshredabbleArmor;
        // Room left under the cap after the tentative regular armor, used to flag unshredabble
        // slots past the cap. Example: cap 5 with tentative regular 3 leaves 2, so unshredabble
        // slot index 2 and above are flagged.
        int iMaxArmorUsable = SceneSingleton<CommonStats>.Instance.m_iMaxArmorUsable - m_iTentativeArmor;
        if (m_iTentativeUnshredabbleArmor < m_iUnshredabbleArmor)
        {
            iArmor = m_iTentativeUnshredabbleArmor;
        }
        else if (m_iTentativeUnshredabbleArmor > m_iUnshredabbleArmor)
        {
            int iReinforcedArmor = (m_iTentativeUnshredabbleArmor - m_iUnshredabbleArmor);

            setUnshredabbleArmorUI(true, iReinforcedArmor, iMaxArmorUsable);
        }
        setUnshredabbleArmorUI(false, iArmor, iMaxArmorUsable);
    }

    /// <summary>
    /// Slot lists only grow: missing slots are cloned from slot 0 under the same parent, and extra
    /// slots are switched off. A slot is destroyed when _iTotalArmor - i &lt;= _iDestroyedArmor,
    /// which marks the top ones. Example: 4 total with 3 destroyed marks slots 1 to 3. Preview
    /// slots are offset by the real armor when checked against the cap because they show armor
    /// added on top.
    /// </summary>
    private void setArmorUI(bool _bPreview, int _iTotalArmor, int _iDestroyedArmor = 0)
    {
        if(_bPreview)
        {
            GameEntityUI.m_oArmorRootPreview.setActiveDelayed(_iTotalArmor > 0);
            while (GameEntityUI.m_aoArmorSlotsPreview.Count < _iTotalArmor)
            {
                GameEntityUI.m_aoArmorSlotsPreview.Add(GameObject.Instantiate(GameEntityUI.m_aoArmorSlotsPreview[0], GameEntityUI.m_aoArmorSlotsPreview[0].transform.parent));
            }
            for (int i = 0; i < GameEntityUI.m_aoArmorSlotsPreview.Count; i++)
            {
                GameEntityUI.m_aoArmorSlotsPreview[i].activateArmorUIGameobject(i < _iTotalArmor, false, (i + m_iArmor) >= SceneSingleton<CommonStats>.Instance.m_iMaxArmorUsable);
            }
        }
        else
        {
            GameEntityUI.m_oArmorRoot.setActiveDelayed(_iTotalArmor > 0);
            while (GameEntityUI.m_aoArmorSlots.Count < _iTotalArmor)
            {
                GameEntityUI.m_aoArmorSlots.Add(GameObject.Instantiate(GameEntityUI.m_aoArmorSlots[0], GameEntityUI.m_aoArmorSlots[0].transform.parent));
            }
            for (int i = 0; i < GameEntityUI.m_aoArmorSlots.Count; i++)
            {
                GameEntityUI.m_aoArmorSlots[i].activateArmorUIGameobject(i < _iTotalArmor, _iTotalArmor - i <= _iDestroyedArmor, i >= SceneSingleton<CommonStats>.Instance.m_iMaxArmorUsable);
            }
        }
    }
    /// <summary>
    /// Temporary slots are never flagged as over the cap, as getTotalArmor adds temporary armor
    /// outside it.
    /// </summary>
    private void setTemporaryArmorUI(bool _bPreview, int _iTotalArmor, int _iDestroyedArmor = 0)
    {
        if (_bPreview)
        {
            GameEntityUI.m_oTemporaryArmorRootPreview.setActiveDelayed(_iTotalArmor > 0);
            while (GameEntityUI.m_aoTemporaryArmorSlotsPreview.Count < _iTotalArmor)
            {
                GameEntityUI.m_aoTemporaryArmorSlotsPreview.Add(GameObject.Instantiate(GameEntityUI.m_aoTemporaryArmorSlotsPreview[0], GameEntityUI.m_aoTemporaryArmorSlotsPreview[0].transform.parent));
            }
            for (int i = 0; i < GameEntityUI.m_aoTemporaryArmorSlotsPreview.Count; i++)
            {
                GameEntityUI.m_aoTemporaryArmorSlotsPreview[i].activateArmorUIGameobject(i < _iTotalArmor, false, false);
            }
        }
        else
        {
            GameEntityUI.m_oTemporaryArmorRoot.setActiveDelayed(_iTotalArmor > 0);
            while (GameEntityUI.m_aoTemporaryArmorSlots.Count < _iTotalArmor)
            {
                GameEntityUI.m_aoTemporaryArmorSlots.Add(GameObject.Instantiate(GameEntityUI.m_aoTemporaryArmorSlots[0], GameEntityUI.m_aoTemporaryArmorSlots[0].transform.parent));
            }
            for (int i = 0; i < GameEntityUI.m_aoTemporaryArmorSlots.Count; i++)
            {
                GameEntityUI.m_aoTemporaryArmorSlots[i].activateArmorUIGameobject(i < _iTotalArmor, _iTotalArmor - i <= _iDestroyedArmor, false);
            }
        }
    }
    /// <summary>
    /// Same slot handling as setArmorUI, with the cap passed in by updateArmor; preview slots are
    /// offset by the real regular armor.
    /// </summary>
    private void setUnshredabbleArmorUI(bool _bPreview, int _iTotalArmor, int _iMaxArmorUsable)
    {
        if (_bPreview)
        {
            GameEntityUI.m_oUnshredabbleArmorRootPreview.setActiveDelayed(_iTotalArmor > 0);
            while (GameEntityUI.m_aoUnshredabbleArmorSlotsPreview.Count < _iTotalArmor)
            {
                GameEntityUI.m_aoUnshredabbleArmorSlotsPreview.Add(GameObject.Instantiate(GameEntityUI.m_aoUnshredabbleArmorSlotsPreview[0], GameEntityUI.m_aoUnshredabbleArmorSlotsPreview[0].transform.parent));
            }
            for (int i = 0; i < GameEntityUI.m_aoUnshredabbleArmorSlotsPreview.Count; i++)
            {
                GameEntityUI.m_aoUnshredabbleArmorSlotsPreview[i].activateArmorUIGameobject(i < _iTotalArmor, false, (i + m_iArmor) >= _iMaxArmorUsable);
            }
        }
        else
        {
            GameEntityUI.m_oUnshredabbleArmorRoot.setActiveDelayed(_iTotalArmor > 0);
            while (GameEntityUI.m_aoUnshredabbleArmorSlots.Count < _iTotalArmor)
            {
                GameEntityUI.m_aoUnshredabbleArmorSlots.Add(GameObject.Instantiate(GameEntityUI.m_aoUnshredabbleArmorSlots[0], GameEntityUI.m_aoUnshredabbleArmorSlots[0].transform.parent));
            }
            for (int i = 0; i < GameEntityUI.m_aoUnshredabbleArmorSlots.Count; i++)
            {
                GameEntityUI.m_aoUnshredabbleArmorSlots[i].activateArmorUIGameobject(i < _iTotalArmor, false, i >= _iMaxArmorUsable);
            }
        }
    }
    /// <summary>
    /// Percentage effects are scaled from base life, each with a minimum size. Bosses and
    /// minibosses also take BossesLifePoints100 effects and the global modifier from GameCommon.
    /// Flat LifePoints effects are then added and the result rounded. A character's current life is
    /// rebuilt from its stored percentage, so its life ratio survives the recalculation.
    /// </summary>
    public void reCalculateMaxLife()
    {
        List<ImpassEffect> aoLifeEffect = GameEntity.m_oModifiers.getEffectsOfType(eModifierStat.LifePoints100);
        if(GameEntity.isBoss() || GameEntity.isMiniBoss())
        {
            aoLifeEffect.AddRange(GameEntity.m_oModifiers.getEffectsOfType(eModifierStat.BossesLifePoints100));
        }
        float fLife = m_fBaseLife;
        float fEffectLife;
        for (int i = 0; i < aoLifeEffect.Count; i++)
        {
            ImpassEffect oE = aoLifeEffect[i];
            fEffectLife = m_fBaseLife * oE.getValue();
            // Raises small effects to the minimum size with their sign kept. Example: base 10 and
            // value 0.05 give 0.5; a minimum of 1 makes it 1, or -1 for -0.05. Mathf.Sign returns
            // 1 for 0, so a zero value becomes +minimum.
            if (Mathf.Abs(fEffectLife) < oE.m_iMinIncrementFromPreviousValue)
            {
                fEffectLife = Mathf.Sign(fEffectLife) * oE.m_iMinIncrementFromPreviousValue;
            }
            fLife += fEffectLife;
        }

        if (GameEntity.isBoss() || GameEntity.isMiniBoss())
        {
            float fExtraLifePerCent = m_fBaseLife * SceneSingleton<GameCommon>.Instance.getTotalModifierValue(eModifierStat.BossesLifePoints100);
            fLife += fExtraLifePerCent;
        }

        List<ImpassEffect> aoEffect = GameEntity.m_oModifiers.getEffectsOfType(eModifierStat.LifePoints);
        for (int i = 0; i < aoEffect.Count; i++)
        {
            ImpassEffect oE = aoEffect[i];
            fLife += oE.getValue();
        }

        m_fMaxLife = fLife;

        m_fMaxLife = Utils.customRound(m_fMaxLife, 0.495f);
        setLifeBarMax(m_fMaxLife);
        if (GameEntity.m_oCharacter != null)
        {
            // Example: stored 0.5 of a new max of 120 gives 60.
            m_fCurrentLife = GameEntity.m_oCharacter.m_fPercentageLife * m_fMaxLife;
            m_fCurrentLife = Utils.customRound(m_fCurrentLife, 0.495f);
        }
        else
        {
            m_fCurrentLife = m_fMaxLife;
        }
        // setLife clamps the value to the new max and writes the percentage back to the character.
        setLife(m_fCurrentLife);
    }
    /// <summary>
    /// Goes through setLife, so healing never passes max life and resets the life preview.
    /// </summary>
    public void heal(float _fAmount)
    {
        setLife(m_fCurrentLife + _fAmount);
    }

    /// <summary>
    /// Life drops first. Sound, hit and blood effects and the state change happen only for positive
    /// damage, and the spawned FX objects are collected in DamageManager. An FX entry fires when
    /// its damage range contains _fDamage, so several entries can fire for one hit.
    /// </summary>
    public void receiveHit(float _fDamage, Vector2 _vDamageDirection, bool _bHideHitFX = true, Attack.eHitType _eHitType = Attack.eHitType.Normal, eHitImpactType _eHitImpactType = eHitImpactType.None)
    {
        setLife(m_fCurrentLife - _fDamage);

        if (_fDamage > 0)
        {
            if (GameEntity.m_oOnHitSoundUnit != null)
                GameEntity.m_oOnHitSoundUnit.play(1, false);
            if (!_bHideHitFX)
            {
                SceneSingleton<SoundManager>.Instance.playCombatReceivedHit(m_eHitType, _fDamage);
                SceneSingleton<SoundManager>.Instance.playCombatHit(_eHitImpactType, _fDamage);
                for (int i = 0; i < m_aoHitFX.Length; i++)
                {
                    if (Utils.hasBetween(m_aoHitFX[i].m_vDamageDealt, _fDamage))
                    {
                        SceneSingleton<DamageManager>.Instance.m_aoHitFXsScene.AddRange(GameUtils.setFXOnEntity(GameEntity, m_aoHitFX[i].m_aoSpawnsFX, m_aoHitFX[i].m_eHitDirection, _vDamageDirection));
                    }
                }
                for (int i = 0; i < m_aoBloodFX.Length; i++)
                {
                    if (Utils.hasBetween(m_aoBloodFX[i].m_vDamageDealt, _fDamage))
                    {
                        SceneSingleton<DamageManager>.Instance.m_aoHitFXsScene.AddRange(GameUtils.setFXOnEntity(GameEntity, m_aoBloodFX[i].m_aoSpawnsFX, m_aoBloodFX[i].m_eHitDirection, _vDamageDirection));
                    }
                }
            }

            // An entity already in "hit" is not switched again; otherwise the state it was in is
            // stored on the hit state.
            State oState = GameEntity.m_oMachine.getActiveState();
            if (oState != GameEntity.m_oMachine.getState("hit"))
            {
                // Attack types other than Normal go to "hitonmove", but the state is stored on the
                // component of whichever state was chosen.
                State oHitState = _eHitType == Attack.eHitType.Normal ? GameEntity.m_oMachine.getState("hit") : GameEntity.m_oMachine.getState("hitonmove");
                oHitState.changeToMe();
                oHitState.GetComponent<EntityStateOnHit>().m_oPreviouState = oState;
            }
        }
    }

    public bool isAlive()
    {
        return m_fCurrentLife > 0;
    }
    /// <summary>
    /// In preview, an entity whose tentative life has reached 0 and is not fog-hidden also counts
    /// as dead.
    /// </summary>
    public bool isDead(bool _bPreview = false)
    {
        if (!_bPreview)
            return !isAlive();
        else
            return !isAlive() || isDyingInPreview();
    }

    /// <summary>
    /// In the tutorial scene an adventurer character with a character record is held at 1 life
    /// instead of dying, even when the call comes from doDieStuff.
    /// </summary>
    public void setLife(float _fLife)
    {
        if (_fLife <= 0)
        {
            if (SceneSingleton<TutorialManager>.Instance.isInTutorialScene() && isAdventurerTeam() && GameEntity.m_oCharacter != null)
            {
                _fLife = 1;
            }
        }

        // Clamped to [0, max], and because tentative life is reset here, any life preview ends
        // with each real change.
        m_fCurrentLife = Mathf.Clamp(_fLife, 0, m_fMaxLife);
        resetTentativeLife();

        if (GameEntity.m_oCharacter != null)
        {
            GameEntity.m_oCharacter.m_fPercentageLife = m_fCurrentLife / m_fMaxLife;
        }
    }

    /// <summary>
    /// While in combat or on the defeat screen, a boss with the shared boss bar showing refreshes
    /// that bar each frame.
    /// </summary>
    private void LateUpdate()
    {
        if(StateMachineSingleton<CombatManager>.Instance.isInCombat() || StateMachineSingleton<CombatManager>.Instance.isCombatEndDefeat())
        {
            if (GameEntity.isBoss() && SceneSingleton<ManagementUI>.Instance.m_oBossLifeBar.activeSelf)
            {
                updateLifebar(null, SceneSingleton<ManagementUI>.Instance.m_oLifeGreenSlider, SceneSingleton<ManagementUI>.Instance.m_oLifeRedSlider);
            }
        }
    }
    /// <summary>
    /// Bosses use the shared ManagementUI bar and texts; other entities use their own bar. The text
    /// color shows whether the preview lowers or raises life, and the text reads tentative/max, for
    /// example "45/60" with the max part in white.
    /// </summary>
    public void updateLifebar()
    {
        if (m_bInfinite)
            return;

        if (GameEntity.isBoss())
        {
            SceneSingleton<ManagementUI>.Instance.m_oCurrentLifeText.setTextDelayed(Mathf.RoundToInt(m_fTentativeLife).ToString());
            SceneSingleton<ManagementUI>.Instance.m_oMaxLifeText.setTextDelayed(Mathf.RoundToInt(m_fMaxLife).ToString());

            updateLifebar(null, SceneSingleton<ManagementUI>.Instance.m_oLifeGreenSlider, SceneSingleton<ManagementUI>.Instance.m_oLifeRedSlider);
        }
        else
        {
            GameEntityUI.m_oLifeInfo.setTextDelayed("");
            if (hasTentativeLife())
            {
                if (m_fTentativeLife < m_fCurrentLife)
                {
                    GameEntityUI.m_oLifeInfo.setColorDelayed(GameEntityUI.m_oMinusTentativeColor);
                }
                else if (m_fTentativeLife > m_fCurrentLife)
                {
                    GameEntityUI.m_oLifeInfo.setColorDelayed(GameEntityUI.m_oAddTentativeColor);
                }
            }
            else
            {
                GameEntityUI.m_oLifeInfo.setColorDelayed(GameEntityUI.m_oDefaultLifeColor);
            }

            updateLifebar(GameEntityUI.m_aoLifesCurrentFills, GameEntityUI.m_oLifeGreenFill, GameEntityUI.m_oLifeRedFill);
            GameEntityUI.m_oLifeInfo.setTextDelayed("{0}" + "<color=\"white\">/{1}</color>", Mathf.RoundToInt(m_fTentativeLife), Mathf.RoundToInt(m_fMaxLife));
        }
    }

    /// <summary>
    /// Green follows tentative life and red follows current life. The fill sliders show current
    /// life when the preview heals, so the gain stands out beyond them, and tentative life
    /// otherwise. Example: current 60, tentative 40, max 100 gives fills 0.4, green 0.4, red 0.6,
    /// and the 0.2 gap is the previewed damage.
    /// </summary>
    public void updateLifebar(Slider[] _aoCurrentFillsSliders, Slider _oLifeGreenSlider, Slider _oLifeRedSlider)
    {
        if (m_bInfinite)
            return;

        if (_aoCurrentFillsSliders != null && m_fTentativeLife <= m_fCurrentLife)
        {
            for (int i = 0; i < _aoCurrentFillsSliders.Length; i++)
            {
                _aoCurrentFillsSliders[i].setValueDelayed(Mathf.Clamp01(m_fTentativeLife / m_fMaxLife));
            }
        }
        _oLifeGreenSlider.setValueDelayed(Mathf.Clamp01(m_fTentativeLife / m_fMaxLife));

        if (_aoCurrentFillsSliders != null)
        {
            for (int i = 0; i < _aoCurrentFillsSliders.Length; i++)
            {
                if (m_fTentativeLife > m_fCurrentLife)
                {
                    _aoCurrentFillsSliders[i].setValueDelayed(Mathf.Clamp01(m_fCurrentLife / m_fMaxLife));
                }
                else
                {
                    _aoCurrentFillsSliders[i].setValueDelayed(Mathf.Clamp01(m_fTentativeLife / m_fMaxLife));
                }
            }
        }
        _oLifeGreenSlider.setValueDelayed(Mathf.Clamp01(m_fTentativeLife / m_fMaxLife));
        _oLifeRedSlider.setValueDelayed(Mathf.Clamp01(m_fCurrentLife / m_fMaxLife));
    }
    
    /// <summary>
    /// Only refreshes when the preview differs from the real value, which skips needless UI
    /// updates.
    /// </summary>
    public void resetTentativeLife()
    {
        if (hasTentativeLife())
        {
            m_fTentativeLife = m_fCurrentLife;
            updateLifebar();
        }
    }

    public bool hasTentativeLife()
    {
        return !(m_fCurrentLife == m_fTentativeLife);
    }

    /// <summary>
    /// Previewed hits pile up on the tentative value. It is floored at 0 only when the entity is
    /// not hidden by fog, and negative damage raises it with no cap here.
    /// </summary>
    public void addTentativeDamage(GameEntity _oGo, float _fDamage)
    {
        m_fTentativeLife -= _fDamage;
        if (!GameEntity.isUIFoggHidden())
        { 
            m_fTentativeLife = m_fTentativeLife < 0 ? 0 : m_fTentativeLife;
        }
        updateLifebar();
    }
    /// <summary>
    /// A fog-hidden entity never shows as dying in preview.
    /// </summary>
    public bool isDyingInPreview()
    {
        return !GameEntity.isUIFoggHidden() && m_fTentativeLife <= 0;
    }

    /// <summary>
    /// Unlinks the entity in CombatManager, cancels trigger skills and clears passives, deletes
    /// every status, effect and on-event skill, then grants XP and loot. Characters recalculate
    /// crystal-bound modifiers when out of combat or on the adventurer team. Life is then set to 0,
    /// grabs are released, followers and the leader are told, and collisions, selection and UI are
    /// switched off.
    /// </summary>
    public void doDieStuff()
    {
        StateMachineSingleton<CombatManager>.Instance.removeEntitiesLinkedWith(GameEntity);

        GameEntity.m_oSkills?.cancelTriggerSkills(false);

        GameEntity.m_oSkills?.clearPassives();
        List<ImpassModifier> aoModifiers = GameEntity.m_oModifiers.getAllModifiers();
        for (int i = 0; i < aoModifiers.Count; i++)
        {
            ImpassStatus oS = aoModifiers[i] as ImpassStatus;
            if (oS != null)
            {
                GameEntity.m_oModifiers.deleteStatus(oS);
                continue;
            }
            ImpassEffect oE = aoModifiers[i] as ImpassEffect;
            if (oE != null)
            {
                GameEntity.m_oModifiers.deleteEffect(oE);
                continue;
            }
            ImpassOnEventSkill oEvent = aoModifiers[i] as ImpassOnEventSkill;
            if(oEvent != null)
            {
                GameEntity.m_oSkills?.deleteOnEventSkill(oEvent, false, false);
                continue;
            }
        }
        
        StateMachineSingleton<CombatManager>.Instance.addXPAndLootFrom(GameEntity);
        if (GameEntity.isCharacter())
        {
            if (!StateMachineSingleton<CombatManager>.Instance.isInCombat() || isAdventurerTeam())
            {
                SceneSingleton<GameCommon>.Instance.recalculateCrystalBoundModifiers();

            }
        }

        // In the tutorial scene setLife keeps an adventurer character at 1 here.
        setLife(0);
        Deb.log($"[Combat] {name} dies", eLogFlags.SYSTEM);

        resetAllGrabs();
        for(int i = 0; i < GameEntity.m_aoCurrentFollowersAdded.Count; i++)
        {
            GameEntity.m_aoCurrentFollowersAdded[i].onLeaderDie();
        }
        if(GameEntity.m_oLeader != null)
        {
            GameEntity.m_oLeader.onFollowerDie();
        }

        if (!GameEntity.m_bDontDeactivateCollidersOnDie)
        {
            GameEntity.enableCollisions(false);
        }
        GameEntity.m_oSelectable?.setCursorTargetMeshes(false);
        GameEntity.m_oSelectable?.m_oStaticCharacterObj.gameObject.setActiveDelayed(false);

        GameEntity.m_oSkills?.setMultiturn();
        // If the dying entity is its team's selected actor and is not controlled, it is deselected
        // so clicks are no longer blocked.
        GameEntity.m_oPathfinding?.cancel();
        Team oTeam = StateMachineSingleton<CombatManager>.Instance.getCurrentTeam();
        if (oTeam != null && !GameEntity.isControlled() && oTeam.getSelectedActor() == GameEntity)
        {
            oTeam.setCharacterUnselected(true, true, true);
            oTeam.m_bObstructClick = false;
        }
        showLifeBar(false);
        removeAttackInterruptionUI();

        GameEntity.m_oPropellable?.setMovingLocationToNone();
        GameEntity.m_oSelectable?.addCursorTargetPriority(1);

        GameEntity.m_oVisual?.enableRaycast(false);
        GameUtils.checkEntityChangesOnScene();
    }

    /// <summary>
    /// The targets are copied to an array first because resetGrabFrom removes dictionary entries on
    /// the real path. Both sides are released: the other entity drops its link to this one, then
    /// this one drops its link to the other.
    /// </summary>
    public void resetAllGrabs(bool _bPreview = false)
    {
        if (m_aoGrabActionTargets == null || m_aoGrabActionTargets.Count == 0)
        {
            return;
        }
        GameEntity[] aoGrabActionTargets = m_aoGrabActionTargets.Values.ToArray();
        for (int i = 0; i < aoGrabActionTargets.Length; i++)
        {
            aoGrabActionTargets[i].m_oCombat?.resetGrabFrom(GameEntity, _bPreview);
            resetGrabFrom(aoGrabActionTargets[i], _bPreview);
        }
    }

    /// <summary>
    /// Preview does nothing. The real path restores selection, UI and life, where a percent is a
    /// fraction of max, for example 0.5 of 80 gives 40. It then enables collisions and re-adds the
    /// initial modifiers before resetAPs, so AP effects among them count in the refill.
    /// </summary>
    public void revive(bool _bIsPercent, float _fHealth, bool _bPreview = false)
    {
        if (!_bPreview)
        {
            Deb.log(name + " revives", eLogFlags.NONE);
            GameEntity.m_bDeadSkillDone = false;

            GameEntity.m_oSelectable?.enableCursorTarget(true);
            GameEntity.showCharacterAndLifeAndMarkers(true);
            setLifeBarMax(m_fMaxLife);
            GameEntityUI.setHeight(GameEntity.m_oShapeC.m_oShape, GameEntity.getUIHeight());
            float fPercentageLife = _bIsPercent ? m_fMaxLife * _fHealth : _fHealth;
            fPercentageLife = Utils.customRound(fPercentageLife, 0.495f);
            setLife(fPercentageLife);
            GameEntity.enableCollisions(true);
            GameEntity.m_oModifiers.addInitialModifiers();
            resetAPs();
            GameEntity.m_oSelectable?.addCursorTargetPriority(-1);

            GameUtils.removeEntityFromAllZonesAndTriggers(GameEntity);
            GameUtils.checkEntityChangesOnScene();
            GameEntity.m_oVisual.playAnimationIdle();
            // Uses the "revive" state when the machine has one, otherwise idle.
            if (GameEntity.m_oMachine.exists("revive"))
            {
                GameEntity.m_oMachine.setState("revive");
            }
            else
            {
                GameEntity.m_oMachine.toIdle();
            }

            GameEntity.m_oSelectable?.m_oStaticCharacterObj?.setActiveDelayed(true);
            GameEntity.m_oVisual?.enableRaycast(true);
        }
    }

    /// <summary>
    /// Entities in a hole are skipped. OnDie event skills run once when the preview says dead. For
    /// multiturn skills, the hit state's actions decide: EXECUTE adds the owner or performer to
    /// CombatManager's preview list and calculates its after-multiturn result, CANCEL only lists
    /// them. The performer is read from the "hit" state's EntityStateOnHit.
    /// </summary>
    public void onHitCalculate()
    {
        if (!GameEntity.isInHole(true))
        {
            if ((!m_bHitOnDieCalculatedThisFrame) && isDead(true))
            {
                m_bHitOnDieCalculatedThisFrame = true;
                GameEntity.m_oSkills?.calculateOrPreviewEventSkill(eOnEventSkillType.OnDie);
            }

            if (!m_bHitMultiturnCalculatedThisFrame)
            {
                m_bHitMultiturnCalculatedThisFrame = true;
                EntityStateOnHit oOnHit = GameEntity.m_oMachine.getState("hit").GetComponent<EntityStateOnHit>();
                if (GameEntity.m_oSkills?.inMultiturn() ?? false)
                {
                    if (oOnHit.m_eOnOwnerHitAction == eMultiturnAction.EXECUTE ||
                        (oOnHit.m_eOnOwnerDieAction == eMultiturnAction.EXECUTE && isDead(true)))
                    {
                        StateMachineSingleton<CombatManager>.Instance.m_aoPreviewedOnMultiturnEntities.Add(GameEntity);
                        GameEntity.m_oSkills.m_oMultiturnSkill.calculateAfterMultiturn();
                    }
                }
                if (oOnHit.m_oSkillPerformer != null)
                {
                    if (oOnHit.m_oSkillPerformer.m_oSkills?.inMultiturn() ?? false)
                    {
                        if (oOnHit.m_eOnPerformerHitAction == eMultiturnAction.EXECUTE ||
                            (oOnHit.m_eOnPerformerDieAction == eMultiturnAction.EXECUTE && oOnHit.m_oSkillPerformer.m_oCombat.isDead(true)))
                        {
                            StateMachineSingleton<CombatManager>.Instance.m_aoPreviewedOnMultiturnEntities.Add(GameEntity);
                            StateMachineSingleton<CombatManager>.Instance.m_aoPreviewedOnMultiturnEntities.Add(oOnHit.m_oSkillPerformer);

                            oOnHit.m_oSkillPerformer.m_oSkills.m_oMultiturnSkill.calculateAfterMultiturn();
                        }
                    }
                }

                if (oOnHit.m_oSkillPerformer != null)
                {
                    if (oOnHit.m_eOnPerformerHitAction == eMultiturnAction.CANCEL ||
                            (oOnHit.m_eOnPerformerDieAction == eMultiturnAction.CANCEL && oOnHit.m_oSkillPerformer.m_oCombat.isDead(true)))
                    {
                        StateMachineSingleton<CombatManager>.Instance.m_aoPreviewedOnMultiturnEntities.Add(GameEntity);
                        StateMachineSingleton<CombatManager>.Instance.m_aoPreviewedOnMultiturnEntities.Add(oOnHit.m_oSkillPerformer);
                    }
                }
                if ((GameEntity.m_oSkills?.inMultiturn() ?? false) && oOnHit.m_eOnOwnerHitAction == eMultiturnAction.CANCEL ||
                           (oOnHit.m_eOnOwnerDieAction == eMultiturnAction.CANCEL && isDead(true)))
                {
                    StateMachineSingleton<CombatManager>.Instance.m_aoPreviewedOnMultiturnEntities.Add(GameEntity);
                }
            }
        }
    }
    /// <summary>
    /// Runs only after onHitCalculate has set its flag, and once per reset. EXECUTE cases preview
    /// after-multiturn results only when checkSmartness allows, and CANCEL cases hide the matching
    /// trace.
    /// </summary>
    public void onHitPreview()
    {
        if (m_bHitMultiturnCalculatedThisFrame && !m_bHitPreviewedThisFrame && !GameEntity.isInHole(true))
        {
            m_bHitPreviewedThisFrame = true;
            EntityStateOnHit oOnHit = GameEntity.m_oMachine.getState("hit").GetComponent<EntityStateOnHit>();
            if ((GameEntity.m_oSkills?.inMultiturn() ?? false) && (oOnHit.m_eOnOwnerHitAction == eMultiturnAction.EXECUTE ||
                (oOnHit.m_eOnOwnerDieAction == eMultiturnAction.EXECUTE && isDead(true))))
            {
                if (checkSmartness())
                {
                    GameEntity.m_oSkills.m_oMultiturnSkill.previewAfterMultiturn();
                }
            }
            if (oOnHit.m_oSkillPerformer != null && (oOnHit.m_oSkillPerformer.m_oSkills?.inMultiturn() ?? false))
            {
                if (oOnHit.m_eOnPerformerHitAction == eMultiturnAction.EXECUTE ||
                    (oOnHit.m_eOnPerformerDieAction == eMultiturnAction.EXECUTE && oOnHit.m_oSkillPerformer.m_oCombat.isDead(true)))
                {
                    if (checkSmartness())
                    {
                        oOnHit.m_oSkillPerformer.m_oSkills.m_oMultiturnSkill.previewAfterMultiturn();
                    }
                }
            }
            if (oOnHit.m_oSkillPerformer != null)
            {
                if (oOnHit.m_eOnPerformerHitAction == eMultiturnAction.CANCEL ||
                        (oOnHit.m_eOnPerformerDieAction == eMultiturnAction.CANCEL && oOnHit.m_oSkillPerformer.m_oCombat.isDead(true)))
                {
                    oOnHit.m_oSkillPerformer.showTrace(false);
                }
            }
            if ((GameEntity.m_oSkills?.inMultiturn() ?? false) && oOnHit.m_eOnOwnerHitAction == eMultiturnAction.CANCEL ||
                       (oOnHit.m_eOnOwnerDieAction == eMultiturnAction.CANCEL && isDead(true)))
            {
                GameEntity.showTrace(false);
            }
        }
    }
    public bool needsToWaitDeath()
    {
        return m_bWaitDying;
    }

    /// <summary>
    /// Hit chance is capped at 1 and shown as a percent, for example 0.874 becomes 87 and plays
    /// "notPerfect". Crit chance is shown only for a positive hit chance. Damage or heal is the gap
    /// between current and tentative life.
    /// </summary>
    public void showDamageData()
    {
        GameEntityUI.m_oDamageData.setActiveDelayed(true);

        int iPercentage = Mathf.RoundToInt(Mathf.Min(m_fHitChance, 1) * 100);
        if (iPercentage < 100)
        {
            GameEntityUI.m_oHitNot100.setActiveDelayed(true);
            Utils.play(GameEntityUI.m_oDamageDataAnimator, "notPerfect", true);
        }
        else
        {
            GameEntityUI.m_oHitNot100.setActiveDelayed(false);
            Utils.play(GameEntityUI.m_oDamageDataAnimator, "perfect", true);
        }

        GameEntityUI.m_oHitChance.setTextDelayed("{0}%", iPercentage);
        if (m_fHitChance > 0)
        {
            GameEntityUI.m_oCritChance.setTextDelayed("{0}%", Mathf.Max(0, Mathf.RoundToInt(m_fCriticalChance * 100)));
            GameEntityUI.m_oCritTextParent.setActiveDelayed(true);
        }

        if (m_fTentativeLife < m_fCurrentLife)
        {
            GameEntityUI.m_oDamageDone.setTextDelayed(Mathf.RoundToInt(m_fCurrentLife - m_fTentativeLife).ToString());
            GameEntityUI.m_oDamageDoneParent.setActiveDelayed(true);
        }
        else if (m_fTentativeLife > m_fCurrentLife)
        {
            GameEntityUI.m_oHealDone.setTextDelayed(Mathf.RoundToInt(m_fTentativeLife - m_fCurrentLife).ToString());
            GameEntityUI.m_oHealDoneParent.setActiveDelayed(true);
        }
    }
    /// <summary>
    /// First value wins until resetDamageData sets the field back to -1.
    /// </summary>
    public void setHitChanceData(float _fHitChance)
    {
        if (m_fHitChance == -1)
        {
            m_fHitChance = _fHitChance;
        }
    }
    public void setCritChanceData(float _fCriticalChance)
    {
        if (m_fCriticalChance == -1)
        {
            m_fCriticalChance = _fCriticalChance;
        }
    }
    /// <summary>
    /// Each UI part is checked for null since some entities lack them; both chances go back to -1
    /// so the next preview can set them.
    /// </summary>
    public void resetDamageData()
    {
        if (GameEntityUI.m_oDamageData != null)
            GameEntityUI.m_oDamageData.setActiveDelayed(false);

        if (GameEntityUI.m_oCritTextParent != null)
            GameEntityUI.m_oCritTextParent.setActiveDelayed(false);

        if (GameEntityUI.m_oDamageDoneParent != null)
            GameEntityUI.m_oDamageDoneParent.setActiveDelayed(false);

        if (GameEntityUI.m_oHealDoneParent != null)
            GameEntityUI.m_oHealDoneParent.setActiveDelayed(false);

        m_fHitChance = -1;
        m_fCriticalChance = -1;
    }

    /// <summary>
    /// Dodge is 0 while grabbing or grabbed, whatever the base and effects.
    /// </summary>
    public float getDodge(bool _bAffectOthers = false, bool _bPreview = false)
    {
        if(!GameEntity.m_oCombat.isGrabbingOrGrabbed())
            return m_fDodge + GameEntity.m_oModifiers.getEffectValue(eModifierStat.Dodge100, _bAffectOthers, _bPreview);
        else
            return 0;
    }
    public float getThreat()
    {
        return m_fThreat + GameEntity.m_oModifiers.getEffectValue(eModifierStat.Threat100, false, true);
    }
    public float getCriticalDamage(bool _bAffectOthers)
    {
        return GameEntity.m_oModifiers.getEffectValue(eModifierStat.CritDamage100, _bAffectOthers, false, false);
    }

    
    /// <summary>
    /// Tells PathfindingManager that obstacles changed first. An entity with a NavMeshObstacle only
    /// gets a new radius. Otherwise the collider parent's mesh collider takes the polygon's 3D mesh
    /// and position, its sphere takes the radius shape's size, and every collider gets the physics
    /// material for the entity's size.
    /// </summary>
    public void updateCollisions(GameEntity _oE)
    {
        SceneSingleton<PathfindingManager>.Instance.setNavMeshObstaclesHavePendingChanges();
        if (m_oNavMeshObstacle != null)
        {
            m_oNavMeshObstacle.radius = _oE.getRadius(true);
        }
        else if (_oE.m_oNavMeshColliderParent2 != null)
        {
            NavMeshModifier oMod = _oE.m_oNavMeshColliderParent2.GetComponentInChildren<NavMeshModifier>();
            if (oMod != null)
            {
                var oShape = _oE.m_oShapeC.m_oShape as ShapePolygon;
                if (oShape != null && oShape.m_oMesh3D != null)
                {
                    oMod.gameObject.GetComponent<MeshCollider>().sharedMesh = oShape.m_oMesh3D.sharedMesh;
                    oMod.transform.localPosition = oShape.m_oMesh3D.transform.localPosition;
                }
            }
            SphereCollider oSphere = _oE.m_oNavMeshColliderParent2.GetComponentInChildren<SphereCollider>();
            if (oSphere != null)
            {
                var oShape = _oE.m_oShapeC.m_oShape as ShapeRadius;
                if (oShape != null)
                {
                    oSphere.radius = oShape.getRadius(false);
                }
            }
            Collider[] aoColliders = _oE.m_oNavMeshColliderParent2.GetComponentsInChildren<Collider>();
            for (int i = 0; i < aoColliders.Length; i++)
            {
                aoColliders[i].material = StateMachineSingleton<CombatManager>.Instance.getMaterial(_oE.m_oCollidable.getSize());
            }
        }
    }

    /// <summary>
    /// PathfindingManager and the local flag always record the request. The components are toggled
    /// only when the path check is off or no paths are being calculated, when disabling, forcing or
    /// alive, and when not in a hole, so enabling a dead entity needs _bForce.
    /// </summary>
    public void enableNavMeshObstacle(bool _bValue, bool _bForce = false, bool _bCheckIfPathCalculating = false)
    {
        SceneSingleton<PathfindingManager>.Instance.setNavMeshObstacleEnabled(this, _bValue);
        m_bIsNavmeshEnabled = _bValue;
        if (GameEntity.m_oNavMeshColliderParent2 != null)
        {
            if(!_bCheckIfPathCalculating || !SceneSingleton<PathfindingManager>.Instance.isAnyEntityCalculatingPaths())
            {
                if (_bForce || !_bValue || GameEntity.m_oCombat.isAlive())
                {
                    if (!GameEntity.isInHole(false))
                    {
                        if (m_oNavMeshObstacle != null)
                        {
                            m_oNavMeshObstacle.enabled = _bValue;
                        }
                        NavMeshModifier oMod = GameEntity.m_oNavMeshColliderParent2.GetComponentInChildren<NavMeshModifier>();
                        if (oMod != null)
                        {
                            oMod.enabled = _bValue;
                            oMod.gameObject.GetComponentInChildren<Collider>().enabled = _bValue;
                        }
                        GameEntity.m_oNavMeshColliderParent2.gameObject.SetActive(_bValue);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Does nothing without the collider parent. The 2D position is converted with
    /// Utils.toVector3xz, and paths are reset unless _bResetPaths is false.
    /// </summary>
    public void setNavmeshPosition(Vector2 _vPosition, bool _bIsLocal = false, bool _bResetPaths = true)
    {
        if (GameEntity.m_oNavMeshColliderParent2 != null)
        {
            SceneSingleton<PathfindingManager>.Instance.setNavMeshObstaclesHavePendingChanges();
            if (_bIsLocal)
            {
                GameEntity.m_oNavMeshColliderParent2.transform.localPosition = Utils.toVector3xz(_vPosition);
            }
            else
            {
                GameEntity.m_oNavMeshColliderParent2.transform.position = Utils.toVector3xz(_vPosition);
            }
            if(_bResetPaths)
                SceneSingleton<PathfindingManager>.Instance.resetPaths();
        }
    }

    public bool isNavMeshEnabled()
    {
        return m_bIsNavmeshEnabled;
    }

    /// <summary>
    /// A null team leaves the UI alone; a non-human team switches the bar to the enemy fill.
    /// </summary>
    public void setTeam(Team _oTeam)
    {
        m_oTeam = _oTeam;
        if (m_oTeam != null)
        {
            GameEntity.m_oCollidable?.initializeObstacles();
            if (!m_oTeam.m_bHumanTeam)
            {
                setEnemyUI();
            }
        }
    }

    /// <summary>
    /// Needs at least two fills: index 0 is hidden and index 1 shown.
    /// </summary>
    public void setEnemyUI()
    {
        GameEntityUI.m_aoLifesCurrentFills[0].gameObject.setActiveDelayed(false);
        GameEntityUI.m_aoLifesCurrentFills[1].gameObject.setActiveDelayed(true);
    }
    public bool isAdventurerTeam()
    {
        return m_oTeam != null && m_oTeam.m_bHumanTeam;
    }
    public bool isEnemyTeam()
    {
        return m_oTeam != null && !m_oTeam.m_bHumanTeam;
    }
    /// <summary>
    /// An entity with no team counts as neutral, neither adventurer nor enemy.
    /// </summary>
    public bool isNeutral()
    {
        return m_oTeam == null;
    }

    public bool isSameTeam(GameEntity _oE, bool _bIgnoreColliderTeam = false)
    {
        return GameUtils.getTeamTypeWith(GameEntity, _oE, _bIgnoreColliderTeam) == eTeam.ALLY;
    }

    /// <summary>
    /// The visual is moved toward the target by half the entity's radius. Example: radius 2 moves
    /// it 1 unit.
    /// </summary>
    public void setGrabbing(GameEntity _oTargetToGrab)
    {
        m_aoGrabActionTargets[_oTargetToGrab.InstanceID] = _oTargetToGrab;
        Vector3 toTarget = _oTargetToGrab.transform.position - transform.position;
        GameEntity.m_oCharacterVisual.transform.localPosition = toTarget.normalized * GameEntity.getRadius(false) * 0.5f;

        GameEntity.m_eSituations |= eSituations.Grabbing;
        GameEntity.m_oVisual.playAnimationIdle();
    }

    /// <summary>
    /// A multiturn skill is deactivated unless it is one that executes in grab. The grabber is
    /// recorded, skill availability is recalculated, and a chain icon keyed by the grabber's ID is
    /// placed on the entity's UI radius toward the grabber, where resetGrabFrom finds it.
    /// </summary>
    public void setGrabbed(GameEntity _oGrabber)
    {
        if (GameEntity.m_oSkills?.inMultiturn() ?? false)
        {
            bool bDeactivate = true;
            if (GameEntity.m_oSkills.hasMultiturnSkillExecuteInGrab())
            {
                bDeactivate = false;
            }
            
            if (bDeactivate)
            {
                GameEntity.m_oSkills.deactivateMultiturnSkill();
            }
        }

        m_aoGrabActionTargets[_oGrabber.InstanceID] = _oGrabber;
        GameEntity.m_eSituations |= eSituations.Grabbed;
        GameEntity.m_oVisual.playAnimationIdle();

        GameUtils.calculateAvailabilityOfSkills(GameEntity.m_oSkills.getSkills(false));


        UIGrabIcon oImage = GameObject.Instantiate(SceneSingleton<CombatUI>.Instance.m_oGrabbedChain.gameObject).GetComponent<UIGrabIcon>();
        GameEntityUI.m_aoGrabbedChains[_oGrabber.InstanceID] = oImage;
        oImage.transform.SetParent(GameEntityUI.m_oUIScreenDependant.transform);
        GameEntity.m_oVisual.addGameObject(oImage.gameObject, true);

        Utils.setPositionXY(oImage.transform, GameEntity.getUIPosition(true) + (_oGrabber.getUIPosition(true) - GameEntity.getUIPosition(true)).normalized * GameEntity.getRadius(true));
    }
    /// <summary>
    /// On the grabbed side, statuses and effects carrying the other entity's ID are deleted, from
    /// copied lists since deleting changes them. Preview only shows the chain as broken; the real
    /// path destroys the chain, drops the link and clears Grabbed when no link is left. The
    /// grabbing side is released only on the real path.
    /// </summary>
    public void resetGrabFrom(GameEntity _oEntity, bool _bPreview)
    {
        string strID = _oEntity.InstanceID;
        if (m_aoGrabActionTargets.ContainsKey(strID))
        {
            if (isGrabbed())
            {
                List<ImpassStatus> aoSts = new List<ImpassStatus>(GameEntity.m_oModifiers.getAddedStatusOnGameplay(_bPreview));
                for (int i = 0; i < aoSts.Count; i++)
                {
                    if (aoSts[i].hasTheSameID(strID))
                    {
                        GameEntity.m_oModifiers.deleteStatus(aoSts[i], _bPreview);
                    }
                }
                List<ImpassEffect> aoEffs = new List<ImpassEffect>(GameEntity.m_oModifiers.getAddedEffectsOnGameplay(_bPreview));
                for (int i = 0; i < aoEffs.Count; i++)
                {
                    if (aoEffs[i].hasTheSameID(strID))
                    {
                        GameEntity.m_oModifiers.deleteEffect(aoEffs[i], _bPreview);
                    }
                }

                if (_bPreview)
                {
                    if (GameEntityUI.m_aoGrabbedChains[strID] != null)
                    {
                        GameEntityUI.m_aoGrabbedChains[strID].SetBrokenState();
                    }
                }
                else
                {
                    if (GameEntityUI.m_aoGrabbedChains[strID] != null)
                    {
                        GameEntityUI.m_aoGrabbedChains[strID].gameObject.destroy();
                        GameEntityUI.m_aoGrabbedChains.Remove(strID);
                    }
                    m_aoGrabActionTargets.Remove(strID);
                    if (m_aoGrabActionTargets.Count == 0)
                    {
                        GameEntity.m_eSituations &= ~eSituations.Grabbed;
                    }
                    GameEntity.m_oCharacterVisual.transform.localPosition = Vector3.zero;
                    GameEntity.m_oVisual.playAnimationIdle();
                }
            }
            else if (isGrabbing() && !_bPreview)
            {
                m_aoGrabActionTargets.Remove(strID);
                if (m_aoGrabActionTargets.Count == 0)
                {
                    GameEntity.m_eSituations &= ~eSituations.Grabbing;
                }
                GameEntity.m_oCharacterVisual.transform.localPosition = Vector3.zero;
                GameEntity.m_oVisual.playAnimationIdle();
            }
        }
    }
    public bool isGrabbingOrGrabbed()
    {
        return isGrabbing() || isGrabbed();
    }
    public bool isGrabbing()
    {
        return GameEntity.m_eSituations.HasFlag(eSituations.Grabbing);
    }
    public bool isGrabbed()
    {
        return GameEntity.m_eSituations.HasFlag(eSituations.Grabbed);
    }
    public bool isGrabbingOrGrabbedBy(GameEntity _oE)
    {
        // Checks the shared dictionary, so it is true whether _oE is the one grabbed or the
        // grabber.
        return isGrabbingOrGrabbed() && m_aoGrabActionTargets.Values.Contains(_oE);
    }

    /// <summary>
    /// XP and loot are granted first. Assigning InHole replaces all situation flags, including
    /// Grabbing and Grabbed, but leaves the grab dictionary as it is. Gameplay modifiers are
    /// deleted and every action point spent before the "underground" state.
    /// </summary>
    public void fallInHole()
    {
        StateMachineSingleton<CombatManager>.Instance.addXPAndLootFrom(GameEntity);
        GameEntity.stopMoveAndSkills(false, true, true);
        GameEntity.m_oSkills?.cancelTriggerSkills(true);
        GameEntity.m_eSituations = eSituations.InHole;
        StateMachineSingleton<CombatManager>.Instance.removeEntitiesLinkedWith(GameEntity);
        GameEntity.m_oModifiers.deleteAllGameplayModifiers();
        removeAttackInterruptionUI();
        consumeAllAPs(false);

        for (int i = 0; i < GameEntity.m_aoCurrentFollowersAdded.Count; i++)
        {
            GameEntity.m_aoCurrentFollowersAdded[i].onLeaderDie();
        }
        GameEntity.m_oVisual?.resetCurrentAnimation();
        GameEntity.m_oMachine.setState("underground");
    }

    /// <summary>
    /// Clears the per-frame hit flags and preview history, returns chain icons broken by a grab
    /// preview to default, and resets tentative life and armor.
    /// </summary>
    public void resetCombatEntity()
    {
        m_bHitPreviewedThisFrame = false;
        m_bHitOnDieCalculatedThisFrame = false;
        m_bHitMultiturnCalculatedThisFrame = false;
        m_aoDamageDealtPreviewHistory.Clear();

        foreach (UIGrabIcon oIcon in GameEntityUI.m_aoGrabbedChains.Values)
        {
            oIcon.SetDefaultState();
        }
        resetTentativeLife();
        resetTentativeArmor();
    }

    /// <summary>
    /// Enemy entities stop once AIManager says no further smartness is allowed; others always pass.
    /// </summary>
    public bool checkSmartness()
    {
        StateMachineSingleton<CombatManager>.Instance.getCurrentTeam();
        if (isEnemyTeam() && !SceneSingleton<AIManager>.Instance.canCheckFurtherSmartness())
        {
            return false;
        }
        return true;
    }

    public void showMultiturnOrder(bool _bActive, int _iOrder = 0)
    {
        if (GameEntityUI.m_oMultiturnOrderUI != null)
        {
            GameEntityUI.m_oMultiturnOrderUI.gameObject.setActiveDelayed(_bActive);
            GameEntityUI.m_oMultiturnOrderUI.m_oOrderNumber.setTextDelayed(_iOrder.ToString());
        }
    }

    public void showTargetOrder(bool _bActive, int _iOrder = 0)
    {
        if (GameEntityUI.m_oTargetOrderUI != null)
        {
            GameEntityUI.m_oTargetOrderUI.gameObject.setActiveDelayed(_bActive);
            GameEntityUI.m_oTargetOrderUI.m_oOrderNumber.setTextDelayed(_iOrder.ToString());
        }
    }

    /// <summary>
    /// Width is max life divided by CombatUI's m_iLifebarInPixels, or by 10 when no CombatUI
    /// exists. Example: 120 max with a divisor of 10 gives a width of 12.
    /// </summary>
    public void setLifeBarMax(float _fMax)
    {
        if (m_bInfinite)
            return;

        if (_fMax != 0)
        {
            _fMax /= SceneSingleton<CombatUI>.Instance ? SceneSingleton<CombatUI>.Instance.m_iLifebarInPixels : 10;
        }
        GameEntityUI.m_oLifeBarTransform.sizeDelta = new Vector2(_fMax, GameEntityUI.m_oLifeBarTransform.sizeDelta.y);

    }

    public void showLifeBar(bool _bValue)
    {
        GameEntityUI.m_oLife.setActiveDelayed(_bValue);
    }

    /// <summary>
    /// The warning icon is parented to this entity and registered with its visual;
    /// removeAttackInterruptionUI undoes both, destroys it and clears the field.
    /// </summary>
    public void addAttackInterruptionUI()
    {
        GameEntityUI.m_oInterruptionAttackIcon = SceneSingleton<CombatUI>.Instance.getInterruptionAttackWarning().GetComponent<UIInterruptionAttack>();
        GameEntityUI.m_oInterruptionAttackIcon.transform.SetParent(transform);
        GameEntityUI.m_oInterruptionAttackIcon.transform.position = transform.position;
        GameEntity.m_oVisual.addGameObject(GameEntityUI.m_oInterruptionAttackIcon.gameObject, true);
    }
    public void setAttackInterruptionUITurnsLeft(int _iTurns)
    {
        if (GameEntityUI.m_oInterruptionAttackIcon)
        {
            GameEntityUI.m_oInterruptionAttackIcon.m_oTurns.setTextDelayed(_iTurns.ToString());
        }
    }
    public void removeAttackInterruptionUI()
    {
        if(GameEntityUI.m_oInterruptionAttackIcon)
        {
            GameEntity.m_oVisual.removeGameObject(GameEntityUI.m_oInterruptionAttackIcon.gameObject, true);
            Destroy(GameEntityUI.m_oInterruptionAttackIcon.gameObject);
        }
        GameEntityUI.m_oInterruptionAttackIcon = null;
    }
    public void resetAttackInterruptionUIPreview()
    {
        if(GameEntityUI.m_oInterruptionAttackIcon != null)
        {
            GameEntityUI.m_oInterruptionAttackIcon.reset();
        }
    }
    public void setAttackInterruptionUIToCancelPreview()
    {
        if (GameEntityUI.m_oInterruptionAttackIcon != null)
        {
            GameEntityUI.m_oInterruptionAttackIcon.showCancelPreview();
        }
    }

    /// <summary>
    /// Sets the pending cost on construction and sets it back to 0 on Dispose, not to an earlier
    /// value, so an inner guard's Dispose also clears an outer guard's cost.
    /// </summary>
    public struct ActionPointsAboutToBeCosumedGuard : IDisposable
    {
        private readonly ECombat m_oCombat;

        public ActionPointsAboutToBeCosumedGuard(ECombat _oCombat, int _iActionPointsAboutToBeConsumed)
        {
            m_oCombat = _oCombat;
            m_oCombat.m_iActionPointsAboutToBeConsumed = _iActionPointsAboutToBeConsumed;
        }

        public void Dispose()
        {
            m_oCombat.m_iActionPointsAboutToBeConsumed = 0;
        }
    }
}
