/*
 * Defines a skill as a state whose child Step components run as an ordered pipeline. setSkillOwner
 * binds the owner and performer and gathers the active steps into m_aoAllSteps. Every later pass
 * walks that list in order: availability checks, hover pre-previews, per-frame previews,
 * calculation and cancellation. Steps publish intermediate results into name-keyed dictionaries
 * (targets, areas, moves, spawns, colliders, FX), which other steps read by name and
 * clearDictionaries empties after each probe or run. Costs are action points, swift points,
 * materials, uses, cooldown and warmup; consumeOwnerAPs spends them, and addTurn counts the
 * turn-based ones down.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

public class Skill : SequencedState, ILevelUpReward, IIdentifiable
{
    /// <summary>
    /// Raw description text. getSkillDescription keeps everything outside braces as it is and
    /// replaces each {key} segment with DescriptionParser's output for that key.
    /// </summary>
    [TextArea]
    public string m_sActionDescription = "SKILL_DESCRIPTION";
    /// <summary>
    /// Base localization key. getName looks up key + "_title" and falls back to the bare key when
    /// the lookup is empty. getI2Key appends a rarity numeral before descriptions are looked up.
    /// </summary>
    public string m_sActionI2Key;
    public Sprite m_oIcon;
    /// <summary>
    /// Cache of the last parsed description. getSkillDescription returns it unchanged when given a
    /// null or empty string, so a missing translation shows the previous text.
    /// </summary>
    [NonSerialized]
    private string m_sActionDescriptionParsed;
    /// <summary>
    /// Action point cost. Zero makes getSkillProperties show the free-action label, yet
    /// getUnavailableReason still reports missing APs for a zero-cost non-swift skill when fewer
    /// than one AP is left.
    /// </summary>
    public int m_iActionPoints = 2;
    /// <summary>
    /// Read through isSwift, which also returns true when an owner effect of type
    /// ChangeSkillToSwift survives the check against this skill's ID.
    /// </summary>
    [SerializeField]
    private bool m_bSwift;
    public bool m_bEndAction;
    /// <summary>
    /// Turns the skill stays blocked after a real use. consumeOwnerAPs loads this into m_iTurnsLeft
    /// through addCooldown, and addTurn counts it back down to zero.
    /// </summary>
    public int m_iCooldown;
    /// <summary>
    /// Turns before first use after setSkillOwner. It is stored as m_iWarmup + 1 in m_iTurnsLeft
    /// with m_bWarmup set, unless the owner has a SkillsNoWarmup effect.
    /// </summary>
    [FormerlySerializedAs("m_iInitialCooldown")]
    public int m_iWarmup;
    /// <summary>
    /// -1 means unlimited: every uses check is skipped for -1, and consumeOwnerAPs only decrements
    /// m_iCurrentUses when this is positive.
    /// </summary>
    public int m_iUses = -1;
    /// <summary>
    /// When set, availability also compares m_iUses with the run-wide count from
    /// GameCommon.CurrentRun.checkRunUses. Running out records the use with addSkillUses.
    /// </summary>
    public bool m_bRunUses;
    public bool m_bDirectContact;
    public bool m_bRepeatable, m_bUndodgeable;

    public List<string> m_asSkillTags = new List<string>();
    public List<ResourceCount> m_aoMaterialsCost = new List<ResourceCount>();
    /// <summary>
    /// When set, this skill's material cost is taken from this other skill, recursively, instead of
    /// m_aoMaterialsCost.
    /// </summary>
    [SerializeField]
    private Skill m_oSkillForResource;
    /// <summary>
    /// Repeats each NeedsResourceForSkill modifier's resources this many times. For example, a
    /// modifier costing 1 Wood with multiplier 3 adds 3 Wood to the cost.
    /// </summary>
    [SerializeField]
    private int m_iResourcePerSkillModifierMultiplier = 1;
    /// <summary>
    /// When set, checkRecoverable refunds the full material cost to the current run.
    /// </summary>
    [SerializeField]
    private bool m_bRecoverResourcesIfNotExecuted;
    public bool m_bHideInManagement, m_bHideInCombat;
    public bool m_bNotActiveOnDeath;
    [SerializeField]
    private bool m_bCannotRepeatTargets;
    public bool m_bKeepConcealed;
    public bool m_bContinuousAnimation;
    public bool m_bDontStopOtherSkills;
    /// <summary>
    /// -1 makes isAvailable require an available target for every step. A value N stops the scan as
    /// soon as a StepTarget beyond the Nth is reached.
    /// </summary>
    public int m_iNecessaryAvailableStepTargets = -1;
    public float m_fSkillStrength;
    public bool m_bInterruptionSkill;
    public float m_fInterruptionSkillProbability = 0.4f;
    public bool m_bUIFollowTarget;
    public float m_fBaseScore;
    public bool m_bSmartScore;
    public eAIEntityTypeFilter m_eAIEntityTypeFilter;
    public eAITeamFilter m_eAITeamFilter;
    public int m_iActionsToExecute = 1;
    public int m_iAvoidTargetXPEqualOrMore = 99999;
    public int m_iAvoidAllyXPEqualOrLess = -1;
    public bool m_bCampfireSkill;
    public bool m_bGenericCampfireSkill;
    public bool m_bRanked;
    public int m_iRank;
    public int m_iCost;
    public LevelUpManager.LevelUpRewardList m_aoRequisites;
    public LevelUpManager.LevelUpRewardList m_aoRemoveWhenObtained;
    public eSkillRarity m_eSkillRarity;
    public SkillRarityVersions m_oSkillVersions;
    [SerializeReference]
    public Condition m_oCondition;
    public bool m_bHideIfConditionFails;
    [NonSerialized]
    private bool m_bHasCanceled;
    [NonSerialized]
    private PathLine m_oLineUIMouseOver;
    [NonSerialized]
    private UICircle m_oPathfindingCircleUIMouseOver;
    /// <summary>
    /// Result cached by calculateIfAvailable; it is not refreshed automatically when APs or
    /// materials change.
    /// </summary>
    [NonSerialized]
    public bool m_bAvailable;
    /// <summary>
    /// Extra APs from pathfinding in the current run. It is set by setPathfindingCost and zeroed in
    /// activate, and consumeOwnerAPs adds it only in preview mode.
    /// </summary>
    [NonSerialized]
    public int m_iPathfindingCost;
    [NonSerialized]
    public GameEntity m_oLastOrigin;
    [NonSerialized]
    public bool m_bNotFromEvent;
    /// <summary>
    /// Per-run results that steps publish under generated names (t1, a1, mc1, s1, c1, fx1 from the
    /// create methods). checkStrings tests a name by its prefix, and clearDictionaries empties the
    /// dictionaries after each run or probe.
    /// </summary>
    private Dictionary<string, Target> m_aoTargets = new Dictionary<string, Target>();
    private Dictionary<string, Area> m_aoAreas = new Dictionary<string, Area>();
    public Dictionary<string, Move> m_aoMoves = new Dictionary<string, Move>();
    private Dictionary<string, GameEntity> m_aoSpawns = new Dictionary<string, GameEntity>();
    private Dictionary<string, GameEntity> m_aoColliders = new Dictionary<string, GameEntity>();
    private Dictionary<string, GameObject> m_aoFXs = new Dictionary<string, GameObject>();
    /// <summary>
    /// Kept parallel to m_aoSpawns: entry i is the destroy-at-end flag passed with the i-th spawn
    /// added by createSpawn. clearSpawns and hideSpawns read it by the spawn's enumeration index.
    /// </summary>
    private List<bool> m_abDestroySpawned = new List<bool>();
    /// <summary>
    /// Set by setSkillOwner together with m_oPerformer. Steps receive the owner as m_oOwner and the
    /// performer as m_oHolder, and availability reads APs from one or the other depending on the
    /// check.
    /// </summary>
    [NonSerialized]
    private GameEntity m_oOwner;
    [NonSerialized]
    public List<GameEntity> m_aoAnimatedEntities = new List<GameEntity>();
    /// <summary>
    /// Step whose targets or area are outlined while the skill button is hovered, chosen by
    /// setPrePreviewUI.
    /// </summary>
    private Step m_oPreviewOnMouseEnterStep;
    /// <summary>
    /// Active child steps in hierarchy order, rebuilt by reGetAllSteps. The preview, calculation,
    /// cancellation and availability passes all rely on this order.
    /// </summary>
    [NonSerialized]
    public List<Step> m_aoAllSteps = new List<Step>();
    [NonSerialized]
    public List<UISkillPreview> m_aoUIInstancesPreviews = new List<UISkillPreview>();
    [NonSerialized]
    public List<GameObject> m_aoUITempInstancesPreviews = new List<GameObject>();
    [NonSerialized]
    public List<GameObject> m_aoUIInstancesTrace = new List<GameObject>();
    [NonSerialized]
    private List<RangeUI> m_aoRangeUIMouseOver = new List<RangeUI>();
    [NonSerialized]
    private List<UIArea> m_aoAreaUIMouseOver = new List<UIArea>();
    /// <summary>
    /// Skill of a commanded entity to which hover previews are delegated. showPrePreviewUI and
    /// disablePrePreview recurse into it.
    /// </summary>
    private Skill m_oPreviewOnMouseEnterSkill;
    [NonSerialized]
    public int m_iShortcutNumber = -1;
    /// <summary>
    /// The step group currently in play: the step passed to calculateCurrentSteps plus the
    /// following steps up to the next non-chained StepTarget.
    /// </summary>
    [NonSerialized]
    public List<Step> m_aoCurrentSteps = new List<Step>();
    /// <summary>
    /// Materials covered by a source entity through checkSource. consumeMaterials skips them, and
    /// activate clears the list.
    /// </summary>
    private List<emItem> m_aoDontConsumeMaterial = new List<emItem>();
    /// <summary>
    /// -1 until Awake copies m_iUses here; setUses can overwrite it, for instance when a saved
    /// state is restored.
    /// </summary>
    private int m_iCurrentUses = -1;
    /// <summary>
    /// Guards that fire the OnStartSkill events only once per activation. The preview flag is
    /// cleared at the end of every update so previews fire again each pass.
    /// </summary>
    private bool m_bStartSkillEventsDone, m_bStartSkillEventsPreviewDone;
    /// <summary>
    /// Entities touched by this skill's last preview. resetPreviewsFromLastPreviewed restores those
    /// the new preview no longer affects.
    /// </summary>
    [NonSerialized]
    public List<GameEntity> m_aoLastPreviewedEntities = new List<GameEntity>();
    /// <summary>
    /// Entities queued to be destroyed or killed at the end of the run. deactivate applies both
    /// lists only when the skill was not cancelled.
    /// </summary>
    public List<GameEntity> m_aoToDestroyEntities = new List<GameEntity>();
    public List<GameEntity> m_aoToDieEntities = new List<GameEntity>();
    [NonSerialized]
    public List<GameEntity> m_aoMovedEntityVisuals = new List<GameEntity>();
    /// <summary>
    /// Entities already hit by a repeatable skill. The list is used only when both m_bRepeatable
    /// and m_bCannotRepeatTargets are set.
    /// </summary>
    private List<GameEntity> m_aoRepeatedEntities = new List<GameEntity>();
    [NonSerialized]
    private GameEntity m_oPerformer;
    [NonSerialized]
    public bool m_bWarmup;
    /// <summary>
    /// Shared countdown for cooldown and warmup. isAvailable blocks on a non-zero value when a
    /// cooldown exists, and on m_bWarmup during warmup.
    /// </summary>
    int m_iTurnsLeft;
    [NonSerialized]
    public bool m_bAmnesicUnavailable;

    /// <summary>
    /// Clears the cached description, recomputes it and logs the name with the translated
    /// description.
    /// </summary>
    private void showParsedEditor()
    {
        resetDescription();
        Deb.log(getName() + " " + GameUtils.getTranslatedDescription(this), eLogFlags.NONE);
    }

    /// <summary>
    /// Registered in Awake for localization changes. It empties the cache first, so a failing
    /// translation lookup cannot leave stale text behind.
    /// </summary>
    public void resetDescription()
    {
        m_sActionDescriptionParsed = "";
        m_sActionDescriptionParsed = GameUtils.getTranslatedDescription(this);
    }

    public GameEntity Owner
    {
        get
        {
            return m_oOwner;
        }
    }

    public GameEntity Performer
    {
        get
        {
            return m_oPerformer;
        }
    }

    public int TurnsLeft
    {
        get
        {
            return m_iTurnsLeft;
        }
    }

    public string ActionDescription
    {
        get
        {
            return GameUtils.getTranslatedDescription(this);
        }
    }

    public string ActionName
    {
        get
        {
            return getName();
        }
    }

    [SerializeField]
    private string m_sID;
    public string ID
    {
        get
        {
            return m_sID;
        }
        set
        {
            m_sID = value;
        }
    }

    private string m_sInstanceID;
    /// <summary>
    /// Created lazily: the first read of a null or empty value generates and stores a new GUID
    /// string, so later reads return the same ID.
    /// </summary>
    public string InstanceID
    {
        get
        {
            if (Utils.isNullOrEmpty(m_sInstanceID))
            {
                m_sInstanceID = System.Guid.NewGuid().ToString();
            }
            return m_sInstanceID;
        }
        set
        {
            m_sInstanceID = value;
        }
    }

    /// <summary>
    /// Static counter shared by every skill. update increments it after a full preview pass, and
    /// command skills or commanded owners skip their own preview while it is above zero.
    /// </summary>
    public static int iSkillsExecutedThisFrame = 0;
    /// <summary>
    /// Copies the configured use count into the runtime counter and subscribes to localization
    /// changes.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        m_iCurrentUses = m_iUses;
        LocalizationManager.OnLocalizeEvent += resetDescription;
    }

    /// <summary>
    /// Unsubscribes the handler added in Awake, so localization events no longer reach a destroyed
    /// skill.
    /// </summary>
    void OnDestroy()
    {
        LocalizationManager.OnLocalizeEvent -= resetDescription;
    }

    /// <summary>
    /// Clears per-run state before base.activate: previewed and animated entities, material
    /// exemptions, queued deaths and the start-event flags. The new run therefore inherits nothing
    /// from the previous one.
    /// </summary>
    public override void activate(bool _bActivateChildren = true)
    {
        Deb.log("Actor: " + Owner.name + ",  Skill: " + name + ".activate", eLogFlags.MAKI);
        m_iPathfindingCost = 0;
        m_bHasCanceled = false;
        resetChildren();
        m_aoLastPreviewedEntities.Clear();
        m_aoAnimatedEntities.Clear();
        m_aoDontConsumeMaterial.Clear();
        m_aoToDestroyEntities.Clear();
        m_aoToDieEntities.Clear();
        m_bStartSkillEventsPreviewDone = false;
        m_bStartSkillEventsDone = false;
        base.activate(_bActivateChildren);
        // Shows cursor markers on SOURCE entities while a skill aimed at them is active;
        // deactivate hides them again.
        if (isForSourcedEntities())
        {
            StateMachineSingleton<CombatManager>.Instance.showAllEntityTypeCursorTarget(true, eEntityType.SOURCE);
        }
    }

    /// <summary>
    /// Ends a run. Visuals are returned, skill-use effects tick down, damage is cleared,
    /// dictionaries and UIs are cleaned, and the queued destroys and deaths are applied only when
    /// the run was not cancelled.
    /// </summary>
    public override void deactivate()
    {
        // A skill that is not enabled returns at once, so the cleanup below runs only for a skill
        // that is actually running.
        if (!enabled)
        {
            return;
        }

        base.deactivate();
        Deb.log("Actor: " + (!Utils.isNullOrDestroyed(Owner) ? Owner.name : "none") + ",  Skill: " + name + ".deactivate -> cancelled: " + m_bHasCanceled.ToString(), eLogFlags.MAKI);

        foreach (GameEntity ge in m_aoMovedEntityVisuals)
        {
            ge.m_oVisual.returnAnimation(0.5f);
        }

        m_aoMovedEntityVisuals.Clear();

        // Iterates over a snapshot array, so effects removed by deleteEffect inside the loop
        // cannot disturb the iteration. An effect with duration 1 drops to 0 and is deleted.
        ImpassEffect[] aoSkillUses = Performer.m_oModifiers.getSkillUsesEffects(false).ToArray();
        foreach (ImpassEffect oSkillUse in aoSkillUses)
        {
            oSkillUse.m_iDuration--;
            if (oSkillUse.m_iDuration <= 0)
            {
                Performer.m_oModifiers.deleteEffect(oSkillUse);
            }
        }

        // Damage is cleared only for a skill not launched by an event that finished without
        // cancelling.
        if (!Performer.m_oSkills.isSkillFromAnEvent(this) && !hasCancelled())
        {
            DamageManager.Instance.clearDamage();
        }

        // Spawns flagged destroy-at-end are destroyed in every case. All spawns and colliders are
        // destroyed only when the run was cancelled.
        clearDictionaries(m_bHasCanceled);
        cleanUIs(true);
        cleanPerformerSteps();
        // Queued removals happen only for a completed run, so cancelling a preview never kills
        // anything.
        if (!m_bHasCanceled)
        {
            for (int i = 0; i < m_aoToDestroyEntities.Count; i++)
            {
                m_aoToDestroyEntities[i].dieAndDestroy();
            }
            for (int i = 0; i < m_aoToDieEntities.Count; i++)
            {
                m_aoToDieEntities[i].die(false);
            }
        }

        if (isForSourcedEntities())
        {
            StateMachineSingleton<CombatManager>.Instance.showAllEntityTypeCursorTarget(false, eEntityType.SOURCE);
        }
        // Resets every step's setup state, so the next activation runs setup again.
        for (int i = 0; i < m_aoAllSteps.Count; i++)
        {
            m_aoAllSteps[i].resetSetupStep();
        }
    }

    /// <summary>
    /// Per-frame preview pass: reset previews, update steps, rebuild every previewed skill, clear
    /// preview damage, then restore entities the new preview no longer touches.
    /// </summary>
    public override void update()
    {
        // Command skills, and skills of an owner being commanded, skip the full preview once any
        // skill has already previewed this frame. They only advance their steps.
        if (isCommandSkill() || Owner.isBeingCommanded())
        {
            if (iSkillsExecutedThisFrame > 0)
            {
                base.update();
                return;
            }
        }
        // Previews must be reset before base.update so steps preview from clean entity state.
        // resetPreviewsFromLastPreviewed has to run after PreviewManager.preview, which sets the
        // new affected flags.
        resetStepsAndPreviews();
        base.update();
        StateMachineSingleton<CombatManager>.Instance.previewSkills();
        PreviewManager.Instance.preview();
        DamageManager.Instance.clearDamage(true);
        resetPreviewsFromLastPreviewed();
        GameUtils.updateStatusModifiersUIEntities(false);

        iSkillsExecutedThisFrame++;
        m_bStartSkillEventsPreviewDone = false;
    }

    public void updateAsTrigger()
    {
        base.update();
    }

    /// <summary>
    /// Sets up the leading steps for a hover preview. It stops at the first step that is neither a
    /// target nor an action, at a chained target, or when a second user-chosen target appears.
    /// </summary>
    public void setupForPrePreview()
    {
        int iTargetCounter = 0;
        for (int i = 0; i < m_aoAllSteps.Count; i++)
        {
            if (!(m_aoAllSteps[i] is StepTarget || m_aoAllSteps[i] is StepAction))
            {
                return;
            }
            StepTarget oTarget = m_aoAllSteps[i] as StepTarget;
            if (oTarget != null)
            {
                // A target counts unless it is a self target that picks itself automatically.
                if (!oTarget.m_oTarget.hasSelfAsTarget() || !oTarget.m_bAutoTarget)
                {
                    iTargetCounter++;
                }
                // Only the first user target can be previewed before the player clicks anything,
                // so a chained target or a second counted one ends the pass.
                if (oTarget.m_bChained || iTargetCounter > 1)
                {
                    return;
                }
            }
            m_aoAllSteps[i].setup();
            StepAction oAction = m_aoAllSteps[i] as StepAction;
            if (oAction != null)
            {
                if (oAction.m_oArea != null)
                {
                    // An action with an area filters and computes its targets from the first
                    // target of the area's origin.
                    oAction.m_oArea.m_oTargetFilter.filterTargets(oAction.m_oOwner, oAction.m_oArea.m_oOrigin.getFirstTargetFromList());
                    oAction.m_oArea.calculateTargets();
                }
            }
        }
    }

    /// <summary>
    /// Does nothing while the skill is among the owner's active skills. Otherwise it also clears
    /// the delegated command skill, cancels steps and destroys any spawns the probe created.
    /// </summary>
    public void disablePrePreview()
    {
        if (!StateMachineSingleton<CombatManager>.Instance.getActiveSkills(Owner).Contains(this))
        {
            if (m_oPreviewOnMouseEnterSkill != null)
            {
                m_oPreviewOnMouseEnterSkill.disablePrePreview();
            }
            cancelStepsAndEvents();
            clearDictionaries(true);
        }
    }

    /// <summary>
    /// Turns hover feedback on or off. Enabling recomputes the preview step and outlines available
    /// targets or area targets; disabling resets markers and AP scaling on every entity and hides
    /// the path line and circle.
    /// </summary>
    public void showPrePreviewUI(bool _bActive)
    {
        if (_bActive)
        {
            setPrePreviewUI();
            if (m_oPreviewOnMouseEnterSkill != null)
            {
                m_oPreviewOnMouseEnterSkill.showPrePreviewUI(true);
            }
            else if (m_oPreviewOnMouseEnterStep != null)
            {
                StepTarget oTarget = m_oPreviewOnMouseEnterStep as StepTarget;
                //targets outline
                if (oTarget != null && !oTarget.m_oTarget.m_bFree)
                {
                    // Hover outlines use only the first individual target of the step.
                    Target oT = oTarget.m_aoIndividualTargets[0];
                    for (int j = 0; j < oT.m_aoTargetsAvailable.Count; j++)
                    {
                        oT.m_aoTargetsAvailable[j].m_oSelectable.setAvailableTarget(true);
                    }
                }
                else
                {
                    //area outline
                    StepArea oArea = m_oPreviewOnMouseEnterStep as StepArea;
                    if (oArea != null)
                    {
                        // Area targets are outlined only when the area's target filter has at
                        // least one filter.
                        if (oArea.m_oArea.m_oTargetFilter.m_aoFilters.Count > 0)
                        {
                            for (int i = 0; i < oArea.m_oArea.m_oTargetFilter.m_aoTargetsAvailable.Count; i++)
                            {
                                oArea.m_oArea.m_oTargetFilter.m_aoTargetsAvailable[i].m_oSelectable.setAvailableTarget(true);
                            }
                        }
                    }
                }
            }
        }
        else
        {
            if (m_oPreviewOnMouseEnterSkill != null)
            {
                m_oPreviewOnMouseEnterSkill.showPrePreviewUI(false);
            }
            List<GameEntity> aoEntities = StateMachineSingleton<CombatManager>.Instance.getAllEntities();
            for (int i = 0; i < aoEntities.Count; i++)
            {
                aoEntities[i].m_oSelectable?.resetMarkersUI();
                aoEntities[i].m_oCombat?.resetScaleAps();
            }
            if (m_oLineUIMouseOver != null)
            {
                m_oLineUIMouseOver.gameObject.SetActive(false);
            }
            if (m_oPathfindingCircleUIMouseOver != null)
            {
                m_oPathfindingCircleUIMouseOver.gameObject.SetActive(false);
            }
        }
        // Range and area rings are pooled and never destroyed; this only toggles their visibility.
        for (int i = 0; i < m_aoRangeUIMouseOver.Count; i++)
        {
            m_aoRangeUIMouseOver[i].gameObject.SetActive(_bActive);
        }

        for (int i = 0; i < m_aoAreaUIMouseOver.Count; i++)
        {
            m_aoAreaUIMouseOver[i].gameObject.SetActive(_bActive);
        }
    }

    /// <summary>
    /// Picks what to show on hover. It finds the first non-chained user target and builds its range
    /// rings, or falls back to an area. A following command step can redirect the preview to the
    /// commanded entity's skill, and a following walking move can replace a free-position target.
    /// </summary>
    private void setPrePreviewUI()
    {
        m_oPreviewOnMouseEnterStep = null;
        m_oPreviewOnMouseEnterSkill = null;
        // Campfire skills get no hover preview, so both preview references stay null.
        if (m_bCampfireSkill)
        {
            return;
        }

        // Only one set of rings (range or area) is built per hover, whichever qualifying step
        // comes first.
        bool bRangePreviewOnMouseOver = false;

        int iCounter = 0;
        for (int i = 0; i < m_aoAllSteps.Count; i++)
        {
            if (!m_aoAllSteps[i].checkIfStepValid())
            {
                continue;
            }

            StepTarget oStepTarget = m_aoAllSteps[i] as StepTarget;
            //target explanation
            if (oStepTarget != null)
            {
                // Self auto-targets are skipped, chained targets are ignored, and a second counted
                // target ends the selection, since only the first choice is known before clicking.
                if (!oStepTarget.m_oTarget.hasSelfAsTarget() || !oStepTarget.m_bAutoTarget)
                {
                    if (oStepTarget.m_bChained)
                        continue;
                    iCounter++;
                    if (iCounter > 1)
                    {
                        return;
                    }
                    bool bRangeFound = false;
                    // Rings are built only for a finite, non-zero radius.
                    if (!oStepTarget.m_oTarget.isRadiusInfinite() && oStepTarget.m_oTarget.m_oRadius.getLastRadius() != 0 && !bRangePreviewOnMouseOver)
                    {
                        for (int j = 0; j < oStepTarget.m_oTarget.m_oRadius.m_afRadius.Length; j++)
                        {
                            RangeUI oRangeUI;
                            // Ring j reuses pooled instance j when it exists; otherwise a new one
                            // is instantiated under this skill and kept inactive until
                            // showPrePreviewUI enables it.
                            if (m_aoRangeUIMouseOver.Count > j)
                            {
                                oRangeUI = m_aoRangeUIMouseOver[j];
                            }
                            else
                            {
                                GameObject oRange = (GameObject)Instantiate(SceneSingleton<CombatUI>.Instance.m_oRangeOnMouseOver, transform);
                                oRangeUI = oRange.GetComponent<RangeUI>();
                                m_aoRangeUIMouseOver.Add(oRangeUI);
                                oRange.SetActive(false);
                            }

                            if (oStepTarget.m_aoIndividualTargets.Length > 0)
                            {
                                Utils.setPositionXZ(oRangeUI.transform, oStepTarget.m_aoIndividualTargets[0].getPerformerPositionWorld());
                                // Each radius step gets one ring centred on the performer. With
                                // radii [2, 4, 6], rings 0 and 1 use 2 and 4 with the second
                                // argument true, and ring 2 uses getLastRadius() with false.
                                oRangeUI.setRange(j == oStepTarget.m_oTarget.m_oRadius.m_afRadius.Length - 1 ? oStepTarget.m_oTarget.m_oRadius.getLastRadius() : oStepTarget.m_oTarget.m_oRadius.m_afRadius[j], j < oStepTarget.m_oTarget.m_oRadius.m_afRadius.Length - 1);
                                bRangeFound = true;
                            }
                        }
                        m_oPreviewOnMouseEnterStep = oStepTarget;
                        if (bRangeFound)
                        {
                            bRangePreviewOnMouseOver = true;
                        }
                    }

                    // A target without rings is still remembered, so its available targets get
                    // outlined.
                    if (m_oPreviewOnMouseEnterStep == null)
                    {
                        m_oPreviewOnMouseEnterStep = oStepTarget;
                    }
                }
            }
            else
            {
                //no target
                //area explanation
                StepArea oStepArea = m_aoAllSteps[i] as StepArea;
                if (oStepArea != null)
                {
                    bool bAreaFound = false;
                    // Areas with a free origin are not previewed on hover.
                    if (!oStepArea.m_oArea.m_oOrigin.m_bFree)
                    {
                        if (!oStepArea.m_oArea.m_oTargetFilter.isRadiusInfinite() && oStepArea.m_oArea.m_oTargetFilter.m_oRadius.getLastRadius() != 0 && !bRangePreviewOnMouseOver)
                        {
                            for (int j = 0; j < oStepArea.m_oArea.m_oTargetFilter.m_oRadius.m_afRadius.Length; j++)
                            {
                                UIArea oAreaUI;
                                if (m_aoAreaUIMouseOver.Count > j)
                                {
                                    oAreaUI = m_aoAreaUIMouseOver[j];
                                }
                                else
                                {
                                    GameObject oArea = (GameObject)Instantiate(SceneSingleton<CombatUI>.Instance.m_oAreaOnMouseOver, transform);
                                    oAreaUI = oArea.GetComponent<UIArea>();
                                    m_aoAreaUIMouseOver.Add(oAreaUI);
                                    oArea.SetActive(false);
                                }

                                // Every area ring is centred on the area's origin position and
                                // sized from the filter's radius.
                                Utils.setPositionXZ(oAreaUI.transform, oStepArea.m_oArea.m_oOrigin.getPosition());
                                GameUtils.setArea(oAreaUI, oStepArea.m_oArea.m_oTargetFilter.m_oRadius);
                                bAreaFound = true;
                            }
                            if (bAreaFound)
                            {
                                bRangePreviewOnMouseOver = true;
                            }
                        }
                        // The area becomes the preview step whether or not rings were built.
                        m_oPreviewOnMouseEnterStep = oStepArea;
                    }
                }
                else
                {
                    //no target
                    //commands
                    StepCommand oCommand = m_aoAllSteps[i] as StepCommand;
                    if (oCommand != null)
                    {
                        // A command step after a target on an entity hands the preview to that
                        // entity's skill with the commanded skill's ID. It is then set up for
                        // pre-preview and the scan stops.
                        if (m_oPreviewOnMouseEnterStep != null)
                        {
                            StepTarget oTarget = m_oPreviewOnMouseEnterStep as StepTarget;
                            if (oTarget != null && !oTarget.m_oTarget.m_bFree)
                            {
                                Target oT = oTarget.m_aoIndividualTargets[0];
                                if (oT.m_aoTargets.Count > 0)
                                {
                                    Skill oSkill = GameUtils.getSkillByID(oT.m_aoTargets[0], oCommand.m_oCommandSkill.ID);
                                    if (oSkill != null)
                                    {
                                        m_oPreviewOnMouseEnterSkill = oSkill;
                                        m_oPreviewOnMouseEnterSkill.setupForPrePreview();
                                        return;
                                    }
                                }
                            }
                        }
                    }
                    //no target
                    //movements
                    else
                    {
                        StepMove oMove = m_aoAllSteps[i] as StepMove;
                        if (oMove != null)
                        {
                            if (m_oPreviewOnMouseEnterStep != null)
                            {
                                StepTarget oTarget = m_oPreviewOnMouseEnterStep as StepTarget;
                                // A move replaces a free-position target as the preview step only
                                // for a plain walk: no teleport, no collision opt-out and no
                                // move-around.
                                if (oTarget != null && oTarget.m_oTarget.m_bFree && !oMove.m_oTeleport.m_bTeleport && !oMove.m_bDontCollision && !oMove.m_bMoveAround)
                                {
                                    m_oPreviewOnMouseEnterStep = oMove;
                                }
                            }
                        }
                    }
                }
            }

        }
    }

    /// <summary>
    /// Copies the owner's range bonus into each target radius multiplier and its area bonus into
    /// each area radius multiplier. Without an owner the multipliers stay as they are.
    /// </summary>
    public void calculateExtraSize()
    {
        for (int i = 0; i < m_aoAllSteps.Count; i++)
        {
            StepTarget oTarget = m_aoAllSteps[i] as StepTarget;
            if (oTarget != null)
            {
                if (Owner != null)
                {
                    oTarget.m_oTarget.m_oRadius.m_fLastRadiusMultiplier = Owner.getTargetRangeBonus();
                }
            }

            StepArea oStepArea = m_aoAllSteps[i] as StepArea;
            if (oStepArea != null)
            {
                if (Owner != null)
                {
                    oStepArea.m_oArea.m_oTargetFilter.m_oRadius.m_fLastRadiusMultiplier = Owner.getAreaSizeBonus();
                }
            }
        }
    }

    /// <summary>
    /// Scales the first child StepArea by the owner's area bonus. A circle's last radius is
    /// rewritten; a cone's angle is rewritten and its radius kept. Nothing happens without a
    /// StepArea.
    /// </summary>
    public void calculateAreaSize()
    {
        StepArea oStepArea = GetComponentInChildren<StepArea>();
        if (oStepArea == null)
        {
            return;
        }
        float fCurrentPercentage = Owner.getAreaSizeBonus();
        float fRadius, fArea, fAngle;
        if (oStepArea.m_oArea.isCircle())
        {
            fRadius = oStepArea.m_oArea.m_oTargetFilter.m_oRadius.getLastRadius();
            fArea = 2f * Mathf.PI * fRadius * fRadius;
        }
        else
        {
            fRadius = oStepArea.m_oArea.m_oTargetFilter.m_oRadius.getLastRadius();
            fAngle = oStepArea.m_oArea.m_fConeAngle * Mathf.Deg2Rad;
            fArea = fRadius * fRadius * (0.5f) * fAngle;
        }

        // Circle example: radius 2 gives fArea = 2π·4 ≈ 25.13, and bonus 1.44 gives ≈ 36.19. The
        // same formula solved back gives radius √(36.19·0.5/π) ≈ 2.4, so the radius grows by
        // √bonus.
        fArea = fCurrentPercentage * fArea;

        if (oStepArea.m_oArea.isCircle())
        {
            fRadius = Mathf.Sqrt((fArea * 0.5f) / Mathf.PI);
            float[] infinity = oStepArea.m_oArea.m_oTargetFilter.m_oRadius.m_afRadius;
            infinity[infinity.Length - 1] = fRadius;
        }
        else
        {
            float fR = oStepArea.m_oArea.m_fConeAngle * Mathf.Deg2Rad;
            //fgenerated*(r*r) / 2 = fArea
            fR = (2 * fArea) / (fRadius * fRadius);
            // Cone example: radius 3 and 60° give area ½·9·1.047 ≈ 4.71, and bonus 1.5 gives ≈
            // 7.07. Solving gives 2·7.07/9 ≈ 1.571 rad = 90°, so the angle scales linearly with
            // the bonus and is clamped to 0–360.
            fR = Mathf.Clamp(fR * Mathf.Rad2Deg, 0, 360);
            oStepArea.m_oArea.m_fConeAngle = fR;
        }
    }

    /// <summary>
    /// Resets every preview-affected entity to its basic state, returns spawns to their pre-preview
    /// positions, and resets zone and combat-skill previews after an AI evaluation.
    /// </summary>
    public void resetPreviewForAI()
    {
        List<GameEntity> aoEntities = StateMachineSingleton<CombatManager>.Instance.getAllEntities();
        for (int i = 0; i < aoEntities.Count; i++)
        {
            if (aoEntities[i].m_bAffectedByPreview)
            {
                aoEntities[i].resetBasicEntity();
            }
        }
        foreach (string sSkillEntity in m_aoSpawns.Keys)
        {
            m_aoSpawns[sSkillEntity].resetPreviewPosition();
        }
        ZoneManager.Instance.resetPreviewedZones();
        StateMachineSingleton<CombatManager>.Instance.resetCombatSkillsPreviews(false);
    }

    /// <summary>
    /// Returns spawns created by this skill to their pre-preview positions after event previews.
    /// </summary>
    public void resetOnEventsPreview()
    {
        foreach (string sSkillEntity in m_aoSpawns.Keys)
        {
            m_aoSpawns[sSkillEntity].resetPreviewPosition();
        }
    }

    /// <summary>
    /// Fully restores entities previewed earlier that the current preview no longer affects, or all
    /// of them when forced, and drops them from m_aoLastPreviewedEntities. Entities still affected
    /// keep their new preview.
    /// </summary>
    public void resetPreviewsFromLastPreviewed(bool _bForce = false)
    {
        List<GameEntity> aoAllEntities = StateMachineSingleton<CombatManager>.Instance.getAllEntities();
        for (int i = 0; i < aoAllEntities.Count; i++)
        {
            if (m_aoLastPreviewedEntities.Contains(aoAllEntities[i]))
            {
                if (!(aoAllEntities[i].m_bAffectedByPreview) || _bForce)
                {
                    aoAllEntities[i].resetPreviews(Owner != aoAllEntities[i]);
                    aoAllEntities[i].m_oCombat?.resetTargetsAndTentatives();
                    m_aoLastPreviewedEntities.Remove(aoAllEntities[i]);
                    aoAllEntities[i].m_oModifiers?.updateModifiersUI();
                }
            }
        }
    }

    /// <summary>
    /// Prepares entities for a new preview. With _bClean it also hides all preview UI and clears
    /// PreviewManager. It then resets damage data, markers, zones, combat-skill previews, target
    /// forbids and spawn previews.
    /// </summary>
    public void resetStepsAndPreviews(bool _bClean = false)
    {
        if (_bClean)
        {
            cleanUIs(false);
            PreviewManager.Instance.clear();
        }

        bool bReset;
        List<GameEntity> aoEntities = StateMachineSingleton<CombatManager>.Instance.getAllEntities();
        for (int i = 0; i < aoEntities.Count; i++)
        {
            bReset = true;
            // Without _bClean, an entity this skill already previewed that is still affected is
            // only reset to its basic state. Keeping it in the list lets
            // resetPreviewsFromLastPreviewed decide later whether it needs a full restore.
            if (!_bClean)
            {
                if (m_aoLastPreviewedEntities.Contains(aoEntities[i]))
                {
                    if (aoEntities[i].m_bAffectedByPreview)
                    {
                        aoEntities[i].resetBasicEntity();
                        bReset = false;
                    }
                }
            }
            if (bReset)
            {
                if (aoEntities[i].m_bAffectedByPreview || AIManager.CALCULATING_SKILL)
                {
                    // bPerforming is true when the entity is running no skill or running this one,
                    // and resetPreviews receives its negation.
                    bool bPerforming = aoEntities[i].m_oSkills?.m_oActiveSkill == null || aoEntities[i].m_oSkills?.m_oActiveSkill == this;
                    aoEntities[i].resetPreviews(!bPerforming);
                    aoEntities[i].m_oCombat?.resetTargetsAndTentatives();
                    aoEntities[i].m_oModifiers?.updateModifiersUI();
                    // Each fully reset entity is recorded, so a later pass can restore it if the
                    // next preview leaves it alone.
                    m_aoLastPreviewedEntities.Add(aoEntities[i]);
                }
            }
            aoEntities[i].m_oCombat?.resetDamageData();
            aoEntities[i].m_oSelectable?.resetMarkersUI();
            aoEntities[i].m_oCombat?.resetScaleAps();
        }
        ManagementUI.Instance.resetBlinks();
        ZoneManager.Instance.resetPreviewedZones();
        StateMachineSingleton<CombatManager>.Instance.resetCombatSkillsPreviews(_bClean);
        Target.resetForbid();
        ESelectable.m_bMultiturnTargets = false;

        foreach (string sSkillEntity in m_aoSpawns.Keys)
        {
            m_aoSpawns[sSkillEntity].resetPreviews(true);
        }
        // Temporary preview widgets are disabled and forgotten every pass. Persistent ones are
        // handled by cleanUIs.
        for (int i = 0; i < m_aoUITempInstancesPreviews.Count; i++)
        {
            m_aoUITempInstancesPreviews[i].GetComponent<UISkillPreview>().disableUIElement();
        }
        m_aoUITempInstancesPreviews.Clear();
    }

    /// <summary>
    /// _bTrace clears trace widgets, and _bJustTempUIs keeps the persistent preview widgets.
    /// Temporary widgets are always disabled and the list emptied.
    /// </summary>
    public void cleanUIs(bool _bTrace = true, bool _bJustTempUIs = false)
    {
        if (_bTrace)
        {
            for (int i = 0; i < m_aoUIInstancesTrace.Count; i++)
            {
                m_aoUIInstancesTrace[i].GetComponent<UISkillPreview>().disableUIElement();
            }
            m_aoUIInstancesTrace.Clear();
        }
        if (!_bJustTempUIs)
        {
            for (int i = 0; i < m_aoUIInstancesPreviews.Count; i++)
            {
                m_aoUIInstancesPreviews[i].GetComponent<UISkillPreview>().disableUIElement();
            }
            m_aoUIInstancesPreviews.Clear();
        }
        for (int i = 0; i < m_aoUITempInstancesPreviews.Count; i++)
        {
            m_aoUITempInstancesPreviews[i].GetComponent<UISkillPreview>().disableUIElement();
        }
        m_aoUITempInstancesPreviews.Clear();
    }

    /// <summary>
    /// Only resets widget positions; the widgets stay registered for reuse.
    /// </summary>
    public void deactivateUIs()
    {
        for (int i = 0; i < m_aoUIInstancesPreviews.Count; i++)
        {
            m_aoUIInstancesPreviews[i].GetComponent<UISkillPreview>().resetPos();
        }
    }

    /// <summary>
    /// Builds the cost line. Example: 2 APs and a cost of {Wood: 2, Stone: 1} gives "2 " plus the
    /// AP label, then ", 2 " with a Wood icon, "/1 " with a Stone icon, followed by end-turn,
    /// warmup, cooldown and uses parts when they apply.
    /// </summary>
    public string getSkillProperties()
    {
        string sProperties = "";
        if (m_iActionPoints > 0)
        {
            sProperties += m_iActionPoints.ToString() + " " + (isSwift() ? Utils.getTranslation("skill_swift", "UI", false) : Utils.getTranslation("skill_actionpoint", "UI", false));
        }
        else
        {
            sProperties += Utils.getTranslation("skill_freeaction", "UI", false);
        }
        Dictionary<emItem, int> aoResources = getAllCountResourcesNeeded();
        for (int i = 0; i < aoResources.Keys.Count; i++)
        {
            // The separating comma is written once before the first resource, and "/" goes between
            // resources.
            if (i == 0)
            {
                sProperties += ", ";
            }
            sProperties += aoResources.Values.ElementAt(i).ToString() + " " + GameUtils.iconText(aoResources.Keys.ElementAt(i));
            if (i + 1 < aoResources.Count)
            {
                sProperties += "/";
            }
        }

        if (isEndAction())
        {
            sProperties += ", " + Utils.getTranslation("skill_endturn", "UI", false) + " ";
        }

        string sAuxRangeText = "";
        string sWarmupText = "";
        string sUsesText = "";
        // Warmup appears only while warmup is pending, but the value shown is the configured
        // m_iWarmup, not the remaining turns.
        if (m_bWarmup && m_iWarmup > 0)
        {
            sWarmupText += ", " + Utils.getTranslation("skill_warmup", "UI", false) + ": " + m_iWarmup.ToString();
        }
        if (m_iCooldown > 0)
        {
            sAuxRangeText += ", " + Utils.getTranslation("skill_cooldown", "UI", false) + ": " + m_iCooldown.ToString();
        }
        if (m_iUses > 0)
        {
            sUsesText += ", " + Utils.getTranslation(m_bRunUses ? "skill_run_uses" : "skill_uses", "UI", false) + ": " + getCurrentUses().ToString();
        }

        sProperties += sWarmupText;
        sProperties += sAuxRangeText;
        sProperties += sUsesText;

        return sProperties;
    }

    /// <summary>
    /// Refunds the full cost, including the delegated skill's materials and modifier surcharges,
    /// when m_bRecoverResourcesIfNotExecuted is set.
    /// </summary>
    public void checkRecoverable()
    {
        if (m_bRecoverResourcesIfNotExecuted)
        {
            List<ResourceCount> aoResources = getAllResourcesNeeded();
            for (int i = 0; i < aoResources.Count; i++)
            {
                ResourceCount oResource = aoResources[i];
                GameCommon.CurrentRun.addMaterials(oResource.getResource(), oResource.getNumberOfResources());
            }
        }
    }

    /// <summary>
    /// Lists every resource entry the skill costs, duplicates allowed. The base cost comes from
    /// m_oSkillForResource or m_aoMaterialsCost, and each owner NeedsResourceForSkill effect
    /// sharing a tag adds its resources m_iResourcePerSkillModifierMultiplier times.
    /// </summary>
    public List<ResourceCount> getAllResourcesNeeded(bool _bDontAddSkillResources = false)
    {
        List<ResourceCount> aoRets = new List<ResourceCount>();
        // _bDontAddSkillResources drops only the delegated skill's cost. A skill without a
        // delegate still lists its own m_aoMaterialsCost.
        if (m_oSkillForResource != null)
        {
            if (!_bDontAddSkillResources)
                aoRets.AddRange(m_oSkillForResource.getAllResourcesNeeded());
        }
        else
        {
            aoRets.AddRange(m_aoMaterialsCost);
        }

        if (Owner != null)
        {
            List<ImpassEffect> aoNeedsResourceModifiers = Owner.m_oModifiers.getEffectsOfType(eModifierStat.NeedsResourceForSkill);
            if (!Utils.isNullOrEmpty(aoNeedsResourceModifiers))
            {
                for (int j = 0; j < aoNeedsResourceModifiers.Count; j++)
                {
                    if (Utils.containsAnyFrom(aoNeedsResourceModifiers[j].m_asSkillTags, m_asSkillTags))
                    {
                        for (int i = 0; i < m_iResourcePerSkillModifierMultiplier; i++)
                        {
                            aoRets.AddRange(aoNeedsResourceModifiers[j].m_aoResources);
                        }
                    }
                }
            }
        }
        return aoRets;
    }

    /// <summary>
    /// Totals per item: the same inputs as getAllResourcesNeeded, but summed through GameUtils.add
    /// and with modifier counts multiplied, so {Wood 1} with multiplier 3 becomes Wood: 3.
    /// </summary>
    private Dictionary<emItem, int> getAllCountResourcesNeeded()
    {
        Dictionary<emItem, int> aoRets = new Dictionary<emItem, int>();
        if (m_oSkillForResource != null)
        {
            aoRets = m_oSkillForResource.getAllCountResourcesNeeded();
        }
        else
        {
            for (int i = 0; i < m_aoMaterialsCost.Count; i++)
            {
                ResourceCount oResource = m_aoMaterialsCost[i];
                GameUtils.add(aoRets, oResource.getResource(), oResource.getNumberOfResources());
            }
        }
        if (Owner != null)
        {
            List<ImpassEffect> aoNeedsResourceModifiers = Owner.m_oModifiers.getEffectsOfType(eModifierStat.NeedsResourceForSkill);
            if (!Utils.isNullOrEmpty(aoNeedsResourceModifiers))
            {
                for (int j = 0; j < aoNeedsResourceModifiers.Count; j++)
                {
                    if (Utils.containsAnyFrom(aoNeedsResourceModifiers[j].m_asSkillTags, m_asSkillTags))
                    {
                        for (int i = 0; i < aoNeedsResourceModifiers[j].m_aoResources.Count; i++)
                        {
                            ResourceCount oResource = aoNeedsResourceModifiers[j].m_aoResources[i];
                            GameUtils.add(aoRets, oResource.getResource(), oResource.getNumberOfResources() * m_iResourcePerSkillModifierMultiplier);
                        }
                    }
                }
            }
        }
        return aoRets;
    }

    /// <summary>
    /// Returns only the items the current run lacks. Items that hasEnoughMaterials confirms are
    /// removed, so an empty result means everything is affordable.
    /// </summary>
    private Dictionary<emItem, int> getNeededMaterials()
    {
        Dictionary<emItem, int> aoNeededMaterials = getAllCountResourcesNeeded();
        List<emItem> aoRemove = new List<emItem>();
        foreach (KeyValuePair<emItem, int> kvp in aoNeededMaterials)
        {
            if (GameCommon.CurrentRun.hasEnoughMaterials(kvp.Key, kvp.Value))
            {
                aoRemove.Add(kvp.Key);
            }
        }

        for (int i = 0; i < aoRemove.Count; i++)
        {
            aoNeededMaterials.Remove(aoRemove[i]);
        }

        return aoNeededMaterials;
    }

    /// <summary>
    /// Enemy teams pay no materials in combat. Otherwise every shortfall fails the check, except
    /// Wood when the first target step can reach a WOOD source.
    /// </summary>
    private bool hasEnoughMaterials()
    {
        if (StateMachineSingleton<CombatManager>.Instance.isInCombat() && !StateMachineSingleton<CombatManager>.Instance.getCurrentTeam().m_bHumanTeam)
            return true;

        Dictionary<emItem, int> aoNeededMaterials = getNeededMaterials();

        foreach (KeyValuePair<emItem, int> kvp in aoNeededMaterials)
        {
            if (kvp.Key == emItem.Wood && hasTargetAvailableOfSource(eSource.WOOD))
            {
                continue;
            }

            return false;
        }
        return true;
    }

    /// <summary>
    /// Inspects only the first StepTarget. It initializes the target and computes its available
    /// targets as a side effect, then stops with the break below whatever the outcome.
    /// </summary>
    private bool hasTargetAvailableOfSource(eSource _eSource)
    {
        for (int i = 0; i < m_aoAllSteps.Count; i++)
        {
            StepTarget oTarget = m_aoAllSteps[i] as StepTarget;
            if (oTarget != null)
            {
                oTarget.m_oTarget.initialize(Performer, this, oTarget);
                oTarget.calculateAvailableTargets(oTarget.m_oTarget, Performer, Owner, false);
                for (int j = 0; j < oTarget.m_oTarget.m_aoTargetsAvailable.Count; j++)
                {
                    if (oTarget.m_oTarget.m_aoTargetsAvailable[j].hasSource(_eSource))
                    {
                        return true;
                    }
                }
                break;
            }
        }
        return false;
    }

    /// <summary>
    /// Spends or previews material costs, skipping enemy teams in combat and any material covered
    /// by a source through checkSource. The delegated skill's cost is excluded by passing true.
    /// </summary>
    private void consumeMaterials(bool _bConsumeResources)
    {
        if (StateMachineSingleton<CombatManager>.Instance.isInCombat() && !StateMachineSingleton<CombatManager>.Instance.getCurrentTeam().m_bHumanTeam)
            return;
        List<ResourceCount> aoResources = getAllResourcesNeeded(true);
        for (int i = 0; i < aoResources.Count; i++)
        {
            if (!m_aoDontConsumeMaterial.Contains(aoResources[i].getResource()))
            {
                int iMaterialCost = aoResources[i].getNumberOfResources();
                emItem eMaterial = aoResources[i].getResource();
                // A real use subtracts from the run and, for recuperable entries, adds to the
                // combat's recoverable pool. A preview only blinks the resource in the UI.
                if (_bConsumeResources)
                {
                    GameCommon.CurrentRun.consumeMaterials(eMaterial, iMaterialCost);
                    if (aoResources[i].isRecuperableOnCombatEnd())
                    {
                        GameUtils.add(StateMachineSingleton<CombatManager>.Instance.m_aoRecoverableResources, eMaterial, iMaterialCost);
                    }
                }
                else
                {
                    ManagementUI.Instance.blinkResource(eMaterial, true);
                }
            }
        }
    }

    /// <summary>
    /// Available APs are the owner's remaining APs plus any APs reserved for this skill by
    /// getSkillConditionedAPs.
    /// </summary>
    public void calculateIfAvailable(bool _bCheckTargets = true)
    {
        calculateIfAvailable(Owner.m_oCombat.getActionPointsLeft(false) + Owner.m_oCombat.getSkillConditionedAPs(this), _bCheckTargets);
    }

    public void calculateIfAvailable(int _APs, bool _bCheckTargets = true)
    {
        m_bAvailable = isAvailable(_APs, false, _bCheckTargets);
    }

    /// <summary>
    /// True only when the skill hides on a failed condition, has a condition and that condition is
    /// currently unmet.
    /// </summary>
    public bool isConditionUnMetAndCannotBeShownInUI()
    {
        if (m_bHideIfConditionFails)
        {
            if (m_oCondition != null)
            {
                if (!m_oCondition.isMet())
                    return true;
            }
        }
        return false;
    }

    public bool isAvailable(bool _bisRepeating = false)
    {
        return isAvailable(Owner.m_oCombat.getActionPointsLeft(false) + Owner.m_oCombat.getSkillConditionedAPs(this), _bisRepeating);
    }

    /// <summary>
    /// Checks in order: amnesia, already running, dead owner, uses, materials, warmup, then
    /// cooldown and condition unless repeating, then campfire or combat APs, and finally, when
    /// requested, whether each step has a target.
    /// </summary>
    public bool isAvailable(int _APs, bool _bisRepeating = false, bool _bCheckTargets = true)
    {
        if (m_bAmnesicUnavailable)
        {
            return false;
        }
        // A skill that is currently enabled, meaning running, is reported unavailable.
        if(enabled)
        {
            return false;
        }
        if (m_bNotActiveOnDeath)
        {
            if (Owner.m_oCombat?.isDead() ?? false)
            {
                return false;
            }
        }

        // The skill is spent when its own counter is zero, or for run-limited skills when the
        // run's recorded uses equal the limit.
        if (m_iUses != -1)
        {
            if (m_iCurrentUses == 0 || (m_bRunUses && m_iUses == GameCommon.CurrentRun.checkRunUses(this, Owner?.m_oCharacter)))
            {
                return false;
            }
        }

        if (!hasEnoughMaterials())
        {
            return false;
        }
        
        if (m_bWarmup)
        {
            return false;
        }
        
        // A repeat of the same skill ignores cooldown and condition, since the first use already
        // paid them.
        if (!_bisRepeating)
        {
            if (m_iCooldown > 0 && m_iTurnsLeft != 0)
            {
                return false;
            }
            if (m_oCondition != null)
            {
                if (!m_oCondition.isMet())
                {
                    return false;
                }
            }
        }

        // At the campfire the costs come from the Campfire pools. Generic skills need one generic
        // point, swift skills need a swift point or enough regular points, and others need enough
        // regular points.
        if (SceneSingleton<GameplayManager>.Instance.isCamping())
        {
            if (isGenericCampfire())
            {
                if (SceneSingleton<Campfire>.Instance.GenericActionPointsLeftCampfire < 1)
                {
                    return false;
                }
            }
            else
            if (isSwift())
            {
                if (SceneSingleton<Campfire>.Instance.SwiftActionPointsLeftCampfire < 1 && m_iActionPoints > SceneSingleton<Campfire>.Instance.ActionPointsLeftCampfire)
                {
                    return false;
                }
            }
            else
            {
                if (m_iActionPoints > SceneSingleton<Campfire>.Instance.ActionPointsLeftCampfire)
                {
                    return false;
                }
            }
        }
        else
        {
            // Interruption skills skip the AP check in combat.
            if (!m_bInterruptionSkill)
            {
                if (!isAvailableWithAps(_APs))
                {
                    return false;
                }

                // During a multiturn the skill counts as available without checking targets.
                if (Performer.m_oSkills.inMultiturn())
                {
                    return true;
                }
            }
        }


        bool bAvailable = true;
        if (_bCheckTargets)
        {
            int iTargetCounter = 0;

            // Steps resolve their context through the owner's active skill, so this skill is
            // installed temporarily for the probe. The previous one is restored afterwards and the
            // probe's dictionaries are destroyed.
            Skill oPrevSkill = Owner.m_oSkills.m_oActiveSkill;
            Owner.m_oSkills.m_oActiveSkill = this;
            for (int i = 0; i < m_aoAllSteps.Count; i++)
            {
                if (m_aoAllSteps[i].GetComponent<StepTarget>() != null)
                {
                    iTargetCounter++;
                }
                // Example with N = 1: the first StepTarget raises the counter to 1 and is checked;
                // the second raises it to 2 and stops the scan. Steps after it are not required to
                // have targets.
                if (iTargetCounter > m_iNecessaryAvailableStepTargets && m_iNecessaryAvailableStepTargets != -1)
                {
                    break;
                }

                if (!m_aoAllSteps[i].anyTargetAvailable())
                {
                    bAvailable = false;
                    break;
                }
            }

            Owner.m_oSkills.m_oActiveSkill = oPrevSkill;
            clearDictionaries(true);
        }
        return bAvailable;
    }

    /// <summary>
    /// A swift skill passes if a swift point remains or regular APs cover its cost. Any other skill
    /// passes when its cost fits in _APs.
    /// </summary>
    public bool isAvailableWithAps(int _APs)
    {
        if (isSwift())
        {
            if (Performer.m_oCombat.getSwiftActionPointsLeft() <= 0 && m_iActionPoints > _APs)
            {
                return false;
            }
        }
        else
        {
            if (m_iActionPoints > _APs)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns the first reason the skill cannot be used, in a priority order that is close to, but
    /// not the same as, isAvailable. The target reason comes last and is empty when every step has
    /// a target.
    /// </summary>
    public string getUnavailableReason()
    {
        // check if skill is from an inital skill of a character for an unmarked tutorial, basically dont let the player mess with tutorial skills 
        if (SceneSingleton<TutorialManager>.Instance.isInTutorialScene())
        {
            bool bFound = false;
            List<ILevelUpReward> aoSkills = Owner.m_oSkills.m_aoInitialPassiveSkills.getRewards();
            aoSkills.AddRange(Owner.m_oSkills.m_aoInitialSkills.getRewards());
            aoSkills.AddRange(Owner.m_oSkills.m_aoInitialCampfireSkills.getRewards());
            
            for (int j = 0; j < aoSkills.Count; j++)
            {
                PassiveSkill oP = aoSkills[j] as PassiveSkill;
                if (oP != null)
                {
                    if (oP.containsSkill(this))
                    {
                        bFound = true;
                        break;
                    }
                }
                else
                {
                    Skill oS = aoSkills[j] as Skill;
                    if (oS != null)
                    {
                        if (oS.ID == ID)
                        {
                            bFound = true;
                            break;
                        }
                    }
                }

            }

            // In a tutorial scene, skills not among the owner's initial passive, active or
            // campfire rewards are blocked with the tutorial message.
            if (!bFound)
            {
                return Utils.getTranslation("skill_inTutorial", "combat", false);
            }
        }

        if (m_bAmnesicUnavailable)
        {
            return Utils.getTranslation("skill_confused", "combat", false);
        }
        if (enabled)
        {
            return Utils.getTranslation("skill_reason_enabled", "combat", false);
        }
        if (m_bWarmup)
        {
            return Utils.getTranslation("skill_reason_warmup", "combat", false);
        }
        if (m_iUses != -1)
        {
            if (m_iCurrentUses == 0 || (m_bRunUses && m_iUses == GameCommon.CurrentRun.checkRunUses(this, Owner?.m_oCharacter)))
            {
                return Utils.getTranslation("skill_reason_uses", "combat", false);
            }
        }
        if (m_iCooldown > 0 && m_iTurnsLeft != 0)
        {
            return Utils.getTranslation("skill_reason_cooldown", "combat", false);
        }
        if (m_oCondition != null)
        {
            if (!m_oCondition.isMet())
            {
                return m_oCondition.getUnavailableText();
            }
        }
        if (SceneSingleton<GameplayManager>.Instance.isCamping())
        {
            if (isGenericCampfire())
            {
                if (SceneSingleton<Campfire>.Instance.GenericActionPointsLeftCampfire < 1)
                {
                    return Utils.getTranslation("skill_reason_generic_campfireAPs", "combat", false);

                }
            }
            else
            if (isSwift())
            {
                if (SceneSingleton<Campfire>.Instance.SwiftActionPointsLeftCampfire < 1 && m_iActionPoints > SceneSingleton<Campfire>.Instance.ActionPointsLeftCampfire)
                {
                    return Utils.getTranslation("skill_reason_campfireAPs", "combat", false);

                }
            }
            else
            {
                if (m_iActionPoints > SceneSingleton<Campfire>.Instance.ActionPointsLeftCampfire)
                {
                    return Utils.getTranslation("skill_reason_campfireAPs", "combat", false);
                }

            }
        }
        else
        {
            if (isSwift())
            {
                // Unlike isAvailableWithAps, the regular-AP branch compares the cost with the
                // swift points left, so the message appears whenever no swift point remains and
                // the cost is positive.
                if (Performer.m_oCombat.getSwiftActionPointsLeft() <= 0 && m_iActionPoints > Performer.m_oCombat.getSwiftActionPointsLeft())
                {
                    return Utils.getTranslation("skill_reason_SAPs", "combat", false);
                }

            }
            else
            {
                // Also reports missing APs for a zero-cost skill when fewer than one AP is left.
                if (m_iActionPoints > Performer.m_oCombat.getActionPointsLeft(false) + Performer.m_oCombat.getSkillConditionedAPs(this) || (m_iActionPoints == 0 && Performer.m_oCombat.getActionPointsLeft(false) + Performer.m_oCombat.getSkillConditionedAPs(this) < 1))
                {
                    return Utils.getTranslation("skill_reason_APs", "combat", false);
                }
            }

            // A direct-contact skill needs a performer able to move, taking grabbed targets into
            // account.
            if (!Performer.canMove(false, isForGrabbedEntities(), false, false) && m_bDirectContact)
            {
                return Utils.getTranslation("target_immobilized", "combat", false);
            }
        }
        if (!hasEnoughMaterials())
        {
            string sAux = Utils.getTranslation("skill_reason_materials", "combat", false) + " ";

            Dictionary<emItem, int> aoNeededMaterials = getNeededMaterials();
            // Lists the missing items in lower case joined with ", " and " and " before the last:
            // Wood, Stone, Iron gives "wood, stone and iron".
            for (int i = 0; i < aoNeededMaterials.Keys.Count; i++)
            {
                if (i > 0 && i + 1 >= aoNeededMaterials.Keys.Count)
                {
                    sAux += " and ";
                }
                else
                    if (i > 0)
                {
                    sAux += ", ";
                }
                sAux += aoNeededMaterials.Keys.ElementAt(i).ToString().ToLower();
            }
            return sAux;
        }
        return getUnavailableTarget();
    }

    /// <summary>
    /// Probes steps with this skill temporarily active, like isAvailable, and returns the reason of
    /// the first step without an available target. The probe's dictionaries are destroyed
    /// afterwards.
    /// </summary>
    private string getUnavailableTarget()
    {
        int iTargetCounter = 0;
        string sUnavailableText = "";

        Skill oPrevSkill = Owner.m_oSkills.m_oActiveSkill;
        Owner.m_oSkills.m_oActiveSkill = this;

        for (int i = 0; i < m_aoAllSteps.Count; i++)
        {
            if (m_aoAllSteps[i].GetComponent<StepTarget>() != null)
            {
                if (!m_aoAllSteps[i].GetComponent<StepTarget>().m_bAutoTarget)
                {
                    iTargetCounter++;
                }
            }

            if (!m_aoAllSteps[i].anyTargetAvailable())
            {
                sUnavailableText = m_aoAllSteps[i].getSkillNotActivatingReason();
                break;
            }
        }

        Owner.m_oSkills.m_oActiveSkill = oPrevSkill;
        clearDictionaries(true);
        return sUnavailableText;
    }

    public string getSkillDescription()
    {
        return getSkillDescription(m_sActionDescription);
    }

    /// <summary>
    /// Replaces each {key} with DescriptionParser.parseRewardDescription. "Deal {dmg} damage"
    /// becomes "Deal " + parsed("dmg") + " damage". The braces are dropped, a '{' inside a key
    /// becomes part of the key, and text after an unclosed '{' is dropped.
    /// </summary>
    private string getSkillDescription(string _s)
    {
        if (!Utils.isNullOrEmpty(_s))
        {
            if (_s.Contains("{"))
            {
                string parsedDescription = "";
                string parsedAux = "";
                bool parse = false;
                for (int i = 0; i < _s.Length; i++)
                {
                    // A closing brace ends the key, appends its parsed value and is itself skipped
                    // by the continue.
                    if (_s[i] == '}')
                    {
                        parse = false;
                        parsedDescription += DescriptionParser.parseRewardDescription(this, parsedAux, SceneSingleton<GameCommon>.Instance.getEntityOwnerFromReward(this));
                        parsedAux = "";
                        continue;
                    }
                    if (parse)
                    {
                        parsedAux += (_s[i]).ToString();
                    }
                    if (_s[i] == '{')
                    {
                        parse = true;
                    }
                    if (!parse)
                    {
                        parsedDescription += (_s[i]).ToString();
                    }
                }
                m_sActionDescriptionParsed = parsedDescription;
            }
            else
            {
                m_sActionDescriptionParsed = _s;
            }
        }
        return m_sActionDescriptionParsed;
    }

    /// <summary>
    /// Returns the last StepTarget before _oStep. It is null when none precedes it, and the last
    /// StepTarget overall when _oStep is not in the list.
    /// </summary>
    public StepTarget getPreviousStepTarget(Step _oStep)
    {
        StepTarget oTarget = null;
        for (int i = 0; i < m_aoAllSteps.Count; i++)
        {
            if (m_aoAllSteps[i] == _oStep)
            {
                break;
            }
            if (m_aoAllSteps[i].GetComponent<StepTarget>() != null)
            {
                oTarget = m_aoAllSteps[i].GetComponent<StepTarget>();
            }
        }
        return oTarget;
    }

    public bool isGenericCampfire()
    {
        return m_bGenericCampfireSkill;
    }

    /// <summary>
    /// Configured swift, or else swift through owner ChangeSkillToSwift effects. Without an owner
    /// the plain flag is returned, which is false at that point.
    /// </summary>
    public bool isSwift()
    {
         if (m_bSwift)
        {
            return true;
        }


        if (Owner == null)
        {
            return m_bSwift;
        }

        List<ImpassEffect> aoSwitModifiers = Owner.m_oModifiers.getEffectsOfType(eModifierStat.ChangeSkillToSwift);

        // The result depends on whether the list is still non-empty after checkListWithLambda runs
        // with a check matching this skill's ID.
        GameUtils.checkListWithLambda(aoSwitModifiers, oMod => oMod.checkFuncForEachSkill(t => t.ID == ID));

         return m_bSwift || !Utils.isNullOrEmpty(aoSwitModifiers);
    }

    /// <summary>
    /// Before Awake copies the uses, the configured m_iUses is reported instead of -1.
    /// </summary>
    public int getCurrentUses()
    {
        if (m_iCurrentUses == -1)
        {
            return m_iUses;
        }
        return m_iCurrentUses;
    }

    /// <summary>
    /// Same pattern as isSwift, with SkillEndsAction effects that must match this skill's ID and
    /// also have m_bEndsAction set.
    /// </summary>
    public bool isEndAction()
    {
        if (Owner == null)
        {
            return m_bEndAction;
        }

        List<ImpassEffect> aoEndActionModifiers = Owner.m_oModifiers.getEffectsOfType(eModifierStat.SkillEndsAction);

        GameUtils.checkListWithLambda(aoEndActionModifiers, oMod => oMod.checkFuncForEachSkill(t => t.ID == ID) && oMod.m_bEndsAction);

        return m_bEndAction || !Utils.isNullOrEmpty(aoEndActionModifiers);
    }

    public bool hasTag(string _sTag)
    {
        return m_asSkillTags.Contains(_sTag);
    }

    /// <summary>
    /// Loads the base cooldown and applies every ExtraSkillCooldown effect that targets all skills
    /// or this ID. Cooldown 3 with a -1 effect gives 2 turns; with -5 it is clamped to 0.
    /// </summary>
    private void addCooldown()
    {
        m_iTurnsLeft = m_iCooldown;
        applyCooldownReductionFromModifiers();
    }

    private void applyCooldownReductionFromModifiers()
    {
        List<ImpassEffect> aoExtraSkillCooldown = Performer.m_oModifiers.getEffectsOfType(eModifierStat.ExtraSkillCooldown);
        int iResult = 0;
        foreach (ImpassEffect oExtraSkillCooldown in aoExtraSkillCooldown)
        {
            if (oExtraSkillCooldown.m_bApplyToAllSkills || oExtraSkillCooldown.checkFuncForEachSkill(t => t.ID == ID))
            {
                iResult += oExtraSkillCooldown.getValueAsInt();
            }
        }

        addCooldown(iResult);
    }

    /// <summary>
    /// Adds turns to the countdown and never lets it drop below zero.
    /// </summary>
    public void addCooldown(int _fExtraCooldown)
    {
        m_iTurnsLeft += _fExtraCooldown;
        if (m_iTurnsLeft < 0)
        {
            m_iTurnsLeft = 0;
        }
    }

    /// <summary>
    /// True if any SkillAction component under the skill is offensive.
    /// </summary>
    public bool isAnAttack()
    {
        for (int i = 0; i < getSkillActions().Length; i++)
        {
            if (getSkillActions()[i].isOffensive())
            {
                return true;
            }
        }
        return false;
    }

    public bool hasStatus(eStatus _eStatus)
    {
        for (int i = 0; i < getModifiers().Count; i++)
        {
            ImpassStatus oImpassStatus = getModifiers()[i] as ImpassStatus;
            if (oImpassStatus != null)
            {
                if (oImpassStatus.m_eStatus == _eStatus)
                    return true;
            }
        }
        return false;
    }

    public bool hasModifier(eModifierStat _eStat)
    {
        for (int i = 0; i < getModifiers().Count; i++)
        {
            ImpassEffect oImpassEffect = getModifiers()[i] as ImpassEffect;
            if (oImpassEffect != null)
            {
                if (oImpassEffect.isStatType(_eStat))
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The trigger queries include inactive children; isInTriggerSkill reads the first StepTrigger
    /// found.
    /// </summary>
    public bool isTriggerSkill()
    {
        return gameObject.GetComponentInChildren<StepTrigger>(true) != null;
    }
    public bool isInTriggerSkill()
    {
        return gameObject.GetComponentInChildren<StepTrigger>(true) != null && gameObject.GetComponentInChildren<StepTrigger>(true).m_bInThisStep;
    }
    public bool isTriggerSkillWhenMoving()
    {
        return isTriggerSkill() && gameObject.GetComponentInChildren<StepTrigger>(true).m_bTriggerOnMove;
    }
    public bool isTriggerSkillFixed()
    {
        return isTriggerSkill() && gameObject.GetComponentInChildren<StepTrigger>(true).m_bFixed;
    }

    public bool isMultiturnSkill()
    {
        return gameObject.GetComponentInChildren<StepMultiturn>(true) != null;
    }
    public bool isInMultiturnSkill()
    {
        return gameObject.GetComponentInChildren<StepMultiturn>(true) != null && gameObject.GetComponentInChildren<StepMultiturn>(true).m_bInThisStep;
    }

    /// <summary>
    /// True when a target step includes GRABBED in its filters without excluding it;
    /// isForSourcedEntities does the same for SOURCE.
    /// </summary>
    public bool isForGrabbedEntities()
    {
        for (int i = 0; i < getStepTargets().Length; i++)
        {
            if (GameUtils.hasFlag(getStepTargets()[i].m_oTarget.m_aoFilters, eSkillTargetFilter.GRABBED))
            {
                if (!GameUtils.isExcluded(getStepTargets()[i].m_oTarget.m_aoFilters, eSkillTargetFilter.GRABBED))
                    return true;
            }
        }
        return false;
    }

    public bool isForSourcedEntities()
    {
        for (int i = 0; i < getStepTargets().Length; i++)
        {
            if (GameUtils.hasFlag(getStepTargets()[i].m_oTarget.m_aoFilters, eSkillTargetFilter.SOURCE))
            {
                if (!GameUtils.isExcluded(getStepTargets()[i].m_oTarget.m_aoFilters, eSkillTargetFilter.SOURCE))
                    return true;
            }
        }
        return false;
    }

    public bool isCommandSkill()
    {
        return GetComponentInChildren<StepCommand>() != null;
    }
    public bool isCommandee(GameEntity _oE)
    {
        return GetComponentInChildren<StepCommand>() != null && GetComponentInChildren<StepCommand>().m_oHolder == _oE;
    }

    public bool isControlling()
    {
        return GetComponentInChildren<StepControl>(true) != null;
    }

    public bool doesStopOtherSkills()
    {
        return !isControlling() && !m_bDontStopOtherSkills;
    }

    /// <summary>
    /// Looks only at the first StepSpawn and its first entity, which must exist, and checks whether
    /// that entity has initial skills.
    /// </summary>
    public bool isSpawnWithSkill()
    {
        return GetComponentInChildren<StepSpawn>() != null && GetComponentInChildren<StepSpawn>().m_aoEntities[0].value.m_oSkills.m_aoInitialSkills.getRewards().Count > 0;
    }

    public bool usePierce()
    {
        return checkActionDamagePierce();
    }
    public bool useShred()
    {
        return checkAction(eActionTypeCombat.SHRED);
    }

    public bool usesPurify()
    {
        return checkAction(eActionTypeCombat.PURIFY);
    }

    public bool usesCursed()
    {
        return checkAction(eActionTypeCombat.ADD_BLIGHT);
    }

    public bool usesBlight()
    {
        return checkAction(eActionTypeCombat.ADD_BLIGHT) || checkAction(eActionTypeCombat.HEAL_BLIGHT);
    }

    /// <summary>
    /// Also true when the skill, or a skill added by one of its effects, has the ID of the pooled
    /// quickstep skill.
    /// </summary>
    public bool usesQuickstep()
    {
        return checkAction(eActionTypeCombat.QUICKSTEP) || hasSkill(SceneSingleton<CommonStats>.Instance.m_aoQuickStepPool.m_oObjectToPool.GetComponent<Skill>().ID);
    }

    /// <summary>
    /// True for lightning in the skill's own damage actions, or when the owner's extra effects add
    /// lightning to those damage types.
    /// </summary>
    public bool usesLightningDamage()
    {
        if (hasDamageTypeInSkillActions(eDamageType.LIGHTNING))
        {
            return true;
        }

        if (Owner != null && Owner.m_oModifiers.getExtraEffectsDamageType(getDamageTypeInSkillActions()).HasFlag(eDamageType.LIGHTNING))
        {
            return true;
        }

        return false;
    }

    public bool usesThreat()
    {
        return hasModifier(eModifierStat.Threat100);
    }

    public bool usesArmor()
    {
        return hasModifier(eModifierStat.Armor) || hasModifier(eModifierStat.ArmorOnHealing);
    }

    public bool usesBarrier()
    {
        return hasModifier(eModifierStat.TemporaryArmor);
    }

    public bool usesUnshredabbleArmor()
    {
        return hasModifier(eModifierStat.UnshredabbleArmor);
    }

    public bool canPropel()
    {
        foreach (StepMove oStepMove in getStepMoves())
        {
            if (oStepMove.m_bUseHeight)
            {
                return true;
            }
        }

        return false;
    }

    public bool usesChain()
    {
        foreach (StepTarget oStepTarget in getStepTargets())
        {
            if (oStepTarget.m_bChained)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Checks whether the translated description, or the raw description when the translation is
    /// empty, contains the substring "strength".
    /// </summary>
    public bool usesStrength()
    {
        string sStrengthKey = "strength";
        string sDescription = Utils.getTranslation(getI2Key() + "_description", "skills", false);
        if (Utils.isNullOrEmpty(sDescription))
        {
            sDescription = m_sActionDescription;
        }
        if (sDescription.Contains(sStrengthKey))
        {
            return true;
        }

        return false;
    }

    public bool usesHolyDamage()
    {
        if (Owner)
        {
            return Owner.m_oModifiers.getExtraEffectsDamageType(getDamageTypeInSkillActions()).HasFlag(eDamageType.HOLY) || hasDamageTypeInSkillActions(eDamageType.HOLY);
        }
        return hasDamageTypeInSkillActions(eDamageType.HOLY);
    }

    /// <summary>
    /// Searches the skill's own actions first, then, recursively, any skill that one of its effects
    /// adds, skipping destroyed ones.
    /// </summary>
    public bool checkAction(eActionTypeCombat _eAction)
    {
        for (int i = 0; i < getActions().Count; i++)
        {
            if (getActions()[i].isCombatAction(_eAction))
                return true;
        }

        List<ImpassModifier> aoEffects = getModifiers();
        for (int i = 0; i < aoEffects.Count; i++)
        {
            ImpassEffect oEffect = aoEffects[i] as ImpassEffect;
            if (oEffect != null)
            {
                if (oEffect.addsSkill())
                {
                    if (!Utils.isNullOrDestroyed(oEffect.m_oSkill))
                    {
                        if (oEffect.m_oSkill.checkAction(_eAction))
                        {
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Matches this skill's ID or the ID of any skill added by one of its effects. Unlike
    /// checkAction, it does not recurse further.
    /// </summary>
    public bool hasSkill(string _sID)
    {
        if (ID == _sID)
        {
            return true;
        }

        List<ImpassModifier> aoEffects = getModifiers();
        for (int i = 0; i < aoEffects.Count; i++)
        {
            ImpassEffect oEffect = aoEffects[i] as ImpassEffect;
            if (oEffect != null)
            {
                if (oEffect.addsSkill())
                {
                    if (!Utils.isNullOrDestroyed(oEffect.m_oSkill))
                    {
                        if (oEffect.m_oSkill.ID == _sID)
                        {
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    public bool checkActionDamagePierce()
    {
        for (int i = 0; i < getActions().Count; i++)
        {
            if (getActions()[i].isCombatAction(eActionTypeCombat.DAMAGE) && getActions()[i].m_bPierce)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Fires OnStartSkill events once per activation for real use, and once per update pass for
    /// previews, except for skills launched by an event.
    /// </summary>
    public void checkOnStartSkillEvents(bool _bPreview)
    {
        if (!Performer.m_oSkills.isSkillFromAnEvent(this))
        {
            if (_bPreview)
            {
                if (!m_bStartSkillEventsPreviewDone)
                {
                    m_bStartSkillEventsPreviewDone = true;
                    Performer.m_oSkills.calculateOrPreviewEventSkill(eOnEventSkillType.OnStartSkill, null);
                }
            }
            else
            {
                if (!m_bStartSkillEventsDone)
                {
                    m_bStartSkillEventsDone = true;
                    Performer.m_oSkills.checkOnEventSkill(eOnEventSkillType.OnStartSkill, null);
                }
            }
        }
    }

    /// <summary>
    /// aoSteps comes from GameUtils.mixWithLamba over the step targets with a predicate selecting
    /// non-auto targets. End-of-skill events are previewed only when _oS is its first element and
    /// the skill was not launched by an event.
    /// </summary>
    public void calculateOnEndSkillEvents(StepTarget _oS)
    {
        List<StepTarget> aoSteps = GameUtils.mixWithLamba(getStepTargets(), t => !t.m_bAutoTarget);
        if (aoSteps.Count > 0)
        {
            if (aoSteps.First() == _oS)
            {
                if (!Performer.m_oSkills.isSkillFromAnEvent(this))
                {
                    Performer.m_oSkills.calculateOrPreviewEventSkill(eOnEventSkillType.OnEndSkill, null);
                }
            }
        }
    }

    /// <summary>
    /// These fields are reassigned on every getter call, so each getter returns freshly queried
    /// components rather than a cached result.
    /// </summary>
    private List<SkillAction.Action> m_aoActions;
    private SkillAction[] m_aoSkillActions;
    private StepArea[] m_aoStepAreas;
    private List<ImpassModifier> m_aoEffects;
    private StepTarget[] m_aoStepTargets;
    private StepMove[] m_aoStepMoves;
    private Step[] m_aoSteps;

    /// <summary>
    /// Nulls the component fields; the getters refill them on their next call.
    /// </summary>
    public void resetLists()
    {
        m_aoSkillActions = null;
        m_aoActions = null;
        m_aoStepAreas = null;
        m_aoEffects = null;
        m_aoStepTargets = null;
        m_aoStepMoves = null;
        m_aoSteps = null;
    }

    /// <summary>
    /// Includes components on inactive children, so disabled branches still count for the tag and
    /// uses queries.
    /// </summary>
    public SkillAction[] getSkillActions()
    {
        m_aoSkillActions = GetComponentsInChildren<SkillAction>(true);
        return m_aoSkillActions;
    }

    /// <summary>
    /// Gathers the modifiers of every SkillAction, StepCreateColliders and StepTrigger under the
    /// skill, inactive ones included, into a new list each call.
    /// </summary>
    public List<ImpassModifier> getModifiers()
    {
        m_aoEffects = new List<ImpassModifier>();

        for (int i = 0; i < getSkillActions().Length; i++)
        {
            m_aoEffects.AddRange(getSkillActions()[i].m_aoModifiers);
        }

        StepCreateColliders[] oAuxColliders = GetComponentsInChildren<StepCreateColliders>(true);

        for (int i = 0; i < oAuxColliders.Length; i++)
        {
            m_aoEffects.AddRange(oAuxColliders[i].m_aoModifiers);
        }

        StepTrigger[] oAuxTrigger = GetComponentsInChildren<StepTrigger>(true);
        for (int i = 0; i < oAuxTrigger.Length; i++)
        {
            m_aoEffects.AddRange(oAuxTrigger[i].m_aoModifiers);
        }

        return m_aoEffects;
    }

    /// <summary>
    /// Collects the modifiers carried by the first entity of each non-empty StepSpawn and by each
    /// collider entity that has a modifiers component.
    /// </summary>
    public List<ImpassModifier> getSpawnsModifiers()
    {
        List<ImpassModifier> aoAux = new List<ImpassModifier>();

        StepSpawn[] oAuxSpawns = GetComponentsInChildren<StepSpawn>(true);

        for (int i = 0; i < oAuxSpawns.Length; i++)
        {
            if (oAuxSpawns[i].m_aoEntities.Count > 0 && oAuxSpawns[i].m_aoEntities[0].value.hasModifiersComponent())
            {
                aoAux.AddRange(oAuxSpawns[i].m_aoEntities[0].value.m_oModifiers.getAllModifiers());
            }
        }

        StepCreateColliders[] oAuxColliders = GetComponentsInChildren<StepCreateColliders>(true);

        for (int i = 0; i < oAuxColliders.Length; i++)
        {
            if (oAuxColliders[i].m_oColliderEntity.hasModifiersComponent())
            {
                aoAux.AddRange(oAuxColliders[i].m_oColliderEntity.m_oModifiers.getAllModifiers());
            }
        }

        return aoAux;
    }

    public StepTarget[] getStepTargets()
    {
        m_aoStepTargets = GetComponentsInChildren<StepTarget>(true);
        return m_aoStepTargets;
    }

    public StepArea[] getStepAreas()
    {
        m_aoStepAreas = GetComponentsInChildren<StepArea>(true);
        return m_aoStepAreas;
    }

    public StepMove[] getStepMoves()
    {
        m_aoStepMoves = GetComponentsInChildren<StepMove>(true);
        return m_aoStepMoves;
    }

    public Step[] getSteps()
    {
        m_aoSteps = GetComponentsInChildren<Step>(true);
        return m_aoSteps;
    }

    /// <summary>
    /// Flattens the action lists of every SkillAction under the skill, inactive ones included, into
    /// a new list.
    /// </summary>
    public List<SkillAction.Action> getActions()
    {
        m_aoActions = new List<SkillAction.Action>();
        for (int i = 0; i < getSkillActions().Length; i++)
        {
            m_aoActions.AddRange(getSkillActions()[i].m_aoActions);
        }
        return m_aoActions;
    }

    /// <summary>
    /// Collects every Step in the hierarchy, then removes those whose own GameObject is inactive.
    /// An active step under an inactive parent stays in the list.
    /// </summary>
    public void reGetAllSteps()
    {
        m_aoAllSteps.Clear();
        m_aoAllSteps.AddRange(transform.GetComponentsInChildren<Step>(true).ToList());
        for (int i = 0; i < m_aoAllSteps.Count; i++)
        {
            // The index moves back after RemoveAt, so the element shifted into slot i is not
            // skipped.
            if (!m_aoAllSteps[i].gameObject.activeSelf)
            {
                m_aoAllSteps.RemoveAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// Binds the skill to its performer and owner. Modifiers are initialized with this GameObject
    /// and tagged with the skill ID, steps and timed events receive the skill, owner and performer,
    /// direct contact is passed to the actions, warmup is armed, and radius multipliers are set.
    /// </summary>
    public void setSkillOwner(GameEntity _oPerformer, GameEntity _oOwner, bool _bInitializeUI = true)
    {
        List<ImpassModifier> aoModifiers = getModifiers();
        for (int i = 0; i < aoModifiers.Count; i++)
        {
            aoModifiers[i].initialize(gameObject);
            aoModifiers[i].m_sSkillOrPassiveFromID = ID;
        }

        if (m_oCondition != null)
        {
            m_oCondition.initialize(gameObject);
        }

        // Owner and performer must be stored before the steps are wired and before
        // calculateExtraSize, which reads Owner.
        m_oOwner = _oOwner;
        m_oPerformer = _oPerformer;

        reGetAllSteps();

        for (int i = 0; i < m_aoAllSteps.Count; i++)
        {

            m_aoAllSteps[i].m_oSkill = this;
            m_aoAllSteps[i].m_oOwner = _oOwner;
            m_aoAllSteps[i].m_oHolder = _oPerformer;
        }

        SkillTimedEvent[] aoStepEvents = GetComponentsInChildren<SkillTimedEvent>(true);

        for (int i = 0; i < aoStepEvents.Length; i++)
        {
            aoStepEvents[i].m_oSkill = this;
            aoStepEvents[i].m_oPerformer = _oPerformer;
            aoStepEvents[i].m_oOwner = _oOwner;
        }

        for (int i = 0; i < getSkillActions().Length; i++)
        {
            getSkillActions()[i].m_bDirectContact = m_bDirectContact;
        }
        // Warmup 2 stores 3 turns; three addTurn calls bring it to 0 and clear m_bWarmup. A
        // SkillsNoWarmup effect skips warmup entirely.
        if (!Owner.m_oModifiers.hasEffectOfType(eModifierStat.SkillsNoWarmup) && m_iWarmup > 0)
        {
            m_iTurnsLeft = m_iWarmup + 1;
            m_bWarmup = true;
        }

        calculateExtraSize();
    }

    public bool areTargetsStillAvailable()
    {
        return true;
    }

    /// <summary>
    /// Only the first StepTarget decides. Steps before it are not checked, and the scan stops once
    /// a second StepTarget is reached.
    /// </summary>
    public bool isTargetAvailable(GameEntity _oTarget, eSkillTargetFilter _eFilterToRemove = eSkillTargetFilter.NONE)
    {
        bool bAvailable = true;
        int iTargetCounter = 0;
        for (int i = 0; i < m_aoAllSteps.Count; i++)
        {
            StepTarget oStep = m_aoAllSteps[i].GetComponent<StepTarget>();
            if (oStep != null)
            {
                iTargetCounter++;
            }

            if (iTargetCounter > 1)
            {
                break;
            }

            if (oStep != null)
            {
                if (!oStep.isThisTargetAvailable(_oTarget, _eFilterToRemove))
                {
                    bAvailable = false;
                    break;
                }
            }
        }
        return bAvailable;
    }

    /// <summary>
    /// Stores or replaces a single-entity target under the given name.
    /// </summary>
    public void addTarget(string _sName, GameEntity _oEntity)
    {
        Target oTarget = new Target();
        oTarget.m_aoTargets.Add(_oEntity);
        m_aoTargets[_sName] = oTarget;
    }

    /// <summary>
    /// These single-target helpers act on the first StepTarget and fail when the skill has none.
    /// </summary>
    public void resetIndividualTargets()
    {
        getStepTargets()[0].resetIndividualTargets();
    }

    public void setIndividualTarget(GameEntity _oAvailable, int _iTargetIndex = 0)
    {
        getStepTargets()[0].setIndividualTarget(_oAvailable, _iTargetIndex);
    }

    public void setIndividualTarget(Vector2 _vPos, int _iTargetIndex = 0)
    {
        getStepTargets()[0].setIndividualTarget(_vPos, _iTargetIndex);
    }

    /// <summary>
    /// Replaces the slot directly; the index must lie within the first StepTarget's individual
    /// targets.
    /// </summary>
    public void setIndividualTarget(Target _oT, int _iTargetIndex = 0)
    {
        getStepTargets()[0].m_aoIndividualTargets[_iTargetIndex] = _oT;
    }

    /// <summary>
    /// Returns a new Target built from each individual target of the first StepTarget.
    /// </summary>
    public List<Target> getIndividualTargets()
    {
        List<Target> aoTargets = new List<Target>();
        for (int i = 0; i < getStepTargets()[0].m_aoIndividualTargets.Length; i++)
        {
            Target oT = new Target(getStepTargets()[0].m_aoIndividualTargets[i], true);
            aoTargets.Add(oT);
        }
        return aoTargets;
    }

    /// <summary>
    /// True when any active, enabled step is a StepTarget that allows cancelling.
    /// </summary>
    public bool isCurrentStepTargetCancellable()
    {
        for (int i = 0; i < m_aoAllSteps.Count; i++)
        {
            if (m_aoAllSteps[i].isActiveAndEnabled)
            {
                if (m_aoAllSteps[i].GetComponent<StepTarget>() != null)
                {
                    if (!m_aoAllSteps[i].GetComponent<StepTarget>().m_bCannotCancel)
                        return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Runs setup only on steps that have not been set up yet.
    /// </summary>
    public void setupAllSteps()
    {
        for (int i = 0; i < m_aoAllSteps.Count; i++)
        {
            if (!m_aoAllSteps[i].m_bSetupDone)
            {
                m_aoAllSteps[i].setup();
            }
        }
    }

    public void cleanPerformerSteps()
    {
        for (int i = 0; i < m_aoAllSteps.Count; i++)
        {
            m_aoAllSteps[i].cleanCurrentPerformer();
        }
    }

    public void cleanCurrentStepsPerformer()
    {
        for (int i = 0; i < m_aoCurrentSteps.Count; i++)
        {
            m_aoCurrentSteps[i].cleanCurrentPerformer();
        }
    }

    /// <summary>
    /// Cleans and then cancels the steps of the current group.
    /// </summary>
    public void cleanAISteps()
    {
        for (int i = 0; i < m_aoCurrentSteps.Count; i++)
        {
            m_aoCurrentSteps[i].cleanStep();
            m_aoCurrentSteps[i].cancelStep();
        }
    }

    public void calculateAllSteps()
    {
        for (int i = 0; i < m_aoAllSteps.Count; i++)
        {
            m_aoAllSteps[i].calculateStep();
        }
    }

    /// <summary>
    /// Finds the step among the transform's direct children and continues from the next index in
    /// m_aoAllSteps. This assumes the child order matches the step list; a step that is not found
    /// only logs a warning.
    /// </summary>
    public void calculateOrPreviewNextSteps(Step _oInitialStep, bool _bCalculateOrPreview)
    {
        int iIndex = -1;
        int iChildCount = transform.childCount;
        for (int i = 0; i < iChildCount; i++)
        {
            if (transform.GetChild(i).GetComponent<Step>() == _oInitialStep)
            {
                iIndex = i;
                break;
            }
        }
        if (iIndex == -1)
        {
            Deb.logWarning("Next Step: " + _oInitialStep.name + " of type " + _oInitialStep.GetType() + " NOT found.");
            return;
        }
        calculateOrPreviewNextSteps(iIndex + 1, _bCalculateOrPreview);
    }

    private void calculateOrPreviewNextSteps(int _iFirstStepIndex, bool _bCalculateOrPreview)
    {
        // Clamping the start to Count makes a call for the last step a no-op. StepTargets are
        // skipped, since they need player input.
        _iFirstStepIndex = Mathf.Clamp(_iFirstStepIndex, 0, m_aoAllSteps.Count);
        for (int i = _iFirstStepIndex; i < m_aoAllSteps.Count; i++)
        {
            if (!(m_aoAllSteps[i] is StepTarget))
            {
                if (_bCalculateOrPreview)
                {
                    m_aoAllSteps[i].calculateStep();
                }
                else
                {
                    m_aoAllSteps[i].preview();
                }
            }
        }
    }

    public void previewAllSteps()
    {
        for (int i = 0; i < m_aoAllSteps.Count; i++)
        {
            if (!(m_aoAllSteps[i] is StepTarget))
            {
                m_aoAllSteps[i].preview();
            }
        }
    }

    public void cleanAllSteps()
    {
        for (int i = 0; i < m_aoAllSteps.Count; i++)
        {
            m_aoAllSteps[i].cleanStep();
        }
    }

    public void cancelAllSteps()
    {
        for (int i = 0; i < m_aoAllSteps.Count; i++)
        {
            m_aoAllSteps[i].cancelStep();
        }
    }

    /// <summary>
    /// Resets the cursor, cancels steps and visuals, then deactivates. m_bHasCanceled is already
    /// set when deactivate runs, so queued deaths are dropped and spawns destroyed.
    /// </summary>
    public void cancelSkill(Step _oCurrent = null)
    {
        SceneSingleton<CursorManager>.Instance.setGamepadCursorEnabled(false, Vector3.zero);
        SceneSingleton<CursorManager>.Instance.setDefaultCursor();
        cancelStepsAndEvents(_oCurrent);
        deactivate();
    }

    /// <summary>
    /// Marks the run cancelled, resets multiturn traces, UI and previews, then cancels steps from
    /// _oCurrent onward. A null _oCurrent cancels every step.
    /// </summary>
    public void cancelStepsAndEvents(Step _oCurrent = null)
    {
        m_bHasCanceled = true;
        Deb.log("cancel", eLogFlags.MAKI);
        for (int i = 0; i < StateMachineSingleton<CombatManager>.Instance.m_aoPreviewedOnMultiturnEntities.Count; i++)
        {
            StateMachineSingleton<CombatManager>.Instance.m_aoPreviewedOnMultiturnEntities[i].resetTracesContainer();
        }
        cleanUIs(true);

        resetStepsAndPreviews(true);

        bool bCancel = false;
        for (int i = 0; i < m_aoAllSteps.Count; i++)
        {
            if (_oCurrent == m_aoAllSteps[i] || _oCurrent == null)
            {
                bCancel = true;
            }

            if (bCancel)
            {
                m_aoAllSteps[i].cancelStep();
            }
        }
        // Animated entities return to idle, and FX and shakes are stopped.
        for (int i = 0; i < m_aoAnimatedEntities.Count; i++)
        {
            m_aoAnimatedEntities[i].m_oVisual.playAnimationIdle(0, false);
        }
        cancelVisuals();
    }

    public void cancelVisuals()
    {
        destroyFXs();
        cancelEntityEventShakes();
        cancelCameraEventsShakes();
    }

    /// <summary>
    /// Destroys the FX objects but leaves the dictionary entries; clearDictionaries empties it.
    /// </summary>
    public void destroyFXs()
    {
        foreach (GameObject oFX in m_aoFXs.Values)
        {
            Destroy(oFX);
        }
    }

    public void cancelEntityEventShakes()
    {
        SetCharacterShake[] aoSetCharacterShakes = GetComponentsInChildren<SetCharacterShake>();
        foreach (SetCharacterShake oSetCharacterShake in aoSetCharacterShakes)
        {
            oSetCharacterShake.cancelShakes();
        }
    }

    public void cancelCameraEventsShakes()
    {
        SetCameraShake[] aoSetCameraShakes = GetComponentsInChildren<SetCameraShake>();
        foreach (SetCameraShake oSetCameraShake in aoSetCameraShakes)
        {
            oSetCameraShake.cancelShakes();
        }
    }

    /// <summary>
    /// Traces only the steps that follow _oCurrent within the current group.
    /// </summary>
    public void traceNextSteps(Step _oCurrent)
    {
        bool bEnter = false;
        for (int i = 0; i < m_aoCurrentSteps.Count; i++)
        {
            if (m_aoCurrentSteps[i] == _oCurrent)
            {
                bEnter = true;
            }
            else
            if (bEnter)
            {
                m_aoCurrentSteps[i].trace();
            }
        }
    }

    /// <summary>
    /// Previews the steps after the first StepMultiturn. The flag is set after the check, so the
    /// multiturn step itself is not previewed.
    /// </summary>
    public void previewAfterMultiturn()
    {
        bool bEnter = false;
        for (int i = 0; i < m_aoAllSteps.Count; i++)
        {
            if (bEnter)
            {
                m_aoAllSteps[i].preview();
            }
            if (m_aoAllSteps[i].GetComponent<StepMultiturn>())
            {
                bEnter = true;
            }
        }
    }
    /// <summary>
    /// Same walk as previewAfterMultiturn, but calculates the steps instead of previewing them.
    /// </summary>
    public void calculateAfterMultiturn()
    {
        bool bEnter = false;
        for (int i = 0; i < m_aoAllSteps.Count; i++)
        {
            if (bEnter)
            {
                m_aoAllSteps[i].calculateStep();
            }
            if (m_aoAllSteps[i].GetComponent<StepMultiturn>())
            {
                bEnter = true;
            }
        }
    }

    /// <summary>
    /// Builds the group from _oCurrent to the next non-chained StepTarget. For [T1, A1, T2 chained,
    /// A2, T3, A3] with T1 current, the group is [T1, A1, T2, A2].
    /// </summary>
    public void calculateCurrentSteps(Step _oCurrent)
    {
        bool bEnter = false;
        m_aoCurrentSteps.Clear();
        for (int i = 0; i < m_aoAllSteps.Count; i++)
        {
            StepTarget oTarget = m_aoAllSteps[i].GetComponent<StepTarget>();
            if (oTarget != null)
            {
                if (!oTarget.m_bChained)
                {
                    bEnter = false;
                }
            }
            if (bEnter)
            {
                m_aoCurrentSteps.Add(m_aoAllSteps[i]);
            }
            if (m_aoAllSteps[i] == _oCurrent)
            {
                m_aoCurrentSteps.Add(m_aoAllSteps[i]);
                bEnter = true;
            }
        }
    }

    /// <summary>
    /// Starts at index 1 because the first entry is the current step.
    /// </summary>
    public void setupNextSteps()
    {
        for (int i = 1; i < m_aoCurrentSteps.Count; i++)
        {
            m_aoCurrentSteps[i].setup();
        }
    }

    public bool isStepTargetCancellable(StepTarget _oCurrent)
    {
        return !_oCurrent.m_bCannotCancel;
    }

    /// <summary>
    /// Fails when the step list is empty.
    /// </summary>
    public bool isFirstStep(Step _oCurrent)
    {
        return m_aoAllSteps[0] == _oCurrent;
    }

    public StepTrigger getStepTrigger()
    {
        for (int i = 0; i < m_aoAllSteps.Count; i++)
        {
            if (m_aoAllSteps[i].GetComponent<StepTrigger>() != null)
            {
                return m_aoAllSteps[i].GetComponent<StepTrigger>();
            }
        }
        return null;
    }

    /// <summary>
    /// Compares exact runtime types only, so a subclass of _oType's type does not match.
    /// </summary>
    public bool containsStep(Step _oType)
    {
        for (int i = 0; i < m_aoAllSteps.Count; i++)
        {
            if (m_aoAllSteps[i].GetType() == _oType.GetType())
            {
                return true;
            }
        }
        return false;
    }

    public bool hasClickedStepTarget()
    {
        for (int i = 0; i < getStepTargets().Length; i++)
        {
            if (!getStepTargets()[i].m_bAutoTarget && getStepTargets()[i].m_bHasClicked)
            {
                return true;
            }
        }
        return false;
    }

    public bool hasPathfinding()
    {
        for (int i = 0; i < getStepTargets().Length; i++)
        {
            if (getStepTargets()[i].m_bPathfinding)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Every pathfinding target performer and every move performer whose name does not start with
    /// 's' must be movable despite immobilize, root and stun; otherwise multiturn is refused.
    /// </summary>
    public bool isMultiturnAvailable()
    {
        for (int i = 0; i < m_aoAllSteps.Count; i++)
        {
            GameEntity oEntity = null;
            StepTarget oStepTarget = m_aoAllSteps[i] as StepTarget;

            if (oStepTarget != null && oStepTarget.m_bPathfinding)
            {
                oEntity = oStepTarget.m_oPerformer;
            }
            StepMove oStepMove = m_aoAllSteps[i] as StepMove;
            if (oStepMove != null && oStepMove.m_sPerformer[0] != 's')
            {
                oEntity = oStepMove.m_oPerformer;
            }
            if (oEntity != null)
            {
                if (!oEntity.canBeMoved(true, false, null, eStatus.Immobilized, eStatus.Rooted, eStatus.Stunned))
                {
                    return false;
                }
            }
        }

        return true;
    }

    public bool hasCancelled()
    {
        return m_bHasCanceled;
    }

    public void setPathfindingCost(int _iAPs)
    {
        m_iPathfindingCost = _iAPs;
    }

    /// <summary>
    /// Spends costs for real, or shows them as a preview when _bConsumeAPs is false. It covers APs
    /// or swift points, materials, and on real use the cooldown and uses.
    /// </summary>
    public void consumeOwnerAPs(bool _bConsumeAPs, bool _bFreeMove = false)
    {
        int iAPs = 0;
        int iSwiftAPs = 0;

        // End-action skills consume all remaining APs instead of their cost.
        if (isEndAction())
        {
            Performer.m_oCombat.consumeAllAPs(!_bConsumeAPs);//isPreview = !consumeAPs
        }
        else
        {
            if (isSwift())
            {
                // A swift skill spends one swift point, or one regular AP when no swift points
                // remain.
                if (Performer.m_oCombat.getSwiftActionPointsLeft() <= 0)
                {
                    iAPs = 1;
                }
                else
                {
                    iSwiftAPs = 1;
                }
            }
            else
            {
                // Cost 2 with pathfinding 3 previews 5 APs, and 4 with a free move. A real use
                // spends 2, or 1 with a free move while a pathfinding cost is set.
                iAPs = m_iActionPoints + (_bConsumeAPs ? 0 : m_iPathfindingCost);
                if (m_iPathfindingCost > 0 & _bFreeMove)
                {
                    iAPs--;
                }
            }

            Performer.m_oCombat.consumeAP(!_bConsumeAPs, iAPs, iSwiftAPs);//isPreview = !consumeAPs
            if (_bConsumeAPs)
            {
                Performer.triggerConsumeAPIfAnyController();
            }
        }

        consumeMaterials(_bConsumeAPs);
        if (_bConsumeAPs)
        {
            if (m_iCooldown > 0)
            {
                addCooldown();
            }
            // Uses count down only for limited skills. Reaching zero on a run-limited skill
            // records the use for the whole run.
            if (m_iUses > 0)
            {
                m_iCurrentUses--;
                if (m_iCurrentUses == 0 && m_bRunUses)
                {
                    GameCommon.CurrentRun.addSkillUses(this, Owner?.m_oCharacter);
                }
            }
        }
    }

    /// <summary>
    /// Any Wood cost can be paid by a WOOD source entity. Wood is exempted from consumeMaterials
    /// and the source is reduced on every call, even when Wood is already exempt.
    /// </summary>
    public void checkSource(GameEntity _oSource)
    {
        //Manage costs for skills that is for a type of source instead of a currency/item
        Dictionary<emItem, int> aoResources = getAllCountResourcesNeeded();
        foreach (KeyValuePair<emItem, int> kvp in aoResources)
        {
            if (kvp.Key == emItem.Wood)
            {
                if (_oSource.m_oElementSource.m_eSource.HasFlag(eSource.WOOD))
                {
                    Utils.addIfNotContains(m_aoDontConsumeMaterial, kvp.Key);
                    _oSource.reduceSource();
                }
            }
        }
    }

    /// <summary>
    /// Predicts the APs left after use. With 6 APs, cost 2 and pathfinding 3: 6 − 5 + 1 = 2.
    /// End-action skills return 0, and swift skills subtract one only when no swift points remain.
    /// </summary>
    public int getAfterGrabbingAPs()
    {
        int iAPs = Owner.m_oCombat.getActionPointsLeft(false) + Owner.m_oCombat.getSkillConditionedAPs(this);

        if (isEndAction())
        {
            return 0;
        }

        if (isSwift())
        {
            if (Owner.m_oCombat.getSwiftActionPointsLeft() <= 0)
            {
                iAPs--;
            }
        }
        else
        {
            iAPs -= m_iActionPoints + m_iPathfindingCost;
            if (m_iPathfindingCost > 0)
            {
                iAPs++;
            }
        }

        return iAPs;
    }

    /// <summary>
    /// Swift points left after use: one less when the skill is swift and a point is available.
    /// </summary>
    public int getSwiftAPsLeft()
    {
        int iAPs = Owner.m_oCombat.getSwiftActionPointsLeft();

        if (isSwift() && Owner.m_oCombat.getSwiftActionPointsLeft() > 0)
        {
            iAPs--;
        }

        return iAPs;
    }

    /// <summary>
    /// For skills with neither command nor control steps, the step flagged m_bConsumeAPs pays. With
    /// no flag anywhere, the last StepTarget outside a StepCondition, or listed by its parent
    /// condition, pays. Command and control skills follow the flag alone.
    /// </summary>
    public bool consumeAPsThisStep(StepTarget _oCurrent)
    {
        if (checkControllingSkill())
        {
            if (_oCurrent.m_bConsumeAPs)
            {
                return true;
            }
            if (anyStepTargetConsumesAP())
            {
                return false;
            }
            StepTarget oTarget = null;
            for (int i = 0; i < getStepTargets().Length; i++)
            {
                StepCondition oCondition = getStepTargets()[i].GetComponentInParent<StepCondition>();
                if (oCondition != null)
                {
                    if (oCondition.m_aoStepTargetsInConditions.Contains(getStepTargets()[i]))
                    {
                        oTarget = getStepTargets()[i];
                    }
                }
                else
                {
                    oTarget = getStepTargets()[i];
                }
            }
            return oTarget == _oCurrent;
        }
        else
        {
            return _oCurrent.m_bConsumeAPs;
        }
    }

    public bool anyStepTargetConsumesAP()
    {
        for (int i = 0; i < getStepTargets().Length; i++)
        {
            if (getStepTargets()[i].m_bConsumeAPs)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// For skills with neither command nor control steps: a flagged step is the initial target; if
    /// any other step is flagged, none is; otherwise only the last StepTarget is.
    /// </summary>
    public bool isSkillInitialStepTarget(StepTarget _oCurrent)
    {
        if (checkControllingSkill())
        {
            if (_oCurrent.m_bConsumeAPs)
            {
                return true;
            }
            for (int i = 0; i < getStepTargets().Length; i++)
            {

                if (getStepTargets()[i].m_bConsumeAPs)
                {
                    return false;
                }
            }
            StepTarget[] aoStepTargets = getStepTargets();
            return aoStepTargets[aoStepTargets.Length - 1] == _oCurrent;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// True only when the skill has neither a StepCommand nor a StepControl.
    /// </summary>
    private bool checkControllingSkill()
    {
        return !isCommandSkill()
            && !isControlling();
    }

    /// <summary>
    /// Counts down while a cooldown or warmup is configured, stops at zero, and ends warmup when
    /// the count reaches zero.
    /// </summary>
    public void addTurn()
    {
        if (m_iCooldown > 0 || m_iWarmup > 0)
        {
            if (m_iTurnsLeft != 0)
            {
                m_iTurnsLeft--;
                if (m_bWarmup && m_iTurnsLeft == 0)
                {
                    m_bWarmup = false;
                }
            }
        }
    }

    /// <summary>
    /// Checks that a named result exists. Names containing "self" need an owner, and 't', 'a', 's'
    /// and 'c' prefixes look in targets, areas, spawns and colliders. The name must be non-empty.
    /// </summary>
    public static bool checkStrings(string _sName, GameEntity _oOwner, Skill _oSkill)
    {
        if (_sName.Contains("self"))
        {
            return _oOwner != null;
        }
        else
        {
            if (_sName[0] == 't')
            {
                return _oSkill.m_aoTargets.ContainsKey(_sName);
            }
            else
            if (_sName[0] == 'a')
            {
                return _oSkill.m_aoAreas.ContainsKey(_sName);
            }
            else
            if (_sName[0] == 's')
            {
                return _oSkill.m_aoSpawns.ContainsKey(_sName);
            }
            else
            if (_sName[0] == 'c')
            {
                return _oSkill.m_aoColliders.ContainsKey(_sName);
            }
            else
            if (_sName.Contains("mc"))
            {
                // Reached only when the first letter is none of t, a, s or c, so move names such
                // as "mc1" are matched here.
                return _oSkill.m_aoMoves.ContainsKey(_sName);
            }
        }

        // Names with any other form, such as "fx1", are accepted without a lookup.
        return true;
    }

    public Area getArea(string _sName)
    {
        if (!m_aoAreas.ContainsKey(_sName))
        {
            return null;
        }
        return m_aoAreas[_sName];
    }

    public Target getTarget(string _sName)
    {
        if (!m_aoTargets.ContainsKey(_sName))
        {
            return null;
        }
        return m_aoTargets[_sName];
    }

    public Move getMove(string _sName)
    {
        if (!m_aoMoves.ContainsKey(_sName))
        {
            return null;
        }
        return m_aoMoves[_sName];
    }

    public void removeTargetFromDic(Target _oTarget)
    {
        foreach (KeyValuePair<string, Target> kvp in m_aoTargets)
        {
            if (kvp.Value == _oTarget)
            {
                // The loop breaks right after Remove because changing the dictionary would
                // invalidate the enumeration.
                m_aoTargets.Remove(kvp.Key);
                break;
            }
        }
    }

    /// <summary>
    /// Returns the last value in enumeration order; it throws when no target exists.
    /// </summary>
    public Target getLastTarget()
    {
        return m_aoTargets.Values.Last();
    }

    public GameEntity getSpawn(string _sName)
    {
        if (!m_aoSpawns.ContainsKey(_sName))
        {
            return null;
        }
        return m_aoSpawns[_sName];
    }
    public GameEntity getCollider(string _sName)
    {
        if (!m_aoColliders.ContainsKey(_sName))
        {
            return null;
        }
        return m_aoColliders[_sName];
    }

    public GameObject getFX(string _sName)
    {
        if (!m_aoFXs.Keys.Contains(_sName))
        {
            return null;
        }
        return m_aoFXs[_sName];
    }

    /// <summary>
    /// Names come from the current count: the first area is "a1", the second "a2"; the other create
    /// methods use t, mc, s, c and fx.
    /// </summary>
    public void createArea(Area _oArea)
    {
        m_aoAreas["a" + (m_aoAreas.Count + 1).ToString()] = _oArea;
    }
    public void createTarget(Target _oSkillTarget)
    {
        m_aoTargets["t" + (m_aoTargets.Count + 1).ToString()] = _oSkillTarget;
    }
    public void createMove(Move _oMove)
    {
        m_aoMoves["mc" + (m_aoMoves.Count + 1).ToString()] = _oMove;
    }
    public void createSpawn(GameEntity _oSpawn, bool _bDestroyAtEnd)
    {
        m_aoSpawns["s" + (m_aoSpawns.Count + 1).ToString()] = _oSpawn;
        m_abDestroySpawned.Add(_bDestroyAtEnd);
    }
    public void createColliders(GameEntity _oSpawn)
    {
        m_aoColliders["c" + (m_aoColliders.Count + 1).ToString()] = _oSpawn;
    }
    public void createFX(GameObject _oFX)
    {
        m_aoFXs["fx" + (m_aoFXs.Count + 1).ToString()] = _oFX;
    }
    /// <summary>
    /// Cleans every step and empties all per-run dictionaries. With _bDestroySpawned it first
    /// clears the dictionaries of skills running on spawns, then destroys all spawns, FX and
    /// colliders; otherwise only destroy-at-end spawns are removed.
    /// </summary>
    public void clearDictionaries(bool _bDestroySpawned = false)
    {
        for (int i = 0; i < m_aoAllSteps.Count; i++)
        {
            m_aoAllSteps[i].cleanStep();
        }
        m_aoAreas.Clear();
        m_aoTargets.Clear();
        m_aoMoves.Clear();

        if (_bDestroySpawned)
        {
            for (int i = 0; i < m_aoSpawns.Count; i++)
            {
                if (m_aoSpawns.ElementAt(i).Value.m_oSkills?.m_oActiveSkill != null)
                {
                    m_aoSpawns.ElementAt(i).Value.m_oSkills.m_oActiveSkill.clearDictionaries(_bDestroySpawned);
                }
            }
        }
        clearSpawns(_bDestroySpawned);
        if (_bDestroySpawned)
        {
            destroyColliders();
        }
        m_aoSpawns.Clear();
        m_abDestroySpawned.Clear();
        m_aoColliders.Clear();
        m_aoFXs.Clear();
    }

    /// <summary>
    /// With _oDestroy, only that spawn is destroyed, if it is flagged, and its entries are removed
    /// from both parallel collections. Otherwise flagged spawns, or all when _bDestroy is set, are
    /// destroyed and the collections are left for the caller to clear.
    /// </summary>
    public void clearSpawns(bool _bDestroy = false, GameEntity _oDestroy = null)
    {
        List<int> aoIndexToRemove = new List<int>();
        if (_bDestroy)
        {
            destroyFXs();
        }

        for (int i = 0; i < m_aoSpawns.Count; i++)
        {
            if (_oDestroy != null)
            {
                if (m_aoSpawns.ElementAt(i).Value == _oDestroy)
                {
                    if (m_abDestroySpawned[i])
                    {
                        m_aoSpawns.ElementAt(i).Value.destroyGameEntity(false, true, false);
                        aoIndexToRemove.Add(i);
                    }
                }
            }
            else if (m_abDestroySpawned[i] || _bDestroy)
            {
                m_aoSpawns.ElementAt(i).Value.destroyGameEntity(false, true, true);
            }
        }
        // Both the flag list and the dictionary drop the same index, which keeps them aligned.
        for (int i = 0; i < aoIndexToRemove.Count; i++)
        {
            m_abDestroySpawned.RemoveAt(aoIndexToRemove[i]);
            m_aoSpawns.Remove(m_aoSpawns.ElementAt(aoIndexToRemove[i]).Key);
        }
    }
    /// <summary>
    /// Same selection as clearSpawns, but the spawns are hidden instead of destroyed.
    /// </summary>
    public void hideSpawns(bool _bDestroy = false, GameEntity _oDestroy = null)
    {
        for (int i = 0; i < m_aoSpawns.Count; i++)
        {
            if (_oDestroy != null)
            {
                if (m_aoSpawns.ElementAt(i).Value == _oDestroy)
                {
                    if (m_abDestroySpawned[i])
                    {
                        m_aoSpawns.ElementAt(i).Value.showCharacterAndLifeAndMarkers(false);
                    }
                }
            }
            else if (m_abDestroySpawned[i] || _bDestroy)
            {
                m_aoSpawns.ElementAt(i).Value.showCharacterAndLifeAndMarkers(false);
            }
        }       
    }
    public void destroyColliders()
    {
        for (int i = 0; i < m_aoColliders.Count; i++)
        {
            m_aoColliders.ElementAt(i).Value.destroyGameEntity(false, false, false);
        }
    }

    /// <summary>
    /// Stops only the steps whose state component is currently enabled.
    /// </summary>
    public void stopSteps()
    {
        for (int i = 0; i < m_aoAllSteps.Count; i++)
        {
            if (m_aoAllSteps[i].m_oState.enabled)
            {
                m_aoAllSteps[i].stopStep();
            }
        }
    }

    /// <summary>
    /// True when a step is thinking before the scan reaches a StepTarget that is moving; such a
    /// target ends the scan with false.
    /// </summary>
    public bool isThinking()
    {
        for (int i = 0; i < m_aoAllSteps.Count; i++)
        {
            if (m_aoAllSteps[i].isThinking())
            {
                return true;
            }
            StepTarget oTarget = m_aoAllSteps[i] as StepTarget;
            if (oTarget != null)
            {
                if (oTarget.isMoving())
                {
                    return false;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// AI score: the sum of each step's score; getScoreDamage sums step damage the same way.
    /// </summary>
    public float calculateScore()
    {
        float fScore = 0;
        for (int i = 0; i < m_aoAllSteps.Count; i++)
        {
            fScore += m_aoAllSteps[i].calculateScore();
        }
        return fScore;
    }

    public void setIsAI(bool _bIA)
    {
        for (int i = 0; i < m_aoAllSteps.Count; i++)
        {
            m_aoAllSteps[i].m_bIsAI = _bIA;
        }
    }

    /// <summary>
    /// Reads the AI flag from the first step; a skill without steps is never AI.
    /// </summary>
    public bool isAI()
    {
        return m_aoAllSteps.Count > 0 && m_aoAllSteps[0].m_bIsAI;
    }

    public float getScoreDamage()
    {
        float fScore = 0;
        for (int i = 0; i < m_aoAllSteps.Count; i++)
        {
            fScore += m_aoAllSteps[i].getDamage();
        }
        return fScore;
    }

    public Sprite getIcon()
    {
        return m_oIcon;
    }

    /// <summary>
    /// Appends a rarity numeral to the base key: "fire" gives "fireI", "fireII", "fireIII" or
    /// "fireIV" from Common to Heroic. Legendary and other rarities keep the bare key.
    /// </summary>
    public string getI2Key()
    {
        string sKey = m_sActionI2Key;
        switch (m_eSkillRarity)
        {
            case eSkillRarity.Common:
                sKey += "I";
                break;

            case eSkillRarity.Rare:
                sKey += "II";
                break;

            case eSkillRarity.Epic:
                sKey += "III";
                break;

            case eSkillRarity.Heroic:
                sKey += "IV";
                break;

            case eSkillRarity.Legendary:
                break;

            default:
                break;
        }
        return sKey;
    }

    /// <summary>
    /// Titles use the base key without the rarity numeral.
    /// </summary>
    public string getName()
    {
        string sName = Utils.getTranslation(m_sActionI2Key + "_title", "skills", false);
        if (Utils.isNullOrEmpty(sName))
        {
            return m_sActionI2Key;
        }
        return sName;
    } 

    /// <summary>
    /// Descriptions use the rarity-suffixed key and go through the same brace parsing as the raw
    /// description.
    /// </summary>
    public string getDescription()
    {
        return getSkillDescription(Utils.getTranslation(getI2Key() + "_description", "skills", false));
    }

    public int getRank()
    {
        return m_iRank;
    }
    public eSkillRarity getRarity()
    {
        return m_eSkillRarity;
    }

    public string getID()
    {
        return ID;
    }

    public ILevelUpReward getUpgradedVersion()
    {
        return m_oSkillVersions.getUpgradedReward();
    }
    public ILevelUpReward getPreviousVersion()
    {
        return m_oSkillVersions.getPreviousReward();
    }
    public int getCost()
    {
        return m_iCost;
    }
    public List<ILevelUpReward> getRemoveWhenObtained()
    {
        return m_aoRemoveWhenObtained.getRewards();
    }
    public List<ILevelUpReward> getRequisites()
    {
        return m_aoRequisites.getRewards();
    }

    /// <summary>
    /// Searches only the SkillVariant components on the skill's own GameObject; returns null when
    /// no key matches.
    /// </summary>
    public SkillVariant getSkillVariant(string _sVariant)
    {
        SkillVariant[] aoSkillVariants = GetComponents<SkillVariant>();
        foreach(SkillVariant oSkillVariant in aoSkillVariants)
        {
            if (oSkillVariant.m_sKey == _sVariant)
                return oSkillVariant;
        }
        return null;
    }

    public void resetSkillVariants()
    {
        SkillVariant[] aoSkillVariants = GetComponents<SkillVariant>();
        foreach (SkillVariant oSkillVariant in aoSkillVariants)
        {
            oSkillVariant.reset();
        }
    }

    public void setTurnsLeft(int _iTurnsLeft)
    {
        m_iTurnsLeft = _iTurnsLeft;
    }

    public void setUses(int _iUses)
    {
        m_iCurrentUses = _iUses;
    }

    /// <summary>
    /// Only repeatable skills that forbid repeated targets record and block entities.
    /// </summary>
    public bool isTargetUnavailableFromRepeating(GameEntity _oE)
    {
        return m_bRepeatable && m_bCannotRepeatTargets && m_aoRepeatedEntities.Contains(_oE);
    }

    public void dontRepeatEntity(GameEntity _oE)
    {
        if (m_bRepeatable && m_bCannotRepeatTargets)
        {
            m_aoRepeatedEntities.Add(_oE);
        }
    }

    public void clearRepeatedEntitiesList()
    {
        if (m_bRepeatable && m_bCannotRepeatTargets)
        {
            m_aoRepeatedEntities.Clear();
        }
    }

    /// <summary>
    /// Checks the flags of damage actions only; other actions are ignored.
    /// </summary>
    public bool hasDamageTypeInSkillActions(eDamageType _eDamageType)
    {
        for (int i = 0; i < getActions().Count; i++)
        {
            if (getActions()[i].isDamageAction() && getActions()[i].m_eDamageType.HasFlag(_eDamageType))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Combines the damage types of all damage actions into one flag set, which is 0 when there are
    /// none.
    /// </summary>
    public eDamageType getDamageTypeInSkillActions()
    {
        eDamageType eRet = ((eDamageType)0);
        for (int i = 0; i < getActions().Count; i++)
        {
            if (getActions()[i].isDamageAction())
                eRet |= getActions()[i].m_eDamageType;
        }

        return eRet;
    }
}
