/*
 * Builds a whole combat node out of code for tests: managers on one object, the CombatUI with its
 * pools and templates, entity and skill prefabs, the team prefab and the CombatManager's state
 * chains, a SubScene with an enemy and a floor, and a NodeFlow machine with its dialogues. build()
 * must run first. It activates the managers, the UI and the CombatManager, runs one frame, then
 * registers the prefabs with the ContentManager found in the scene and adds the party to the run's
 * save data. start() then turns on the node flow and runs frames, and both pointAt overloads place
 * the mouse and fill Physics.standInHits. Every object comes from the child, add, fill and make
 * helpers: fill walks serialized fields by reflection, and make creates an object or instance for
 * each empty reference, down to a given depth.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

// What a combat node's scene and its prefabs hold: the managers, CombatUI's parts, the CombatManager with its
// turn states, the team prefab with its states, the entity prefabs (components, machine states, one skill each)
// and a SubScene with two heroes (and the crystal) on the party side and one enemy.
public class CombatScene
{
    public CombatManager m_oCombat;
    public SubScene m_oSubScene;
    /// <summary>
    /// The DialogueCombat sits on the "onenterdialogue" object, two levels below NodeFlow, which is
    /// how start() finds the flow to activate.
    /// </summary>
    public DialogueCombat m_oDialogueCombat;
    public Camera m_oCamera;
    /// <summary>
    /// The floor's BoxCollider, the only collider pointAt(Vector2) puts in the hit list.
    /// </summary>
    public Collider m_oFloor;
    /// <summary>
    /// These objects live under the inactive "Prefabs" root. Only the enemy is instantiated into
    /// the SubScene; the crystal and the heroes reach combat through the party data.
    /// </summary>
    public GameEntity m_oHeroPrefab, m_oHero2Prefab, m_oEnemyPrefab, m_oCrystalPrefab;

    // An entity prefab: the GameEntity, its components container (one E component a child), its UI, its machine states.
    public GameEntity entity(Transform _oPrefabs, string _sID, eEntityType _eType, float _fLife, Skill _oSkill)
    {
        // add makes an active child named after the ID. Because the "Prefabs" root is created
        // inactive, the prefab stays inactive in the hierarchy.
        GameEntity l_oEntity = add<GameEntity>(_oPrefabs, _sID);
        // m_sID is written by field name through GameTest.set, while m_sClassKey gets the same ID
        // directly.
        GameTest.set(l_oEntity, "m_sID", _sID);
        l_oEntity.m_sClassKey = _sID;
        l_oEntity.m_eEntityType = _eType;
        // Each E component below is added on its own child of this container.
        GameObject l_oComponents = child(l_oEntity, "Components");
        GameTest.set(l_oEntity, "m_oComponentsContainer", l_oComponents.transform);
        l_oEntity.m_oCharacterVisual = child(l_oEntity, "Visual").transform;
        // The controller's one clip is named "death", the same name the Dies state plays further
        // down.
        l_oEntity.m_oCharacterVisual.gameObject.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { new AnimationClip { name = "death" } } };
        l_oEntity.m_oCharacterVisual.gameObject.AddComponent<Avatar>();
        l_oEntity.m_oCollider = l_oEntity.gameObject.AddComponent<CapsuleCollider>();
        l_oEntity.m_oElementUI = add<GameEntityUI>(l_oEntity, "UI");
        // With depth 2, every empty serialized reference of GameEntityUI gets a child object, and
        // the components made that way get their own references filled one level further.
        fill(l_oEntity.m_oElementUI, l_oEntity.m_oElementUI.transform, 2);
        GameEntityUI l_oEntityUI = l_oEntity.m_oElementUI;
        // Each marker field must already hold an object from the fill above, because AddComponent
        // is called on it directly.
        foreach (GameObject l_oMarker in new[] { l_oEntityUI.m_oDefault, l_oEntityUI.m_oTargeteable, l_oEntityUI.m_oHover, l_oEntityUI.m_oSelected, l_oEntityUI.m_oTarget, l_oEntityUI.m_oPossibleTarget, l_oEntityUI.m_oNextTurnTarget })
        {
            l_oMarker.AddComponent<LineRenderer>();
        }
        foreach (GameObject l_oArmorRoot in new[] { l_oEntityUI.m_oArmorRoot, l_oEntityUI.m_oArmorRootPreview, l_oEntityUI.m_oTemporaryArmorRoot, l_oEntityUI.m_oTemporaryArmorRootPreview, l_oEntityUI.m_oUnshredabbleArmorRoot, l_oEntityUI.m_oUnshredabbleArmorRootPreview })
        {
            // Eight ArmorUI per armor root. Their filled references become children of the armor
            // root itself, not of each ArmorUI object.
            for (int i = 0; i < 8; i++)
            {
                fill(add<ArmorUI>(l_oArmorRoot, "Armor" + i), l_oArmorRoot.transform);
            }
        }
        // The true flag includes inactive objects. Each status icon container, made by fill, gets
        // a single Image child.
        foreach (EntityStatusIconsUI l_oIcons in l_oEntityUI.GetComponentsInChildren<EntityStatusIconsUI>(true))
        {
            add<UnityEngine.UI.Image>(l_oIcons.m_oIconContainer, "Icon");
        }
        l_oEntity.m_oItemsRoot = child(l_oEntity, "Items").transform;
        l_oEntity.m_oTracesRoot = child(l_oEntity, "Traces").transform;
        l_oEntity.m_oFXsWithoutMovementRoot = child(l_oEntity, "FXs").transform;

        // The chained assignment stores the same ECombat in the local and in the entity's field.
        ECombat l_oCombat = l_oEntity.m_oCombat = add<ECombat>(l_oComponents, "Combat");
        // Base life comes from the caller: 30 for the crystal, 20 for the fighter, 16 for the
        // archer and 10 for the bandit.
        l_oCombat.m_fBaseLife = _fLife;
        l_oEntity.m_oModifiers = add<EModifiers>(l_oComponents, "Modifiers");
        ESkills l_oSkills = l_oEntity.m_oSkills = add<ESkills>(l_oComponents, "Skills");
        l_oSkills.m_oSkillsTransform = child(l_oSkills, "Skills").transform;
        l_oSkills.m_oPassiveSkillsTransform = child(l_oSkills, "Passives").transform;
        l_oSkills.m_oOnEventSkillsTransform = child(l_oSkills, "OnEvents").transform;
        l_oSkills.m_oTriggerSkillsTransform = child(l_oSkills, "Triggers").transform;
        // Both initial lists start new and empty. The skill goes into the list's m_aoRewards
        // field, read through reflection with the FIELDS flags.
        l_oSkills.m_aoInitialSkills = new LevelUpManager.LevelUpRewardList();
        l_oSkills.m_aoInitialPassiveSkills = new LevelUpManager.LevelUpRewardList();
        // A null skill, as for the crystal, leaves the initial skills empty.
        if (_oSkill != null)
        {
            ((List<MonoBehaviour>)typeof(LevelUpManager.LevelUpRewardList).GetField("m_aoRewards", FIELDS).GetValue(l_oSkills.m_aoInitialSkills)).Add(_oSkill);
        }
        l_oEntity.m_oShapeC = add<EShape>(l_oComponents, "Shape");
        l_oEntity.m_oShapeC.m_oShape = new ShapeRadius();
        ESelectable l_oSelectable = l_oEntity.m_oSelectable = add<ESelectable>(l_oComponents, "Selectable");
        // The entity's CursorTarget sits on its own child, on the selectable layer, with a capsule
        // collider. That collider is what pointAt(GameEntity) lists and aims at.
        l_oSelectable.m_oCursorTarget = add<CursorTarget>(l_oEntity, "CursorTarget");
        l_oSelectable.m_oCursorTarget.gameObject.layer = Layers.ms_iLayerSelectable;
        l_oSelectable.m_oCursorTarget.gameObject.AddComponent<CapsuleCollider>();
        l_oSelectable.m_oCursorTarget.m_goSelectableTarget = l_oSelectable.gameObject;
        // The mesh cursor target is an inactive child of the Selectable object, pointing back to
        // the same selectable.
        l_oSelectable.m_oCursorTargetMesh = child(l_oSelectable, "CursorTargetMesh", false).AddComponent<CursorTarget>();
        l_oSelectable.m_oCursorTargetMesh.m_goSelectableTarget = l_oSelectable.gameObject;
        l_oEntity.m_oCollidable = add<ECollidable>(l_oComponents, "Collidable");
        l_oEntity.m_oPropellable = add<EPropellable>(l_oComponents, "Propellable");
        l_oEntity.m_oVisual = add<EVisual>(l_oComponents, "Visual");
        l_oEntity.m_oVisual.m_oShakeTransform = l_oEntity.m_oCharacterVisual;
        l_oEntity.m_oPathfinding = add<EPathfinding>(l_oComponents, "Pathfinding");
        // The CRYSTAL bit is tested first, so a crystal never gets EHero or EEnemy, whatever its
        // ID.
        if ((_eType & eEntityType.CRYSTAL) != 0)
        {
            l_oEntity.m_oCrystal = add<ECrystal>(l_oComponents, "Crystal");
            // The crystal gets one visual level, numbered 99, whose in-game visual is a child of
            // the Visual object.
            l_oEntity.m_oCrystal.m_aoCrystalVisual.Add(new ECrystal.CrystalLevels { m_iLevel = 99, m_oVisualPrefabInGame = child(l_oEntity.m_oCharacterVisual, "CrystalVisual") });
            // The Body's m_oRender is a SpriteRenderer added on the Visual object, not on the Body
            // child. The next line fetches that renderer back with GetComponent.
            add<CrystalBody>(l_oEntity.m_oCrystal.m_aoCrystalVisual[0].m_oVisualPrefabInGame, "Body").m_oRender = l_oEntity.m_oCharacterVisual.gameObject.AddComponent<SpriteRenderer>();
            l_oEntity.m_oCharacterVisual.GetComponent<SpriteRenderer>().sharedMaterial = new Material((Shader)null);
        }
        else if (_sID.StartsWith("hero"))
        {
            l_oEntity.m_oHero = add<EHero>(l_oComponents, "Hero");
            l_oEntity.m_oPathfinding.m_fDistancePerAP = 2f;
            l_oEntity.m_oPathfinding.m_fEntitySpeed = 2f;
        }
        else
        {
            l_oEntity.m_oEnemy = add<EEnemy>(l_oComponents, "Enemy");
        }
        // The Machine object carries a State of its own beside EMachine. Each machine state is a
        // named child, named from EMachine's constants.
        GameObject l_oMachine = child(l_oComponents, "Machine");
        l_oMachine.AddComponent<State>();
        l_oEntity.m_oMachine = l_oMachine.AddComponent<EMachine>();
        add<State>(l_oMachine, EMachine.Idle);
        EntityStatePlanHuman l_oPlan = state<EntityStatePlanHuman>(l_oMachine, EMachine.Plan);
        state<EntityStatePlanAI>(l_oMachine, EMachine.PlanAI);
        // The Plan state is handed the Pathfinding state by field name.
        GameTest.set(l_oPlan, "m_oEntityStatePathfinding", state<EntityStatePathfinding>(l_oMachine, EMachine.Pathfinding));
        state<EntityStateSkill>(l_oMachine, EMachine.Skill);
        state<EntityStateOnHit>(l_oMachine, EMachine.Hit);
        state<EntityStateFalling>(l_oMachine, EMachine.Falling);
        add<State>(l_oMachine, EMachine.Underground);
        // Dying lasts 0.5. The death animation plays, and once it finishes the transition moves to
        // the plain Dead state created below.
        EntityStateOnDie l_oDies = state<EntityStateOnDie>(l_oMachine, EMachine.Dies);
        l_oDies.m_fDuration = 0.5f;
        PlayAnimationTeamMember l_oDeath = l_oDies.gameObject.AddComponent<PlayAnimationTeamMember>();
        l_oDeath.m_sAnimationState = "death";
        TransitionOnTeamMemberAnimationFinished l_oToDead = l_oDies.gameObject.AddComponent<TransitionOnTeamMemberAnimationFinished>();
        l_oToDead.m_oPlayAnimation = l_oDeath;
        l_oToDead.m_oNextState = add<State>(l_oMachine, EMachine.Dead);
        return l_oEntity;
    }

    // A damage skill: pick one enemy in range, then hit it.
    public static Skill damageSkill(Transform _oPrefabs, string _sID, float _fDamage)
    {
        // The skill prefab is a child of the inactive root and is also disabled itself.
        Skill l_oSkill = add<Skill>(_oPrefabs, _sID);
        l_oSkill.ID = _sID;
        // The skill costs one action point.
        l_oSkill.m_iActionPoints = 1;
        // Both children, Target then Hit, are SequencedStates, created in that order under a skill
        // that processes all of its children.
        l_oSkill.m_bProcessAllChildren = true;
        l_oSkill.enabled = false;
        GameObject l_oTargetStep = child(l_oSkill, "Target");
        l_oTargetStep.AddComponent<SequencedState>();
        StepTarget l_oTarget = l_oTargetStep.AddComponent<StepTarget>();
        // The radius runs from 0 to 10.
        l_oTarget.m_oTarget.m_oRadius.m_afRadius = new[] { 0f, 10f };
        // A single filter list keeps only CHARACTER targets.
        l_oTarget.m_oTarget.m_aoFilters = new List<SkillTargetFilterList> { new SkillTargetFilterList(eSkillTargetFilter.CHARACTER) };
        GameObject l_oActionStep = child(l_oSkill, "Hit");
        l_oActionStep.AddComponent<SequencedState>();
        StepAction l_oAction = l_oActionStep.AddComponent<StepAction>();
        // The action's targets receiver is the key "t1".
        l_oAction.m_sTargetsReceiver = "t1";
        l_oAction.m_oSkillAction = l_oActionStep.AddComponent<SkillAction>();
        // There is one action whose value is the damage: 6 for slash, 5 for shoot, 4 for stab.
        l_oAction.m_oSkillAction.m_aoActions.Add(new SkillAction.Action { m_fValue = _fDamage });
        return l_oSkill;
    }

    // A prefab kept inactive in the scene: a UI part with its own parts.
    static T template<T>(GameObject _oParent, string _sName) where T : Component
    {
        // The component is added on an inactive child and filled at depth 1, with the created
        // parts placed under the template itself.
        GameObject l_oTemplate = child(_oParent, _sName, false);
        T l_oComponent = l_oTemplate.AddComponent<T>();
        fill(l_oComponent, l_oTemplate.transform);
        return l_oComponent;
    }

    /// <summary>
    /// Returns the same skill, so it can be disabled inline inside an assignment.
    /// </summary>
    static Skill disabled(Skill _oSkill)
    {
        _oSkill.enabled = false;
        return _oSkill;
    }

    static T state<T>(Component _oParent, string _sName) where T : Component
    {
        return state<T>(_oParent.gameObject, _sName);
    }

    /// <summary>
    /// Each state is a named child holding a State plus the behaviour T. Callers take
    /// GetComponent&lt;State&gt;() from it to wire the transitions.
    /// </summary>
    static T state<T>(GameObject _oParent, string _sName) where T : Component
    {
        GameObject l_oObject = child(_oParent, _sName);
        l_oObject.AddComponent<State>();
        return l_oObject.AddComponent<T>();
    }

    // The team prefab: its turn runs start, modifiers, statuses, selecting the characters, finish.
    static Team team(Transform _oPrefabs)
    {
        Team l_oTeam = add<Team>(_oPrefabs, "Team");
        // Team members are expected under the "Entities" child.
        l_oTeam.m_oEntitiesParent = child(l_oTeam, "Entities").transform;
        // "Waiting" is a plain State and the team's first child.
        add<State>(l_oTeam, "Waiting");
        TeamBehavior_StartTeamTurn_CheckLoading l_oStart = state<TeamBehavior_StartTeamTurn_CheckLoading>(l_oTeam, "StartTurn");
        CheckSkillEvents l_oEvents = state<CheckSkillEvents>(l_oTeam, "StartTurnEvents");
        l_oEvents.m_oTeam = l_oTeam;
        l_oEvents.m_oOnSkillEvent = eOnEventSkillType.OnStartTurn;
        TeamCheckModifiers l_oModifiers = state<TeamCheckModifiers>(l_oTeam, "Modifiers");
        TeamCheckStatus l_oStatus = state<TeamCheckStatus>(l_oTeam, "Status");
        TeamSelectCharacters l_oSelect = state<TeamSelectCharacters>(l_oTeam, "Select");
        // The interruption-attack state is one component on the Select object, stored both on the
        // team and on Select.
        l_oTeam.m_oStateInterruption = l_oSelect.m_oInterruptionAttacksState = l_oSelect.gameObject.AddComponent<TeamCheckInterruptionAttacks>();
        TeamCheckStatus l_oEndStatus = state<TeamCheckStatus>(l_oTeam, "EndStatus");
        // This second TeamCheckStatus runs at the end of the turn, so its private flag is cleared,
        // while the start-of-turn one keeps its default.
        GameTest.set(l_oEndStatus, "m_bStartTurnOrEnd", false);
        TeamEvent_FinishTeamTurn l_oFinish = state<TeamEvent_FinishTeamTurn>(l_oTeam, "Finish");
        // Wiring: StartTurn leads to StartTurnEvents, then Modifiers, Status, Select, EndStatus
        // and Finish. Both of StartTurn's next fields point at the events state, and Finish gets
        // no next state here.
        l_oTeam.m_oStateStartTurn = l_oStart.GetComponent<State>();
        l_oStart.m_oNextState_Normal = l_oEvents.GetComponent<State>();
        l_oStart.m_oNextState = l_oEvents.GetComponent<State>();
        l_oEvents.m_oNextState = l_oModifiers.GetComponent<State>();
        l_oModifiers.m_oNextState = l_oStatus.GetComponent<State>();
        l_oStatus.m_oNextState = l_oSelect.GetComponent<State>();
        l_oSelect.m_oNextState = l_oEndStatus.GetComponent<State>();
        l_oEndStatus.m_oNextState = l_oFinish.GetComponent<State>();
        return l_oTeam;
    }

    // The CombatManager's states: the combat (the current team's turn, then the next team) and the end of combat.
    static void combatStates(CombatManager _oCombat)
    {
        // "Combat" is a child of the CombatManager, and "TeamTurn" and "NextTeam" are children of
        // "Combat".
        State l_oCombat = state<UpdateCombat>(_oCombat, "Combat").GetComponent<State>();
        State l_oTurn = state<StartCurrentTeamTurn>(l_oCombat, "TeamTurn").GetComponent<State>();
        State l_oNext = state<CheckNextTeam>(l_oCombat, "NextTeam").GetComponent<State>();
        ChooseNextTeam l_oChoose = l_oNext.gameObject.AddComponent<ChooseNextTeam>();
        // The player and the AI branches both lead back to the same TeamTurn state.
        GameTest.set(l_oChoose, "m_oPlayerTeam", l_oTurn);
        GameTest.set(l_oChoose, "m_oAITeam", l_oTurn);
        // TeamTurn hands over to NextTeam, which closes the loop TeamTurn, NextTeam, TeamTurn.
        GameTest.set(l_oTurn.gameObject.AddComponent<UpdateTeamPlaying>(), "m_oNextState", l_oNext);
        // Entering CombatEnd disables the CombatManager after 0.5.
        _oCombat.m_oStateCombatEnd = state<EndCombatStuff>(_oCombat, "CombatEnd").GetComponent<State>();
        EnableBehaviour l_oLeave = _oCombat.m_oStateCombatEnd.gameObject.AddComponent<EnableBehaviour>();
        l_oLeave.m_oBehaviour = _oCombat;
        l_oLeave.m_bEnable = false;
        l_oLeave.m_fTime = 0.5f;
        // The CombatManager starts disabled.
        _oCombat.enabled = false;
    }

    public static CombatScene build(int _iNodeSeed = 1)
    {
        CombatScene l_oScene = new CombatScene();
        GameEntity[] l_oContentSkills;
        // SystemManager gets its own active object, created before everything else.
        new GameObject("SystemManager").AddComponent<SystemManager>();
        // The Managers object stays inactive while its components are added and configured, and is
        // only activated near the end of build.
        GameObject l_oManagers = child((Component)null, "Managers", false);
        foreach (Type l_oType in new[] { typeof(RiftAnalytics.AnalyticsManager), typeof(GameplayManager), typeof(LoadingManager), typeof(RewiredManager), typeof(TimerManager),
            typeof(FadeManager), typeof(SoundManager), typeof(CursorManager), typeof(TutorialManager), typeof(BarkManager), typeof(CommonStats), typeof(ZoneManager),
            typeof(PathfindingManager), typeof(PreviewManager), typeof(Raycast), typeof(AIManager), typeof(DamageManager), typeof(RiftAnalytics.CombatReplayManager),
            typeof(PopUpManager), typeof(WeatherManager), typeof(StateChangeCollapse.StateChangeCollapseContext), typeof(RecruitManager), typeof(DialogueManager), typeof(ActManager), typeof(ShakeManager), typeof(LootManager), typeof(UIPositionerManager), typeof(NodeInfoManager), typeof(Deb) })
        {
            l_oManagers.AddComponent(l_oType);
        }
        // Map, Campfire and Achievements are created inactive, while PauseManager's object is
        // active.
        child((Component)null, "Map", false).AddComponent<MapManager>();
        child((Component)null, "PauseManager").AddComponent<PauseManager>();
        child((Component)null, "Campfire", false).AddComponent<Campfire>();
        child((Component)null, "Achievements", false).AddComponent<AchievementsManager>();
        ActManager l_oActs = l_oManagers.GetComponent<ActManager>();
        // There is one act, with difficulty (1, 1) and a linear curve from 0 to 1. It becomes
        // current through its default m_eAct.
        l_oActs.m_aoActs.Add(new ActManager.ActClass { m_avDifficulty = new[] { new Vector2(1f, 1f) }, m_aoDifficultyCurve = new[] { AnimationCurve.Linear(0f, 0f, 1f, 1f) } });
        l_oActs.setCurrentAct(l_oActs.m_aoActs[0].m_eAct);
        CommonStats l_oStats = l_oManagers.GetComponent<CommonStats>();
        // A flat curve at 1 for every input.
        l_oStats.m_oFallingVelocityInfluenceCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
        GameObject l_oCommonSkills = child((Component)null, "CommonSkills", false);
        // Blight's start-of-turn event points at a disabled, empty skill.
        l_oStats.m_oStatusBlight100Event = new ImpassOnEventSkill { m_eOnEventSkillType = eOnEventSkillType.OnStartTurn, m_oSkill = disabled(add<Skill>(l_oCommonSkills, "Blight100")) };
        // Each name is both the pool object's name and a CommonStats field, set by that name at
        // the end of the loop, so the strings must match those fields.
        foreach (string l_sPool in new[] { "m_aoDeathWardPool", "m_aoShockPool", "m_aoQuickStepPool", "m_aoStumblePool" })
        {
            SkillPool l_oPool = add<SkillPool>(l_oManagers, l_sPool);
            // Nothing is pre-pooled. The object to pool is a skill placed under the inactive
            // "CommonSkills" root.
            l_oPool.m_iAmountToPool = 0;
            Skill l_oPooled = add<Skill>(l_oCommonSkills, l_sPool + "Skill");
            l_oPool.m_oObjectToPool = l_oPooled.gameObject;
            if (l_sPool == "m_aoDeathWardPool")
            {
                // The death ward brings its owner back with half its life
                l_oPooled.m_bProcessAllChildren = true;
                GameObject l_oRevive = child(l_oPooled, "Revive");
                l_oRevive.AddComponent<SequencedState>();
                // The revive step targets "owner".
                l_oRevive.AddComponent<StepRevive>().m_sTargets = "owner";
            }
            else if (l_sPool == "m_aoStumblePool")
            {
                // The stumble: the pushed one moves to the point it is pushed to
                l_oPooled.m_bProcessAllChildren = true;
                GameObject l_oTarget = child(l_oPooled, "Target");
                l_oTarget.AddComponent<SequencedState>();
                Target l_oPoint = l_oTarget.AddComponent<StepTarget>().m_oTarget;
                // A free target from 0 to 20 with an empty filter list.
                l_oPoint.m_oRadius.m_afRadius = new[] { 0f, 20f };
                l_oPoint.m_bFree = true;
                l_oPoint.m_aoFilters = new List<SkillTargetFilterList>();
                GameObject l_oMove = child(l_oPooled, "Move");
                l_oMove.AddComponent<SequencedState>();
                StepMove l_oStepMove = l_oMove.AddComponent<StepMove>();
                // The move runs at speed 4, and its hit action holds one action with default
                // values.
                l_oStepMove.m_fSpeed = 4f;
                l_oStepMove.m_oSkillActionOnHit = l_oMove.AddComponent<SkillAction>();
                l_oStepMove.m_oSkillActionOnHit.m_aoActions.Add(new SkillAction.Action());
            }
            GameTest.set(l_oStats, l_sPool, l_oPool);
        }
        l_oScene.m_oCamera = add<Camera>((Component)null, "CombatCamera");
        GameplayManager l_oGameplay = l_oManagers.GetComponent<GameplayManager>();
        l_oGameplay.m_oCombatCamera = l_oScene.m_oCamera;
        // The camera transform and, below, the two buttons are registered in m_aoNamedGameObjects
        // under their object names. Shake uses the same transform.
        l_oGameplay.m_oCombatCameraTransform = child((Component)null, "combat_camera_transform").transform;
        l_oGameplay.m_oCombatCameraShake = l_oGameplay.m_oCombatCameraTransform;
        l_oGameplay.m_aoNamedGameObjects.Add(l_oGameplay.m_oCombatCameraTransform.gameObject);
        foreach (string l_sButton in new[] { "replay_button", "end_turn_button" })
        {
            GameObject l_oButton = child((Component)null, l_sButton);
            add<CursorTarget>(l_oButton, "Button");
            l_oGameplay.m_aoNamedGameObjects.Add(l_oButton);
        }
        // The position is set after parenting, so the camera ends at world (0, 12, -8) looking at
        // the origin.
        l_oScene.m_oCamera.transform.SetParent(l_oGameplay.m_oCombatCameraTransform);
        l_oScene.m_oCamera.transform.position = new Vector3(0f, 12f, -8f);
        l_oScene.m_oCamera.transform.LookAt(Vector3.zero);
        l_oGameplay.m_oManagementCamera = add<Camera>((Component)null, "ManagementCamera");
        // The management camera faces straight up.
        l_oGameplay.m_oManagementCamera.transform.rotation = Quaternion.LookRotation(Vector3.up);

        // CombatUI is created inactive and only activated after the managers.
        CombatUI l_oUI = child((Component)null, "CombatUI", false).AddComponent<CombatUI>();
        // For each of the 18 pools, a Pool named after the CombatUI field keeps 2 objects. Its
        // template is an inactive child with a LineRenderer and the listed component, filled at
        // depth 1, and the pool is then set into that field.
        foreach ((string, Type) l_oPool in new[] { ("m_aoPreviewAreasPool", typeof(UIArea)), ("m_aoPreviewConesPool", typeof(UIArea)), ("m_aoTraceAreasPool", typeof(UIArea)),
            ("m_aoTraceConesPool", typeof(UIArea)), ("m_aoPreviewLinesPool", typeof(PathLine)), ("m_aoTraceLinesPool", typeof(PathLine)), ("m_aoPathfindingLinesPool", typeof(PathLine)),
            ("m_aoProjectileLinesPool", typeof(PathLine)), ("m_aoPreviewCirclesPool", typeof(UICircle)), ("m_aoPreviewRangesPool", typeof(RangeUI)), ("m_aoPreviewHitPointPool", typeof(UIHitPoint)),
            ("m_aoPreviewHitPointRadiusPool", typeof(UIHitPoint)), ("m_aoPreviewSnapPointPool", typeof(UISkillPreview)), ("m_aoPreviewObstaclaWarningPool", typeof(UIHitPoint)),
            ("m_aoPreviewParabolaPool", typeof(UIParabola)), ("m_aoPreviewCapsulesPool", typeof(UISkillPreview)), ("m_aoPreviewPolygonPool", typeof(UIPolygon)), ("m_aoTracePolygonPool", typeof(UIPolygon)) })
        {
            Pool l_oUIPool = add<Pool>(l_oUI, l_oPool.Item1);
            l_oUIPool.m_iAmountToPool = 2;
            GameObject l_oTemplate = child(l_oUI, l_oPool.Item1 + "Template", false);
            l_oTemplate.AddComponent<LineRenderer>();
            fill(l_oTemplate.AddComponent(l_oPool.Item2), l_oTemplate.transform);
            l_oUIPool.m_oObjectToPool = l_oTemplate;
            GameTest.set(l_oUI, l_oPool.Item1, l_oUIPool);
        }
        GameTest.set(l_oUI, "m_oInterruptionWarning", template<UIInterruptionAttack>(l_oUI.gameObject, "InterruptionWarning").gameObject);
        l_oUI.m_oRangeOnMouseOver = template<RangeUI>(l_oUI.gameObject, "RangeOnMouseOver").gameObject;
        // fill only touches null or empty fields, so the pools and templates set above are left as
        // they are. Everything else gets parts two levels deep.
        fill(l_oUI, l_oUI.transform, 2);
        // Each ActionUI, inactive ones included, becomes its own cursor target.
        foreach (ActionUI l_oAction in l_oUI.GetComponentsInChildren<ActionUI>(true))
        {
            l_oAction.gameObject.AddComponent<CursorTarget>().m_goSelectableTarget = l_oAction.gameObject;
        }
        // Parts made at fill's deepest level had their own fields left empty, so each
        // ActionInfoPopUpUI is filled again under its own transform.
        foreach (ActionInfoPopUpUI l_oInfo in l_oUI.GetComponentsInChildren<ActionInfoPopUpUI>(true))
        {
            fill(l_oInfo, l_oInfo.transform);
        }
        // The AI waits 0.5.
        l_oUI.m_fAIWaitingTime = 0.5f;
        fill(l_oManagers.GetComponent<WeatherManager>(), l_oManagers.transform);
        DamageManager l_oDamage = l_oManagers.GetComponent<DamageManager>();
        l_oDamage.m_oDamageFX = template<DamageNumbersUI>(l_oManagers, "DamageFX");
        l_oDamage.m_oHealFX = template<HealNumbersUI>(l_oManagers, "HealFX");
        l_oDamage.m_oStatusFX = template<StatusNumbersUI>(l_oManagers, "StatusFX");
        l_oDamage.m_oBlightedStatusFX = template<StatusNumbersUI>(l_oManagers, "BlightedFX");
        SoundManager l_oSound = l_oManagers.GetComponent<SoundManager>();
        // Each public SoundUnit field gets a fresh ScriptableObject instance.
        foreach (FieldInfo l_oField in typeof(SoundManager).GetFields().Where(f => f.FieldType == typeof(SoundUnit)))
        {
            l_oField.SetValue(l_oSound, ScriptableObject.CreateInstance<SoundUnit>());
        }
        // This covers only fields declared exactly as NumbersUI and still null. Each gets a
        // template named after the field.
        foreach (FieldInfo l_oField in typeof(DamageManager).GetFields().Where(f => f.FieldType == typeof(NumbersUI) && f.GetValue(l_oDamage) == null))
        {
            l_oField.SetValue(l_oDamage, template<NumbersUI>(l_oManagers, l_oField.Name));
        }
        // ManagementUI is an active child of the inactive CombatUI, with the component itself
        // disabled.
        ManagementUI l_oManagement = child(l_oUI, "ManagementUI").AddComponent<ManagementUI>();
        l_oManagement.enabled = false;
        fill(l_oManagement, l_oManagement.transform);
        foreach (ResourcesPopUp l_oPopUp in l_oManagement.GetComponentsInChildren<ResourcesPopUp>(true))
        {
            // Each ResourcesPopUp made by the fill gets an Animator.
            l_oPopUp.gameObject.AddComponent<Animator>();
        }
        fill(l_oManagers.GetComponent<CursorManager>(), l_oManagers.transform);
        // The dialogue canvas is a Canvas added on the Managers object itself.
        GameTest.set(l_oManagers.GetComponent<DialogueManager>(), "m_oDialogueCanvas", l_oManagers.AddComponent<Canvas>());
        GameTest.set(l_oManagers.GetComponent<DialogueManager>(), "m_oVisual", child(l_oManagers, "DialogueVisual"));
        // The EventSystem also goes on the Managers object.
        l_oManagers.AddComponent<UnityEngine.EventSystems.EventSystem>();
        PopUpManager l_oPopUps = l_oManagers.GetComponent<PopUpManager>();
        l_oPopUps.m_oPopupContainerTemplate = template<PopupContainers>(l_oManagers, "PopupContainer");
        l_oPopUps.m_oPopClickFX = template<NumbersUI>(l_oManagers, "PopClickFX");
        l_oPopUps.m_oPopSpecialClickFX = template<NumbersUI>(l_oManagers, "PopSpecialClickFX");
        DialogueManager l_oDialogues = l_oManagers.GetComponent<DialogueManager>();
        l_oDialogues.m_oDialoguePopupsContainer = child(l_oManagers, "DialoguePopups").transform;
        DialoguePositioner l_oPositioner = add<DialoguePositioner>(l_oManagers, "DialoguePositioner");
        // Nine anchors, named Anchor0 to Anchor8.
        l_oPositioner.m_aoPositions = Enumerable.Range(0, 9).Select(i => child(l_oPositioner, "Anchor" + i).transform).ToArray();
        l_oPositioner.m_oDialoguePopup = child(l_oPositioner, "Popup").transform;
        l_oDialogues.m_oDialogueTitle = add<TMPro.TextMeshProUGUI>(l_oManagers, "DialogueTitle");
        GameTest.set(l_oDialogues, "m_oContinue", child(l_oManagers, "Continue"));
        GameTest.set(l_oDialogues, "m_oSpecialRowTemplate", template<RectTransform>(l_oManagers, "LootRow").gameObject);
        GameTest.set(l_oDialogues, "m_oItemTemplate", template<LootVisual>(l_oManagers, "LootItem").gameObject);

        // The end-of-combat loot pack: a handful of gold
        Item l_oGold = child(l_oManagers, "gold", false).AddComponent<Item>();
        // The gold item lives on an inactive child of Managers.
        l_oGold.ID = "gold";
        l_oGold.m_iType = emItem.Gold;
        ItemSpawner l_oGoldSpawner = new ItemSpawner();
        // One entry with probability 1 spawns gold with a custom quantity given as (5, 5).
        l_oGoldSpawner.m_aoItemLists.Add(new ProbabilityPair<ItemInterfaceClass>(new ItemInterfaceClass { m_oItemInterface = l_oGold, m_eLootQuantity = new ResourcesGroup { m_eLootQuantity = eLootQuantity.Custom, m_vResourcesCustom = new Vector2(5f, 5f) } }, 1f));
        // The pack is typed Combat, which is the type the Win dialogue's CinematicLoot asks for.
        LootPack l_oCombatLoot = new LootPack { m_eLootPack = eLootPack.Combat };
        l_oCombatLoot.m_aoItemSpawners.Add(l_oGoldSpawner);
        l_oManagers.GetComponent<LootManager>().m_aoLootPacks.Add(l_oCombatLoot);
        // The same gold item is also the LootManager's gold item.
        l_oManagers.GetComponent<LootManager>().m_oGoldItem = l_oGold;

        // All entity and skill prefabs go under this inactive root.
        Transform l_oPrefabs = child((Component)null, "Prefabs", false).transform;
        // The crystal is built first and has no skill.
        l_oScene.m_oCrystalPrefab = l_oScene.entity(l_oPrefabs, "crystal", eEntityType.CRYSTAL, 30, null);
        l_oScene.m_oHeroPrefab = l_oScene.entity(l_oPrefabs, "hero_fighter", eEntityType.CHARACTER | eEntityType.HUMANOID, 20, damageSkill(l_oPrefabs, "slash", 6));
        l_oScene.m_oHero2Prefab = l_oScene.entity(l_oPrefabs, "hero_archer", eEntityType.CHARACTER | eEntityType.HUMANOID, 16, damageSkill(l_oPrefabs, "shoot", 5));
        l_oScene.m_oEnemyPrefab = l_oScene.entity(l_oPrefabs, "bandit", eEntityType.CHARACTER | eEntityType.BANDIT, 10, damageSkill(l_oPrefabs, "stab", 4));
        // These three are the prefabs whose initial skills are registered as rewards after the
        // first frame.
        l_oContentSkills = new[] { l_oScene.m_oHeroPrefab, l_oScene.m_oHero2Prefab, l_oScene.m_oEnemyPrefab };

        // The CombatManager's object stays inactive until the managers and the UI are on.
        GameObject l_oCombatManager = child((Component)null, "CombatManager", false);
        l_oScene.m_oCombat = l_oCombatManager.AddComponent<CombatManager>();
        l_oScene.m_oCombat.m_oCombatData = new CombatData();
        // One physics material with dynamic friction 1, set by field name.
        GameTest.set(l_oScene.m_oCombat, "m_aoMaterials", new[] { new PhysicsMaterial { dynamicFriction = 1f } });
        l_oScene.m_oCombat.m_oEscapeGrabSkill = disabled(add<Skill>(l_oCommonSkills, "EscapeGrab"));
        l_oScene.m_oCombat.m_oUnsinkSkill = disabled(add<Skill>(l_oCommonSkills, "Unsink"));
        // team and combatStates both build on the CombatManager before it is first activated.
        l_oScene.m_oCombat.m_oTeamPrefab = team(l_oPrefabs);
        combatStates(l_oScene.m_oCombat);

        // The SubScene is an active root, marked as the main one.
        l_oScene.m_oSubScene = add<SubScene>((Component)null, "SubScene");
        SubScene l_oSub = l_oScene.m_oSubScene;
        l_oSub.m_bMainSubScene = true;
        l_oSub.m_oLightConfiguration = add<LightConfigurator>(l_oSub, "Lights");
        l_oSub.m_oLightConfiguration.m_oWaterLakeMaterial = new Material((Shader)null);
        // Four lights, each listed in the light configuration.
        for (int i = 0; i < 4; i++)
        {
            l_oSub.m_oLightConfiguration.m_aoLights.Add(new LightConfiguration { m_oGameObject = add<Light>(l_oSub.m_oLightConfiguration, "Light" + i).gameObject });
        }
        l_oSub.m_oHumanTeamSpawnPointGeneric = child(l_oSub, "Spawn").transform;
        // Each container transform is set by field name. The enemies container is then read back
        // for the instantiation below.
        foreach (string l_sField in new[] { "m_oEnemiesTransform", "m_oPropsTransform", "m_oSceneEntitiesTransform", "m_oAlliesInCombatTransform", "m_oSceneTerrainMeshesTransform", "m_oSceneTerrainPlateausTransform", "m_oSceneAssetsTransform", "m_oSceneZonesTransform" })
        {
            GameTest.set(l_oSub, l_sField, child(l_oSub, l_sField).transform);
        }
        // The copy is parented under the active SubScene, so it is live at (0, 0, 4) while the
        // prefab under "Prefabs" stays inactive.
        GameEntity l_oEnemy = UnityEngine.Object.Instantiate(l_oScene.m_oEnemyPrefab, l_oSub.m_oEnemiesTransform);
        l_oEnemy.transform.position = new Vector3(0f, 0f, 4f);
        // A 40 by 0.02 by 40 box on the scene layer, used as the floor.
        BoxCollider l_oFloor = add<BoxCollider>(l_oSub.m_oSceneTerrainMeshesTransform, "Floor");
        l_oFloor.gameObject.layer = Layers.ms_iLayerScene;
        l_oFloor.size = new Vector3(40f, 0.02f, 40f);
        l_oScene.m_oFloor = l_oFloor;
        // The enemy is the sub-scene's mandatory entity.
        add<SubSceneDifficulty>(l_oSub, "Difficulty").m_aoMandatoryEntities.Add(l_oEnemy);

        // Managers, then the UI, then the CombatManager are switched on, and a single frame runs
        // before the ContentManager is looked up.
        l_oManagers.SetActive(true);
        l_oUI.gameObject.SetActive(true);
        l_oCombatManager.SetActive(true);
        EngineLoop.runFrame();

        // The ContentManager is looked up from the scene after the first frame.
        ContentManager l_oContent = UnityEngine.Object.FindObjectOfType<ContentManager>();
        foreach (GameEntity l_oWithSkill in l_oContentSkills)
        {
            // Each initial skill, one per prefab, joins the list of all rewards.
            l_oContent.m_aoAllRewards.AddRange(l_oWithSkill.m_oSkills.m_aoInitialSkills.getRewards().ConvertAll(r => (MonoBehaviour)r));
        }
        l_oContent.m_aoAllGameEntities.AddRange(new[] { l_oScene.m_oCrystalPrefab, l_oScene.m_oHeroPrefab, l_oScene.m_oHero2Prefab, l_oScene.m_oEnemyPrefab });
        GameEntity[] l_aoParty = { l_oScene.m_oCrystalPrefab, l_oScene.m_oHeroPrefab, l_oScene.m_oHero2Prefab };
        // Party order is crystal, fighter, archer. Formation positions follow x = 2i - 2, with y =
        // -1.5 only for the first: (-2, -1.5), (0, 0), (2, 0).
        for (int i = 0; i < l_aoParty.Length; i++)
        {
            PartyCharacterData l_oCharacter = PartyCharacterData.createCharacter(l_aoParty[i], true, true);
            l_oCharacter.m_vFormationPosition = new Vector2(2f * i - 2f, i == 0 ? -1.5f : 0f);
            DataManager.SaveDataRun.m_aoCharacters.Add(l_oCharacter);
        }

        // The node info is named after the active scene and registered with NodeInfoManager, and a
        // NodeInfo object is added.
        NodeInfoSO l_oNodeInfo = ScriptableObject.CreateInstance<NodeInfoSO>();
        l_oNodeInfo.name = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        l_oManagers.GetComponent<NodeInfoManager>().m_aoScenesInfo.Add(l_oNodeInfo);
        child((Component)null, "NodeInfo").AddComponent<NodeInfo>();
        // The "SCENE" seed is fixed at 1, while the "NODE" seed comes from the caller and defaults
        // to 1.
        RandomUtils.initializeSeed("SCENE", 1);
        RandomUtils.initializeSeed("NODE", _iNodeSeed);
        // Clear is the only weather option, with probability 1.
        l_oSub.m_aoRandomWeather.Add(new ProbabilityPair<eWeather>(eWeather.Clear, 1f));

        // The node's flow: preparing the node (weather, the sub-scene's combat), then its dialogues: the one on
        // entering starts the combat, the win dialogue follows it.
        GameObject l_oFlow = child((Component)null, "NodeFlow", false);
        // NodeFlow is inactive until start(). Its StateMachine runs Prepare, which then hands over
        // to the Node object.
        l_oFlow.AddComponent<StateMachine>();
        PrepareNode l_oPrepare = state<PrepareNode>(l_oFlow, "Prepare");
        UpdateDialogue l_oNode = child(l_oFlow, "Node").AddComponent<UpdateDialogue>();
        l_oPrepare.m_oNextState = l_oNode;
        // The defeat dialogue is the Node's first child and gets no further setup.
        add<Dialogue>(l_oNode, "onDefeatAdventurersOutOfCombat");
        Dialogue l_oEnter = add<Dialogue>(l_oNode, "onenterdialogue");
        // The entering dialogue is also registered by its object name.
        l_oGameplay.m_aoNamedGameObjects.Add(l_oEnter.gameObject);
        l_oScene.m_oDialogueCombat = l_oEnter.gameObject.AddComponent<DialogueCombat>();
        l_oScene.m_oDialogueCombat.m_oWinDialogue = add<Dialogue>(l_oNode, "Win");
        // Winning guarantees the Combat loot pack, meaning the gold pack built above.
        l_oScene.m_oDialogueCombat.m_oWinDialogue.gameObject.AddComponent<CinematicLoot>().m_eGuaranteedLootPack = eLootPack.Combat;
        // Its end takes the party back to the map
        State l_oNodeEnd = add<State>(l_oNode, "NodeEnd");
        l_oNodeEnd.gameObject.AddComponent<ToMap>();
        // NodeEnd is handed to the Node by field name as its finishing state.
        GameTest.set(l_oNode, "m_oFinishEndNodeState", l_oNodeEnd);
        return l_oScene;
    }

    // The node starts: its flow prepares it, then the dialogue machine's first dialogue starts the combat.
    public void start()
    {
        // The grandparent is NodeFlow, so activating it starts the whole flow.
        m_oDialogueCombat.transform.parent.parent.gameObject.SetActive(true);
        // 120 frames run so the flow can move from preparation into the combat.
        EngineLoop.runFrames(120);
    }

    // The pointer over an entity: the stand-in physics gets the scene's cursor colliders, the mouse goes to its screen position.
    public void pointAt(GameEntity _oEntity)
    {
        // The list is cleared first, so only the current entities' colliders can be hit.
        Physics.standInHits.Clear();
        // Every entity with a selectable contributes the collider on its CursorTarget object.
        foreach (GameEntity l_oEntity in m_oCombat.getAllEntities().Where(e => e.m_oSelectable != null))
        {
            Physics.standInHits.Add(l_oEntity.m_oSelectable.m_oCursorTarget.GetComponent<Collider>());
        }
        // The mouse goes to the screen point of that collider's bounds centre, as seen by the
        // combat camera.
        Input.mousePosition = m_oCamera.WorldToScreenPoint(_oEntity.m_oSelectable.m_oCursorTarget.GetComponent<Collider>().bounds.center);
    }

    // The pointer over a point of the floor
    public void pointAt(Vector2 _vFloor)
    {
        // Only the floor can be hit, so the pointer resolves to a point on it.
        Physics.standInHits.Clear();
        Physics.standInHits.Add(m_oFloor);
        // The 2D point is converted by toVector3xz before projection through the combat camera.
        Input.mousePosition = m_oCamera.WorldToScreenPoint(_vFloor.toVector3xz());
    }

    /// <summary>
    /// Instance fields, public and non-public. fill adds DeclaredOnly as it walks base types.
    /// </summary>
    const BindingFlags FIELDS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>
    /// A null parent makes a root object. The active flag is set before parenting, and SetParent
    /// with false keeps the new object's local values.
    /// </summary>
    public static GameObject child(Component _oParent, string _sName, bool _bActive = true)
    {
        GameObject l_oObject = new GameObject(_sName);
        l_oObject.SetActive(_bActive);
        if (_oParent != null)
        {
            l_oObject.transform.SetParent(_oParent.transform, false);
        }
        return l_oObject;
    }

    public static GameObject child(GameObject _oParent, string _sName, bool _bActive = true)
    {
        return child(_oParent.transform, _sName, _bActive);
    }

    /// <summary>
    /// Both add overloads create an active child named _sName and return the component added to it.
    /// </summary>
    public static T add<T>(Component _oParent, string _sName) where T : Component
    {
        return child(_oParent, _sName).AddComponent<T>();
    }

    public static T add<T>(GameObject _oParent, string _sName) where T : Component
    {
        return child(_oParent.transform, _sName).AddComponent<T>();
    }

    static bool serialized(FieldInfo _oField)
    {
        // A field counts when it is public and not marked NonSerialized, or when it carries
        // SerializeField.
        return (_oField.IsPublic && !_oField.IsNotSerialized) || _oField.GetCustomAttribute<SerializeField>() != null;
    }

    // A UI prefab's serialized references: each empty one gets its own child object holding what it names.
    public static void fill(object _oTarget, Transform _oRoot, int _iDepth = 1)
    {
        // The walk goes from the object's own type up through its base types and stops before
        // MonoBehaviour or object. DeclaredOnly makes each field seen once.
        for (Type l_oType = _oTarget.GetType(); l_oType != null && l_oType != typeof(MonoBehaviour) && l_oType != typeof(object); l_oType = l_oType.BaseType)
        {
            foreach (FieldInfo l_oField in l_oType.GetFields(FIELDS | BindingFlags.DeclaredOnly).Where(serialized))
            {
                object l_oValue = l_oField.GetValue(_oTarget);
                Type l_oFieldType = l_oField.FieldType;
                // An empty List gets one made item. A null list fails the IList test and is
                // handled by the last branch.
                if (l_oFieldType.IsGenericType && l_oFieldType.GetGenericTypeDefinition() == typeof(List<>) && l_oValue is IList l_aoList && l_aoList.Count == 0)
                {
                    object l_oItem = make(l_oFieldType.GetGenericArguments()[0], _oRoot, l_oField.Name, _iDepth);
                    if (l_oItem != null)
                    {
                        // The item is added only when make returns one, so lists of colliders,
                        // cameras, states or entities stay empty.
                        l_aoList.Add(l_oItem);
                    }
                }
                else if (l_oFieldType.IsArray && (l_oValue == null || ((Array)l_oValue).Length == 0))
                {
                    // An empty or null array gets two elements, named after the field with 0 and
                    // 1. It is stored only if element 0 was made.
                    Array l_aoArray = Array.CreateInstance(l_oFieldType.GetElementType(), 2);
                    for (int i = 0; i < 2; i++)
                    {
                        l_aoArray.SetValue(make(l_oFieldType.GetElementType(), _oRoot, l_oField.Name + i, _iDepth), i);
                    }
                    if (l_aoArray.GetValue(0) != null)
                    {
                        l_oField.SetValue(_oTarget, l_aoArray);
                    }
                }
                else if (l_oValue == null || (l_oValue is UnityEngine.Object l_oObject && l_oObject == null))
                {
                    object l_oMade = make(l_oFieldType, _oRoot, l_oField.Name, _iDepth);
                    if (l_oMade != null)
                    {
                        l_oField.SetValue(_oTarget, l_oMade);
                    }
                }
            }
        }
    }

    static object make(Type _oType, Transform _oRoot, string _sName, int _iDepth)
    {
        // A GameObject field gets an active child named after the field.
        if (_oType == typeof(GameObject))
        {
            return child(_oRoot, _sName);
        }
        if (typeof(Component).IsAssignableFrom(_oType) && !_oType.IsAbstract && _oType != typeof(Component) && _oType != typeof(MonoBehaviour))
        {
            // Colliders, cameras, states and entities are never created, so these fields stay
            // empty.
            if (typeof(Collider).IsAssignableFrom(_oType) || typeof(Collider2D).IsAssignableFrom(_oType) || typeof(Camera).IsAssignableFrom(_oType) || typeof(State).IsAssignableFrom(_oType) || typeof(GameEntity).IsAssignableFrom(_oType))
            {
                return null;
            }
            GameObject l_oObject = child(_oRoot, _sName);
            // Transform cannot be added, so the child's own transform is returned.
            Component l_oComponent = _oType == typeof(Transform) ? l_oObject.transform : l_oObject.AddComponent(_oType);
            // Only MonoBehaviours are filled further, at one less depth. With depth 2 from the
            // caller, parts are made three levels deep and the third level's fields stay empty.
            if (_iDepth > 0 && l_oComponent is MonoBehaviour)
            {
                fill(l_oComponent, l_oObject.transform, _iDepth - 1);
            }
            return l_oComponent;
        }
        // With depth left, a concrete serializable class with a parameterless constructor is
        // created and filled under the same root. Strings and Unity objects are excluded.
        if (_iDepth > 0 && _oType.IsClass && !_oType.IsAbstract && _oType.GetCustomAttribute<SerializableAttribute>() != null && _oType.GetConstructor(Type.EmptyTypes) != null && !typeof(UnityEngine.Object).IsAssignableFrom(_oType) && _oType != typeof(string))
        {
            object l_oValue = Activator.CreateInstance(_oType);
            fill(l_oValue, _oRoot, _iDepth - 1);
            return l_oValue;
        }
        // Any other type, value types included, gives null, and the field keeps its value.
        return null;
    }
}
