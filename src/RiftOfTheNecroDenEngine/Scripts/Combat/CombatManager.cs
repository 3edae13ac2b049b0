/*
 * Runs a turn-based combat encounter as a scene-wide singleton state machine. It registers every
 * subscene entity into category lists, starts and ends combat, and each frame drives entity
 * updates, queued skills, floating numbers, link UIs and delayed idle animations. prepareSubscene
 * resets the lists and spawns the teams that activateCombat then starts. updateEntities is the
 * per-frame driver for skills and visuals, while updateCombat checks end conditions or advances
 * the current team. Combat closes through endCombat with doEndCombatStuff, or through quit, and
 * cleanNode then destroys entities and empties every shared list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.VFX;
using UnityEngine.Events;
using RiftAnalytics;

public class CombatManager : StateMachineSingleton<CombatManager>
{
    /// <summary>
    /// Per-entity queue that shows floating numbers one at a time: the current display stays until
    /// its delay timer ends, then the next waiting one starts. A new number is merged into a
    /// waiting display of the same kind when possible, so a burst of hits can show as fewer,
    /// combined numbers.
    /// </summary>
    public class EntityNumberQueue
    {
        /// <summary>
        /// The display already started; it has been dequeued, so merges only ever touch numbers
        /// that are still waiting, never the one on screen.
        /// </summary>
        private NumberDisplay m_oCurrentDisplay;
        private Queue<NumberDisplay> m_oQueuedNumbers = new Queue<NumberDisplay>();

        /// <summary>
        /// Tries the waiting displays in queue order and stops at the first one that absorbs the
        /// new number. On true, the new number's object has already been destroyed, so the caller
        /// must not enqueue it.
        /// </summary>
        public bool tryMergeWithExisting(NumbersUI _oNewNumber)
        {
            foreach (NumberDisplay display in m_oQueuedNumbers)
            {
                if (display.m_oNumberUI != null && tryMergeNumbers(display.m_oNumberUI, _oNewNumber))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Merges only same-kind pairs: damage into damage, heal into heal, and status into status
        /// only when both carry the same eStatus. For damage, only index 0 of the new number's
        /// damage types is added to the existing one.
        /// </summary>
        private bool tryMergeNumbers(NumbersUI _oExisting, NumbersUI _oNew)
        {
            if (_oExisting is DamageNumbersUI damageExisting)
            {
                if (_oNew is DamageNumbersUI damageNew)
                {
                    damageExisting.addDamage(damageNew.m_aoDamagesTypes[0]);
                    Utils.destroy(_oNew.gameObject, 0f, false);
                    return true;
                }
            }

            if (_oExisting is HealNumbersUI healExisting)
            {
                if (_oNew is HealNumbersUI healNew)
                {
                    healExisting.addHeal(healNew.m_aoHealType);
                    Utils.destroy(_oNew.gameObject, 0f, false);
                    return true;
                }
            }

            if (_oExisting is StatusNumbersUI statusExisting)
            {
                if (_oNew is StatusNumbersUI statusNew && statusNew.m_eStatus == statusExisting.m_eStatus)
                {
                    statusExisting.addValue(statusNew);
                    Utils.destroy(_oNew.gameObject, 0f, false);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Appends at the tail; the display is not started here but later, by updateAnimation.
        /// </summary>
        public void enqueue(NumberDisplay _oDisplay)
        {
            m_oQueuedNumbers.Enqueue(_oDisplay);
        }

        /// <summary>
        /// Called every frame through updateNumbers, and starts at most one display per call. With
        /// a 0.3 s delay and three queued hits, the second starts once the first's timer has run,
        /// and the third 0.3 s after that. A finished display is dropped without cleanup, so its
        /// NumbersUI object is not destroyed here.
        /// </summary>
        public void updateAnimation()
        {
            if (m_oCurrentDisplay != null && m_oCurrentDisplay.isDelayForNextFinished())
            {
                m_oCurrentDisplay = null;
            }

            if (m_oCurrentDisplay == null && m_oQueuedNumbers.Count > 0)
            {
                m_oCurrentDisplay = m_oQueuedNumbers.Dequeue();
                m_oCurrentDisplay.start();
            }
        }

        /// <summary>
        /// Empty means nothing playing and nothing waiting; updateNumbers uses this to drop the
        /// queue from its dictionary.
        /// </summary>
        public bool isEmpty()
        {
            return m_oCurrentDisplay == null && m_oQueuedNumbers.Count == 0;
        }

        /// <summary>
        /// Force-destroys the playing number and every waiting one, so no orphaned number objects
        /// remain once an entity's queue is discarded.
        /// </summary>
        public void clear()
        {
            if (m_oCurrentDisplay != null)
            {
                m_oCurrentDisplay.cleanup(_bForceDestroy: true);
                m_oCurrentDisplay = null;
            }

            while (m_oQueuedNumbers.Count > 0)
            {
                NumberDisplay display = m_oQueuedNumbers.Dequeue();
                display.cleanup(_bForceDestroy: true);
            }

            m_oQueuedNumbers.Clear();
        }
    }

    // Combat
    [HeaderAttribute("Combat States")]
    public State m_oStateCombatEnd;
    /// <summary>
    /// HOC events played by quit after combat has been torn down.
    /// </summary>
    public GameObject m_oQuitCombatHOCEvents;

    [HeaderAttribute("Combat Data")]
    public CombatData m_oCombatData;
    /// <summary>
    /// Reset to 0 by activateCombat and incremented by checkNextTeam each time the turn comes back
    /// to m_iInitialTeamIndex; the SURVIVE_N_ROUNDS objective compares against it.
    /// </summary>
    public int m_iCurrentRound;
    /// <summary>
    /// Set true at the end of activateCombat and false at the start of endCombat;
    /// reCalculateCovers, updateNumbers and updateCombat's flow key off it.
    /// </summary>
    public bool m_bInCombat;

    //Teams
    [NonSerialized]
    public List<Team> m_aoTeams = new List<Team>();

    [HeaderAttribute("Team")]
    public GameObject m_oActorPrefab;
    public Team m_oTeamPrefab;
    public int m_iInitialTeamIndex;
    /// <summary>
    /// Index into m_aoTeams of the team whose turn it is. Index 0 is the human team created first
    /// in prepareSubscene, which IsAdventurersTurn relies on.
    /// </summary>
    private int m_iCurrentTeamIndex;

    [NonSerialized]
    public Transform m_oTriggersRoot;

    //Entities
    [SerializeField]
    private List<GameEntity> m_aoAllEntities = new List<GameEntity>();
    /// <summary>
    /// NPCs from the subscene. They get only animation and UI updates each frame and are not added
    /// to the all-entities list, so target and cover queries built on that list do not see them.
    /// </summary>
    private List<GameEntity> m_aoOtherEntities = new List<GameEntity>();
    private List<GameEntity> m_aoAllies = new List<GameEntity>();
    private List<GameEntity> m_aoEnemies = new List<GameEntity>();
    /// <summary>
    /// Entities already updated this frame through the skill queue; rebuilt by
    /// updateSkillsAndCheckIfStopped so updateEntitiesAndSkills does not update them a second time.
    /// </summary>
    private List<GameEntity> m_aoUsedEntities = new List<GameEntity>();
    /// <summary>
    /// Allies, enemies and props that get a full update every frame. Zones, scene assets and
    /// projectiles are only in the all-entities list, and NPCs only in the other-entities list.
    /// </summary>
    private List<GameEntity> m_aoUpdatableEntities = new List<GameEntity>();

    [SerializeField]
    private Transform m_trPathControllerParent;

    public const float SKIN_WIDTH = 0.01f;

    //Combat Skills
    [NonSerialized]
    [HeaderAttribute("Combat Skills")]
    public List<Skill> m_aoPreviewedEventSkill = new List<Skill>();
    [NonSerialized]
    public List<Skill> m_aoToCancelSkill = new List<Skill>();
    [NonSerialized]
    public List<Skill> m_aoPooledSkills = new List<Skill>();
    [NonSerialized]
    public List<GameEntity> m_aoPreviewedOnMultiturnEntities = new List<GameEntity>();
    [NonSerialized]
    public List<(Skill, bool)> m_aoPreviewedOnSpawnedEntities = new List<(Skill, bool)>();
    [NonSerialized]
    public List<(GameEntity, Skill)> m_aoPreviewedSkills = new List<(GameEntity, Skill)>();
    [NonSerialized]
    public List<(GameEntity, ImpassOnEventSkill)> m_aoPreviewedOnEventSkills = new List<(GameEntity, ImpassOnEventSkill)>();
    [NonSerialized]
    public List<(GameEntity, Skill)> m_aoContactedEntitiesBySkill = new List<(GameEntity, Skill)>();

    /// <summary>
    /// Queue of running skills. Normal entries are appended and end-queue entries inserted at index
    /// 0; since updateSkillsAndCheckIfStopped walks it from the end, the most recently appended
    /// entry runs first each frame and end-queue entries run last.
    /// </summary>
    public List<EntitiesAndSkills> m_aoEntitiesWithSkillToUpdate = new List<EntitiesAndSkills>();
    /// <summary>
    /// Step triggers ticked at the start of every skill update, before the skill queue is
    /// processed.
    /// </summary>
    public List<StepTrigger> m_aoActiveTriggersCount = new List<StepTrigger>();
    /// <summary>
    /// Materials collected during combat per item; doEndCombatStuff credits them to the run and
    /// resetLists empties the dictionary.
    /// </summary>
    public Dictionary<emItem, int> m_aoRecoverableResources = new Dictionary<emItem, int>();

    [HeaderAttribute("Constants")]
    public float m_fTentativeBlinkTime = 0.2f;
    public float m_fContactDistance = 0.15f;
    public float m_fCourtesyDistance = 0.25f;
    public float m_fDistanceForShortMoves = 1f;

    [HeaderAttribute("FXs")]
    [SerializeField]
    private List<StatusFXs> m_aoStatusFXs = new List<StatusFXs>();
    [SerializeField]
    private List<SceneEventsFXs> m_aoSceneEventsFXs = new List<SceneEventsFXs>();
    [SerializeField]
    private List<ElementSourceFXs> m_aoOnDestroySourceFXs = new List<ElementSourceFXs>();

    // Links UI
    private Dictionary<GameEntity, Dictionary<GameEntity, UIVitalLink>> m_dEntitiesLinksUI = new Dictionary<GameEntity, Dictionary<GameEntity, UIVitalLink>>();

    /// <summary>
    /// Accumulated threat keyed first by the attacked entity and then by the attacker; addThreat
    /// writes it and getThreat adds it on top of the base threat.
    /// </summary>
    private Dictionary<GameEntity, Dictionary<GameEntity, float>> m_aoThreatedEntities = new Dictionary<GameEntity, Dictionary<GameEntity, float>>();

    /// <summary>
    /// One number queue per entity, created on demand by addEntityNumbers and removed once empty by
    /// updateNumbers.
    /// </summary>
    private Dictionary<GameEntity, EntityNumberQueue> m_dEntityNumberQueues = new Dictionary<GameEntity, EntityNumberQueue>();
    [NonSerialized]
    public List<NumbersUI> m_aoNumbersSpawned = new List<NumbersUI>();

    private UnityEvent m_oOnPrepareCombatSceneEvent = new UnityEvent();

    /// <summary>
    /// Exposes the private event that activateCombat invokes once teams have started and the start
    /// analytics have been sent.
    /// </summary>
    public UnityEvent OnCombatStartedReplayEvent
    {
        get { return m_oOnPrepareCombatSceneEvent; }
    }

    [NonSerialized]
    public int m_iXPForKilledEnemies = 0;

    //Skills
    [HeaderAttribute("Common Skills")]
    public Skill m_oEscapeGrabSkill;
    public Skill m_oUnsinkSkill;

    [Serializable]
    public class StatusFXs
    {
        public eStatus m_eStatus;
        public SpawnFX[] m_aoSpawnFX = null;
    }

    [Serializable]
    public class ElementSourceFXs
    {
        public eSource m_eSource;
        public GameObject m_oParticleSystem = null;
    }

    [Serializable]
    public class SceneEventsFXs
    {
        public DialogueSceneEvent.eEntityEventType m_eEvent;
        public SpawnFX[] m_aoSpawnFX = null;
    }

    [Serializable]
    public class EntitiesAndSkills
    {
        public GameEntity m_oEntity;
        public Skill m_oSkill;
        public bool m_bStop; // Indicates that if the entity preforms this skill all remaining entities should stop skill execution
        /// <summary>
        /// Set by forceMultiturnEntitySkillToUpdate; it lets the entry run from the queue even
        /// while its skill is inside its multiturn phase.
        /// </summary>
        public bool m_bForceMultiturn;
        /// <summary>
        /// Filled from the end-queue flag. Once any other entry has run in a frame, an entry with
        /// this flag is skipped for that frame.
        /// </summary>
        public bool m_bWaitingUntilAllSkillsFinished;

        public EntitiesAndSkills(GameEntity _oPerformer, Skill _oSkill, bool _bStop = false, bool _bWaitingUntilAllSkillsFinished = false)
        {
            m_oEntity = _oPerformer;
            m_oSkill = _oSkill;
            m_bStop = _bStop;
            m_bWaitingUntilAllSkillsFinished = _bWaitingUntilAllSkillsFinished;
        }
    }

    /// <summary>
    /// Pairs a spawned number with its entity and the delay before that entity's next number may
    /// start; start places and plays it only once.
    /// </summary>
    [Serializable]
    public class NumberDisplay
    {
        public GameEntity m_oEntity;
        public NumbersUI m_oNumberUI;
        public float m_fDelay;

        private Timer m_oTimerDelayForNext;

        private bool m_bIsAnimating;

        public NumberDisplay(GameEntity _oEntity, NumbersUI _oNumberUI, float _fDisplayDuration)
        {
            m_oEntity = _oEntity;
            m_oNumberUI = _oNumberUI;
            m_fDelay = _fDisplayDuration;
            m_bIsAnimating = false;
        }

        public void start()
        {
            if (!m_bIsAnimating && m_oNumberUI != null)
            {
                // Places the number two thirds of the entity's UI height above its UI position:
                // with a UI height of 2 it appears 1.32 units up.
                m_oNumberUI.transform.SetPositionAndRotation(m_oEntity.getUIPosition(true) + Vector3.up * m_oEntity.getUIHeight() * 0.66f, Quaternion.identity);
                m_bIsAnimating = true;
                m_oNumberUI.start();

                // The delay timer starts together with the number, so the next number's start is
                // measured from this one's start, not from the end of its animation.
                m_oTimerDelayForNext = new Timer(m_fDelay, eType.StopWhenPaused);
                m_oTimerDelayForNext.start();
            }
        }

        /// <summary>
        /// False until start has run, so a display that never started never counts as finished.
        /// </summary>
        public bool isDelayForNextFinished()
        {
            return m_bIsAnimating && m_oTimerDelayForNext != null && m_oTimerDelayForNext.isFinished();
        }

        /// <summary>
        /// Without _bForceDestroy only the timer reference is dropped and the NumbersUI is left in
        /// place.
        /// </summary>
        public void cleanup(bool _bForceDestroy)
        {
            if (m_oNumberUI != null && _bForceDestroy)
            {
                Utils.destroy(m_oNumberUI.gameObject, 0);
            }
            m_oTimerDelayForNext = null;
        }
    }

    public int m_iAlliesKilled;
    public int m_aoActionsExecuted;
    public string m_oLastSkillIDExecuted;

    [HeaderAttribute("Size")]
    [SerializeField]
    private PhysicsMaterial[] m_aoMaterials;

    [NonSerialized]
    public Loot m_oEndCombatLoot;

    public float m_iTotalLifeTeamStart = 0;
    public float m_iTotalLifeTeamEnd = 0;

    public bool TEST_COVERED_ALWAYS_ON = false;

    public Transform PathControllerParent
    {
        get { return m_trPathControllerParent; }
    }

    private bool m_bFeatureVisible = true;

    private bool m_bEnableReposition = true;
    private bool m_bEnableNavMeshReposition = true;

    private bool m_bStoppingSkillExecuting;

    public List<GameEntity> m_aoEntitiesStumbling = new List<GameEntity>();

    public bool EnableReposition
    {
        get { return m_bEnableReposition; }
        set { m_bEnableReposition = value; }
    }

    public bool EnableNavMeshReposition
    {
        get { return m_bEnableNavMeshReposition; }
        set { m_bEnableNavMeshReposition = value; }
    }

    public bool CheckForMoreObjectives
    {
        get { return m_bCheckForMoreObjectives; }
        set { m_bCheckForMoreObjectives = value; }
    }

    /// <summary>
    /// Creates the trigger root once for the singleton's lifetime and subscribes to scene exits so
    /// combat objectives are cleared whenever a scene is left.
    /// </summary>
    public override void Awake()
    {
        base.Awake();

        //Triggers CacheRoots
        m_oTriggersRoot = Utils.createChild(transform, "triggerTransform");

        StateMachineSingleton<LoadingManager>.Instance.subscribeOnExitedScene(clearCombatOnSceneExit);
    }

    /// <summary>
    /// Starts combat on entities already registered by prepareSubscene. Objectives are replaced,
    /// round and statistics counters reset, combat data prepared, and every team told to start
    /// before the starting life total is taken. Analytics, the replay event and the start bark
    /// follow, then UIs and cursor targets are switched on. The in-combat flag is set only near the
    /// end, and activate switches this state machine on last.
    /// </summary>
    public void activateCombat(CombatObjective[] _oCombatObjectives)
    {
        m_oCombatData.m_aoCombatObjectives.Clear();
        m_oCombatData.m_aoCombatObjectives.AddRange(_oCombatObjectives);

        m_iCurrentTeamIndex = m_iInitialTeamIndex;
        m_iCurrentRound = 0;

        m_iTotalLifeTeamStart = 0;
        m_iTotalLifeTeamEnd = 0;

        m_iAlliesKilled = 0;

        m_oCombatData.prepareCombat();

        //Getting teams ready to start combat
        for (int i = 0; i < m_aoTeams.Count; i++)
        {
            m_aoTeams[i].startCombat();
        }

        // Team 0 is the human team. Each member's current life is truncated to int before it is
        // added, so lives of 12.7 and 30.2 give 42.
        List<GameEntity> aoAllies = m_aoTeams[0].getMembers();
        for (int i = 0; i < aoAllies.Count; i++)
        {
            GameEntity oAlly = aoAllies[i];
            string iEntityID = oAlly.InstanceID;
            m_iTotalLifeTeamStart += (int)oAlly.m_oCombat.m_fCurrentLife;
        }

        // Enemies are reported exactly as prepareSubscene registered them.
        SceneSingleton<AnalyticsManager>.Instance.handleRiftEvent(new start_combat(m_aoEnemies.ToArray()));

        OnCombatStartedReplayEvent.Invoke();

        SceneSingleton<BarkManager>.Instance.sendEventFrom(new BarkEventCustom(eBarkEvent.OnStartCombat), null);

        // Turns UI and cursor targets on for every entity, then source-type entities are switched
        // back off as cursor targets.
        setActiveUIAndCursorTargets(true, m_aoAllEntities);

        showAllEntityTypeCursorTarget(false, eEntityType.SOURCE);

        // On boss nodes the regular combat music is not started here.
        if (!NodeInfo.NodeInfoMap.isBossType())
        {
            SceneSingleton<SoundManager>.Instance.playCombatMusic();
        }

        m_bInCombat = true;
        GameUtils.checkEntityChangesOnScene();

        activate();
    }

    /// <summary>
    /// Builds the entity lists for a subscene before combat starts. resetLists runs first so
    /// nothing from a previous node survives. The human team is created before the enemy team, so
    /// it takes index 0 and its members head the ally list. Passives are initialized only after
    /// every entity is registered, UIs stay hidden until activateCombat, and the nav mesh is built
    /// last, once all entities are in place.
    /// </summary>
    public void prepareSubscene(SubScene _oSubScene)
    {
        m_oEndCombatLoot = new Loot();
        m_aoActionsExecuted = 0;
        m_bCheckForMoreObjectives = false;

        resetLists();

        _oSubScene.activate();

        //Spawning all teams 
        createHumanTeam(_oSubScene);
        // Bark indices are assigned from the ally list as it stands right after the human team was
        // added.
        SceneSingleton<BarkManager>.Instance.assignHeroesBarkIndex(m_aoAllies);

        createEnemyTeam(_oSubScene);

        //Independent entities
        prepareOtherEntities(_oSubScene);

        for (int e = 0; e < m_aoAllEntities.Count; e++)
        {
            m_aoAllEntities[e].m_oSkills?.initializePassives();
        }

        SceneSingleton<CommonStats>.Instance.checkSpawns();
        SceneSingleton<ZoneManager>.Instance.prepareZones();
        setActiveUIAndCursorTargets(false, m_aoAllEntities);
        SceneSingleton<PathfindingManager>.Instance.buildNavMesh();
    }

    /// <summary>
    /// Instantiates a team, fills it from the subscene as the human team and registers its members
    /// as allies.
    /// </summary>
    public void createHumanTeam(SubScene _oSubScene)
    {
        Team oTeam = Instantiate(m_oTeamPrefab);

        oTeam.prepareHuman(_oSubScene);
        m_aoTeams.Add(oTeam);

        addAllies(oTeam.getMembers());
    }

    public void createEnemyTeam(SubScene _oSubScene)
    {
        // The difficulty manager is given every enemy child, active or not, while the team is
        // built only from the children that are active once chooseEntities returns.
        _oSubScene.getDifficultyManager().chooseEntities(_oSubScene.m_oEnemiesTransform.GetComponentsInChildren<GameEntity>(true), GameCommon.CurrentRun.getDifficulty());

        Team oTeam = Instantiate(m_oTeamPrefab);
        oTeam.prepareAI(_oSubScene.m_oEnemiesTransform.GetComponentsInChildren<GameEntity>(false));
        m_aoTeams.Add(oTeam);

        addEnemies(oTeam.getMembers());
    }

    /// <summary>
    /// Registers the subscene's non-team entities. NPCs are flagged, initialized without a team,
    /// kept only in the other-entities list with hidden UI, and recorded as seen. Props are
    /// updatable, while zones and scene assets only join the all-entities list. Extra allies under
    /// the allies-in-combat transform are flagged autonomous and added to the human team.
    /// </summary>
    private void prepareOtherEntities(SubScene _oSubScene)
    {
        foreach (GameEntity oGameEntity in _oSubScene.m_oSceneEntitiesTransform.GetComponentsInChildren<GameEntity>(false))
        {
            // The NPC bit is OR-ed in, so any type bits set in the scene are kept.
            oGameEntity.m_eEntityType |= eEntityType.NPC;
            oGameEntity.initializeEntity(null, null, null, false, false);

            m_aoOtherEntities.Add(oGameEntity);
            setActiveUIAndCursorTarget(false, oGameEntity);

            DataManager.SaveDataRun.addEntitySeen(oGameEntity);
        }

        GameEntity[] aoProps = _oSubScene.m_oPropsTransform.GetComponentsInChildren<GameEntity>(false);
        for (int i = 0; i < aoProps.Length; i++)
        {
            aoProps[i].initializeEntity(null, null, null, false, false);
            addProp(aoProps[i]);
        }

        aoProps = _oSubScene.m_oSceneZonesTransform.GetComponentsInChildren<GameEntity>(false);
        for (int i = 0; i < aoProps.Length; i++)
        {
            aoProps[i].initializeEntity(null, null, null, false, false);
            addOther(aoProps[i]);
        }

        aoProps = _oSubScene.m_oSceneAssetsTransform.GetComponentsInChildren<GameEntity>(false);
        for (int i = 0; i < aoProps.Length; i++)
        {
            aoProps[i].initializeEntity(null, null, null, false, false);
            addOther(aoProps[i]);
        }

        //Just Visual Entities
        GameEntity[] oOtherCharacters = _oSubScene.m_oAlliesInCombatTransform.GetComponentsInChildren<GameEntity>(false);
        for (int i = 0; i < oOtherCharacters.Length; i++)
        {
            oOtherCharacters[i].m_eEntityType |= eEntityType.AUTONOMOUS;
            // Each autonomous ally gets a freshly generated random character built from the
            // content entry matching its ID.
            PartyCharacterData oCharacter = SceneSingleton<RecruitManager>.Instance.createRandomCharacter(SceneSingleton<ContentManager>.Instance.getEntity(oOtherCharacters[i].ID), false);
            // Uses team 0, which createHumanTeam has added just before this method runs in
            // prepareSubscene.
            oOtherCharacters[i].initializeEntity(m_aoTeams[0], oCharacter, null, false, false);
            m_aoTeams[0].addMember(oOtherCharacters[i]);
            addAlly(oOtherCharacters[i]);
        }
    }

    /// <summary>
    /// Same as createHumanTeam but for SubScene.m_oCurrent, and it returns the team to the replay
    /// caller.
    /// </summary>
    public Team createHumanTeamCombatReplay()
    {
        Team oTeam = Instantiate(m_oTeamPrefab);

        oTeam.prepareHuman(SubScene.m_oCurrent);
        m_aoTeams.Add(oTeam);

        addAllies(oTeam.getMembers());

        return oTeam;
    }

    /// <summary>
    /// Shows or hides the allies' UI and cursor targets, plus the blight UI of allies that can be
    /// blighted.
    /// </summary>
    public void showStoreUI(bool _bShow)
    {
        //Show UI Of allies
        setActiveUIAndCursorTargets(_bShow, m_aoAllies);

        for (int i = 0; i < m_aoAllies.Count; i++)
        {
            if (m_aoAllies[i].canBeBlighted())
            {
                m_aoAllies[i].m_oHero.showBlightUI(_bShow);
            }
        }
    }

    public void setActiveUIAndCursorTargets(bool _bActive, List<GameEntity> _aoEntities)
    {
        for (int i = 0; i < _aoEntities.Count; i++)
        {
            setActiveUIAndCursorTarget(_bActive, _aoEntities[i]);
        }
    }

    /// <summary>
    /// Turns the cursor target and markers on or off and, when turning on, first moves the screen
    /// UI to the entity's UI position. Zones and entities hidden by fog return early when
    /// activating, so their on-death object is not shown; deactivating always hides it.
    /// </summary>
    public void setActiveUIAndCursorTarget(bool _bActive, GameEntity _oEntity)
    {
        _oEntity.m_oSelectable?.enableCursorTarget(_bActive);

        _oEntity.m_oSelectable?.showMarkers(_bActive);

        if (_bActive && _oEntity.m_oElementUI != null)
        {
            _oEntity.m_oElementUI.m_oUIScreenDependant.transform.position = _oEntity.getUIPosition(true);
        }

        if (_oEntity.m_oElementUI != null)
        {
            if (_bActive)
            {
                if (_oEntity.isZone())
                    return;

                if (_oEntity.isUIFoggHidden())
                    return;

                _oEntity.showHideOnDeathObject(true);
            }
            else
                _oEntity.showHideOnDeathObject(false);
        }
    }

    /// <summary>
    /// HasFlag is true when the entity's type holds every bit of _eType, so an entity that combines
    /// several type bits still matches a single-bit query.
    /// </summary>
    public void showAllEntityTypeCursorTarget(bool _bActive, eEntityType _eType)
    {
        for (int i = 0; i < m_aoAllEntities.Count; i++)
        {
            if (m_aoAllEntities[i].m_eEntityType.HasFlag(_eType))
            {
                m_aoAllEntities[i].m_oSelectable?.enableCursorTarget(_bActive);
            }
        }
    }

    /// <summary>
    /// Null entity or number is ignored. The queue is created lazily; if the number merges into a
    /// waiting one it is already destroyed, otherwise it is queued with CommonStats' number delay.
    /// </summary>
    public void addEntityNumbers(GameEntity _oE, NumbersUI _oN)
    {
        if (_oE == null || _oN == null) return;

        if (!m_dEntityNumberQueues.ContainsKey(_oE))
        {
            m_dEntityNumberQueues[_oE] = new EntityNumberQueue();
        }

        EntityNumberQueue queue = m_dEntityNumberQueues[_oE];
        if (queue.tryMergeWithExisting(_oN))
        {
            return;
        }

        NumberDisplay display = new NumberDisplay(_oE, _oN, SceneSingleton<CommonStats>.Instance.m_fUINumbersDelay);
        queue.enqueue(display);
    }

    /// <summary>
    /// Force-destroys the entity's numbers and forgets its queue.
    /// </summary>
    public void removeEntityNumbers(GameEntity _oE)
    {
        if (m_dEntityNumberQueues.ContainsKey(_oE))
        {
            m_dEntityNumberQueues[_oE].clear();
            m_dEntityNumberQueues.Remove(_oE);
        }
    }

    /// <summary>
    /// Destroys every queued and playing number, then every object in m_aoNumbersSpawned, walking
    /// that list backward and skipping entries that are already null.
    /// </summary>
    public void clearNumbers()
    {
        foreach (var queue in m_dEntityNumberQueues.Values)
        {
            queue.clear();
        }

        m_dEntityNumberQueues.Clear();

        for (int i = m_aoNumbersSpawned.Count - 1; i >= 0; --i)
        {
            if (m_aoNumbersSpawned[i] != null)
                Destroy(m_aoNumbersSpawned[i].gameObject);
        }

        m_aoNumbersSpawned.Clear();
    }

    /// <summary>
    /// Numbers animate only in combat, camp or store; otherwise the queues are left untouched until
    /// they are cleared.
    /// </summary>
    public void updateNumbers()
    {
        if (isInCombat() || SceneSingleton<GameplayManager>.Instance.isCamping() || SceneSingleton<GameplayManager>.Instance.isInStore())
        {
            List<GameEntity> entitiesToRemove = new List<GameEntity>();

            foreach (var kvp in m_dEntityNumberQueues)
            {
                GameEntity entity = kvp.Key;
                EntityNumberQueue queue = kvp.Value;

                // During combat, queues of entities no longer registered are not ticked and stay
                // in the dictionary; outside combat every queue is ticked.
                if (!isInCombat() || m_aoAllEntities.Contains(entity))
                {
                    queue.updateAnimation();

                    if (queue.isEmpty())
                    {
                        entitiesToRemove.Add(entity);
                    }
                }
            }

            // Empty queues are removed after the loop, since removing from a dictionary while
            // enumerating it throws.
            for (int i = 0; i < entitiesToRemove.Count; i++)
            {
                m_dEntityNumberQueues.Remove(entitiesToRemove[i]);
            }
        }
    }

    /// <summary>
    /// Each call adds AIManager's m_fAIThreat to the attacked/attacker pair; the first call creates
    /// the entry, so three hits by the same attacker total three times that value.
    /// </summary>
    public void addThreat(GameEntity _oAttacked, GameEntity _oAttacker)
    {
        if (m_aoThreatedEntities.ContainsKey(_oAttacked))
        {
            if (m_aoThreatedEntities[_oAttacked].ContainsKey(_oAttacker))
            {
                m_aoThreatedEntities[_oAttacked][_oAttacker] += SceneSingleton<AIManager>.Instance.m_fAIThreat;
            }
            else
            {
                m_aoThreatedEntities[_oAttacked][_oAttacker] = SceneSingleton<AIManager>.Instance.m_fAIThreat;
            }
        }
        else
        {
            m_aoThreatedEntities[_oAttacked] = new Dictionary<GameEntity, float>();
            m_aoThreatedEntities[_oAttacked][_oAttacker] = SceneSingleton<AIManager>.Instance.m_fAIThreat;
        }
    }

    /// <summary>
    /// Threat is the attacked entity's own threat, or 25 without a combat component, plus the
    /// threat accumulated from this attacker, plus 20 within distance 1 or 10 within distance 5.
    /// Example: own threat 30, two recorded hits of T each and distance 3 give 30 + 2T + 10.
    /// </summary>
    public float getThreat(GameEntity _oAttacked, GameEntity _oAttacker)
    {
        float threat;
        if (_oAttacked.m_oCombat == null)
        {
            threat = 25;
        }
        else
        {
            threat = _oAttacked.m_oCombat.getThreat();
        }

        // With no attacker only the base threat is returned, without accumulated threat or
        // distance bonus.
        if (_oAttacker != null)
        {
            if (m_aoThreatedEntities.ContainsKey(_oAttacked) && m_aoThreatedEntities[_oAttacked].ContainsKey(_oAttacker))
            {
                threat += m_aoThreatedEntities[_oAttacked][_oAttacker];
            }

            float distance = GameUtils.distance(_oAttacker, _oAttacked);
            if (distance <= 1)
            {
                threat += 20;
            }
            else if (distance <= 5)
            {
                threat += 10;
            }
        }

        return threat;
    }

    /// <summary>
    /// Each link setter stores the UI for the pair, replacing any earlier dictionary entry for that
    /// same pair, then repositions every link at once.
    /// </summary>
    public void setVitalLinkUI(GameEntity _oTarget, GameEntity _oLinkedTarget)
    {
        addLinkUI(_oTarget, _oLinkedTarget, SceneSingleton<CombatUI>.Instance.getVitalLinkUI());
        updateEntityLinkPositions();
    }

    public void setTauntedUI(GameEntity _oTarget, GameEntity _oLinkedTarget)
    {
        addLinkUI(_oTarget, _oLinkedTarget, SceneSingleton<CombatUI>.Instance.getTauntedLinkUI());
        updateEntityLinkPositions();
    }

    public void setDemonLinkUI(GameEntity _oTarget, GameEntity _oLinkedTarget)
    {
        addLinkUI(_oTarget, _oLinkedTarget, SceneSingleton<CombatUI>.Instance.getDemonLinkUI());
        updateEntityLinkPositions();
    }

    /// <summary>
    /// Destroys the pair's link object and removes it; the outer entry for _oTarget remains, and an
    /// empty inner dictionary simply yields no links when positions are updated.
    /// </summary>
    public void removeLink(GameEntity _oTarget, GameEntity _oLinkedTarget)
    {
        if (m_dEntitiesLinksUI.ContainsKey(_oTarget) && m_dEntitiesLinksUI[_oTarget].ContainsKey(_oLinkedTarget))
        {
            Utils.destroy(m_dEntitiesLinksUI[_oTarget][_oLinkedTarget].gameObject);
            m_dEntitiesLinksUI[_oTarget].Remove(_oLinkedTarget);
        }
    }

    private void addLinkUI(GameEntity _oTarget, GameEntity _oLinkedTarget, UIVitalLink _oLink)
    {
        if (!m_dEntitiesLinksUI.ContainsKey(_oTarget))
        {
            m_dEntitiesLinksUI[_oTarget] = new Dictionary<GameEntity, UIVitalLink>();
        }

        m_dEntitiesLinksUI[_oTarget][_oLinkedTarget] = _oLink;
    }

    /// <summary>
    /// Draws each link from the target's position to the linked entity's position; it runs every
    /// frame through updateEntities so links follow moving entities.
    /// </summary>
    private void updateEntityLinkPositions()
    {
        foreach (GameEntity oEntity in m_dEntitiesLinksUI.Keys)
        {
            foreach (KeyValuePair<GameEntity, UIVitalLink> kvp in m_dEntitiesLinksUI[oEntity])
            {
                kvp.Value.setPositions(oEntity.transform.position, kvp.Key.transform.position);
            }
        }
    }

    /// <summary>
    /// Per-frame driver: skills and entities update first so positions are current before numbers,
    /// pending idle animations and link positions are refreshed.
    /// </summary>
    public void updateEntities()
    {
        updateEntitiesAndSkills();
        updateNumbers();
        updateToIdle();
        updateEntityLinkPositions();
    }

    /// <summary>
    /// The end check runs only when no updatable entity is acting (thinking is not counted); while
    /// anything is still acting, the current team keeps updating even if an end condition already
    /// holds.
    /// </summary>
    public void updateCombat()
    {
        //Check if combat is finished first
        if (isActingFinished(false) && checkCombatEnd())
        {
            endCombat();
        }
        else
        {
            //Combat continues
            m_aoTeams[m_iCurrentTeamIndex].update();
        }
    }

    /// <summary>
    /// Only in combat unless forced. Outside preview, Physics.SyncTransforms pushes moved
    /// transforms to the physics scene so the cover checks see current positions; then cover is
    /// computed or applied for every character with a combat component, dead or alive.
    /// </summary>
    public void reCalculateCovers(bool _bPreview = false, bool _bForce = false)
    {
        if (m_bInCombat || _bForce)
        {
            if (!_bPreview)
            {
                Physics.SyncTransforms();
            }

            List<GameEntity> aoTargets = getAllNavMeshableTargets(false);
            for (int i = 0; i < aoTargets.Count; i++)
            {
                GameEntity oE = aoTargets[i];

                if (oE != null && oE.isCharacter())
                {
                    GameUtils.calculateOrExecuteCoveredCollision(oE.getPosition(), oE, _bPreview);
                }
            }
        }
    }

    /// <summary>
    /// Ticks triggers, then runs the skill queue and returns whether an entry with the stop flag
    /// ran this frame.
    /// </summary>
    private bool updateSkillsAndCheckIfStopped()
    {
        // Per-frame counter on Skill, reset here before any skill of this frame runs.
        Skill.iSkillsExecutedThisFrame = 0;

        bool bStopExecutionForEntities = false;
        m_aoUsedEntities.Clear();

        for (int i = 0; i < m_aoActiveTriggersCount.Count; i++)
        {
            if (m_aoActiveTriggersCount[i].enabled)
            {
                Skill oTriggerSkill = m_aoActiveTriggersCount[i].m_oSkill;
                GameEntity oPerformer = m_aoActiveTriggersCount[i].m_oHolder;

                oTriggerSkill.updateAsTrigger();

                // A finished or disabled trigger has its steps cleaned, and its holder dies at
                // this point when already dead and holding no event that fires on death.
                if (oTriggerSkill.hasFinishedSequence() || !oTriggerSkill.isActiveAndEnabled)
                {
                    oTriggerSkill.cleanAllSteps();

                    // If trigger dies and no trigger is waiting to tick, this entity dies here
                    // And ofc we check if doesn't have a death ward
                    if (!oPerformer.m_oCombat.isAlive() && !oPerformer.m_oSkills.hasAnyAvailableEventWhenDies())
                    {
                        oPerformer.die(false);
                    }
                }
            }
        }

        if (m_aoEntitiesWithSkillToUpdate.Count != 0)
        {
            // A snapshot is walked because entity updates can add or remove queue entries; the
            // Contains check below skips entries removed earlier in this same pass.
            EntitiesAndSkills[] aoEntities = m_aoEntitiesWithSkillToUpdate.ToArray();
            List<GameEntity> aoEntitiesStumbling = new List<GameEntity>();

            bool bOneEntityAlreadyEx = false;

            for (int i = aoEntities.Length - 1; i >= 0; i--)
            {
                EntitiesAndSkills oEntitySkill = aoEntities[i];

                // Skips entries no longer queued, entries whose entity component is disabled, and
                // end-queue entries once another entry has already run this frame.
                if (!m_aoEntitiesWithSkillToUpdate.Contains(oEntitySkill) || !oEntitySkill.m_oEntity.enabled || (bOneEntityAlreadyEx && oEntitySkill.m_bWaitingUntilAllSkillsFinished))
                {
                    continue;
                }

                Skill oSkill = oEntitySkill.m_oSkill;
                // Trigger skills are skipped here because they are ticked through the trigger list
                // above.
                if (oSkill == null || oSkill.isInTriggerSkill())
                {
                    continue;
                }

                // Forzed mutliturn skill or not multiturn skill
                if (!oSkill.isInMultiturnSkill() || oEntitySkill.m_bForceMultiturn)
                {
                    // Checking if stopping skill is a Continuous animation to keep updating
                    // or stop skill execution just for the first time
                    if (!bStopExecutionForEntities || oSkill.m_bContinuousAnimation)
                    {
                        // An entity in m_aoEntitiesStumbling runs only one stumble skill per
                        // frame: with two queued stumbles for the same entity, the later-queued
                        // one runs and the other waits for the next frame.
                        if (isStumbleSkill(oSkill) && m_aoEntitiesStumbling.Contains(oEntitySkill.m_oEntity))
                        {
                            if (aoEntitiesStumbling.Contains(oEntitySkill.m_oEntity))
                            {
                                continue;
                            }
                            aoEntitiesStumbling.Add(oEntitySkill.m_oEntity);
                        }

                        // The entity's active skill is set to this entry's skill before its
                        // update, and the entity is marked as used so the general update pass
                        // skips it.
                        m_aoUsedEntities.Add(oEntitySkill.m_oEntity);
                        oEntitySkill.m_oEntity.m_oSkills.m_oActiveSkill = oSkill;
                        oEntitySkill.m_oEntity.update();

                        bOneEntityAlreadyEx = true;

                        // After a stop entry runs, the remaining (earlier-queued) entries only run
                        // if their skill uses a continuous animation.
                        if (oEntitySkill.m_bStop)
                        {
                            bStopExecutionForEntities = true;
                        }
                    }
                }
            }
        }

        return bStopExecutionForEntities;
    }

    /// <summary>
    /// When no stop occurred, entities not already updated through the queue get their normal
    /// update, or only a freeze update while frozen. When a stop occurred, every updatable entity
    /// gets only its state machine's stop-time update. Animations and UI are refreshed for every
    /// updatable and other entity either way.
    /// </summary>
    private void updateEntitiesAndSkills()
    {
        m_bStoppingSkillExecuting = updateSkillsAndCheckIfStopped();

        for (int i = 0; i < m_aoUpdatableEntities.Count; i++)
        {
            GameEntity oEntity = m_aoUpdatableEntities[i];

            if (!m_bStoppingSkillExecuting)
            {
                if (!m_aoUsedEntities.Contains(oEntity))
                {
                    if (oEntity.m_oVisual?.isFrozen() ?? false)
                    {
                        oEntity.m_oVisual.updateFreeze();
                    }
                    else
                    {
                        oEntity.update();                        
                    }
                }
            }
            else
            {
                oEntity.m_oMachine?.updateMachineStoppingSkills();
            }

            oEntity.updateAnimationsAndUI();
        }

        //Do it for OtherEntities 
        for (int i = 0; i < m_aoOtherEntities.Count; i++)
        {
            m_aoOtherEntities[i].updateAnimationsAndUI();
        }
    }

    /// <summary>
    /// Starts the turn of the team at the current index.
    /// </summary>
    public void startCurrentTeamTurn()
    {
        m_aoTeams[m_iCurrentTeamIndex].startTurn();
    }

    /// <summary>
    /// Advances circularly and counts a round each time the index returns to the initial team: with
    /// two teams and initial index 0, 0→1 keeps the round and 1→0 increments it.
    /// </summary>
    public void checkNextTeam()
    {
        m_iCurrentTeamIndex = (m_iCurrentTeamIndex + 1) % m_aoTeams.Count;

        if (m_iCurrentTeamIndex == m_iInitialTeamIndex)
        {
            m_iCurrentRound++;
        }
    }

    /// <summary>
    /// Null when no team exists, for example after resetLists or destroyTeams.
    /// </summary>
    public Team getCurrentTeam()
    {
        if (!Utils.isNullOrEmpty(m_aoTeams))
        {
            return m_aoTeams[m_iCurrentTeamIndex];
        }

        return null;
    }

    public Team getNotCurrentTeam()
    {
        return m_aoTeams.getNextCircular(m_iCurrentTeamIndex);
    }

    /// <summary>
    /// Team 0 is the human team created first in prepareSubscene.
    /// </summary>
    public bool IsAdventurersTurn()
    {
        return m_iCurrentTeamIndex == 0;
    }

    /// <summary>
    /// Clears the UI selection before telling the current team that end turn was pressed.
    /// </summary>
    public void endTurnPressed()
    {
        EventSystem.current?.SetSelectedGameObject(null);
        m_aoTeams[m_iCurrentTeamIndex].endTurnPressed(true);
    }

    public bool hasTeamFinished()
    {
        return m_aoTeams[m_iCurrentTeamIndex].hasFinishedTurn();
    }

    public bool isInCombat()
    {
        return m_bInCombat;
    }

    /// <summary>
    /// True when no updatable entity reports acting; props count as well. The flags are passed to
    /// isActing, and updateCombat passes false so thinking does not block the end check.
    /// </summary>
    public bool isActingFinished(bool _bCheckThinking = true, bool _bCheckMultiturn = false)
    {
        for (int i = 0; i < m_aoUpdatableEntities.Count; i++)
        {
            if (m_aoUpdatableEntities[i].isActing(_bCheckThinking, _bCheckMultiturn))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns the first acting entity in update-list order, or null when none is acting.
    /// </summary>
    public GameEntity getEntityActing(bool _bCheckThinking = true, bool _bCheckMultiturn = false)
    {
        for (int i = 0; i < m_aoUpdatableEntities.Count; i++)
        {
            if (m_aoUpdatableEntities[i].isActing(_bCheckThinking, _bCheckMultiturn))
            {
                return m_aoUpdatableEntities[i];
            }
        }
        return null;
    }

    public bool isAnyEntityPlanning()
    {
        for (int i = 0; i < m_aoUpdatableEntities.Count; i++)
        {
            if (m_aoUpdatableEntities[i].isPlanning())
            {
                return true;
            }
        }

        return false;
    }

    public bool isAnyEntityPlanningOrThinkingSkill()
    {
        for (int i = 0; i < m_aoUpdatableEntities.Count; i++)
        {
            if (m_aoUpdatableEntities[i].isPlanning() || m_aoUpdatableEntities[i].isThinkingSkill())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True only when objectives exist and the combat data's victory flag is false, as left after
    /// setDefeat.
    /// </summary>
    public bool isCombatEndDefeat()
    {
        return !Utils.isNullOrEmpty(m_oCombatData.m_aoCombatObjectives) && !m_oCombatData.m_bVictoryOrDefeat;
    }

    /// <summary>
    /// Checks only the crystal's life and does not consider death ward uses, unlike checkCombatEnd.
    /// </summary>
    public bool isCrystalOrAdventurersDead()
    {
        return !getCrystal().m_oCombat.isAlive();
    }

    private bool m_bCheckForMoreObjectives;
    /// <summary>
    /// Returns true when combat should end, having set victory or defeat on the combat data. A dead
    /// crystal with no death ward left is a defeat, as is having no surviving adventurer. Otherwise
    /// every objective not yet done is evaluated and any unfinished one returns false, while a dead
    /// protected target is a defeat. When all are done, or there are none, it is a victory.
    /// </summary>
    public bool checkCombatEnd()
    {
        GameEntity oCrystal = getCrystal();

        if (!oCrystal.m_oCombat.isAlive() && !DataManager.SaveDataRun.hasDeathWardUsesLeft(oCrystal.m_oCharacter))
        {
            SceneSingleton<AnalyticsManager>.Instance.m_eRunLostCause = AnalyticsManager.RunLostBy.CrystalDeath;
            Singleton<EventManager>.Instance.TriggerEvent("defeat");
            m_oCombatData.setDefeat();
            return true;
        }

        // Counts real adventurers: characters that are not the crystal, commanded, autonomous or
        // in a hole, and are either alive or still have death ward uses.
        List<GameEntity> aoCharacters = GameUtils.mixEntities(getAllAllies(), (oActor) =>
            !oActor.isCrystal() && !oActor.isCommanded() && !oActor.isAutonomous() && oActor.isCharacter() &&
            !oActor.isInHole(false) && (oActor.m_oCombat.isAlive() || DataManager.SaveDataRun.hasDeathWardUsesLeft(oActor.m_oCharacter)));
        if (aoCharacters.Count == 0)
        {
            SceneSingleton<AnalyticsManager>.Instance.m_eRunLostCause = AnalyticsManager.RunLostBy.AdventurersDeath;
            Singleton<EventManager>.Instance.TriggerEvent("defeat");
            m_oCombatData.setDefeat();
            return true;
        }

        // Objectives already marked done are skipped, so once met an objective stays met even if
        // its condition later stops holding.
        foreach (CombatObjective oCombatObjective in m_oCombatData.m_aoCombatObjectives)
        {
            if (!oCombatObjective.m_bDone)
            {
                switch (oCombatObjective.m_eCombatObjective)
                {
                    // A testing-grounds objective keeps combat running indefinitely.
                    case eCombatObjective.TESTING_GROUNDS:
                        return false;

                    case eCombatObjective.KILL_ALL_ENEMIES:
                        // Enemies in holes and non-character enemies are ignored when checking
                        // whether any enemy is still alive.
                        oCombatObjective.m_bDone = GameUtils.mixEntities(getAllEnemiesAlive(), (oActor) => !oActor.isInHole(false) && oActor.isCharacter()).Count == 0;
                        if (!oCombatObjective.m_bDone) return false;
                        break;

                    // Done is set first and cleared at the first living target that is not in a
                    // hole.
                    case eCombatObjective.KILL_TARGETS:
                        oCombatObjective.m_bDone = true;
                        foreach (GameEntity oTarget in oCombatObjective.m_aoTargets)
                        {
                            if (oTarget.m_oCombat.isAlive() && !oTarget.isInHole(false))
                            {
                                oCombatObjective.m_bDone = false;
                                return false;
                            }
                        }

                        break;

                    // This objective is never marked done; it only ends combat in defeat when a
                    // protected target has died.
                    case eCombatObjective.PROTECT_TARGETS:
                        foreach (GameEntity oTarget in oCombatObjective.m_aoTargets)
                        {
                            if (!oTarget.m_oCombat.isAlive())
                            {
                                Singleton<EventManager>.Instance.TriggerEvent("defeat");
                                m_oCombatData.setDefeat();
                                return true;
                            }
                        }

                        break;

                    case eCombatObjective.SURVIVE_N_ROUNDS:
                        // With m_iRounds 3, the objective is met once m_iCurrentRound reaches 3,
                        // which counts rounds completed by checkNextTeam.
                        oCombatObjective.m_bDone = m_iCurrentRound >= oCombatObjective.m_iRounds;
                        if (!oCombatObjective.m_bDone) return false;
                        break;

                    // Each target must be dead, in a hole, or at or below the life fraction
                    // m_fLife100: with m_fLife100 0.5, a target at 40 of 100 life (0.4) passes and
                    // one at 60 of 100 keeps combat going.
                    case eCombatObjective.DECREASE_HEALTH:
                        oCombatObjective.m_bDone = true;
                        foreach (GameEntity oTarget in oCombatObjective.m_aoTargets)
                        {
                            if (!oTarget.m_oCombat.isAlive() || oTarget.isInHole(false) ||
                                oTarget.m_oCombat.m_fCurrentLife / oTarget.m_oCombat.m_fMaxLife <= oCombatObjective.m_fLife100)
                            {
                                continue;
                            }
                            oCombatObjective.m_bDone = false;
                            return false;
                        }

                        break;
                }
            }
        }

        // On the last node of any map part except the third, a victory also fires this event.
        if (StateMachineSingleton<MapManager>.Instance.isLastNode() && StateMachineSingleton<MapManager>.Instance.MapPart != eMapPart.Third)
        {
            Singleton<EventManager>.Instance.TriggerEvent("kill_boss_first_map");
        }

        m_oCombatData.setVictory();
        return true;
    }

    /// <summary>
    /// End-of-combat bookkeeping, kept separate from endCombat: saves characters unless camping,
    /// credits recovered materials, hides UIs, sends the end bark, stops zone audio and sounds, and
    /// sends end analytics.
    /// </summary>
    public void doEndCombatStuff()
    {
        Deb.log("[Combat] doEndCombatStuff");

        if (!SceneSingleton<GameplayManager>.Instance.isCamping())
        {
            saveCurrentCharacters();
        }

        foreach (var kvp in m_aoRecoverableResources)
        {
            GameCommon.CurrentRun.addMaterials(kvp.Key, kvp.Value, false);
        }

        SceneSingleton<Raycast>.Instance.deactivateAllHidden();
        setActiveUIAndCursorTargets(false, m_aoAllEntities);

        SceneSingleton<BarkManager>.Instance.sendEventFrom(new BarkEventCustom(eBarkEvent.OnEndCombat), null);

        if (StateMachineSingleton<MapManager>.Instance.CurrentNode != null)
        {
            if (StateMachineSingleton<MapManager>.Instance.CurrentNode.MapNodeType == eMapNodeType.Combat_First_Boss
                || StateMachineSingleton<MapManager>.Instance.CurrentNode.MapNodeType == eMapNodeType.Combat_Second_Boss
                || StateMachineSingleton<MapManager>.Instance.CurrentNode.MapNodeType == eMapNodeType.Final_Boss)
            {
                // On boss nodes an extra entry is recorded in the run's killed-enemies list.
                DataManager.SaveDataRun.m_asEnemiesKilled.Add("");
            }
        }

        for (int i = 0; i < SceneSingleton<ZoneManager>.Instance.m_aoZones.Count; i++)
        {
            SceneSingleton<ZoneManager>.Instance.m_aoZones[i].stopAudioLoops();
        }

        SceneSingleton<SoundManager>.Instance.clearCurrentSounds();

        // Analytics
        end_combat oEndCombat = new end_combat(true);
        SceneSingleton<AnalyticsManager>.Instance.handleRiftEvent(oEndCombat);
        // The replay is prepared from the recorder's seed and the actions gathered by the
        // end_combat event, so the finished fight can be replayed.
        int iSeed = SceneSingleton<CombatReplayManager>.Instance.Seed;
        SceneSingleton<CombatReplayManager>.Instance.stopRecording();
        SceneSingleton<CombatReplayManager>.Instance.initializeReplay(iSeed, oEndCombat.Actions);
    }

    /// <summary>
    /// Clears the in-combat flag first, resets cursor and UI, stops every entity's movement and
    /// skills, destroys entities flagged to be destroyed by their end skill, and destroys all
    /// triggers. The combat-end state is entered only when not quitting the node.
    /// </summary>
    public void endCombat(bool _bQuitNode = false)
    {
        Deb.log("[Combat] endCombat");

        m_bInCombat = false;

        SceneSingleton<CursorManager>.Instance.resetTargets();
        SceneSingleton<CombatUI>.Instance.hideActions(true);
        getCurrentTeam()?.setCharacterUnselected(true, true, true);
        SceneSingleton<CombatUI>.Instance.resetAIMarkers();

        // A copy is walked because stopping or destroying entities can change the live list.
        var entities = getAllEntities().copy();
        for (int i = 0; i < entities.Count; i++)
        {
            GameEntity entity = entities[i];

            if (Utils.isNullOrDestroyed(entity))
                continue;

            entity.m_oSkills?.checkRecoverableResourcesOnEndCombat();

            // Read before the skills are stopped, so the decision reflects the entity's state
            // before stopSteps runs.
            bool destroyedOnEndSkill = entity.m_oSkills?.isDestroyedOnEndSkill() == true;

            entity.stopMoveAndSkills(false, true, true);

            if (destroyedOnEndSkill)
            {
                entity.destroyOnEndCombat();
            }
        }

        SceneSingleton<CombatUI>.Instance.m_oEndTurn.gameObject.SetActive(false);

        //Triggers clean up
        Utils.destroyChildren(m_oTriggersRoot);

        //Inform state manager
        if (!_bQuitNode)
            m_oStateCombatEnd.changeToMe(false);
    }

    /// <summary>
    /// Quitting runs the end bookkeeping, ends combat without entering the combat-end state, plays
    /// the quit HOC events and then deactivates this state machine.
    /// </summary>
    public void quit()
    {
        doEndCombatStuff();

        endCombat(_bQuitNode: true);
        HOCUtils.playHOCEvents(m_oQuitCombatHOCEvents, false);

        deactivate();
    }

    /// <summary>
    /// Tears the node down: characters are saved before entities are destroyed, so life and deaths
    /// are read while they still exist, then lists, pools, replay actions, zones, raycast targets
    /// and lights are reset; weather is reset unless told otherwise.
    /// </summary>
    public void cleanNode(bool _bDontResetWeather = false)
    {
        Deb.log("[Combat] cleanCombat");

        saveCurrentCharacters();

        //Do Not Destroy Team Combat
        for (int i = 0; i < m_aoAllEntities.Count; i++)
        {
            m_aoAllEntities[i].destroyOnEndCombat();
        }

        // Lists are emptied only after every entity was asked to destroy itself, since the loop
        // above walks m_aoAllEntities.
        resetLists();

        //Camera animation
        SceneSingleton<GameplayManager>.Instance.getGameobject("combat_camera_transform").transform.localPosition = Vector3.zero;

        SceneSingleton<CombatReplayManager>.Instance.clearActions();
        SceneSingleton<CombatUI>.Instance.resetPools();
        SceneSingleton<CommonStats>.Instance.deletePools();
        SceneSingleton<DamageManager>.Instance.destroyHitFXs();

        SceneSingleton<ZoneManager>.Instance.m_aoZones.Clear();

        SceneSingleton<Raycast>.Instance.m_aoEntitiesToRaycast.Clear();

        //Deactivate Lights
        switchLightsOFF();

        //Deactivate any weather by ParticleSystem
        if (!_bDontResetWeather)
        {
            switchWeatherOFF();
        }
    }


    /// <summary>
    /// Deletes every status from each entity that has modifiers.
    /// </summary>
    public void cleanStatusAfterCombat()
    {
        for (int iEntity = 0; iEntity < m_aoAllEntities.Count; iEntity++)
        {
            m_aoAllEntities[iEntity].m_oModifiers?.getAllStatus().ForEach(t => { m_aoAllEntities[iEntity].m_oModifiers.deleteStatus(t, false, true); });
        }
    }

    /// <summary>
    /// Adds the human team's current life to the end total, counts dead allies, and removes dead
    /// followers and dead characters from the party before the team saves its characters. The end
    /// total is only reset by activateCombat, so every call adds to it.
    /// </summary>
    public void saveCurrentCharacters()
    {
        //Getting teams stats for end
        if (m_aoTeams.Count == 0)
        {
            return;
        }

        List<GameEntity> aoAllies = m_aoTeams[0].getMembers();

        for (int i = 0; i < aoAllies.Count; i++)
        {
            GameEntity oAlly = aoAllies[i];
            m_iTotalLifeTeamEnd += (int)oAlly.m_oCombat.m_fCurrentLife;


            if (!oAlly.m_oCombat.isAlive())
            {
                SceneSingleton<Campfire>.Instance.m_iDeadPerDay++;
                m_iAlliesKilled++;
            }


            // Only non-follower characters are handled here: their dead followers are removed from
            // the party, and if the character itself is dead it is removed too.
            if (!oAlly.isFollower() && oAlly.isCharacter())
            {
                for (int j = 0; j < oAlly.m_aoCurrentFollowersAdded.Count; j++)
                {
                    if (!oAlly.m_aoCurrentFollowersAdded[j].m_oCombat.isAlive())
                        GameCommon.CurrentRun.m_oParty.removeFollower(aoAllies[i].m_oCharacter, oAlly.m_aoCurrentFollowersAdded[j].m_oCharacter);
                }

                if (!oAlly.m_oCombat.isAlive())
                    GameCommon.CurrentRun.m_oParty.removeCharacter(aoAllies[i].m_oCharacter);
            }
        }

        m_aoTeams[0].saveCharacters();
    }

    private static void reviveDeadMembers(Team _oTeam)
    {
        foreach (GameEntity entity in _oTeam.getMembers())
        {
            if (entity.isCharacter() || entity.isFollower())
            {
                PartyCharacterData oCharacter = entity.m_oCharacter;
                if (oCharacter != null)
                {
                    oCharacter.m_fPercentageLife = 1.0f;
                }
            }
        }
    }

    /// <summary>
    /// Deactivates the parent object of every light in the current subscene and sets the ambient
    /// sky, equator and ground colours to white.
    /// </summary>
    private void switchLightsOFF()
    {
        if (SubScene.m_oCurrent != null)
        {
            foreach (Light oLight in SubScene.m_oCurrent.GetComponentsInChildren<Light>())
                oLight.transform.parent.gameObject.SetActive(false);
        }

        RenderSettings.ambientSkyColor = Color.white;
        RenderSettings.ambientEquatorColor = Color.white;
        RenderSettings.ambientGroundColor = Color.white;
    }

    /// <summary>
    /// Resets weather for the current node's biome when node info exists.
    /// </summary>
    private void switchWeatherOFF()
    {
        if (NodeInfo.NodeInfoMap != null)
        {
            SceneSingleton<WeatherManager>.Instance.resetWeatherStuff(NodeInfo.NodeInfoMap.m_oBiome);
        }
    }

    /// <summary>
    /// Registered in Awake; leaving a scene empties the objective list so activateCombat starts
    /// from the new set.
    /// </summary>
    private void clearCombatOnSceneExit()
    {
        m_oCombatData.m_aoCombatObjectives.Clear();
    }

    /// <summary>
    /// Entities of the type that have combat and are not in a hole, optionally only living ones.
    /// </summary>
    public List<GameEntity> getAllTypeTargets(eEntityType _eEntityType, bool _bAlive = true)
    {
        return GameUtils.mixWithLamba(m_aoAllEntities, (target) => target.m_eEntityType.HasFlag(_eEntityType) && target.hasCombat() && !target.isInHole() && (!_bAlive || target.m_oCombat.isAlive()));
    }

    /// <summary>
    /// Returns the manager's own list, so callers changing it change the registered enemies.
    /// </summary>
    public List<GameEntity> getAllEnemies()
    {
        return m_aoEnemies;
    }

    public List<GameEntity> getAllEnemiesAlive()
    {
        return GameUtils.mixWithLamba(m_aoEnemies, (target) => target.m_oCombat.isAlive());
    }

    /// <summary>
    /// Living characters of the opposing team; an entity on neither team gets an empty list.
    /// </summary>
    public List<GameEntity> getAllCharacterOpponents(GameEntity _oEntity)
    {
        if (_oEntity.m_oCombat.isAdventurerTeam())
        {
            return GameUtils.mixWithLamba(getAllEnemiesAlive(), (e) => e.isCharacter());
        }
        else if (_oEntity.m_oCombat.isEnemyTeam())
        {
            return GameUtils.mixWithLamba(getAllAlliesAlive(), (e) => e.isCharacter());
        }
        else
        {
            return new List<GameEntity>();
        }
    }

    /// <summary>
    /// Returns the manager's own list, like getAllEnemies.
    /// </summary>
    public List<GameEntity> getAllAllies()
    {
        return m_aoAllies;
    }

    public List<GameEntity> getAllAlliesAlive()
    {
        return GameUtils.mixWithLamba(m_aoAllies, (target) => target.m_oCombat.isAlive());
    }

    public List<GameEntity> getAllEntities()
    {
        return m_aoAllEntities;
    }

    public GameEntity[] getNPCs()
    {
        return m_aoOtherEntities.ToArray();
    }

    public void setAllEntities(List<GameEntity> _aoEntities)
    {
        m_aoAllEntities = _aoEntities.copy();
    }

    /// <summary>
    /// The crystal is taken to be the first ally, so the human team must register it before any
    /// other member.
    /// </summary>
    public GameEntity getCrystal()
    {
        return m_aoAllies[0];
    }

    /// <summary>
    /// Concealed or in-hole targets are never targetable; the path check is optional.
    /// </summary>
    public bool isTargeteableBy(GameEntity _oE, GameEntity _oTarget, bool _bCheckPath = false)
    {
        if (_oTarget.isConcealed() || _oTarget.isInHole())
        {
            return false;
        }

        return !_bCheckPath || _oE.m_oPathfinding.hasPathTo(_oTarget);
    }

    public List<GameEntity> getAllAliveTargets()
    {
        return GameUtils.mixWithLamba(m_aoAllEntities, (target) => target.m_oCombat != null && target.m_oCombat.isAlive());
    }

    /// <summary>
    /// Every entity with a combat component, optionally only living ones.
    /// </summary>
    public List<GameEntity> getAllNavMeshableTargets(bool _bAlive = true)
    {
        return GameUtils.mixWithLamba(m_aoAllEntities, (target) => target.hasCombat() && (!_bAlive || target.m_oCombat.isAlive()));
    }

    /// <summary>
    /// Entities with pathfinding, optionally only living ones.
    /// </summary>
    public List<GameEntity> getAllEntitiesWithPathfinding(bool _bAlive = true)
    {
        return GameUtils.mixWithLamba(m_aoAllEntities, (target) =>
            target.m_oPathfinding != null && (!_bAlive || target.m_oCombat.isAlive()));
    }
    /// <summary>
    /// Entities without a combat component.
    /// </summary>
    public List<GameEntity> getAllNonNavMeshableTargets()
    {
        return GameUtils.mixWithLamba(m_aoAllEntities, (target) => target.m_oCombat == null);
    }

    /// <summary>
    /// Non-zone entities whose shape component exists and is valid.
    /// </summary>
    public List<GameEntity> getAllShapedEntitiesExceptZones()
    {
        return GameUtils.mixWithLamba(m_aoAllEntities, (target) => !target.isZone() && target.m_oShapeC != null && target.m_oShapeC.m_bIsShapeValid);
    }

    /// <summary>
    /// Zone entities whose zone is not destroyed.
    /// </summary>
    public List<GameEntity> getAllZoneTargets()
    {
        return GameUtils.mixWithLamba(m_aoAllEntities, (target) => target.isZone() && !(target.m_oZone.m_eZoneState == eZoneState.Destroyed));
    }

    /// <summary>
    /// Living allies that have a hero component.
    /// </summary>
    public List<GameEntity> getAdventurers()
    {
        return getAllAlliesAlive().Where(oEntity => oEntity.m_oHero != null).ToList();
    }

    /// <summary>
    /// Registers a runtime entity. Characters become allies or enemies by their team's human flag,
    /// other entities and teamless ones become updatable props, and projectiles or zones only join
    /// the all-entities list. The entity is initialized (a basic init when from a pool) or only
    /// given its team, then starts its team turn and is recorded as seen.
    /// </summary>
    public void addActor(GameEntity _oActor, Team _oTeam, PartyCharacterData _oCharacter = null, bool _bFromPool = false, bool _bInitializeEntity = true)
    {
        if (!_oActor.isProjectile() && !_oActor.isZone())
        {
            if (_oTeam != null)
            {
                if (_oActor.isCharacter())
                {
                    if (_oTeam.m_bHumanTeam)
                        addAlly(_oActor);
                    else
                        addEnemy(_oActor);
                }
                else
                    addProp(_oActor);
            }
            else
            {
                addProp(_oActor);
            }
            
            // Unity's object-to-bool test, so a null or destroyed team is not given the member.
            if(_oTeam)
                _oTeam.addMember(_oActor);

            if (_bInitializeEntity)
            {
                if (_bFromPool)
                    _oActor.basicInitializeEntity(_oTeam, _oCharacter);
                else
                    _oActor.initializeEntity(_oTeam, _oCharacter);
            }
            else
            {
                _oActor.m_oCombat?.setTeam(_oTeam);
            }

            _oActor.startTeamTurn();

            DataManager.SaveDataRun.addEntitySeen(_oActor);
        }
        else
        {
            m_aoAllEntities.addIfNotContains(_oActor);

            if (_bInitializeEntity)
            {
                _oActor.initializeEntity(_oTeam, null);
            }
        }

        // The scene-change check is skipped for projectiles and placeholders.
        if (!_oActor.isProjectile() && !_oActor.isPlaceHolder())
        {
            GameUtils.checkEntityChangesOnScene();
        }
    }

    /// <summary>
    /// Like addActor but never initializes the entity outside preview. In preview the entity is
    /// only initialized and then returns without being registered or added to a team, so previews
    /// leave the lists untouched.
    /// </summary>
    public void addActorFromStepSpawn(GameEntity _oActor, Team _oTeam, bool _bPreview, bool _bFromPool = false)
    {
        // Preview
        if (_bPreview)
        {
            if (!_oActor.isProjectile() && !_oActor.isZone())
            {
                _oActor.m_oSkills?.initializePassives();

                // Should be from pool so won't use the initializeEntity
                if (_bFromPool)
                    _oActor.basicInitializeEntity(_oTeam, null, null, false, true);
                else
                    _oActor.initializeEntity(_oTeam, null);
            }
            else
            {
                _oActor.initializeEntity(_oTeam, null);
            }

            return;
        }

        if (!_oActor.isProjectile() && !_oActor.isZone())
        {
            if (_oTeam != null)
            {
                if (_oActor.isCharacter())
                {
                    if (_oTeam.m_bHumanTeam)
                        addAlly(_oActor);
                    else
                        addEnemy(_oActor);
                }
                else
                    addProp(_oActor);
            }
            else
            {
                addProp(_oActor);
            }

            if(_oTeam)
                _oTeam.addMember(_oActor);

            _oActor.startTeamTurn();

            DataManager.SaveDataRun.addEntitySeen(_oActor);
        }
        else
        {
            m_aoAllEntities.Add(_oActor);
        }

        if (!_oActor.isProjectile() && !_oActor.isPlaceHolder())
        {
            GameUtils.checkEntityChangesOnScene();
        }
    }

    /// <summary>
    /// Removes the entity from every list it is in and from its team, if it has one.
    /// </summary>
    public void removeActorFromLists(GameEntity _oActor)
    {
        if (m_aoAllies.Contains(_oActor))
        {
            m_aoAllies.Remove(_oActor);
        }

        if (m_aoEnemies.Contains(_oActor))
        {
            m_aoEnemies.Remove(_oActor);
        }

        if (m_aoAllEntities.Contains(_oActor))
        {
            m_aoAllEntities.Remove(_oActor);
        }

        if (m_aoUpdatableEntities.Contains(_oActor))
        {
            m_aoUpdatableEntities.Remove(_oActor);
        }

        if (m_aoOtherEntities.Contains(_oActor))
        {
            m_aoOtherEntities.Remove(_oActor);
        }

        if (_oActor.m_oCombat && _oActor.m_oCombat.m_oTeam)
        {
            _oActor.m_oCombat.m_oTeam.removeMember(_oActor);
        }
    }

    /// <summary>
    /// Adds a campfire character straight to allies, all entities and updatable entities and to its
    /// team's members.
    /// </summary>
    public void addActorFromCampfire(GameEntity _oActor)
    {
        m_aoAllies.Add(_oActor);
        m_aoAllEntities.Add(_oActor);
        m_aoUpdatableEntities.Add(_oActor);

        if (_oActor.m_oCombat.m_oTeam)
        {
            _oActor.m_oCombat.m_oTeam.m_aoMembers.Add(_oActor);
        }
    }

    /// <summary>
    /// Removes the campfire character from the same lists addActorFromCampfire filled.
    /// </summary>
    public void removeActorFromCampfire(GameEntity _oActor)
    {
        m_aoAllies.Remove(_oActor);
        m_aoAllEntities.Remove(_oActor);
        m_aoUpdatableEntities.Remove(_oActor);

        if (_oActor.m_oCombat.m_oTeam)
        {
            _oActor.m_oCombat.m_oTeam.m_aoMembers.Remove(_oActor);
        }
    }

    /// <summary>
    /// Destroys only the first entity holding that character data.
    /// </summary>
    public void destroyCharacterInGame(PartyCharacterData _oCharacter)
    {
        for (int i = 0; i < m_aoAllEntities.Count; i++)
        {
            if (m_aoAllEntities[i].m_oCharacter != null && m_aoAllEntities[i].m_oCharacter == _oCharacter)
            {
                m_aoAllEntities[i].destroyGameEntity(true, false);
                return;
            }
        }
    }

    /// <summary>
    /// Only enemy-team kills are reported, to achievements.
    /// </summary>
    public void addXPAndLootFrom(GameEntity _oGameEntity)
    {
        if (_oGameEntity.m_oCombat.isEnemyTeam())
        {
            StateMachineSingleton<AchievementsManager>.Instance.enemyKilled(_oGameEntity);
        }
    }

    /// <summary>
    /// If the entry that currently runs first has a continuous animation, its animators are frozen
    /// at speed 0 before the new entry is queued; removeSkillToUpdate restores them.
    /// </summary>
    public void addEntitiesSkillToUpdate(GameEntity _oGameEntity, Skill _oSkill, bool _bStopEverything, bool _bEndQueue)
    {
        if (m_aoEntitiesWithSkillToUpdate.Count > 0 && m_aoEntitiesWithSkillToUpdate.Last().m_oSkill.m_bContinuousAnimation)
        {
            m_aoEntitiesWithSkillToUpdate.Last().m_oEntity.m_oVisual.setAnimatorsSpeed(0f);
        }

        if (_bEndQueue)
        {
            m_aoEntitiesWithSkillToUpdate.Insert(0, new EntitiesAndSkills(_oGameEntity, _oSkill, _bStopEverything, _bEndQueue));
        }
        else
        {
            m_aoEntitiesWithSkillToUpdate.Add(new EntitiesAndSkills(_oGameEntity, _oSkill, _bStopEverything, _bEndQueue));
        }
    }

    /// <summary>
    /// Marks only the first queue entry holding this skill.
    /// </summary>
    public void forceMultiturnEntitySkillToUpdate(GameEntity _oGameEntity, Skill _oSkill)
    {
        for (int i = 0; i < m_aoEntitiesWithSkillToUpdate.Count; i++)
        {
            if (m_aoEntitiesWithSkillToUpdate[i].m_oSkill == _oSkill)
            {
                m_aoEntitiesWithSkillToUpdate[i].m_bForceMultiturn = true;
                return;
            }
        }
    }

    /// <summary>
    /// Removes only the first entry holding the skill: clears its event trigger if it came from an
    /// event, restores its animators, and if the entry now running first has a continuous
    /// animation, unfreezes it again.
    /// </summary>
    public void removeSkillToUpdate(Skill _oSkill)
    {
        for (int i = 0; i < m_aoEntitiesWithSkillToUpdate.Count; i++)
        {
            if (m_aoEntitiesWithSkillToUpdate[i].m_oSkill == _oSkill)
            {
                GameEntity oEntity = m_aoEntitiesWithSkillToUpdate[i].m_oEntity;

                if (oEntity.m_oSkills.isSkillFromAnEvent(_oSkill))
                {
                    oEntity.m_oSkills.removeEventTriggered(oEntity.m_oSkills.getSkillEvent(_oSkill).m_eOnEventSkillType);
                }

                oEntity.m_oVisual?.setAnimatorsSpeed(1f);
                m_aoEntitiesWithSkillToUpdate.RemoveAt(i);

                if (m_aoEntitiesWithSkillToUpdate.Count > 0 && m_aoEntitiesWithSkillToUpdate.Last().m_oSkill != null && m_aoEntitiesWithSkillToUpdate.Last().m_oSkill.m_bContinuousAnimation)
                {
                    m_aoEntitiesWithSkillToUpdate.Last().m_oEntity.m_oVisual?.setAnimatorsSpeed(1f);
                }

                return;
            }
        }
    }

    /// <summary>
    /// Stops every kind of skill the entity has queued or triggered.
    /// </summary>
    public void stopSkillsFromEntity(GameEntity _oE)
    {
        stopSkillsFromEntity(_oE, getActiveSkills(_oE, true, true, true, true, true));
    }

    /// <summary>
    /// Null entries and fixed trigger skills are skipped. Each other skill has its steps stopped
    /// and deactivated, visuals cancelled and itself deactivated; non-trigger skills also go
    /// through the skill state's stop handling before the entity removes the skill from the queue.
    /// </summary>
    public void stopSkillsFromEntity(GameEntity _oE, List<Skill> _aoSkills)
    {
        for (int i = 0; i < _aoSkills.Count; i++)
        {
            if (_aoSkills[i] == null || _aoSkills[i].isTriggerSkillFixed())
                continue;

            _aoSkills[i].stopSteps();
            for (int j = 0; j < _aoSkills[i].m_aoAllSteps.Count; j++)
            {
                _aoSkills[i].m_aoAllSteps[j].deactivate();
            }
            _aoSkills[i].cancelVisuals();
            _aoSkills[i].deactivate();

            if (!_aoSkills[i].isTriggerSkill())
            {
                _oE.m_oMachine.getState("skill").GetComponent<EntityStateSkill>().checkStuffOfStoppingSkill(_aoSkills[i], _oE, true);
            }

            _oE.m_oSkills.removeSkillFromCombatManager(_aoSkills[i]);
        }
    }

    /// <summary>
    /// Collects queued skills of _oE, or of every entity when _oE is null, by category in this
    /// order: event, trigger, multiturn, stumble, normal. Trigger and multiturn skills outside
    /// their trigger or multiturn phase also count as normal, so with both flags set the same skill
    /// is added twice.
    /// </summary>
    public List<Skill> getActiveSkills(GameEntity _oE, bool _bCountEvents = true, bool _bCountTriggers = true, bool _bCountMultiturn = true, bool _bCountNormal = true, bool _bCountStumbles = true)
    {
        List<Skill> aoSkills = new List<Skill>();

        for (int i = 0; i < m_aoEntitiesWithSkillToUpdate.Count; i++)
        {
            if (m_aoEntitiesWithSkillToUpdate[i].m_oEntity == _oE || _oE == null)
            {
                if (m_aoEntitiesWithSkillToUpdate[i].m_oSkill != null)
                {
                    if (m_aoEntitiesWithSkillToUpdate[i].m_oEntity.m_oSkills.isEventSkill(m_aoEntitiesWithSkillToUpdate[i].m_oSkill))
                    {
                        if (_bCountEvents)
                            aoSkills.Add(m_aoEntitiesWithSkillToUpdate[i].m_oSkill);
                    }
                    else if (m_aoEntitiesWithSkillToUpdate[i].m_oSkill.isTriggerSkill())
                    {
                        if (_bCountTriggers)
                            aoSkills.Add(m_aoEntitiesWithSkillToUpdate[i].m_oSkill);

                        if (_bCountNormal && !m_aoEntitiesWithSkillToUpdate[i].m_oSkill.isInTriggerSkill())
                            aoSkills.Add(m_aoEntitiesWithSkillToUpdate[i].m_oSkill);
                    }
                    else if (m_aoEntitiesWithSkillToUpdate[i].m_oSkill.isMultiturnSkill())
                    {
                        if (_bCountMultiturn)
                            aoSkills.Add(m_aoEntitiesWithSkillToUpdate[i].m_oSkill);

                        if (_bCountNormal && !m_aoEntitiesWithSkillToUpdate[i].m_oSkill.isInMultiturnSkill())
                            aoSkills.Add(m_aoEntitiesWithSkillToUpdate[i].m_oSkill);
                    }
                    else if (isStumbleSkill(m_aoEntitiesWithSkillToUpdate[i].m_oSkill))
                    {
                        if (_bCountStumbles)
                            aoSkills.Add(m_aoEntitiesWithSkillToUpdate[i].m_oSkill);
                    }
                    else if (_bCountNormal)
                    {
                        aoSkills.Add(m_aoEntitiesWithSkillToUpdate[i].m_oSkill);
                    }
                }
            }
        }

        // This pass matches only triggers whose owner equals _oE.
        if (_bCountTriggers)
        {
            for (int i = 0; i < m_aoActiveTriggersCount.Count; i++)
            {
                if(m_aoActiveTriggersCount[i].m_oOwner == _oE)
                {
                    aoSkills.Add(m_aoActiveTriggersCount[i].m_oSkill);
                }
            }
        }

        return aoSkills;
    }

    /// <summary>
    /// Matches by ID, so any registered entity sharing the ID counts.
    /// </summary>
    public bool isEntityInScene(GameEntity _oE, bool _bExceptDead = false)
    {
        for (int oE = 0; oE < m_aoAllEntities.Count; oE++)
        {
            if (m_aoAllEntities[oE].ID == _oE.ID)
            {
                if (!_bExceptDead || m_aoAllEntities[oE].m_oCombat.isAlive())
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// With _bSameTeam, the entity must count as an ALLY of _oOwner.
    /// </summary>
    public bool isEntityTypeInScene(GameEntity _oOwner, eEntityType _eType, bool _bExceptDead = false, bool _bSameTeam = false)
    {
        for (int oE = 0; oE < m_aoAllEntities.Count; oE++)
        {
            if (m_aoAllEntities[oE].m_eEntityType.HasFlag(_eType))
            {
                if (!_bExceptDead || m_aoAllEntities[oE].m_oCombat.isAlive())
                {
                    if (!_bSameTeam || GameUtils.getTeamTypeWith(m_aoAllEntities[oE], _oOwner) == eTeam.ALLY)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// True if any registered entity has the status, optionally only among living ones.
    /// </summary>
    public bool isStatusInAnyEntityInScene(eStatus _eStatus, bool _bExceptDead = false)
    {
        for (int oE = 0; oE < m_aoAllEntities.Count; oE++)
        {
            if (m_aoAllEntities[oE].m_oModifiers?.hasStatus(_eStatus) ?? false)
            {
                if (!_bExceptDead || m_aoAllEntities[oE].m_oCombat.isAlive())
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// A pending idle request with its start time; updateToIdle plays the idle once m_fDelay
    /// seconds have passed.
    /// </summary>
    private struct ToIdle
    {
        public GameEntity m_oEntity;
        public float m_fDelay;
        public bool m_bForce;
        public float m_fStartTime;

        public ToIdle(GameEntity _oEntity, float _fDelay, bool _bForce)
        {
            m_oEntity = _oEntity;
            m_fDelay = _fDelay;
            m_bForce = _bForce;
            m_fStartTime = Time.time;
        }
    }
    private List<ToIdle> m_aoToIdle = new List<ToIdle>();

    public void toIdle(GameEntity _oEntity, float _fDelay, bool _bForce)
    {
        m_aoToIdle.Add(new ToIdle(_oEntity, _fDelay, _bForce));
    }

    /// <summary>
    /// Walks backward so RemoveAt keeps pending indices valid. A request added at time 10 with
    /// delay 0.5 fires on the first update at or after 10.5.
    /// </summary>
    public void updateToIdle()
    {
        for (int i = m_aoToIdle.Count - 1; i >= 0; --i)
        {
            if (Time.time - m_aoToIdle[i].m_fStartTime >= m_aoToIdle[i].m_fDelay)
            {
                m_aoToIdle[i].m_oEntity.m_oVisual.playAnimationIdle(0, m_aoToIdle[i].m_bForce);
                m_aoToIdle.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Uses the first configured entry for the status; with none configured it logs a warning and
    /// returns an empty list.
    /// </summary>
    public List<GameObject> spawnStatusFX(eStatus _eStatus, GameEntity _oEntity)
    {
        for (int i = 0; i < m_aoStatusFXs.Count; i++)
        {
            if (m_aoStatusFXs[i].m_eStatus == _eStatus)
            {
                return GameUtils.setFXOnEntity(_oEntity, m_aoStatusFXs[i].m_aoSpawnFX, eHitDirection.Zero);
            }
        }

        Deb.logWarning(_eStatus + " has no ParticleSystem attached");
        return new List<GameObject>();
    }

    /// <summary>
    /// The given FX override the configured ones, but only when the event has a configured entry;
    /// otherwise a warning is logged and nothing spawns.
    /// </summary>
    public List<GameObject> spawnEntityEventFX(DialogueSceneEvent.eEntityEventType _eEntityEventType, GameEntity _oEntity, SpawnFX[] _aoFXOnEntity)
    {
        for (int i = 0; i < m_aoSceneEventsFXs.Count; i++)
        {
            if (m_aoSceneEventsFXs[i].m_eEvent == _eEntityEventType)
            {
                return GameUtils.setFXOnEntity(_oEntity, _aoFXOnEntity ?? m_aoSceneEventsFXs[i].m_aoSpawnFX, eHitDirection.Zero);
            }
        }

        Deb.logWarning(_eEntityEventType + " has no ParticleSystem attached");
        return new List<GameObject>();
    }

    /// <summary>
    /// Spawns the first configured particle prefab for the source at the entity's position, or logs
    /// a warning.
    /// </summary>
    public void spawnSourceFX(eSource _eSource, GameEntity _oEntity)
    {
        for (int i = 0; i < m_aoOnDestroySourceFXs.Count; i++)
        {
            if (m_aoOnDestroySourceFXs[i].m_eSource == _eSource)
            {
                Instantiate(m_aoOnDestroySourceFXs[i].m_oParticleSystem, _oEntity.getPosition(), Quaternion.identity);
                return;
            }
        }

        Deb.logWarning(_eSource + " has no ParticleSystem attached");
    }

    public void setAllEntitiesCursorTarget(bool _bEnabled)
    {
        for (int i = 0; i < m_aoAllEntities.Count; ++i)
        {
            m_aoAllEntities[i].m_oSelectable?.enableCursorTarget(_bEnabled);
        }
    }

    /// <summary>
    /// Cleans AI steps of every non-null skill marked for cancel, then empties the list.
    /// </summary>
    public void cleanAISkillSteps()
    {
        for (int i = 0; i < m_aoToCancelSkill.Count; i++)
        {
            if (m_aoToCancelSkill[i] != null)
            {
                m_aoToCancelSkill[i].cleanAISteps();
            }
        }

        m_aoToCancelSkill.Clear();
    }

    /// <summary>
    /// Undoes every preview made since the last reset: event skills are reset and returned to their
    /// pool, multiturn entities get their UIs and point spending reset, previewed and on-event
    /// skills are removed from their entities, triggers reset their previews, and pooled skills go
    /// back to the pool. All preview lists are cleared at the end.
    /// </summary>
    public void resetCombatSkillsPreviews(bool _bClean = false)
    {
        for (int i = 0; i < m_aoPreviewedEventSkill.Count; i++)
        {
            m_aoPreviewedEventSkill[i].resetOnEventsPreview();
            m_aoPreviewedEventSkill[i].clearDictionaries(true);
            m_aoPreviewedEventSkill[i].cleanAllSteps();
            m_aoPreviewedEventSkill[i].cancelAllSteps();
            m_aoPreviewedEventSkill[i].cleanUIs(_bClean);

            if (m_aoPreviewedEventSkill[i].GetComponent<PooledObject>() != null)
            {
                m_aoPreviewedEventSkill[i].GetComponent<PooledObject>().returnToPool();
            }
        }

        for (int i = 0; i < m_aoPreviewedOnMultiturnEntities.Count; i++)
        {
            if (m_aoPreviewedOnMultiturnEntities[i].m_oSkills.m_oMultiturnSkill != null)
            {
                m_aoPreviewedOnMultiturnEntities[i].m_oSkills.m_oMultiturnSkill.cleanUIs(false, true);
                m_aoPreviewedOnMultiturnEntities[i].m_oSkills.m_oMultiturnSkill.deactivateUIs();
            }

            m_aoPreviewedOnMultiturnEntities[i].m_oCombat.resetPointsSpending();
        }

        for (int i = 0; i < m_aoPreviewedOnSpawnedEntities.Count; i++)
        {
            // Spawned-entity skills are fully cleaned when _bClean is set or their entry is
            // flagged; otherwise only their UIs are deactivated.
            if (_bClean || m_aoPreviewedOnSpawnedEntities[i].Item2)
            {
                m_aoPreviewedOnSpawnedEntities[i].Item1.cleanUIs(false, false);
                m_aoPreviewedOnSpawnedEntities[i].Item1.cleanAllSteps();
                m_aoPreviewedOnSpawnedEntities[i].Item1.cancelAllSteps();
            }
            else
            {
                m_aoPreviewedOnSpawnedEntities[i].Item1.deactivateUIs();
            }
        }

        for (int i = 0; i < m_aoPreviewedSkills.Count; i++)
        {
            m_aoPreviewedSkills[i].Item2.cleanUIs(false);
            m_aoPreviewedSkills[i].Item1.m_oSkills.removeSkill(m_aoPreviewedSkills[i].Item2);
        }

        for (int i = 0; i < m_aoPreviewedOnEventSkills.Count; i++)
        {
            m_aoPreviewedOnEventSkills[i].Item2.getSkill().cleanUIs(false);
            m_aoPreviewedOnEventSkills[i].Item1.m_oSkills.deleteOnEventSkill(m_aoPreviewedOnEventSkills[i].Item2);
        }

        for (int i = 0; i < m_aoActiveTriggersCount.Count; i++)
        {
            m_aoActiveTriggersCount[i].resetPreviews();
        }

        for (int i = 0; i < m_aoPooledSkills.Count; i++)
        {
            m_aoPooledSkills[i].resetOnEventsPreview();
            m_aoPooledSkills[i].cleanAllSteps();
            m_aoPooledSkills[i].cancelAllSteps();
            m_aoPooledSkills[i].clearDictionaries(true);
            m_aoPooledSkills[i].cleanUIs(_bClean);
            m_aoPooledSkills[i].setIsAI(false);

            GameUtils.returnToPool(m_aoPooledSkills[i]);
        }

        m_aoPreviewedEventSkill.Clear();
        m_aoPreviewedOnMultiturnEntities.Clear();
        m_aoPreviewedOnSpawnedEntities.Clear();
        m_aoPooledSkills.Clear();
        m_aoPreviewedSkills.Clear();
        m_aoContactedEntitiesBySkill.Clear();
        m_aoPreviewedOnEventSkills.Clear();
    }

    /// <summary>
    /// Picks the material whose dynamic friction equals the size, so size 2 returns the material
    /// with friction 2.0; an unmatched size logs a warning and falls back to the first material.
    /// </summary>
    public PhysicsMaterial getMaterial(int _iSize)
    {
        for (int i = 0; i < m_aoMaterials.Length; i++)
        {
            if (Utils.approximately(m_aoMaterials[i].dynamicFriction, _iSize))
            {
                return m_aoMaterials[i];
            }
        }

        Deb.logWarning("Physics Material not found for size " + _iSize);
        return m_aoMaterials[0];
    }

    /// <summary>
    /// Removes Taunted, VitalLink and DemonLink statuses tied to _oE from every entity.
    /// </summary>
    public void removeEntitiesLinkedWith(GameEntity _oE, bool _bPreview = false)
    {
        List<GameEntity> aoEntities = getAllEntities();
        for (int i = 0; i < aoEntities.Count; i++)
        {
            aoEntities[i].m_oModifiers?.removeLinkedStatusWithEntity(_oE, _bPreview, eStatus.Taunted);
            aoEntities[i].m_oModifiers?.removeLinkedStatusWithEntity(_oE, _bPreview, eStatus.VitalLink);
            aoEntities[i].m_oModifiers?.removeLinkedStatusWithEntity(_oE, _bPreview, eStatus.DemonLink);
        }
    }

    /// <summary>
    /// Recomputes the multiturn order of the team containing the entity.
    /// </summary>
    public void checkMultiturnFrom(GameEntity _oE)
    {
        for (int i = 0; i < m_aoTeams.Count; i++)
        {
            if (m_aoTeams[i].m_aoMembers.Contains(_oE))
            {
                m_aoTeams[i].setMultiturnOrder();
            }
        }
    }

    /// <summary>
    /// Empties every entity, team and skill list and the link, threat and number data; team objects
    /// are not destroyed here.
    /// </summary>
    private void resetLists()
    {
        m_aoOtherEntities.Clear();
        m_aoAllEntities.Clear();
        m_aoAllies.Clear();
        m_aoEnemies.Clear();
        m_aoUsedEntities.Clear();
        m_aoUpdatableEntities.Clear();
        m_aoContactedEntitiesBySkill.Clear();
        m_aoTeams.Clear();
        m_aoPreviewedEventSkill.Clear();
        m_aoPreviewedOnEventSkills.Clear();
        m_aoPooledSkills.Clear();
        m_aoPreviewedOnMultiturnEntities.Clear();
        m_aoPreviewedOnSpawnedEntities.Clear();
        m_aoPreviewedSkills.Clear();
        m_aoActiveTriggersCount.Clear();
        m_aoEntitiesWithSkillToUpdate.Clear();
        m_aoRecoverableResources.Clear();
        m_aoThreatedEntities.Clear();
        m_dEntitiesLinksUI.Clear();
        
        clearNumbers();
    }

    /// <summary>
    /// Records that the entity was contacted by the skill; duplicates are not filtered.
    /// </summary>
    public void addContactedEntity(GameEntity _o, Skill _oSkill)
    {
        m_aoContactedEntitiesBySkill.Add((_o, _oSkill));
    }

    public bool containsContactedEntity(GameEntity _o, Skill _oSkill)
    {
        for (int i = 0; i < m_aoContactedEntitiesBySkill.Count; i++)
        {
            if (_oSkill == m_aoContactedEntitiesBySkill[i].Item2 && m_aoContactedEntitiesBySkill[i].Item1 == _o)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Steps the index back after each RemoveAt so the element moved into the freed slot is still
    /// checked.
    /// </summary>
    public void removeContactedSkill(Skill _oSkill)
    {
        for (int i = 0; i < m_aoContactedEntitiesBySkill.Count; i++)
        {
            if (_oSkill == m_aoContactedEntitiesBySkill[i].Item2)
            {
                m_aoContactedEntitiesBySkill.RemoveAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// Unlike addEnemy, the batch version also records each enemy as seen.
    /// </summary>
    public void addEnemies(List<GameEntity> _aoEnemies)
    {
        m_aoEnemies.addRangeIfNotContains(_aoEnemies);
        m_aoAllEntities.addRangeIfNotContains(_aoEnemies);
        m_aoUpdatableEntities.addRangeIfNotContains(_aoEnemies);

        foreach (GameEntity oEnemy in _aoEnemies)
        {
            DataManager.SaveDataRun.addEntitySeen(oEnemy);
        }
    }

    public void addEnemy(GameEntity _oEnemy)
    {
        m_aoEnemies.addIfNotContains(_oEnemy);
        m_aoUpdatableEntities.addIfNotContains(_oEnemy);
        m_aoAllEntities.addIfNotContains(_oEnemy);
    }

    /// <summary>
    /// Allies are also updatable and part of all entities; duplicates are skipped.
    /// </summary>
    public void addAllies(List<GameEntity> _oAllies)
    {
        m_aoAllies.addRangeIfNotContains(_oAllies);
        m_aoUpdatableEntities.addRangeIfNotContains(_oAllies);
        m_aoAllEntities.addRangeIfNotContains(_oAllies);
    }

    public void addAlly(GameEntity _oAlly)
    {
        m_aoAllies.addIfNotContains(_oAlly);
        m_aoUpdatableEntities.addIfNotContains(_oAlly);
        m_aoAllEntities.addIfNotContains(_oAlly);
    }

    /// <summary>
    /// Props are updated each frame but kept out of the ally and enemy lists.
    /// </summary>
    public void addProp(GameEntity _oProp)
    {
        m_aoUpdatableEntities.addIfNotContains(_oProp);
        m_aoAllEntities.addIfNotContains(_oProp);
    }

    /// <summary>
    /// Only target queries see these entities; they are never updated by this class.
    /// </summary>
    public void addOther(GameEntity _oOtherEntity)
    {
        m_aoAllEntities.addIfNotContains(_oOtherEntity);
    }

    /// <summary>
    /// Runs the step previews of the pooled skills and event skills collected during preview
    /// calculations.
    /// </summary>
    public void previewSkills()
    {
        for (int i = 0; i < m_aoPooledSkills.Count; i++)
        {
            m_aoPooledSkills[i].previewAllSteps();
        }

        for (int i = 0; i < m_aoPreviewedEventSkill.Count; i++)
        {
            m_aoPreviewedEventSkill[i].previewAllSteps();
        }
    }

    /// <summary>
    /// Takes a death ward skill from its pool, binds it to performer and owner, applies the owner's
    /// variants and activates it.
    /// </summary>
    public void executeDeathWard(GameEntity _oPerformer, GameEntity _oOwner)
    {
        Skill oSkill = SceneSingleton<CommonStats>.Instance.m_aoDeathWardPool.getPoolObject(true).GetComponent<Skill>();
        oSkill.gameObject.SetActive(true);

        oSkill.setSkillOwner(_oPerformer, _oOwner);
        oSkill.resetSkillVariants();
        _oOwner.m_oSkills.checkSkillForVariants(oSkill);
        _oOwner.m_oSkills.activateSkill(oSkill, true);
    }

    /// <summary>
    /// Writes the damage into the first on-hit action of each move step, then activates the pooled
    /// shock skill.
    /// </summary>
    public void executeShock(GameEntity _oPerformer, GameEntity _oOwner, float _fDamage)
    {
        Skill oSkill = SceneSingleton<CommonStats>.Instance.m_aoShockPool.getPoolObject(true).GetComponent<Skill>();
        oSkill.gameObject.SetActive(true);

        oSkill.setSkillOwner(_oPerformer, _oOwner);

        foreach (StepMove oStepMove in oSkill.GetComponentsInChildren<StepMove>())
        {
            oStepMove.m_oSkillActionOnHit.m_aoActions[0].m_fValue = _fDamage;
        }

        _oOwner.m_oSkills.activateSkill(oSkill);
    }

    /// <summary>
    /// Preview counterpart of executeShock: the skill is tracked in m_aoPooledSkills so
    /// resetCombatSkillsPreviews returns it to the pool, and its steps are set up and calculated
    /// instead of activated.
    /// </summary>
    public void calculateShock(GameEntity _oPerformer, GameEntity _oOwner, float _fDamage)
    {
        Skill oSkill = SceneSingleton<CommonStats>.Instance.m_aoShockPool.getPoolObject(true).GetComponent<Skill>();
        m_aoPooledSkills.Add(oSkill);

        oSkill.setSkillOwner(_oPerformer, _oOwner);

        foreach (StepMove oStepMove in oSkill.GetComponentsInChildren<StepMove>())
        {
            oStepMove.m_oSkillActionOnHit.m_aoActions[0].m_fValue = _fDamage;
        }

        oSkill.setupAllSteps();
        oSkill.calculateAllSteps();
    }

    /// <summary>
    /// The target step's fixed cost becomes the base cost times the multiplier: base 4 with 0.5
    /// gives 2.
    /// </summary>
    public void executeQuickstep(GameEntity _oPerformer, GameEntity _oOwner, float _fQuickstepMultiplier)
    {
        Skill oSkill = SceneSingleton<CommonStats>.Instance.m_aoQuickStepPool.getPoolObject(true).GetComponent<Skill>();
        oSkill.gameObject.SetActive(true);

        oSkill.setSkillOwner(_oPerformer, _oOwner);

        StepTarget oStepTarget = oSkill.GetComponentInChildren<StepTarget>();
        oStepTarget.m_fFixedCost = getQuickstepBaseMovement(oSkill) * _fQuickstepMultiplier;

        _oOwner.m_oSkills.activateSkill(oSkill);
    }

    /// <summary>
    /// Preview counterpart of executeQuickstep, tracked for return to the pool like calculateShock.
    /// </summary>
    public void calculateQuickstep(GameEntity _oPerformer, GameEntity _oOwner, float _fQuickstepMultiplier)
    {
        Skill oSkill = SceneSingleton<CommonStats>.Instance.m_aoQuickStepPool.getPoolObject(true).GetComponent<Skill>();
        m_aoPooledSkills.Add(oSkill);

        oSkill.setSkillOwner(_oPerformer, _oOwner);

        StepTarget oStepTarget = oSkill.GetComponentInChildren<StepTarget>();
        oStepTarget.m_fFixedCost = getQuickstepBaseMovement(oSkill) * _fQuickstepMultiplier;

        oSkill.setupAllSteps();
        oSkill.calculateAllSteps();
    }

    /// <summary>
    /// -1 marks the base quickstep cost as not yet read.
    /// </summary>
    private float m_fBaseQuickStepMovement = -1f;

    /// <summary>
    /// Both quickstep methods overwrite m_fFixedCost on the pooled instance, so the base is read
    /// once on first use; rereading a reused instance would compound multipliers, for example 4 ×
    /// 0.5 then 2 × 0.5.
    /// </summary>
    private float getQuickstepBaseMovement(Skill oQuickstep)
    {
        if (m_fBaseQuickStepMovement == -1)
        {
            StepTarget oStepTarget = oQuickstep.GetComponentInChildren<StepTarget>();
            m_fBaseQuickStepMovement = oStepTarget.m_fFixedCost;
        }

        return m_fBaseQuickStepMovement;
    }

    /// <summary>
    /// Preview of a stumble toward _vDestiny: the skill is tracked for return to the pool, given
    /// damage and strength, and calculated as an AI skill.
    /// </summary>
    public void calculateStumble(GameEntity _oPerformer, GameEntity _oOwner, Vector2 _vDestiny, float _fDamage, float _fStrength)
    {
        Skill oSkill = SceneSingleton<CommonStats>.Instance.m_aoStumblePool.getPoolObject(true).GetComponent<Skill>();
        m_aoPooledSkills.Add(oSkill);

        oSkill.setSkillOwner(_oPerformer, _oOwner);

        foreach (StepMove oStepMove in oSkill.GetComponentsInChildren<StepMove>())
        {
            oStepMove.m_oSkillActionOnHit.m_aoActions[0].m_fValue = _fDamage;
        }

        {
            // The performer's active skill is swapped to the stumble only while its steps are set
            // up and calculated, then the previous active skill is restored.
            Skill oActiveSkill = _oPerformer.m_oSkills.m_oActiveSkill;

            _oPerformer.m_oSkills.m_oActiveSkill = oSkill;
            oSkill.m_fSkillStrength = _fStrength;
            oSkill.setupAllSteps();
            oSkill.setIsAI(true);
            oSkill.setIndividualTarget(_vDestiny);

            oSkill.calculateAllSteps();

            _oPerformer.m_oSkills.m_oActiveSkill = oActiveSkill;
        }
    }

    /// <summary>
    /// Adds the performer to m_aoEntitiesStumbling, which limits it to one stumble per frame in the
    /// skill queue, then configures the pooled stumble like calculateStumble and activates it.
    /// </summary>
    public void executeStumble(GameEntity _oPerformer, GameEntity _oOwner, Vector2 _vDestiny, float _fDamage, float _iStrength)
    {
        Skill oSkill = SceneSingleton<CommonStats>.Instance.m_aoStumblePool.getPoolObject(true).GetComponent<Skill>();
        m_aoEntitiesStumbling.Add(_oPerformer);

        oSkill.setSkillOwner(_oPerformer, _oOwner);

        foreach (StepMove oStepMove in oSkill.GetComponentsInChildren<StepMove>())
        {
            oStepMove.m_oSkillActionOnHit.m_aoActions[0].m_fValue = _fDamage;
        }

        oSkill.m_fSkillStrength = _iStrength;

        oSkill.gameObject.SetActive(true);

        oSkill.setupAllSteps();
        oSkill.setIsAI(true);
        oSkill.setIndividualTarget(_vDestiny);

        _oPerformer.m_oSkills.activateSkill(oSkill);
    }

    /// <summary>
    /// A skill is a stumble when it belongs to the stumble pool; the check is a linear scan of that
    /// pool.
    /// </summary>
    public bool isStumbleSkill(Skill _oSkill)
    {
        for (int i = 0; i < SceneSingleton<CommonStats>.Instance.m_aoStumblePool.m_aoPool.Count; i++)
        {
            if (SceneSingleton<CommonStats>.Instance.m_aoStumblePool.m_aoPool[i].GetComponent<Skill>() == _oSkill)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Checks the stumble, shock, death ward and quickstep pools in turn.
    /// </summary>
    public bool isSkillFromPool(Skill _oSkill)
    {
        for (int i = 0; i < SceneSingleton<CommonStats>.Instance.m_aoStumblePool.m_aoPool.Count; i++)
        {
            if (SceneSingleton<CommonStats>.Instance.m_aoStumblePool.m_aoPool[i].GetComponent<Skill>() == _oSkill)
            {
                return true;
            }
        }

        for (int i = 0; i < SceneSingleton<CommonStats>.Instance.m_aoShockPool.m_aoPool.Count; i++)
        {
            if (SceneSingleton<CommonStats>.Instance.m_aoShockPool.m_aoPool[i].GetComponent<Skill>() == _oSkill)
            {
                return true;
            }
        }

        for (int i = 0; i < SceneSingleton<CommonStats>.Instance.m_aoDeathWardPool.m_aoPool.Count; i++)
        {
            if (SceneSingleton<CommonStats>.Instance.m_aoDeathWardPool.m_aoPool[i].GetComponent<Skill>() == _oSkill)
            {
                return true;
            }
        }

        for (int i = 0; i < SceneSingleton<CommonStats>.Instance.m_aoQuickStepPool.m_aoPool.Count; i++)
        {
            if (SceneSingleton<CommonStats>.Instance.m_aoQuickStepPool.m_aoPool[i].GetComponent<Skill>() == _oSkill)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Destroys every team and then empties the team list.
    /// </summary>
    public void destroyTeams()
    {
        for (int i = 0; i < m_aoTeams.Count; i++)
        {
            destroyTeam(m_aoTeams[i]);
        }
        m_aoTeams.Clear();
    }

    /// <summary>
    /// Every member is removed from the lists, but only human-team members are destroyed with their
    /// objects; the team object itself is always destroyed.
    /// </summary>
    private void destroyTeam(Team _oTeam)
    {
        for (int i = 0; i < _oTeam.m_aoMembers.Count; i++)
        {
            GameEntity oEntity = _oTeam.m_aoMembers[i];
            removeActorFromLists(oEntity);

            if (_oTeam.m_bHumanTeam)
            {
                oEntity.destroyGameEntity(false, false);
                Destroy(oEntity.gameObject);
            }
        }
        Destroy(_oTeam.gameObject);
    }
}
