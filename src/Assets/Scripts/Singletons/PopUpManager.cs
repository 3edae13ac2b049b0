/*
 * Turns whatever the cursor hovers into tooltip popups. Each frame, update resolves the hovered
 * CursorTarget to a master PopUpInfo and waits a hover delay that depends on the input device.
 * showPopUp then picks a builder by which component sits on, above or below the hovered object.
 * Builders create a PopUpFather from the template and fill its main and extra-info slots with
 * ActionInfoPopUpUI rows; every instantiate helper registers its object in m_aoSpawnedPopUps.
 * After showPopUp, m_oTimerExtraInfo counts down, and when it finishes showPopUpExtraInfo adds
 * keyword, status and perk details, often into the m_oLastExtraInfoTransform recorded by the first
 * pass. hidePopUp destroys every spawned object that is not on the ignored list and resets the
 * per-popup state, and block pauses the whole loop.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using System;
using Sirenix.OdinInspector;
using System.Text;
using RiftAnalytics;
using System.Linq;
using UnityEngine.UI;

/// <summary>
/// Scene-scoped singleton that other code reaches through
/// SceneSingleton&lt;PopUpManager&gt;.Instance, as instantiatePopUpMessage does.
/// </summary>
public class PopUpManager : SceneSingleton<PopUpManager>
{
    [Header("Templates")]
    public GameObject m_oChildPopup = null;
    /// <summary>
    /// Template whose ActionInfoPopUpUI exposes a RichContainer. showEntityInfo and
    /// showBoundModifiers place one of these and then stack rich rows inside it.
    /// </summary>
    public GameObject m_oChildPopupModifiers = null;
    /// <summary>
    /// Template for each row that instiantiateRichPopup places inside a RichContainer.
    /// </summary>
    public GameObject m_oChildRichTextPopup = null;
    /// <summary>
    /// PopUpFather template: the outer panel with m_oMainInfoTransform and m_oExtraInfoTransform
    /// slots, plus the PopUpCheckScreenSpace component that builders use for placement.
    /// </summary>
    public GameObject m_oInfoPopup = null;
    /// <summary>
    /// Row template for map texts, used by the map node, map info, special loot and wood-error
    /// builders.
    /// </summary>
    public GameObject m_oMapNodeInfoPopup = null;
    /// <summary>
    /// Comparison row template; showItem adds one for each character that can equip the hovered
    /// item.
    /// </summary>
    public GameObject m_oItemCompareInfoPopup = null;
    public PopupContainers m_oPopupContainerTemplate = null;
    /// <summary>
    /// Floating-text templates spawned by setCursorPop; the second one is used when _bSpecial is
    /// true.
    /// </summary>
    public NumbersUI m_oPopClickFX = null;
    public NumbersUI m_oPopSpecialClickFX = null;
    [Header("Containers")]
    public Transform m_oPopUpContainer = null;
    [Header("Extras")]
    public Vector2 m_vOffsetScreenSpace = new Vector2();
    /// <summary>
    /// Read only in Awake when the extra-info timer is built, so changing it afterwards does not
    /// change the running timer's duration.
    /// </summary>
    public float m_fExtraInfoDelay = 0;

    /// <summary>
    /// Hover time collected while the same master PopUpInfo stays targeted and no popup is showing.
    /// It resets to 0 whenever the target's ID changes.
    /// </summary>
    private float m_fCurrentTime = 0;
    /// <summary>
    /// PopUpInfo the popup is built for. update reassigns it every frame, and it becomes null when
    /// nothing showable is hovered.
    /// </summary>
    private PopUpInfo m_oCurrentInfo = null;
    /// <summary>
    /// Last PopUpFather instantiated. fixPopUpFatherToPosition and the special-loot extra info read
    /// it, and hidePopUp clears it.
    /// </summary>
    private PopUpFather m_oLastPopUpFatherCreated;

    /// <summary>
    /// Every object made by the instantiate helpers. hidePopUp destroys those that are not ignored
    /// and then empties the list.
    /// </summary>
    private List<GameObject> m_aoSpawnedPopUps = new List<GameObject>();
    /// <summary>
    /// Objects that hidePopUp must leave alive, such as map info shown with _bIgnore.
    /// clearIgnoredPopUps destroys them.
    /// </summary>
    private List<GameObject> m_aoIgnoredPopUps = new List<GameObject>();
    /// <summary>
    /// Targets that reuse the current popup info instead of their own PopUpInfo, so hovering them
    /// does not close what is already shown.
    /// </summary>
    public List<CursorTarget> m_aoOtherExtraInfoCursorTargets = new List<CursorTarget>();

    // State
    private bool m_bShowed = false;
    /// <summary>
    /// Object whose element UI showEntity opened, or the Zone that showZone showed. hidePopUp uses
    /// it to reset an entity's info UI.
    /// </summary>
    private GameObject m_oLastExtraInfoAddedTargeted = null;
    /// <summary>
    /// PopUpFather recorded by showZone for showZoneInfo to fill later. While it is null,
    /// showZoneInfo does nothing.
    /// </summary>
    private PopUpFather m_oLastExtraInfoAddedFather = null;
    /// <summary>
    /// Extra-info slot recorded by the first builder that sets it. Builders write it only while it
    /// is null, so the first one wins until hidePopUp clears it.
    /// </summary>
    private Transform m_oLastExtraInfoTransform = null;
    /// <summary>
    /// While true, update returns before any target handling, so nothing opens or closes.
    /// </summary>
    private bool m_bBlocked = false;

    /// <summary>
    /// Once-per-popup flags: the vulnerable, resistance and death ward explanations each appear at
    /// most once, even when several effects call for them, until hidePopUp resets the flags.
    /// </summary>
    private bool m_bVulnerableShown = false;
    private bool m_bResistanceDamageShown = false;
    private bool m_bResistanceStatusShown = false;
    private bool m_bDeathWardShown = false;
    
    /// <summary>
    /// Started at the end of every showPopUp and polled in update. Its completion triggers
    /// showPopUpExtraInfo.
    /// </summary>
    private Timer m_oTimerExtraInfo;
    /// <summary>
    /// Only set by block(float). When it is null, a block lasts until block(false).
    /// </summary>
    private Timer m_oBlockTimer;

    //////////////////////////////////////////
    /// INIT
    //////////////////////////////////////////
    protected override void Awake()
    {
        base.Awake();
        // Creating the timer here fixes its duration at m_fExtraInfoDelay. It does not run until
        // showPopUp starts it.
        m_oTimerExtraInfo = new Timer(m_fExtraInfoDelay, eType.StopWhenPaused); 
    }

    /// <summary>
    /// Per-frame driver. It resolves the target, counts the hover time, shows the popup after the
    /// delay, fires the extra info once, and hides when the target is lost or disabled.
    /// </summary>
    public override void update()
    {
        base.update();
        // A timed block ends only on the frame its timer reports finished. Until then, and for any
        // block(true) without a timer, the rest of update is skipped.
        if (m_bBlocked)
        {
            if(m_oBlockTimer != null && m_oBlockTimer.isFinished())
            {
                // Dropping the timer here means a later block(true) cannot be ended early by this
                // finished timer.
                m_oBlockTimer = null;
                m_bBlocked = false;
            }
            else
            {
                return;
            }
        }

        CursorTarget oTargetCurrent = null;
        // HACK whilst in tutorial and using gamepad, use the "invisible" current target
        // In theory this should be quick, but in reality an investigation into desync between mouse and gamepad movements should be done
        // For the moment this is a short term hack
        // NOTE: we still need to check for the current cursor target in case the tutorial is deactivated or the tutorial has finished
        if (SceneSingleton<TutorialManager>.Instance.isInTutorialActiveInScene() 
         && SceneSingleton<TutorialManager>.Instance.m_oOnGoingTutorial.m_bActivateMouse == false)
            oTargetCurrent = TutorialManager.TargetCurrent;
        else
            oTargetCurrent = CursorManager.TargetCurrent;

        PopUpInfo oPopUpInfo = null;
        // Hack for showing a secondary PopUpInfo when the primary one is a top level Entity (e.g Adventurer)
        if(m_aoOtherExtraInfoCursorTargets.Contains(oTargetCurrent))
            oPopUpInfo = m_oCurrentInfo;

        // A target listed in m_aoOtherExtraInfoCursorTargets keeps m_oCurrentInfo; any other
        // target uses its own PopUpInfo. A null target leaves oPopUpInfo null, so the popup is
        // hidden below.
        if(oTargetCurrent != null && oPopUpInfo == null)
        {
            oPopUpInfo = oTargetCurrent.GetComponent<PopUpInfo>();
        }

        // A disabled PopUpInfo is treated like having none: nothing is counted or shown, and the
        // check at the end hides any open popup.
        if(oPopUpInfo != null && oPopUpInfo.m_bEnabled)
        {
            // Children that share one master count as the same popup. Moving between them keeps
            // the same ID, so neither the hover timer nor the popup is rebuilt.
            oPopUpInfo = oPopUpInfo.getMasterPopUpInfo();

            // On a new ID, the hover time restarts from 0 and any popup built for the previous
            // target is destroyed before counting begins.
            if (m_oCurrentInfo == null || oPopUpInfo.ID != m_oCurrentInfo.ID)
            {
                m_oCurrentInfo = oPopUpInfo;
                m_fCurrentTime = 0;

                if(m_bShowed == true)
                    hidePopUp();
            }

            if(!m_bShowed)
            {
                // Gamepad users wait m_fTimeToShowPopUpGamepad and mouse users
                // m_fTimeToShowPopUpMouse, read from the master info.
                var oShowTime = RewiredManager.USING_GAMEPAD ? oPopUpInfo.m_fTimeToShowPopUpGamepad : oPopUpInfo.m_fTimeToShowPopUpMouse;
                // The check runs before the increment, so a delay of 0 shows on the first frame.
                // With 0.5 and frames of about 0.0167s, the popup appears around the 31st frame
                // after the target change.
                if(m_fCurrentTime >= oShowTime)
                {
                    showPopUp();
                }

                m_fCurrentTime += Time.deltaTime;
            }

            // Deactivating before showing makes the extra info fire only once per show. Because
            // hidePopUp also deactivates the timer, leaving the target before the delay cancels
            // the extra info.
            if (m_oTimerExtraInfo.isActive() && m_oTimerExtraInfo.isFinished())
            {
                m_oTimerExtraInfo.deactivate();
                showPopUpExtraInfo();
            }
        }
        
        // Stores the resolved master info, or null. The check just below then closes the popup
        // when nothing valid is hovered.
        m_oCurrentInfo = oPopUpInfo;

        if (m_oCurrentInfo == null || !m_oCurrentInfo.m_bEnabled)
        {
            if (m_bShowed == true)
            {
                hidePopUp();
            }
        }
    }

    //////////////////////////////////////////
    /// COMMON
    //////////////////////////////////////////
    void showPopUp()
    {
        // Marked shown before any builder runs, so update's !m_bShowed branch does not schedule
        // another show while this one is current.
        m_bShowed = true;

        // With no current info, a single update pass re-resolves m_oCurrentInfo from the cursor
        // before the dispatch below reads it.
        if(m_oCurrentInfo == null)
        {
            update();
        }

        // The first matching check wins. Many checks use GetComponentInParent, so a specific
        // component must be tested before broader ones such as Zone or GameEntity that may sit
        // higher in the same hierarchy.
        CustomPopupInfo oCPI = m_oCurrentInfo as CustomPopupInfo;
        if (oCPI != null)
        {
            showCustomPopupInfo(oCPI);
        }
        else if (m_oCurrentInfo.GetComponentInParent<BoundModifiersCrystalPopup>())
        {
            // The crystal popup's m_bIsNegative picks whether negative or positive crystal effects
            // are listed.
            showBoundModifiers(m_oCurrentInfo.GetComponentInParent<BoundModifiersCrystalPopup>().m_bIsNegative);
        }
        else if (m_oCurrentInfo.GetComponentInParent<RemoveCharacter>())
        {
            showCharacterRemoveInfo(m_oCurrentInfo.GetComponentInParent<RemoveCharacter>());
        }
        else if (m_oCurrentInfo.GetComponent<MapInfoIcon>())
        {
            showMapInfoButton(m_oCurrentInfo.GetComponent<MapInfoIcon>());
        }
        else if (m_oCurrentInfo.GetComponentInParent<WeatherInfo>())
        {
            showWeatherInfo(m_oCurrentInfo.GetComponentInParent<WeatherInfo>());
        }
        else if (m_oCurrentInfo.GetComponentInParent<ResourcesPopUp>() != null)
        {
            // No Transform is passed, so showItem builds its own PopUpFather for the resource
            // item.
            showItem(m_oCurrentInfo.GetComponentInParent<ResourcesPopUp>().getItem());
        }
        else if (m_oCurrentInfo.GetComponentInChildren<PossibleSkillPopUp>() != null)
        {
            // This is searched in children, unlike most checks, and showPopUpExtraInfo later adds
            // the skill's perks under the slot that showReward records.
            showReward(m_oCurrentInfo.GetComponentInChildren<PossibleSkillPopUp>().m_oSkill);
        }
        else if (m_oCurrentInfo.GetComponentInParent<EndRunUnlock>() != null)
        {
            var oERU = m_oCurrentInfo.GetComponentInParent<EndRunUnlock>();
            // Embedded-container pattern: reset the container, fill its current container, then
            // run checkBounds once the rows exist.
            oERU.m_oPopupContainer.reset();
            showReward(oERU.Unlock, oERU.m_oPopupContainer.m_oPopUpCurrent.m_oContainer);
            oERU.m_oPopupContainer.checkBounds();
        }
        else if (m_oCurrentInfo.GetComponent<SkillVisual>() != null)
        {
            // Skill visuals show nothing during level-up. When m_oPopupContainer is null, ?. skips
            // the container steps and passes null, so showReward builds its own PopUpFather.
            if (SceneSingleton<LevelUpManager>.Instance.isLevelingUp() == false)
            {
                var oSV = m_oCurrentInfo.GetComponent<SkillVisual>();
                if (oSV.m_oReward != null)
                {
                    oSV.m_oPopupContainer?.reset();
                    showReward(oSV.m_oReward, oSV.m_oPopupContainer?.m_oPopUpCurrent.m_oContainer);
                    oSV.m_oPopupContainer?.checkBounds();
                }
            }
        }
        else if (m_oCurrentInfo.GetComponent<ItemVisual>() != null)
        {
            // The container is reset and bounded even while the item is dragged, but its rows are
            // only added when no drag is in progress.
            Draggable d = m_oCurrentInfo.GetComponent<Draggable>();
            ItemVisual oIV = m_oCurrentInfo.GetComponent<ItemVisual>();
            if (oIV.m_oPopupContainer != null) oIV.m_oPopupContainer.reset();
            if (d == null || !d.IsBeingDragged)
            {
                showItem(oIV.m_oItem, oIV.m_oPopupContainer?.m_oPopUpCurrent.m_oContainer, oIV.m_oPopupContainer?.m_oPopUpCurrent.m_oContainerExtra);
            }
            if (oIV.m_oPopupContainer != null)
            {
                oIV.m_oPopupContainer.checkBounds();
                oIV.m_oPopupContainer.setTextsForcedWidth();
            }

            // Viewing a new item outside the store clears its new flag by InstanceID and raises
            // item_visual_checked. Inside the store the flag stays.
            if (oIV.isNewItem() && !SceneSingleton<GameplayManager>.Instance.isInStore()) // PATCH, note that right now we dont remove the new state in store
            {
                SceneSingleton<GameCommon>.Instance.removeNewItem(oIV.m_oItem.InstanceID);
                Singleton<EventManager>.Instance.TriggerEvent("item_visual_checked");
            }
        }
        else if (m_oCurrentInfo.GetComponentInChildren<JewelSkillUIComponent>() != null)
        {
            var oJS = m_oCurrentInfo.GetComponentInChildren<JewelSkillUIComponent>();
            if (oJS.m_oPopupContainer != null) oJS.m_oPopupContainer.reset();
            showReward(oJS.BaseReward, oJS.m_oPopupContainer?.m_oPopUpCurrent.m_oContainer);
            // Viewing a jewel skill clears its first-use icon, removes its ID from the first-use
            // list in save data, and raises new_jewel_checked.
            oJS.deactivateFirstIcon();
            if (oJS.m_oPopupContainer != null) oJS.m_oPopupContainer.checkBounds();
            DataManager.SaveDataProgression.m_asJewelSkillForFirstUse.Remove(oJS.ID);
            Singleton<EventManager>.Instance.TriggerEvent("new_jewel_checked");
        }
        else if (m_oCurrentInfo.GetComponentInParent<MirrorOfNightItem>() is var oCurrentInfoMirror && oCurrentInfoMirror != null)
        {
            // Disabled mirror items open nothing here and add nothing as extra info either.
            if (oCurrentInfoMirror.isEnabled())
            {
                if (oCurrentInfoMirror.m_oPopupContainer != null) oCurrentInfoMirror.m_oPopupContainer.reset();
                showReward(oCurrentInfoMirror.getCurrentItem(), oCurrentInfoMirror.m_oPopupContainer.m_oPopUpCurrent.m_oContainer);
                if (oCurrentInfoMirror.m_oPopupContainer != null) oCurrentInfoMirror.m_oPopupContainer.checkBounds();
            }
        }
        else if (m_oCurrentInfo.GetComponentInParent<LootVisual>() != null)
        {
            // Same flow as ItemVisual, but without the drag check or the new-item bookkeeping.
            var oLV = m_oCurrentInfo.GetComponentInParent<LootVisual>();
            if (oLV.m_oPopupContainer != null) oLV.m_oPopupContainer.reset();
            showItem(oLV.m_oItem, oLV.m_oPopupContainer?.m_oPopUpCurrent.m_oContainer, oLV.m_oPopupContainer?.m_oPopUpCurrent.m_oContainerExtra);
            if (oLV.m_oPopupContainer != null) 
            {
                oLV.m_oPopupContainer.checkBounds();
                oLV.m_oPopupContainer.setTextsForcedWidth();
            }
        }
        else if (m_oCurrentInfo.GetComponentInParent<CampfireActionUI>() != null)
        {
            // Campfire actions pass true, so an unavailable skill shows its unavailable reason.
            showSkill(m_oCurrentInfo.GetComponentInParent<CampfireActionUI>().m_oSkill, true);
        }
        else if (m_oCurrentInfo.GetComponentInParent<ActionUI>() != null)
        {
            // Actions only show their info as extra info (see showPopUpExtraInfo)
        }
        else if (m_oCurrentInfo.GetComponentInParent<Zone>())
        {
            // showZone may return without creating anything, for example during the adventurers'
            // turn before acting ends.
            showZone(m_oCurrentInfo.GetComponentInParent<Zone>());
        }
        else if (m_oCurrentInfo.GetComponentInParent<GameEntity>())
        {
            // Only the entity's element UI opens here. The detailed rows come from showEntityInfo
            // in the extra-info phase.
            showEntity(m_oCurrentInfo.GetComponentInParent<GameEntity>());
        }
        else if (m_oCurrentInfo.transform.parent.GetComponent<BetweenNodesMapInfoEvent>())
        {
            // The route info is skipped when the map info already on show covers the same pair.
            // For example, shown data with previous node 3 and node 4 against an event From 3 To 4
            // leaves bShow false.
            MapInfoData oData = SceneSingleton<AnalyticsManager>.Instance.m_oMapInfoBeingShown;
            bool bShow = false;
            BetweenNodesMapInfoEvent oBEV = m_oCurrentInfo.transform.parent.GetComponent<BetweenNodesMapInfoEvent>();
            if (oData != null)
            {
                if (oData.m_iPreviousNodeID != oBEV.From || oData.m_iNodeID != oBEV.To) bShow = true;
            }
            else
            {
                bShow = true;
            }
            if (bShow)
                showMapInfo(oBEV.Type);
        }
        else if (m_oCurrentInfo.GetComponentInParent<SpecialLootInMap>())
        {
            // A map special-loot target first gets the generic area text. Its specific loot text
            // is added by showSpecialLootInMapSecond in the extra-info phase.
            showSpecialLootInMapFirst();
        }
        else if (m_oCurrentInfo.GetComponentInParent<MapInfoBark>() && m_oCurrentInfo.GetComponentInParent<MapInfoBark>().isShowingSpecialRewardIcon())
        {
            // Passing null makes showSpecialLootInMapSecond build its own PopUpFather and read the
            // loot type from the bark's node in run save data.
            showSpecialLootInMapSecond(null);
        }
        else if (m_oCurrentInfo.GetComponentInParent<MapNode>() is var _oMapNode and not null)
        {
            // showMapNode only produces text for hidden nodes, so other nodes show nothing.
            showMapNode(_oMapNode);
        }
        else if (m_oCurrentInfo.gameObject.name.ToLower().Contains("addwood") && !SceneSingleton<Campfire>.Instance.canAddMoreWood()) 
        {
            // Matches any object whose name contains addwood in any letter case, and only while
            // the campfire cannot take more wood.
            showWoodErrorMessage();
        }

        // The countdown starts even when no branch matched. showPopUpExtraInfo then simply finds
        // no matching branch of its own.
        m_oTimerExtraInfo.start();

        // Set animation only at the end
        for (int i = 0; i < m_aoSpawnedPopUps.Count; i++)
        {
            if (m_aoSpawnedPopUps[i] != null)
            {
                // The fill animation is set last so it covers every row, including those made by
                // nested builder calls.
                var oActionUI = m_aoSpawnedPopUps[i].GetComponent<ActionInfoPopUpUI>();
                if (oActionUI != null) oActionUI.setFillAnimation();
            }
        }
    }

    /// <summary>
    /// Second phase, run once by update when the extra-info timer finishes. Its chain order differs
    /// from showPopUp: GameEntity is tested before Zone here, while Zone comes first there.
    /// </summary>
    void showPopUpExtraInfo()
    {
        if (m_oCurrentInfo.GetComponentInChildren<PossibleSkillPopUp>() != null) // FATHER
        {
            // Relies on m_oLastExtraInfoTransform having been set by showReward during the first
            // phase.
            showSkillPerks(m_oCurrentInfo.GetComponentInChildren<PossibleSkillPopUp>().m_oSkill, m_oLastExtraInfoTransform, true);
        }
        else if (m_oCurrentInfo.GetComponentInParent<EndRunUnlock>() != null)
        {
            var oERU = m_oCurrentInfo.GetComponentInParent<EndRunUnlock>();
            oERU.m_oPopupContainer.reset();
            // Fills the container's extra slot this time, after the same reset and checkBounds
            // steps as the first phase.
            showRewardExtraInfo(oERU.Unlock, oERU.m_oPopupContainer.m_oPopUpCurrent.m_oContainerExtra);
            oERU.m_oPopupContainer.checkBounds();
        }
        else if (m_oCurrentInfo.GetComponent<SkillVisual>() != null)
        {
            var oSV = m_oCurrentInfo.GetComponent<SkillVisual>();
            if (oSV.m_oReward != null)
            {
                oSV.m_oPopupContainer?.reset();
                showRewardExtraInfo(oSV.m_oReward, oSV.m_oPopupContainer?.m_oPopUpCurrent.m_oContainerExtra);
                oSV.m_oPopupContainer?.checkBounds();
            }
        }
        else if (m_oCurrentInfo.GetComponentInParent<MirrorOfNightItem>() is var oCurrentInfoMirror && oCurrentInfoMirror != null)
        {
            if (oCurrentInfoMirror.isEnabled())
            {
                if (oCurrentInfoMirror.m_oPopupContainer != null) oCurrentInfoMirror.m_oPopupContainer.reset();
                showRewardExtraInfo(oCurrentInfoMirror.getCurrentItem(), oCurrentInfoMirror.m_oPopupContainer.m_oPopUpCurrent.m_oContainerExtra);
                if (oCurrentInfoMirror.m_oPopupContainer != null) oCurrentInfoMirror.m_oPopupContainer.checkBounds();
            }
        }
        else if (m_oCurrentInfo.GetComponentInParent<CampfireActionUI>() != null)
        {
            var oAUI = m_oCurrentInfo.GetComponentInParent<CampfireActionUI>();
            // Perks go under the slot that showSkill recorded when it built the campfire popup.
            showSkillPerks(oAUI.m_oSkill, m_oLastExtraInfoTransform, true);
        }
        else if (m_oCurrentInfo.GetComponentInChildren<JewelSkillUIComponent>() != null)
        {
            var oJS = m_oCurrentInfo.GetComponentInChildren<JewelSkillUIComponent>();
            if (oJS.m_oPopupContainer != null) oJS.m_oPopupContainer.reset();
            showRewardExtraInfo(oJS.BaseReward, oJS.m_oPopupContainer?.m_oPopUpCurrent.m_oContainerExtra);
            if (oJS.m_oPopupContainer != null) oJS.m_oPopupContainer.checkBounds();
        }
        else if (m_oCurrentInfo.GetComponentInParent<GameEntity>() != null)
        {
            // Pre-game scenes get no entity detail rows, matching showEntity, which also skips the
            // info UI there.
            if (!GameUtils.isInPreGameScenes())
                showEntityInfo(m_oCurrentInfo.GetComponentInParent<GameEntity>());
        }
        else if (m_oCurrentInfo.GetComponentInParent<Zone>() != null)
        {
            // Works only if showZone recorded a father. A zone that showZone skipped gets no extra
            // info.
            showZoneInfo(m_oCurrentInfo.GetComponentInParent<Zone>());
        }
        else if (m_oCurrentInfo.GetComponentInParent<ActionUI>() != null)
        {
            var oSkill = m_oCurrentInfo.GetComponentInParent<ActionUI>().m_oSkill;
            // Action perks are placed in the last active combat popup's father rather than in a
            // PopUpFather from this manager. Its layout is then rebuilt recursively.
            var oPCP = SceneSingleton<CombatUI>.Instance.getLastActivePopupCombat();

            showSkillPerks(oSkill, oPCP.m_oFatherPopup.m_oExtraInfoTransform, true);

            GameUtils.refreshLayoutGroupsImmediateAndRecursive(oPCP.m_oFatherPopup.GetComponent<RectTransform>());
        }
        else if (m_oCurrentInfo.GetComponentInParent<SpecialLootInMap>())
        {
            // NOTE: we use the father for the extra text, but m_oLastExtraInfoTransform was not found for some reason, so we directly look for it in the PopUpFather
            showSpecialLootInMapSecond(m_oLastPopUpFatherCreated.transform);
        }

        // In theory we should refresh layout groups directly, but doing so will create some problem with extra info not showing its bounds correctly
        SceneSingleton<UIPositionerManager>.Instance.needsToRecalculatePositions();
    }

    public void hidePopUp()
    {
        // The null-conditional lets this run before Awake has created the timer. Deactivating it
        // cancels any pending extra info.
        m_oTimerExtraInfo?.deactivate();
        m_oLastExtraInfoTransform = null;
        m_bShowed = false;
        // All once-per-popup flags reset together, so the next popup can show its vulnerable,
        // resistance and death ward rows again.
        m_bVulnerableShown = false;
        m_bResistanceDamageShown = false;
        m_bResistanceStatusShown = false;
        m_bDeathWardShown = false;
        for (int i = 0; i < m_aoSpawnedPopUps.Count; i++)
        {
            // Ignored popups survive, and entries already destroyed elsewhere are skipped. Objects
            // are deactivated before Destroy because Unity destroys objects only at the end of the
            // frame, and deactivating hides them at once.
            if (m_aoSpawnedPopUps[i] != null && !m_aoIgnoredPopUps.Contains(m_aoSpawnedPopUps[i]))
            {
                GameUtils.setActive(m_aoSpawnedPopUps[i], false);
                GameObject.Destroy(m_aoSpawnedPopUps[i]);
            }
        }
        // The ignored objects drop out of this list as well; only m_aoIgnoredPopUps still refers
        // to them.
        m_aoSpawnedPopUps.Clear();
        // An entity has its element UI info reset; a zone needs no reset here.
        if (m_oLastExtraInfoAddedTargeted != null)
        {
            if (m_oLastExtraInfoAddedTargeted.GetComponent<Zone>())
            {

            }
            else if (m_oLastExtraInfoAddedTargeted.GetComponent<GameEntity>())
            {
                m_oLastExtraInfoAddedTargeted.GetComponent<GameEntity>().m_oElementUI.resetInfo();
            }

            m_oLastExtraInfoAddedTargeted = null;
        }
        // Clearing the fathers makes showZoneInfo do nothing until showZone records a new one.
        m_oLastPopUpFatherCreated = null;
        m_oLastExtraInfoAddedFather = null;
    }

    /// <summary>
    /// Destroys each object registered through addToIgnoredPopUps.
    /// </summary>
    public void clearIgnoredPopUps()
    {
        for (var i = 0; i < m_aoIgnoredPopUps.Count; i++)
            Destroy(m_aoIgnoredPopUps[i]);
    }

    /// <summary>
    /// Objects registered here are skipped by hidePopUp, so they stay until clearIgnoredPopUps or
    /// their parent removes them.
    /// </summary>
    public void addToIgnoredPopUps(GameObject _oPopUp)
    {
        m_aoIgnoredPopUps.Add(_oPopUp);
    }

    /// <summary>
    /// Each instantiate helper creates its template under _oT and tracks the result for hidePopUp.
    /// The template must carry the component at its root, because .gameObject is read from the
    /// GetComponent result.
    /// </summary>
    public ActionInfoPopUpUI instiantiatePopup(Transform _oT)
    {
        GameObject oChildPopup = Instantiate(m_oChildPopup, _oT);
        ActionInfoPopUpUI oActionInfoPopup = oChildPopup.GetComponent<ActionInfoPopUpUI>();
        m_aoSpawnedPopUps.Add(oActionInfoPopup.gameObject);

        return oActionInfoPopup;
    }

    /// <summary>
    /// Same as instiantiatePopup but uses the template with a RichContainer, which entity and
    /// crystal modifier lists fill with rich rows.
    /// </summary>
    public ActionInfoPopUpUI instiantiateEntityPopup(Transform _oT)
    {
        GameObject oChildPopup = Instantiate(m_oChildPopupModifiers, _oT);
        ActionInfoPopUpUI oActionInfoPopup = oChildPopup.GetComponent<ActionInfoPopUpUI>();
        m_aoSpawnedPopUps.Add(oActionInfoPopup.gameObject);

        return oActionInfoPopup;
    }

    /// <summary>
    /// Creates one equipped-item comparison row, tracked like the other spawned popups.
    /// </summary>
    public PopUpCurrentlyEquipped instiantiateItemComparePopup(Transform _oT)
    {
        GameObject oChildPopup = Instantiate(m_oItemCompareInfoPopup, _oT);
        PopUpCurrentlyEquipped oPopUpEquipped = oChildPopup.GetComponent<PopUpCurrentlyEquipped>();
        m_aoSpawnedPopUps.Add(oPopUpEquipped.gameObject);

        return oPopUpEquipped;
    }

    /// <summary>
    /// Map-style row for map and campfire texts, tracked for hidePopUp.
    /// </summary>
    public ActionInfoPopUpUI instiantiateMapPopup(Transform _oT)
    {
        GameObject oChildPopup = Instantiate(m_oMapNodeInfoPopup, _oT);
        ActionInfoPopUpUI oActionInfoPopup = oChildPopup.GetComponent<ActionInfoPopUpUI>();
        m_aoSpawnedPopUps.Add(oActionInfoPopup.gameObject);

        return oActionInfoPopup;
    }

    /// <summary>
    /// Rich row meant to be parented to another popup's RichContainer.
    /// </summary>
    public ActionInfoPopUpUI instiantiateRichPopup(Transform _oT)
    {
        GameObject oChildPopup = Instantiate(m_oChildRichTextPopup, _oT);
        ActionInfoPopUpUI oActionInfoPopup = oChildPopup.GetComponent<ActionInfoPopUpUI>();
        m_aoSpawnedPopUps.Add(oActionInfoPopup.gameObject);

        return oActionInfoPopup;
    }

    /// <summary>
    /// Creates the outer panel under _oT, or under m_oPopUpContainer by default, and records it as
    /// m_oLastPopUpFatherCreated. With a gamepad, m_oCurrentInfo must be set because its position
    /// and m_vGamepadOffset seed the placement.
    /// </summary>
    public PopUpFather instiantiatePopupFather(Transform _oT = null)
    {
        GameObject oChildPopup = (_oT != null) ? Instantiate(m_oInfoPopup, _oT) : Instantiate(m_oInfoPopup, m_oPopUpContainer);
        PopUpFather oPopUpInfoPopup = oChildPopup.GetComponent<PopUpFather>();
        m_aoSpawnedPopUps.Add(oPopUpInfoPopup.gameObject);

        if (RewiredManager.USING_GAMEPAD)
            oPopUpInfoPopup.GetComponent<PopUpCheckScreenSpace>().setInitialPos(m_oCurrentInfo.transform.position + Utils.toVector3xy(m_oCurrentInfo.m_vGamepadOffset), false);

        // The shift is applied after the gamepad setInitialPos as well. Builders call
        // setInitialPos again only for mouse input, once their rows exist.
        oPopUpInfoPopup.transform.position += Vector3.right * 10000f; // Offscreen

        m_oLastPopUpFatherCreated = oPopUpInfoPopup;

        return oPopUpInfoPopup;
    }

    /// <summary>
    /// First phase for entities: only the element UI opens, and the entity is remembered so
    /// hidePopUp can reset it.
    /// </summary>
    void showEntity(GameEntity _oEntity)
    {
        if(isEntityShowable(_oEntity))
        {
            m_oLastExtraInfoAddedTargeted = _oEntity.gameObject;
            if (!GameUtils.isInPreGameScenes()) _oEntity.m_oElementUI.showInfo();
        }
    }

    /// <summary>
    /// Outside combat every entity is showable.
    /// </summary>
    bool isEntityShowable(GameEntity _oEntity)
    {
        // PATCH:
        if (StateMachineSingleton<CombatManager>.Instance.isInCombat())
        {
            // By definition, a Source cannot produce any status until the Adventurer has acted
            // Patch for showing up or down arrow on top of the Source element before adventurer acts
            if (_oEntity.isSource() || StateMachineSingleton<CombatManager>.Instance.IsAdventurersTurn() && !StateMachineSingleton<CombatManager>.Instance.isActingFinished(true))
            {
                // && binds tighter than ||, so a Source is always hidden in combat, and any entity
                // is hidden during the adventurers' turn before acting finishes.
                return false;
            }
            
            // Entities hidden by UI fog show nothing while in combat.
            if (_oEntity.isUIFoggHidden())
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Builds rows in a fixed order: interruption skill, the three armor kinds, statuses, merged
    /// effects, item statuses, on-event skills, then a layout check.
    /// </summary>
    void showEntityInfo(GameEntity _oEntity)
    {
        if (!isEntityShowable(_oEntity)) return;
        // setCurrentPopupEntity has to run before the containers below are read, because every row
        // targets m_oCurrentPopupEntity's status or modifier container.
        _oEntity.m_oElementUI.showInfo();
        _oEntity.m_oElementUI.setCurrentPopupEntity();

        // Create the TxtStatusContainer early for showing the interruption skill as it has to come always first
        if (_oEntity.m_oSkills?.m_oActiveSkill != null && _oEntity.m_oSkills.m_oActiveSkill.m_bInterruptionSkill)
        {
            _oEntity.m_oElementUI.setStatusInfo();
            ActionInfoPopUpUI oPopUpPersonalized = instiantiatePopup(_oEntity.m_oElementUI.m_oCurrentPopupEntity.m_oStatusContainer);
            oPopUpPersonalized.setTitle(Utils.getTranslation("interruptionSkill"));
            oPopUpPersonalized.setDescription(Utils.getTranslation("action_interruption_skill", "combat"), true);
        }

        // ?. yields null when m_oCombat is missing, and null > 0 is false, so entities without
        // combat skip all three armor rows.
        if(_oEntity.m_oCombat?.getArmor() > 0)
        {
            _oEntity.m_oElementUI.setStatusInfo();
            ActionInfoPopUpUI oPopUpPersonalized = instiantiatePopup(_oEntity.m_oElementUI.m_oCurrentPopupEntity.m_oStatusContainer);
            oPopUpPersonalized.setTitle(Utils.getTranslation("modifier_stat_Armor", "effects"));
            oPopUpPersonalized.setDescription(Utils.getTranslation("action_armor", "combat"), true);
        }

        if (_oEntity.m_oCombat?.getTemporaryArmor() > 0)
        {
            _oEntity.m_oElementUI.setStatusInfo();
            ActionInfoPopUpUI oPopUpPersonalized = instiantiatePopup(_oEntity.m_oElementUI.m_oCurrentPopupEntity.m_oStatusContainer);
            oPopUpPersonalized.setTitle(Utils.getTranslation("modifier_stat_TemporaryArmor", "effects"));
            oPopUpPersonalized.setDescription(Utils.getTranslation("action_temporary_armor", "combat"), true);
        }
        if (_oEntity.m_oCombat?.getUnshredabbleArmor() > 0)
        {
            _oEntity.m_oElementUI.setStatusInfo();
            ActionInfoPopUpUI oPopUpPersonalized = instiantiatePopup(_oEntity.m_oElementUI.m_oCurrentPopupEntity.m_oStatusContainer);
            oPopUpPersonalized.setTitle(Utils.getTranslation("modifier_stat_UnshredabbleArmor", "effects"));
            oPopUpPersonalized.setDescription(Utils.getTranslation("action_unshreddable_armor", "combat"), true);
        }

        // One shared rich popup, created by the first section that needs it; later sections add
        // their rows to the same RichContainer.
        ActionInfoPopUpUI oPopUp = null;

        if (_oEntity.hasModifiersComponent())
        {
            var aoStatus = _oEntity.m_oModifiers.getUIStatus();
            // Duplicate statuses are handled by checkDuplicatedStatus before any row is made, and
            // the list is only shown when something remains.
            GameUtils.checkDuplicatedStatus(aoStatus);

            if (aoStatus.Count > 0)
            {
                _oEntity.m_oElementUI.setStatusInfo();
                showStatus(aoStatus, _oEntity.m_oElementUI.m_oCurrentPopupEntity.m_oStatusContainer);
            }

            // Effects
            var aoEffect = _oEntity.m_oModifiers.getUIEffects();
            if (aoEffect.Count > 0)
            {
                _oEntity.m_oElementUI.setModifiersInfo();
                if (oPopUp == null)
                    oPopUp = instiantiateEntityPopup(_oEntity.m_oElementUI.m_oCurrentPopupEntity.m_oModifierContainer);

                // Effects that isTheSame an earlier entry are merged into one row with their
                // values summed. For example, two matching effects whose getValue() returns 2 and
                // 3 become one copy whose m_fValue is 5.
                List<ImpassEffect> newStatus = new List<ImpassEffect>();

                for (int i = 0; i < aoEffect.Count; i++)
                {
                    bool added = false;
                    for (int j = 0; j < newStatus.Count; j++)
                    {
                        ImpassEffect oIE = newStatus[j];
                        if (aoEffect[i].isTheSame(oIE))
                        {
                            newStatus[j].m_fValue += aoEffect[i].getValue();
                            added = true;
                            break;
                        }
                    }
                    if (!added)
                    {
                        // The entry is a duplicate, so adding onto m_fValue changes only the copy
                        // and not the entity's own effect.
                        newStatus.Add(aoEffect[i].duplicate() as ImpassEffect);
                        newStatus[newStatus.Count - 1].m_fValue = aoEffect[i].getValue();
                        // The copy starts from the raw getValue() with multiplier 1, and later
                        // matches add their getValue() onto m_fValue.
                        newStatus[newStatus.Count - 1].m_iValueMultiplier = 1;
                    }
                }

                for (int i = 0; i < newStatus.Count; i++)
                {
                    ActionInfoPopUpUI oPopUpPersonalized = instiantiateRichPopup(oPopUp.RichContainer);

                    ImpassEffect oIE = newStatus[i];
                    float fValue = oIE.getValue();

                    // The title is built from the merged value with an amount of 1, so one row
                    // shows the combined total.
                    oPopUpPersonalized.setTitle(oIE.getModifierTextWithAmount(1, fValue));

                    bool bPositive = oIE.isPositive();
                    oPopUpPersonalized.setColor(bPositive);

                    // Only team-turned or day-start-turned effects show a turn count.
                    if (oIE.isTeamTurned() || oIE.isDayStartTurned())
                        oPopUpPersonalized.m_oTurn.text = oIE.getDuration();

                    oPopUpPersonalized.setIcon(oIE.getKeyword());

                    // Handling of special statuses inside effect status i.e. Resistance/ Vulnerability / Immunity
                    if (oIE.m_eStat == eModifierStat.Vulnerability)
                    {
                        // Vulnerability and resistance effects also add a one-time explanation row
                        // in the status container, guarded by the m_b…Shown flags.
                        showVulnerable(_oEntity.m_oElementUI.m_oCurrentPopupEntity.m_oStatusContainer);
                    }
                    else if (oIE.m_eStat == eModifierStat.Resistance)
                    {
                        // One resistance effect can add both rows: the damage row when it has a
                        // damage type, and the status row when it names a status.
                        if (oIE.m_eDamageType != eDamageType.None)
                            showResistance(_oEntity.m_oElementUI.m_oCurrentPopupEntity.m_oStatusContainer, true);
                        if(!Utils.isNullOrEmpty(oIE.m_eStatus))
                            showResistance(_oEntity.m_oElementUI.m_oCurrentPopupEntity.m_oStatusContainer, false);
                    }
                }
            }

            // aoStatus is reused for item modifiers of type ImpassStatus. Each one gets a
            // positive-coloured rich row with the modifierPositive icon.
            aoStatus.Clear();
            aoStatus.AddRange(_oEntity.m_oModifiers.getItemModifiers().OfType<ImpassStatus>().ToList());

            if (!Utils.isNullOrEmpty(aoStatus))
            {
                _oEntity.m_oElementUI.setStatusInfo();
                if (oPopUp == null)
                    oPopUp = instiantiateEntityPopup(_oEntity.m_oElementUI.m_oCurrentPopupEntity.m_oModifierContainer);

                foreach (var oIS in aoStatus)
                {
                    ActionInfoPopUpUI oPopUpPersonalized = instiantiateRichPopup(oPopUp.RichContainer);
                    oPopUpPersonalized.setTitle(oIS.getText());
                    oPopUpPersonalized.setColor(true);
                    oPopUpPersonalized.setIcon("modifierPositive");
                }
            }
        }

        // On-event skills join the shared rich popup. If none exists yet, it is created in the
        // status container here, unlike the modifier container used above.
        var aoOnEventSkills = _oEntity.m_oSkills?.getUIOnEventSkills();
        if (!Utils.isNullOrEmpty(aoOnEventSkills))
        {
            _oEntity.m_oElementUI.setModifiersInfo();
            if (oPopUp == null)
                oPopUp = instiantiateEntityPopup(_oEntity.m_oElementUI.m_oCurrentPopupEntity.m_oStatusContainer);

            foreach (var oIOES in aoOnEventSkills)
            {
                ActionInfoPopUpUI oPopUpPersonalized = instiantiateRichPopup(oPopUp.RichContainer);
                oPopUpPersonalized.setTitle(oIOES.getText());
                oPopUpPersonalized.setColor(true);
                if (oIOES.isTeamTurned() || oIOES.isDayStartTurned()) oPopUpPersonalized.m_oTurn.text = oIOES.getDuration();
                oPopUpPersonalized.setIcon("modifierPositive");
            }
        }


        // Check if any popup is being created; this means that containers are being used
        if (_oEntity.m_oElementUI.m_oCurrentPopupEntity != null && 
            !Utils.isNullOrDestroyed(_oEntity.m_oElementUI.m_oCurrentPopupEntity.m_oPopupEntity))
        {
            // EXTRA PATCH: Sometimes when having a lot of popups layout is not rebuilt correctly
            // Therefore we have to call it here and rebuild them all
            _oEntity.m_oElementUI.checkRightPopups();
        }
        else
        {
            // The log includes the entity's parent path so it can be traced to which element UI
            // had no popup.
            Deb.logError("Bug ERROR en LayoutRebuilder.ForceRebuildLayoutImmediate en el mainPopUPContainer in entity path: " 
                         + Utils.getParentNames(_oEntity.gameObject));
        }
    }

    /// <summary>
    /// During level-up, all content goes into one new PopUpFather's extra slot: a Skill shows its
    /// perks, a PassiveSkill its statuses, and other reward types nothing. Otherwise the reward is
    /// routed by its type to showSkill, showPassiveSkill or showUnlock.
    /// </summary>
    void showReward(ILevelUpReward _oReward, Transform _oT = null)
    {
        if (SceneSingleton<LevelUpManager>.Instance.isLevelingUp())
        {
            // Our goal is to create only one PopUpFather and instantiate the skill/status and extra info popup in the same transform/container
            PopUpFather popupFather = instiantiatePopupFather();
            if (_oReward is Skill skill)
            {
                showSkillPerks(skill, popupFather.m_oExtraInfoTransform, true);
            }
            else if (_oReward is PassiveSkill passive)
            {
                showStatus(passive.m_aoModifiers.OfType<ImpassStatus>().ToList(), popupFather.m_oExtraInfoTransform);
            }

            // The first slot is recorded so showPopUpExtraInfo's PossibleSkillPopUp branch can add
            // perks under the same father.
            if (m_oLastExtraInfoTransform == null)
                m_oLastExtraInfoTransform = popupFather.m_oExtraInfoTransform;

            return;
        }

        if (_oReward is Skill skill1)
        {
            showSkill(skill1, false, _oT);
        }
        else if (_oReward is PassiveSkill passive1)
        {
            showPassiveSkill(passive1, _oT);
        }
        else if (_oReward is Unlockable unlockable)
        {
            showUnlock(unlockable, _oT);
        }

    }    

    /// <summary>
    /// Only skills have extra info. With no Transform, it falls back to the slot recorded in the
    /// first phase.
    /// </summary>
    void showRewardExtraInfo(ILevelUpReward _oReward, Transform _oT = null)
    {
        if (_oReward is Skill skill)
        {
            showSkillPerks(skill, _oT != null ? _oT : m_oLastExtraInfoTransform, true);
        }
    }

    void showVulnerable(Transform _oT)
    {
        // Shown at most once per popup; hidePopUp resets the flag.
        if (!m_bVulnerableShown)
        {
            m_bVulnerableShown = true;
            ActionInfoPopUpUI oPopUstatus = instiantiatePopup(_oT);
            oPopUstatus.setTitle(Utils.getTranslation("damageVulnerable"));
            oPopUstatus.setDescription(Utils.getTranslation("action_vulnerable", "combat"), true);
        }
    }

    /// <summary>
    /// true selects the damage resistance row and false the status resistance row. Each has its own
    /// once flag, so both can appear once per popup.
    /// </summary>
    void showResistance(Transform _oT, bool _bIsDamageOrStatus)
    {
        if (_bIsDamageOrStatus)
        {
            if (!m_bResistanceDamageShown)
            {
                m_bResistanceDamageShown = true;
                ActionInfoPopUpUI oPopUstatus = instiantiatePopup(_oT);
                oPopUstatus.setTitle(Utils.getTranslation("damageResistance"));
                oPopUstatus.setDescription(Utils.getTranslation("action_resistance_damage", "combat"), true);
            }
        }
        else
        {
            if (!m_bResistanceStatusShown)
            {
                m_bResistanceStatusShown = true;
                ActionInfoPopUpUI oPopUstatus = instiantiatePopup(_oT);
                oPopUstatus.setTitle(Utils.getTranslation("statusResistance"));
                oPopUstatus.setDescription(Utils.getTranslation("action_resistance_status", "combat"), true);
            }
        }        
    }

    /// <summary>
    /// Without a Transform, a new PopUpFather gives separate main and extra slots. With one, both
    /// kinds of row go to the same Transform and no placement is done.
    /// </summary>
    void showPassiveSkill(PassiveSkill _oPassive, Transform _oT = null)
    {
        if (_oPassive == null) return;

        var oTIn = _oT; // Info
        var oTEx = _oT; // Extra Info
        
        PopUpCheckScreenSpace oColl = null; // In case we have to do initial position 
        if (_oT == null)
        {
            PopUpFather oFatherPopup = instiantiatePopupFather();
            oColl = oFatherPopup.GetComponent<PopUpCheckScreenSpace>();

            oTIn = oFatherPopup.m_oMainInfoTransform;
            oTEx = oFatherPopup.m_oExtraInfoTransform;
        }


        ActionInfoPopUpUI oPopUpInfoCurrent = instiantiatePopup(oTIn);
        oPopUpInfoCurrent.setTitle(_oPassive.getName());
        oPopUpInfoCurrent.setDescription(GameUtils.getTranslatedDescription(_oPassive), true);
        oPopUpInfoCurrent.setSubTitle(Utils.getTranslation("passiveSkill"));

        // Extra rows: statuses first, then keyword rows for skills granted by on-event modifiers
        // or by effects, and a single death ward row.
        showStatus(_oPassive.m_aoModifiers.OfType<ImpassStatus>().ToList(), oTEx);

        foreach(ImpassModifier oIM in _oPassive.m_aoModifiers)
        {
            if (oIM is ImpassOnEventSkill oIOES && oIOES.m_oSkill != null) // Not everything has skill
            {
                showSkillExtraInfoPopups(oIOES.m_oSkill, oTEx);
            }
            else if(oIM is ImpassEffect oIE)
            {
                if (oIE.addsSkill() && !Utils.isNullOrDestroyed(oIE.m_oSkill))
                {
                    showSkillExtraInfoPopups(oIE.m_oSkill, oTEx);
                }
                if(oIE.isStatType(eModifierStat.DeathWard))
                {
                    showDeathWard(oTEx);
                }
            }
        }

        // Mouse placement runs only after all rows exist and only for a father made here. With a
        // gamepad, instiantiatePopupFather has already placed it.
        if (!RewiredManager.USING_GAMEPAD && oColl != null)
        {
            oColl.setInitialPos();
        }

        // Records the slot for later extra info unless an earlier builder already did.
        if (m_oLastExtraInfoTransform == null)
            m_oLastExtraInfoTransform = oTEx;
    }

    /// <summary>
    /// Unlockables show only name and description in the main slot. The father is placed for mouse
    /// input as in the other builders.
    /// </summary>
    void showUnlock(Unlockable _oUnlockable, Transform _oT)
    {
        if (_oUnlockable == null) return;

        Transform oTIn = _oT, oTEx = _oT;

        PopUpCheckScreenSpace oColl = null; // In case we have to do initial position 
        if (_oT == null)
        {
            PopUpFather oFatherPopup = instiantiatePopupFather();
            oColl = oFatherPopup.GetComponent<PopUpCheckScreenSpace>();

            oTIn = oFatherPopup.m_oMainInfoTransform;
            oTEx = oFatherPopup.m_oExtraInfoTransform;
        }


        ActionInfoPopUpUI oActionInfoPopup = instiantiatePopup(oTIn);
        oActionInfoPopup.setTitle(_oUnlockable.getName());
        oActionInfoPopup.setDescription(_oUnlockable.getDescription(), true);

        if (!RewiredManager.USING_GAMEPAD && oColl != null)
        {
            oColl.setInitialPos();
        }
    }

    /// <summary>
    /// The subtitle appears only when the skill has properties. The unavailable reason appears only
    /// when _bGetUnavailableReason is true and m_bAvailable is false.
    /// </summary>
    void showSkill(Skill _oSkill, bool _bGetUnavailableReason = false, Transform _oT = null)
    {
        if (_oSkill == null) return;

        Transform oTIn = _oT, oTEx = _oT;

        PopUpCheckScreenSpace oColl = null; // In case we have to do initial position 
        if (_oT == null)
        {
            PopUpFather oFatherPopup = instiantiatePopupFather();
            oColl = oFatherPopup.GetComponent<PopUpCheckScreenSpace>();

            oTIn = oFatherPopup.m_oMainInfoTransform;
            oTEx = oFatherPopup.m_oExtraInfoTransform;
        }


        ActionInfoPopUpUI oActionInfoPopup = instiantiatePopup(oTIn);
        oActionInfoPopup.setTitle(_oSkill.ActionName);
        oActionInfoPopup.setDescription(_oSkill.ActionDescription, true);
        if (!Utils.isNullOrEmpty(_oSkill.getSkillProperties()))
        {
            oActionInfoPopup.setSubTitle(_oSkill.getSkillProperties());
        }

        if (_bGetUnavailableReason)
        {
            if (!_oSkill.m_bAvailable)
                oActionInfoPopup.setSkillUnavailable(_oSkill.getUnavailableReason());
        }

        if (!RewiredManager.USING_GAMEPAD && oColl != null)
        {
            oColl.setInitialPos();
        }

        // Recorded so showPopUpExtraInfo can add this skill's perks under the same father.
        if (m_oLastExtraInfoTransform == null)
            m_oLastExtraInfoTransform = oTEx;
    }

    /// <summary>
    /// Title and description keys are custom_popup_ plus the stored keys, looked up in the UI
    /// table.
    /// </summary>
    void showCustomPopupInfo(CustomPopupInfo _oPopup)
    {
        PopUpFather oFatherPopup = instiantiatePopupFather();
        var oColl = oFatherPopup.GetComponent<PopUpCheckScreenSpace>();

        ActionInfoPopUpUI oPopup = instiantiatePopup(oFatherPopup.m_oMainInfoTransform);
        oPopup.setTitle(Utils.getTranslation("custom_popup_" + _oPopup.m_oKeyTitle, "UI"));
        oPopup.setDescription(Utils.getTranslation("custom_popup_" + _oPopup.m_oKeyDescription, "UI"), true);


        if (!RewiredManager.USING_GAMEPAD && oColl)
        {
            oColl.setInitialPos();
        }
    }

    /// <summary>
    /// Gathers statuses from the skill's modifiers and spawned modifiers, plus those of its command
    /// skill when it is a command skill. Duplicates and statuses not meant for skills are filtered
    /// before showStatus, and keyword rows are added when _bAddExtraInfo is true.
    /// </summary>
    void showSkillPerks(Skill _oSkill, Transform _oTransform, bool _bAddExtraInfo)
    {
        if (_oSkill == null) return;

        // List status
        List<ImpassStatus> aoStatus = new List<ImpassStatus>();
        
        aoStatus.AddRange(_oSkill.getModifiers().OfType<ImpassStatus>().ToList());
        aoStatus.AddRange(_oSkill.getSpawnsModifiers().OfType<ImpassStatus>().ToList());

        if (_oSkill.isCommandSkill())
        {
            // For a command skill, a StepCommand is looked up in the skill's children and its
            // m_oCommandSkill is read.
            var oCommand = _oSkill.GetComponentInChildren<StepCommand>().m_oCommandSkill;
            aoStatus.AddRange(oCommand.getModifiers().OfType<ImpassStatus>().ToList());
            aoStatus.AddRange(oCommand.getSpawnsModifiers().OfType<ImpassStatus>().ToList());
        }

        // List status - custom
        if (!Utils.isNullOrEmpty(aoStatus))
        {
            bool bStorm = GameUtils.areEntityItemsStatusUsedForAttack(_oSkill);
            GameUtils.checkDuplicatedStatus(aoStatus);
            GameUtils.checkNonShowableStatusOnSkills(aoStatus);
            showStatus(aoStatus, _oTransform);
        }

        // Show rest of things
        if (_bAddExtraInfo)
        {
            showSkillExtraInfoPopups(_oSkill, _oTransform);
        }
    }

    /// <summary>
    /// Each keyword check is independent, so a skill can get many rows, and the order of the checks
    /// is the order of the rows.
    /// </summary>
    void showSkillExtraInfoPopups(Skill _oSkill, Transform _oTransform)
    {
        // in one case, phase with strenth and two skills with repeatable, there would be multiple unholy popups
        bool bUnholyDone = false;
        // This local function shares bUnholyDone, so at most one unholy row is made per call. For
        // example, a purify skill gets purify, unholy and pierce rows, and the holy check adds
        // nothing more.
        void setUnholyPopUp()
        {
            if (bUnholyDone) return;

            ActionInfoPopUpUI oPopUI = instiantiatePopup(_oTransform);
            oPopUI.setTitle(Utils.getTranslation("unholy", "UI"));
            oPopUI.setDescription(Utils.getTranslation("entity_type_unholy", "combat"), true);

            bUnholyDone = true;
        }

        // List keywords
        if (_oSkill.useShred())
        {
            ActionInfoPopUpUI oPopup = instiantiatePopup(_oTransform);
            oPopup.setTitle(Utils.getTranslation("shreddingDamage"));
            oPopup.setDescription(Utils.getTranslation("action_shred", "combat"), true);
        }
        if(_oSkill.usesPurify())
        {
            ActionInfoPopUpUI oPopup = instiantiatePopup(_oTransform);
            oPopup.setTitle(Utils.getTranslation("purify"));
            oPopup.setDescription(Utils.getTranslation("action_purify", "combat"), true);
            setUnholyPopUp();
        }
        if(_oSkill.m_bRepeatable)
        {
            ActionInfoPopUpUI oPopup = instiantiatePopup(_oTransform);
            oPopup.setTitle(Utils.getTranslation("repeatable"));
            oPopup.setDescription(Utils.getTranslation("action_repeatable", "combat"), true);
        }
        if (_oSkill.usesLightningDamage())
        {
            ActionInfoPopUpUI oPopup = instiantiatePopup(_oTransform);
            oPopup.setTitle(Utils.getTranslation("lightningDamage"));
            oPopup.setDescription(Utils.getTranslation("action_lightning_damage", "combat"), true);
        }
        if (_oSkill.usesHolyDamage() && !_oSkill.usesPurify())
        {
            setUnholyPopUp();
        }
        // Purify and Lightning have automatic pierce
        if (_oSkill.usePierce() || _oSkill.usesLightningDamage() || _oSkill.usesPurify())
        {
            ActionInfoPopUpUI oPopup = instiantiatePopup(_oTransform);
            oPopup.setTitle(Utils.getTranslation("piercingDamage"));
            oPopup.setDescription(Utils.getTranslation("action_pierce", "combat"), true);
        }
        if (_oSkill.usesThreat())
        {
            ActionInfoPopUpUI oPopup = instiantiatePopup(_oTransform);
            oPopup.setTitle(Utils.getTranslation("threat"));
            oPopup.setDescription(Utils.getTranslation("action_threat", "combat"), true);
        }
        if (_oSkill.usesArmor())
        {
            ActionInfoPopUpUI oPopup = instiantiatePopup(_oTransform);
            oPopup.setTitle(Utils.getTranslation("modifier_stat_Armor", "effects"));
            oPopup.setDescription(Utils.getTranslation("action_armor", "combat"), true);
        }
        if (_oSkill.usesBarrier())
        {
            ActionInfoPopUpUI oPopup = instiantiatePopup(_oTransform);
            oPopup.setTitle(Utils.getTranslation("modifier_stat_TemporaryArmor", "effects"));
            oPopup.setDescription(Utils.getTranslation("action_temporary_armor", "combat"), true);
        }
        if (_oSkill.usesUnshredabbleArmor())
        {
            ActionInfoPopUpUI oPopup = instiantiatePopup(_oTransform);
            oPopup.setTitle(Utils.getTranslation("modifier_stat_UnshredabbleArmor", "effects"));
            oPopup.setDescription(Utils.getTranslation("action_unshreddable_armor", "combat"), true);
        }
        if (_oSkill.usesQuickstep())
        {
            ActionInfoPopUpUI oPopup = instiantiatePopup(_oTransform);
            oPopup.setTitle(Utils.getTranslation("quickstep"));
            oPopup.setDescription(Utils.getTranslation("action_quickstep", "combat"), true);
        }

        if (_oSkill.canPropel())
        {
            ActionInfoPopUpUI oPopup = instiantiatePopup(_oTransform);
            oPopup.setTitle(Utils.getTranslation("propel"));
            oPopup.setDescription(Utils.getTranslation("action_propel", "combat"), true);
        }
        // Strength has no once flag, so each call can add another strength row.
        if (_oSkill.usesStrength())
        {
            showStrength(_oTransform);
        }
        if(_oSkill.usesCursed())
        {
            ActionInfoPopUpUI oPopup = instiantiatePopup(_oTransform);
            oPopup.setTitle(Utils.getTranslation("cursed"));
            oPopup.setDescription(Utils.getTranslation("action_cursed", "combat"), true);
        }
        if (_oSkill.usesBlight())
        {
            ActionInfoPopUpUI oPopup = instiantiatePopup(_oTransform);
            oPopup.setTitle(Utils.getTranslation("ui_hero_popup_blight"));
            oPopup.setDescription(Utils.getTranslation("action_blight", "combat"), true);
        }
        if (_oSkill.usesChain())
        {
            ActionInfoPopUpUI oPopup = instiantiatePopup(_oTransform);
            oPopup.setTitle(Utils.getTranslation("chain"));
            oPopup.setDescription(Utils.getTranslation("action_chain", "combat"), true);
        }

        // Perfom this at the end
        GameUtils.refreshLayoutGroupsImmediateAndRecursive(SceneSingleton<CombatUI>.Instance.getLastActivePopupCombat().m_oFatherPopup.GetComponent<RectTransform>());
    }

    void showStrength(Transform _oTransform)
    {
        ActionInfoPopUpUI oPopup = instiantiatePopup(_oTransform);
        oPopup.setTitle(Utils.getTranslation("strength"));
        oPopup.setDescription(Utils.getTranslation("action_strength", "combat"), true);
    }
    
    /// <summary>
    /// Shared once flag with passives, so several death ward sources in one popup still produce a
    /// single row.
    /// </summary>
    void showDeathWard(Transform _oTransform)
    {
        if(!m_bDeathWardShown)
        {
            m_bDeathWardShown = true;
            ActionInfoPopUpUI oPopup = instiantiatePopup(_oTransform);
            oPopup.setTitle(Utils.getTranslation("deathWard"));
            oPopup.setDescription(Utils.getTranslation("action_deathWard", "combat"), true);
        }
    }

    /// <summary>
    /// Each status gets a row, then its linked perk statuses from CommonStats one level deep,
    /// because the nested call passes false. The already-shown list is local to each call and only
    /// skips perk entries; every top-level entry is shown.
    /// </summary>
    void showStatus(List<ImpassStatus> _aoStatus, Transform _oTransform, bool _bShowOtherStatus = true)
    {
        List<eStatus> aoStatusAlreadyShown = new List<eStatus>();
        List<ImpassModifier> aoModifiers = new List<ImpassModifier>();
        foreach (var oStatus in _aoStatus)
        {
            string getTitle()
            {
                var sTitle = GameUtils.translatedText(oStatus.m_eStatus);
                // Levels above 1 are appended, so a level-3 status reads as its translated name
                // followed by x3.
                if (oStatus.getLevel() > 1) sTitle += " x" + oStatus.getLevel();
                return sTitle;
            }

            // Tainted variant is not shown
            if (oStatus.m_eStatus != eStatus.TaintedVariant)
            {
                ActionInfoPopUpUI oActionInfoPopup = instiantiatePopup(_oTransform);
                aoStatusAlreadyShown.Add(oStatus.m_eStatus);
                oActionInfoPopup.setTitle(getTitle());
                oActionInfoPopup.setTitleColor(SceneSingleton<CombatUI>.Instance.getKeywordColor(oStatus.m_eStatus.ToString()));
                oActionInfoPopup.setDescription(oStatus.getPopupStatusInfo(), true);
                oActionInfoPopup.setIcon(oStatus.m_eStatus.ToString());

                if (_bShowOtherStatus)
                {
                    aoModifiers.Clear();
                    aoModifiers.AddRange(SceneSingleton<CommonStats>.Instance.getStatusPerks(oStatus.m_eStatus));

                    for (int i = 0; i < aoModifiers.Count; i++)
                    {
                        var oIS = aoModifiers[i] as ImpassStatus;
                        if (oIS != null)
                        {
                            if (aoStatusAlreadyShown.Contains(oIS.m_eStatus)) continue;
                            // Calling with a one-item list and false shows the perk row without
                            // expanding its own perks.
                            showStatus(new List<ImpassStatus> { oIS }, _oTransform, false);
                            aoStatusAlreadyShown.Add(oIS.m_eStatus);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Makes one popup that lists every effect's text. Lines are joined with newlines and there is
    /// none after the last one, so three effects give a, b and c on separate lines.
    /// </summary>
    void showEffects(List<ImpassEffect> _aoEffects, Transform _oT)
    {
        string getFullDescription()
        {
            var sb = new StringBuilder(_aoEffects.Count);

            for (var i = 0; i < _aoEffects.Count; i++)
            {
                var txt = _aoEffects[i].getText();
                if (i + 1 < _aoEffects.Count)
                    sb.AppendLine(txt);
                else
                    sb.Append(txt);
            }

            return sb.ToString();
        }

        ActionInfoPopUpUI oActionInfoPopup = instiantiatePopup(_oT);
        oActionInfoPopup.setTitle(Utils.getTranslation("popup_modifiers"));
        oActionInfoPopup.setDescription(getFullDescription(), true);
    }

    void showItem(Item _oItem, Transform _oT = null, Transform _oTExtra = null)
    {
        // Level up items are a special case
        if (_oItem as LevelUpItem)
        {
            showReward((_oItem as LevelUpItem).m_oReward);
            return;
        }

        // Setup transforms here, before using them
        Transform oTIn = _oT, oTEx = _oTExtra;

        PopUpCheckScreenSpace oColl = null; // In case we have to do initial position 
        if (_oT == null)
        {
            PopUpFather oFatherPopup = instiantiatePopupFather();
            oColl = oFatherPopup.GetComponent<PopUpCheckScreenSpace>();

            oTIn = oFatherPopup.m_oMainInfoTransform;
            oTEx = oFatherPopup.m_oExtraInfoTransform;
        }

        ActionInfoPopUpUI oActionInfoPopup = instiantiatePopup(oTIn);
        // A null item shows a none title. Resources show name and description, characters show
        // their class, and everything else is treated as gear.
        if (_oItem == null)
        {
            oActionInfoPopup.setTitle(Utils.getTranslation("none"));
        }
        else if (_oItem.isResource())
        {
            oActionInfoPopup.setTitle(_oItem.getName());
            oActionInfoPopup.setDescription(_oItem.ItemDescription, true);
        }
        else if (_oItem.isCharacter())
        {
            oActionInfoPopup.setTitle(_oItem.getClass());
        }
        else
        {
            oActionInfoPopup.setTitle(_oItem.getName());
            var oEquip = _oItem as Equipment;
            if (oEquip != null && oEquip.m_iRestriction != eAdventurerClass.None)
            {
                oActionInfoPopup.setClass(GameUtils.translatedText(oEquip.m_iRestriction));
                // HasFlag is true when every bit of the hero's class is set in the restriction.
                // For example, a restriction that combines two classes is available if any run
                // character is either class.
                var bIsAvailable = false; // Find if any of the unlocked adventurer classes map to item restriction
                foreach (var oCD in DataManager.SaveDataRun.m_aoCharacters)
                {
                    if (oCD.EntityPrefab.m_oHero != null && oEquip.m_iRestriction.HasFlag(oCD.EntityPrefab.m_oHero.m_eAdventurerClass))
                    {
                        bIsAvailable = true; break;
                    }
                }
                oActionInfoPopup.playClassAvailableEvents(bIsAvailable);
            }
            oActionInfoPopup.setDescription(_oItem.ItemDescription, true);

            // Skills granted by the item are added to the main slot, not the extra slot used by
            // the comparisons.
            showItemExtraInfoSkill(_oItem, oTIn);

            // One comparison row per character that can equip the item, in the extra slot. It
            // shows the item equipped in that type's slot, or a none title when the slot is empty.
            var aoCharacters = SceneSingleton<GameCommon>.Instance.getCharactersGeneric();
            for (var i = 0; i < aoCharacters.Count; i++)
            {
                var oCP = aoCharacters[i];
                if (oCP.canEquip(_oItem))
                {
                    PopUpCurrentlyEquipped oPopup = instiantiateItemComparePopup(oTEx);
                    var equippedItem = oCP.getEquipedItem(_oItem.m_iType);
                    if (equippedItem != null)
                    {
                        oPopup.setTitle(equippedItem.getName());
                        oPopup.setDescription(equippedItem.ItemDescription, false);
                        oPopup.setPortrait(oCP.EntityPrefab.m_oHero.getPortraitImage(oCP));
                    }
                    else
                    {
                        oPopup.setTitle(Utils.getTranslation("none"));
                        oPopup.setDescription("", false);
                        oPopup.setPortrait(oCP.EntityPrefab.m_oHero.getPortraitImage(oCP));
                    }
                }
            }
        }

        if (!RewiredManager.USING_GAMEPAD && oColl != null)
        {
            oColl.setInitialPos();
        }
    }

    /// <summary>
    /// Public so other UI can add item skill rows to its own Transform. Without one, it uses the
    /// slot recorded in the first phase.
    /// </summary>
    public void showItemExtraInfoSkill(Item _oItem, Transform _oTCustomTransform = null)
    {
        var oEquip = _oItem as Equipment;
        if (oEquip != null)
        {
            var oT = _oTCustomTransform != null ? _oTCustomTransform : m_oLastExtraInfoTransform;
            for (var i = 0; i < oEquip.m_aoModifiers.Count; i++)
            {
                // Skills
                var oIE = oEquip.m_aoModifiers[i] as ImpassEffect;
                if (oIE != null)
                {
                    if (oIE.addsSkill())
                    {
                        // A granted skill gets both its main row via showReward and its perks.
                        // During level-up, showReward builds a new father instead of using oT.
                        showReward(oIE.m_oSkill, oT);
                        showSkillPerks(oIE.m_oSkill, oT, true);
                    }
                    else if (oIE.isStatType(eModifierStat.Strength))
                    {
                        showStrength(oT);
                    }
                }
                else
                {
                    // Onevents
                    var os = oEquip.m_aoModifiers[i] as ImpassOnEventSkill;
                    if (os != null)
                    {
                        // On-event modifiers add only perk rows for their skill, not a main skill
                        // row.
                        showSkillPerks(os.getSkill(), oT, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shows only the generic area title and description from the items table in a new father's
    /// main slot.
    /// </summary>
    public void showSpecialLootInMapFirst()
    {
        string getTitle()
        {
            return Utils.getTranslation("areaInfo_title", "items");
        }
        string getDescription()
        {
            return Utils.getTranslation("areaInfo_description", "items");
        }

        var eLootType = m_oCurrentInfo.GetComponentInParent<SpecialLootInMap>().getLootType();

        PopUpFather _oPopUpFather = instiantiatePopupFather();
        ActionInfoPopUpUI oTextPopup = instiantiateMapPopup(_oPopUpFather.m_oMainInfoTransform);
        oTextPopup.setTitle(getTitle());
        oTextPopup.setDescription(getDescription(), true);
    }
    public void showSpecialLootInMapSecond(Transform _oTransform)
    {
        eNodePrize eLootType;
        // The local functions read eLootType, which every path below assigns before they are
        // called.
        string getTitle()
        {
            return Utils.getTranslation(LootManager.getNodePrizeNameKey(eLootType));
        }
        string getDescription()
        {
            return Utils.getTranslation(LootManager.getNodePrizeDescriptionKey(eLootType));
        }

        if (_oTransform == null)
        {
            // With no Transform, a new father is used and the loot type is the final entry of the
            // node's special loot list, looked up by the bark's node ID in run save data.
            _oTransform = instiantiatePopupFather().transform;
            MapInfoBark oBark = m_oCurrentInfo.GetComponentInParent<MapInfoBark>();

            // HACK so the text get instantiated in the correct popup father

            var aoTypes = DataManager.SaveDataRun.m_dNodeToExtraSpecialLoot[oBark.getMapInfoData().m_iNodeID].m_aeSpecialLootTypes;
            eLootType = aoTypes[aoTypes.Count - 1];
        }
        else
        {
            // In the extra-info phase, the loot type comes from the SpecialLootInMap above the
            // current info.
            eLootType = m_oCurrentInfo.GetComponentInParent<SpecialLootInMap>().getLootType();
        }

        ActionInfoPopUpUI oProgressPopUp = instiantiateMapPopup(_oTransform);
        oProgressPopUp.setTitle(getTitle());
        oProgressPopUp.setDescription(getDescription(), true);
    }

    /// <summary>
    /// Only hidden nodes get a popup, using the HiddenNode map info text.
    /// </summary>
    public void showMapNode(MapNode _oNode, bool _bIgnore = false)
    {
        if (_oNode.MapNodeType == eMapNodeType.Hidden)
        {
            PopUpFather _oPopUpFather = instiantiatePopupFather();
            ActionInfoPopUpUI oTextPopup = instiantiateMapPopup(_oPopUpFather.m_oMainInfoTransform);
            MapInfo oInfo = StateMachineSingleton<MapManager>.Instance.MapInfoController.getMapInfo(eMapInfo.HiddenNode);
            oTextPopup.setTitle(oInfo.getName());
            oTextPopup.setDescription(oInfo.getDescription(), true);
        }
    }

    public void showMapInfo(eMapInfo _oMapInfo, bool _bIgnore = false)
    {
        MapInfo _oInfo = StateMachineSingleton<MapManager>.Instance.MapInfoController.getMapInfo(_oMapInfo);
        PopUpFather _oPopUpFather = instiantiatePopupFather();
        ActionInfoPopUpUI oTextPopup = instiantiateMapPopup(_oPopUpFather.m_oMainInfoTransform);

        // With _bIgnore, both the father and its row survive hidePopUp until clearIgnoredPopUps
        // destroys them.
        if (_bIgnore)
        {
            addToIgnoredPopUps(_oPopUpFather.gameObject);
            addToIgnoredPopUps(oTextPopup.gameObject);
        }
        
        oTextPopup.setTitle(_oInfo.getName());
        oTextPopup.setDescription(_oInfo.ItemDescription, true);
    }

    /// <summary>
    /// Reads the eMapInfo from the icon's data and shows that map info's name and description.
    /// </summary>
    public void showMapInfoButton(MapInfoIcon _oData)
    {
        PopUpFather _oPopUpFather = instiantiatePopupFather();
        ActionInfoPopUpUI oTextPopup = instiantiateMapPopup(_oPopUpFather.m_oMainInfoTransform);

        eMapInfo _oMapInfo = _oData.Data.m_eMapInfo;
        MapInfo _oInfo = StateMachineSingleton<MapManager>.Instance.MapInfoController.getMapInfo(_oMapInfo);

        oTextPopup.setTitle(_oInfo.getName());
        oTextPopup.setDescription(_oInfo.ItemDescription, true);
    }

    private void showWoodErrorMessage()
    {
        PopUpFather _oPopUpFather = instiantiatePopupFather();
        ActionInfoPopUpUI oTextPopup = instiantiateMapPopup(_oPopUpFather.m_oMainInfoTransform);

        // The title depends on whether the run holds at least 1 wood, and the row uses the
        // non-positive colour.
        if(GameCommon.CurrentRun.hasEnoughMaterials(emItem.Wood, 1))
            oTextPopup.setTitle(Utils.getTranslation("ui_campfire_enoughWood"));
        else
            oTextPopup.setTitle(Utils.getTranslation("ui_campfire_needWood"));
        oTextPopup.setColor(false);
    }

    /// <summary>
    /// Skipped for zones flagged to hide UI, destroyed zones, and during the adventurers' turn
    /// before acting finishes. Skipping also leaves no father for showZoneInfo.
    /// </summary>
    void showZone(Zone _oZone)
    {
        if (_oZone.m_bDontShowUI || _oZone.m_eZoneState == eZoneState.Destroyed)
        {
            return;
        }

        if(StateMachineSingleton<CombatManager>.Instance.IsAdventurersTurn() && !StateMachineSingleton<CombatManager>.Instance.isActingFinished(true))
        {
            return;
        }

        PopUpFather _oPopUpFather = instiantiatePopupFather();
        ActionInfoPopUpUI oTextPopup = instiantiatePopup(_oPopUpFather.m_oMainInfoTransform);

        oTextPopup.setTitle(_oZone.getName());
        // Activated zones show no subtitle; any other state shows its enum name.
        if (_oZone.m_eZoneState != eZoneState.Activated)
        {
            oTextPopup.setSubTitle(_oZone.m_eZoneState.ToString());
        }

        // Remembered so hidePopUp knows the target, and so showZoneInfo can fill this father's
        // extra slot.
        m_oLastExtraInfoAddedTargeted = _oZone.gameObject;
        m_oLastExtraInfoAddedFather = _oPopUpFather;
    }

    /// <summary>
    /// On-contact modifiers are listed first. On-enter modifiers are used only when both on-contact
    /// lists end up empty after filtering. Each group gets a header row, then status rows, then one
    /// effects popup.
    /// </summary>
    void showZoneInfo(Zone _oZone)
    {
        if (m_oLastExtraInfoAddedFather == null) return;
        PopUpCheckScreenSpace oColl = m_oLastExtraInfoAddedFather.GetComponent<PopUpCheckScreenSpace>();

        List<ImpassStatus> aoStatus = new List<ImpassStatus>();
        List<ImpassEffect> aoEffect = new List<ImpassEffect>();

        aoStatus.AddRange(_oZone.m_aoModifiersOnContact.OfType<ImpassStatus>().ToList());
        aoEffect.AddRange(_oZone.m_aoModifiersOnContact.OfType<ImpassEffect>().ToList());

        GameUtils.checkListWithLambda(aoStatus, t => t.isShownInUI());
        GameUtils.checkListWithLambda(aoEffect, t => t.isShownInUI());
        

        if (!Utils.isNullOrEmpty(aoStatus) || !Utils.isNullOrEmpty(aoEffect))
        {
            //Empty pop-up
            ActionInfoPopUpUI oActionInfoPopupCustom = instiantiatePopup(m_oLastExtraInfoAddedFather.m_oExtraInfoTransform);
            oActionInfoPopupCustom.setTitle(Utils.getTranslation("ui_zone_onContact"));

            if (!Utils.isNullOrEmpty(aoStatus)) showStatus(aoStatus, m_oLastExtraInfoAddedFather.m_oExtraInfoTransform);
            if (!Utils.isNullOrEmpty(aoEffect)) showEffects(aoEffect, m_oLastExtraInfoAddedFather.m_oExtraInfoTransform);
        }

       
        if (aoStatus.Count == 0 && aoEffect.Count == 0)
        {
            aoStatus.Clear();
            aoEffect.Clear();
            aoStatus.AddRange(_oZone.m_aoModifiersOnEnter.OfType<ImpassStatus>().ToList());
            aoEffect.AddRange(_oZone.m_aoModifiersOnEnter.OfType<ImpassEffect>().ToList());

            // The on-enter statuses are checked against !m_bDontShowInUI, while the other lists
            // use isShownInUI.
            GameUtils.checkListWithLambda(aoStatus, t => !t.m_bDontShowInUI);
            GameUtils.checkListWithLambda(aoEffect, t => t.isShownInUI());

            if (!Utils.isNullOrEmpty(aoStatus) || !Utils.isNullOrEmpty(aoEffect))
            {
                //Empty pop-up
                ActionInfoPopUpUI oActionInfoPopupCustom = instiantiatePopup(m_oLastExtraInfoAddedFather.m_oExtraInfoTransform);
                oActionInfoPopupCustom.setTitle(Utils.getTranslation("ui_zone_onEnter"));

                if (!Utils.isNullOrEmpty(aoStatus)) showStatus(aoStatus, m_oLastExtraInfoAddedFather.m_oExtraInfoTransform);
                if (!Utils.isNullOrEmpty(aoEffect)) showEffects(aoEffect, m_oLastExtraInfoAddedFather.m_oExtraInfoTransform);
            }
        }

        // Placement for mouse input runs after the extra rows are added to the father from
        // showZone.
        if (!RewiredManager.USING_GAMEPAD && oColl)
        {
            oColl.setInitialPos();
        }
    }

    void showCharacterRemoveInfo(RemoveCharacter _oCP)
    {
        PopUpFather _oPopUpFather = instiantiatePopupFather();
        ActionInfoPopUpUI oTextPopup = instiantiatePopup(_oPopUpFather.m_oMainInfoTransform);

        GameEntity oGameEntity = _oCP.Entity;

        // Builds the description in lines: life rounded up, blight rounded down out of 100 when
        // the entity can be blighted, and class name unless it is a crystal. For example, life
        // 12.2 of 30 with blight 45.7 reads 13 / 30 and 45 / 100.
        string getFullDescription()
        {
            var sb = new StringBuilder(1 + Convert.ToInt32(oGameEntity.canBeBlighted()) + Convert.ToInt32(oGameEntity.isCrystal()));
            var oStats = oGameEntity.m_oCombat;
            sb.Append(string.Format("{0}: {1} / {2}",
                Utils.getTranslation("ui_hero_popup_life"),
                Mathf.CeilToInt(oStats.m_fCurrentLife),
                Mathf.CeilToInt(oStats.m_fMaxLife)));

            if (oGameEntity.canBeBlighted())
            {
                sb.Append(string.Format("\n{0}: {1} / 100",
                    Utils.getTranslation("ui_hero_popup_blight"),
                    Mathf.FloorToInt(oGameEntity.m_oHero.m_fBlight)));
            }

            if(!oGameEntity.isCrystal())
            {
                sb.Append("\n" + Utils.getTranslation("ui_hero_popup_class") + ": " + oGameEntity.getName());
            }

            return sb.ToString();
        }

        oTextPopup.setTitle(oGameEntity.getName());
        oTextPopup.setDescription(getFullDescription(), true);
    }

    /// <summary>
    /// Lists crystal effects of one sign: positive when _bIsNegative is false, negative when true.
    /// Matching effects are summed in a parallel list, so the original modifiers are not changed.
    /// The entity popup is made whenever any modifiers exist, even if none has the wanted sign.
    /// </summary>
    void showBoundModifiers(bool _bIsNegative)
    {
        PopUpFather _oPopUpFather = instiantiatePopupFather();
        List<ImpassModifier> aoModifiers = SceneSingleton<GameCommon>.Instance.getAllCrystalModifiersAvailable();

        if (aoModifiers.Count > 0)
        {
            ActionInfoPopUpUI oTextPopup = instiantiateEntityPopup(_oPopUpFather.m_oMainInfoTransform);

            //Avoid multiple statuses
            List<ImpassEffect> newStatus = new List<ImpassEffect>();
            List<float> newStatusSum = new List<float>();
            for (int i = 0; i < aoModifiers.Count; i++)
            {
                var oIE = aoModifiers[i] as ImpassEffect;

                if (oIE != null && oIE.isPositive() == !_bIsNegative)
                {
                    bool added = false;
                    for (int j = 0; j < newStatus.Count; j++)
                    {
                        ImpassEffect oIE2 = newStatus[j];
                        if (oIE.isTheSame(oIE2))
                        {
                            // For example, two matching positive effects of 1 and 2 give one row
                            // built from the first effect with an amount of 3.
                            newStatusSum[j] += oIE.getValue();
                            added = true;
                            break;
                        }
                    }
                    if (!added)
                    {
                        newStatus.Add(oIE);
                        newStatusSum.Add(oIE.getValue());
                        
                    }
                }
            }

            for (int i = 0; i < newStatus.Count; i++)
            {
                ActionInfoPopUpUI oPopUpPersonalized = instiantiateRichPopup(oTextPopup.RichContainer);

                ImpassEffect oIE = newStatus[i];
                float fValue = newStatusSum[i];

                oPopUpPersonalized.setTitle(oIE.getModifierTextWithAmount(1, fValue));

                bool bPositive = oIE.isPositive();
                oPopUpPersonalized.setColor(bPositive);

                if (oIE.isTeamTurned() || oIE.isDayStartTurned())
                    oPopUpPersonalized.m_oTurn.text = oIE.getDuration();

                oPopUpPersonalized.setIcon(oIE.getKeyword());
            }
        }
    }

    void showWeatherInfo(WeatherInfo _oCP)
    {
        PopUpFather _oPopUpFather = instiantiatePopupFather();
        ActionInfoPopUpUI oTextPopup = instiantiatePopup(_oPopUpFather.m_oMainInfoTransform);

        // The description key is weather_ plus the lowercased enum name, looked up in the combat
        // table. The title uses the translated enum.
        var sWeatherData = _oCP.m_eWeather.ToString().ToLower();
        oTextPopup.setTitle(GameUtils.translatedText(_oCP.m_eWeather));
        oTextPopup.setDescription(Utils.getTranslation("weather_" + sWeatherData, "combat"), true);
    }

    // These methods are low level and platform specific!
    public void setCursorPop(string _sText, bool _bSpecial, bool _bManagement = false, float _fOffsetY = 0.75f)
    {
        // Spawns at the cursor's camera position by delegating to the overload below.
        var vPos = SceneSingleton<CursorManager>.Instance.getCameraCursorPosition();
        setCursorPop(_sText, vPos, _bSpecial);
    }

    public void setCursorPop(string _sText, Vector3 _vPos, bool _bSpecial)
    {
        // The floating text is parented to the CursorManager's transform, gets the text as its
        // second argument and is started at once.
        var prefab = _bSpecial ? m_oPopSpecialClickFX : m_oPopClickFX;
        var oNumbersUI = Instantiate(prefab, _vPos, Quaternion.identity, SceneSingleton<CursorManager>.Instance.transform);
        oNumbersUI.setNumbers("", _sText);
        oNumbersUI.start();
    }

    public void block(bool _bValue)
    {
        // Manual block. While true, update returns each frame, and with no timer set it lasts
        // until block(false).
        m_bBlocked = _bValue;
    }

    public void block(float _fBlockTimer)
    {
        // Replaces any earlier timer. update lifts the block on the frame this timer finishes.
        m_oBlockTimer = new Timer(_fBlockTimer, eType.StopWhenPaused);
        m_oBlockTimer.start();
        m_bBlocked = true;
    }

    public void updatePopUpInfo()
    {
        // Runs the show dispatch for the current info at once, without waiting for the hover
        // delay, and restarts the extra-info countdown.
        showPopUp();
    }

    public void fixPopUpFatherToPosition(Vector2 _vPosition)
    {
        // Moves the last created father's placement to _vPosition; nothing happens if it has no
        // PopUpCheckScreenSpace.
        PopUpCheckScreenSpace oCheck = m_oLastPopUpFatherCreated.GetComponent<PopUpCheckScreenSpace>();
        if (oCheck)
            oCheck.setInitialPos(_vPosition, false);
    }

    public static void instantiatePopUpMessage(string _sMessage)
    {
        // Uses the clicked target if there is one, otherwise the mouse-up target, and shows the
        // message there with the special floating text.
        var oTarget = CursorManager.TargetClicked != null ? CursorManager.TargetClicked : CursorManager.getTargetMouseUp();
        SceneSingleton<PopUpManager>.Instance.setCursorPop(_sMessage, oTarget.transform.position, true);
    }
}
