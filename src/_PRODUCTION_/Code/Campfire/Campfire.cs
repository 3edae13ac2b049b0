/*
 * Runs the night camp between days. prepareCampfire activates the sub-scene and spawns a game
 * entity for each saved party character, with its followers, at numbered camp slots, then sets the
 * starting risk. initCampfireSkillPhase fills the action point pools and builds the generic skills
 * and each hero's action UI. startCampfireSkillPhase shows that UI, and updateCampfireSkillPhase
 * is polled every frame until the camp button is clicked. A chosen skill runs until it finishes,
 * and only then are its points charged. Adding wood lowers the shown risk, and endCampfire
 * advances the day, saves members and drops dead characters from the party.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using RiftAnalytics;

/// <summary>
/// Scene-wide singleton; eat and setGenericSkill reach their own state through
/// SceneSingleton&lt;Campfire&gt;.Instance rather than this.
/// </summary>
public class Campfire : SceneSingleton<Campfire>
{
    #region Attributes
    [Header("Basic")]
    public float m_fDistance = 2.5f;
    public float m_fCorruptionAdded = 10.0f;
    public Skill m_oEatExtraSkill;
    /// <summary>
    /// Animation name that eat plays on the eating character's visual.
    /// </summary>
    public string m_sAnimationEat = "eat";
    [Header("Skills")]
    public List<Skill> m_aoGenericSkills = new List<Skill>();
    [SerializeField]
    private int m_iMaxAPPoints;
    [Header("Events")]
    public float m_fDarkEventThreshold = 0.4f;
    public List<CampfireEvent> m_aoRiskEvents = new List<CampfireEvent>();
    public List<CampfireEvent> m_aoRandomEvents = new List<CampfireEvent>();
    public List<CampfireEvent> m_aoIllnessEvents = new List<CampfireEvent>();
    public List<CampfireEvent> m_aoStarvingEvents = new List<CampfireEvent>();
    public List<CampfireEvent> m_aoCorruptionEvents = new List<CampfireEvent>();
    public List<CampfireEvent> m_aoTriggeredEvents = new List<CampfireEvent>();
    [Header("Risk")]
    public float m_fRiskIncreasePerDay = 0.2f;
    /// <summary>
    /// Risk removed by each of the first m_iMinWood logs added in one campfire; later logs remove
    /// m_fRiskReductionByExtraWood instead.
    /// </summary>
    public float m_fRiskReductionByAutomaticWood = 0.2f;
    public float m_fRiskReductionByExtraWood = 0.1f;
    /// <summary>
    /// Per-campfire log cap checked by canAddMoreWood, compared against m_iWood rather than the
    /// run's wood stock.
    /// </summary>
    public int m_iMaxWood = 6;
    public int m_iMinWood = 3;

    public int m_iFoodPerAdventurer = 1;

    public NumbersUI m_oEatFood;
    public CampfireEvent m_oToTest;

    [NonSerialized]
    public List<GameEntity> m_aoMembers = new List<GameEntity>();
    [NonSerialized]
    public Dictionary<PartyCharacterData, GameEntity> m_dCharactersGameEntities = new Dictionary<PartyCharacterData, GameEntity>();

    bool m_bInCampfire = false;
    [NonSerialized]
    public int m_iDeadPerDay = 0;
    [NonSerialized]
    public bool m_bDawnDone = false;
    [NonSerialized]
    public bool m_bInizializeCampfireDone = false;
    /// <summary>
    /// Cleared in prepareCampfire, so checkSpeakHeal reports true only for the first call per
    /// adventurer in each campfire.
    /// </summary>
    private HashSet<Adventurer> m_aoSpokeHeal = new HashSet<Adventurer>();
    /// <summary>
    /// Base risk on a 0 to 1 scale before member modifiers; reduceRisk has no floor, so it can drop
    /// below 0, and getRiskPercentage clamps it when read.
    /// </summary>
    float m_fRisk = 1.0f;
    private Team m_oTeam;
    private Skill m_oCurrentSkill = null;
    private CampfireActionUI m_oCurrentAction = null;
    /// <summary>
    /// Regular action points; the swift and generic pools below are separate and reset to 1 each
    /// skill phase.
    /// </summary>
    private int m_iCampfirePoints = 0;
    private int m_iCampfireSwiftPoints = 0;
    private int m_iCampfireGenericPoints = 0;

    public int ActionPointsLeftCampfire
    {
        get
        {
            return m_iCampfirePoints;
        }
    }

    public int SwiftActionPointsLeftCampfire
    {
        get
        {
            return m_iCampfireSwiftPoints;
        }
    }

    public int GenericActionPointsLeftCampfire
    {
        get
        {
            return m_iCampfireGenericPoints;
        }
    }

    public GameObject m_oOnEnterCampfire;
    public GameObject m_oOnExitCampfire;

    /// <summary>
    /// Wood and food sounds collected until clearSounds fades them out.
    /// </summary>
    List<AudioSource> m_aoSounds = new List<AudioSource>();
    [NonSerialized]
    private List<PartyCharacterData> m_aoCharactersAteExtra = new List<PartyCharacterData>();

    /// <summary>
    /// Logs added during this campfire, distinct from the run's stock in
    /// DataManager.SaveDataRun.m_iWood.
    /// </summary>
    int m_iWood = 0;
    private CampfirePosition m_oCampfirePosition;
    public List<Skill> m_aoGenericCampfireSkills = new List<Skill>();
    /// <summary>
    /// Hero entity to camp slot index. Followers are never stored here. The same index selects the
    /// hero's container in CombatUI.m_aoCampfireActionsContainer.
    /// </summary>
    private Dictionary<GameEntity, int> m_diAdventurerPositions = new Dictionary<GameEntity, int>();
    /// <summary>
    /// Gamepad selection state: the highlighted action and the hovered hero; both are cleared when
    /// the mouse is in use.
    /// </summary>
    private CampfireActionUI m_oSkillSelectedWithGamepad = null;
    private GameEntity m_oCurrentGameEntity = null;
    [NonSerialized]
    public SubScene m_oSubScene;

    public static int m_iTotalShortcutNumbers;

    private CursorTarget m_oCampButton
    {
        get
        {
            return SceneSingleton<CombatUI>.Instance.m_oCampfireSleepButton;
        }
    }

    #endregion

    #region Init
    /// <summary>
    /// Order matters: the sub-scene and CampfirePosition must be found before setPosition and
    /// getCampfireposition use them, and m_oTeam must exist before createAdventurer initializes
    /// entities with it.
    /// </summary>
    public void prepareCampfire()
    {
        m_bInCampfire = true;
        SceneSingleton<CombatUI>.Instance.m_oVignetteCampfireObject.SetActive(true);

        SceneSingleton<CombatUI>.Instance.highLightEndCampfire(false);
        SceneSingleton<CombatUI>.Instance.hideCampfireContainers();
        // Team life totals and kill count restart here; finishCampfireStuff later adds the
        // end-of-camp values.
        StateMachineSingleton<CombatManager>.Instance.m_iTotalLifeTeamStart = 0;
        StateMachineSingleton<CombatManager>.Instance.m_iTotalLifeTeamEnd = 0;
        StateMachineSingleton<CombatManager>.Instance.m_iAlliesKilled = 0;
        m_iTotalShortcutNumbers = 1;

        m_bDawnDone = false;
        m_bInizializeCampfireDone = false;
        m_aoSpokeHeal.Clear();

        SceneSingleton<GameplayManager>.Instance.startCampfire();

        DataManager.SaveDataRun.m_eTimeOfDay = eTimeOfDay.Night;
        SceneSingleton<ManagementUI>.Instance.resetDayTimeUI();

        // m_oSubScene is read by setPosition and getCampfirePositionsCount, so it has to be
        // assigned before any adventurer is placed.
        this.m_oSubScene = UnityEngine.Object.FindAnyObjectByType<SubScene>();
        this.m_oSubScene.activate();

        foreach (AssetsOnBuildCreator assetsOnBuildCreator in this.m_oSubScene.gameObject.GetComponentsInChildren<AssetsOnBuildCreator>(true))
            assetsOnBuildCreator.spawn();

        // Only active entities are gathered (includeInactive false); they are handed to
        // setActiveUIAndCursorTargets(false, ...) at the end of this method.
        List<GameEntity> aoSceneEntities = new List<GameEntity>();
        aoSceneEntities.AddRange(this.m_oSubScene.m_oSceneEntitiesTransform.GetComponentsInChildren<GameEntity>(false));
        aoSceneEntities.AddRange(this.m_oSubScene.m_oPropsTransform.GetComponentsInChildren<GameEntity>(false));
        aoSceneEntities.AddRange(this.m_oSubScene.m_oSceneZonesTransform.GetComponentsInChildren<GameEntity>(false));
        aoSceneEntities.AddRange(this.m_oSubScene.m_oSceneAssetsTransform.GetComponentsInChildren<GameEntity>(false));

        SceneSingleton<SoundManager>.Instance.playCampfireAmbience();

        foreach (RangeUI rangeUi in UnityEngine.Object.FindObjectsByType<RangeUI>(FindObjectsSortMode.None))
            rangeUi.setAlphaFromTime();
        m_aoCharactersAteExtra.Clear();
        m_oCampfirePosition = FindAnyObjectByType<CampfirePosition>();
        transform.position = getCampfireposition();
        m_iWood = 0;
        // set danger level
        m_fRisk = Mathf.Min(SceneSingleton<ActManager>.Instance.getInitialCampfireBadEvent() + ((DataManager.SaveDataRun.m_iDay - 1) * m_fRiskIncreasePerDay), 1.0f);
        Utils.setPositionX(SceneSingleton<GameplayManager>.Instance.m_oCombatCameraTransform, 0);

        // add the GameObject for the characters
        m_oTeam = GameObject.Instantiate(StateMachineSingleton<CombatManager>.Instance.m_oTeamPrefab, transform);
        m_oTeam.transform.localPosition = Vector3.zero;

        // create the game entities for the characters
        m_aoMembers.Clear();

        List<PartyCharacterData> aoCharacters = DataManager.SaveDataRun.m_aoCharacters;
        {
            // Each saved hero takes the slot equal to its index in the saved list; its followers
            // are placed at that same slot by the recursion in setPosition.
            for (int i = 0; i < aoCharacters.Count; i++)
            {
                PartyCharacterData oChar = aoCharacters[i];
                GameEntity oAdventurer = createAdventurer(oChar);
                setPosition(oAdventurer, i, false);

                StateMachineSingleton<CombatManager>.Instance.m_iTotalLifeTeamStart += (int)oAdventurer.m_oCombat.m_fCurrentLife;
            }

            SceneSingleton<AnalyticsManager>.Instance.handleRiftEvent(new start_campfire(true));

            GameUtils.updateEntities(m_aoMembers);

            updateRisk();

            SceneSingleton<CombatUI>.Instance.m_oCampfireInfo.SetActive(true);
            SceneSingleton<CombatUI>.Instance.showAddWoodButton(false);

            // Scene entities lose their UI and cursor targets while the camp is shown.
            StateMachineSingleton<CombatManager>.Instance.setActiveUIAndCursorTargets(false, aoSceneEntities);
        }
    }

    /// <summary>
    /// Valid only after prepareCampfire has found the CampfirePosition object.
    /// </summary>
    public Vector3 getCampfireposition()
    {
        return m_oCampfirePosition.transform.position;
    }

    /// <summary>
    /// Recursive: the entity is added to m_aoMembers before initializeEntity runs, and each saved
    /// follower is spawned after its leader and linked to it through m_oLeader and
    /// m_aoCurrentFollowersAdded.
    /// </summary>
    private GameEntity createAdventurer(PartyCharacterData _oCharacter)
    {
        GameEntity oAdventurer = _oCharacter.instantiateEntity(transform);
        addGameEntity(oAdventurer);

        // initialize the values depending on the createEntity
        oAdventurer.initializeEntity(m_oTeam, _oCharacter, null, true);

        // Every spawned entity, followers included, gets the common blight status event skill.
        SceneSingleton<CommonStats>.Instance.m_oStatusBlight100Event.createEventSkill(oAdventurer, oAdventurer, false);

        m_dCharactersGameEntities[_oCharacter] = oAdventurer;

        for (int i = 0; i < _oCharacter.m_aoSavedFollowers.Count; i++)
        {
            var oFollower = createAdventurer(_oCharacter.m_aoSavedFollowers[i]);
            oFollower.m_oLeader = oAdventurer;
            oAdventurer.m_aoCurrentFollowersAdded.Add(oFollower);
        }
        return oAdventurer;

    }

    public int getCampfirePositionsCount()
    {
        // The usable slot count is the smaller of the UI containers and the sub-scene positions; 4
        // containers and 5 positions give 4.
        return Math.Min(SceneSingleton<CombatUI>.Instance.m_aoCampfireActionsContainer.Count, m_oSubScene.getCampfireIndividualPositionsCount());
    }

    /// <summary>
    /// Heroes record their slot index; followers only take the sub-scene's follower position for
    /// the leader's slot. An entity right of the fire gets setFacing(false). With
    /// _bChangeFacingEvenIfRight, one on the left also gets setFacing(true), so a moved entity is
    /// reoriented instead of keeping its old facing.
    /// </summary>
    private void setPosition(GameEntity _oGameEntity, int _iIndex, bool _bFollower, bool _bChangeFacingEvenIfRight = false)
    {
        if (!_bFollower)
        {
            m_diAdventurerPositions.Remove(_oGameEntity);
            m_diAdventurerPositions[_oGameEntity] = _iIndex;
        }

        Vector2 newPosition = m_oSubScene.getCampfireIndividualPositions(_bFollower, _iIndex);
        _oGameEntity.setPosition(newPosition);
        bool right = newPosition.x > getCampfireposition().x;
        if (_bChangeFacingEvenIfRight)
            GameUtils.setFacing(_oGameEntity, !right, true);
        else
        if (right)
            GameUtils.setFacing(_oGameEntity, false, true);

        // Followers move with their leader and inherit the facing flag.
        for (int i = 0; i < _oGameEntity.m_aoCurrentFollowersAdded.Count; i++)
            setPosition(_oGameEntity.m_aoCurrentFollowersAdded[i], _iIndex, true, _bChangeFacingEvenIfRight);
    }

    /// <summary>
    /// Needs prepareCampfire to have run first: setGenericSkill reads m_aoMembers[0], so the party
    /// must not be empty.
    /// </summary>
    public void initCampfireSkillPhase()
    {
        // set AP points
        int iModifier = (int)SceneSingleton<GameCommon>.Instance.getTotalModifierValue(eModifierStat.CampfireActions) + DataManager.SaveDataRun.m_iExtraAPs;
        m_iCampfirePoints = SceneSingleton<CommonStats>.Instance.m_iCampfirePoints + iModifier;
        m_iCampfirePoints = Math.Clamp(m_iCampfirePoints, 0, m_iMaxAPPoints);
        m_iCampfireSwiftPoints = 1;
        m_iCampfireGenericPoints = 1;

        // set limited action points
        SceneSingleton<CombatUI>.Instance.setCampfirePoints(m_iCampfirePoints, m_iCampfireGenericPoints, true);

        updateAddWoodButton();

        // UI
        m_aoGenericCampfireSkills.Clear();
        for (int i = 0; i < m_aoGenericSkills.Count; i++)
            setGenericSkill(m_aoGenericSkills[i]);

        // Only heroes get an action container, indexed by their slot.
        foreach (GameEntity e in m_aoMembers)
            if (!e.isFollower())
                SceneSingleton<CombatUI>.Instance.setCampfireActions(getHeroCampfireActionsIndex(e), e);

        for (int i = 0; i < m_aoMembers.Count; i++)
        {
            var e = m_aoMembers[i];
            setEntityForCampfireSkillPhase(e);
        }
        m_bInizializeCampfireDone = true;
    }

    /// <summary>
    /// HashSet.Add returns false when the adventurer is already present, so this is true once per
    /// adventurer per campfire.
    /// </summary>
    public bool checkSpeakHeal(Adventurer _oAdventurer)
    {
        return m_aoSpokeHeal.Add(_oAdventurer);
    }

    /// <summary>
    /// Clones the prefab so the template stays untouched, gives the clone the first member as both
    /// owners, and marks it as seen in the run data.
    /// </summary>
    public void setGenericSkill(Skill _oSkill)
    {
        Skill oSkill = UnityEngine.Object.Instantiate(_oSkill.gameObject).GetComponent<Skill>();
        oSkill.setSkillOwner(SceneSingleton<Campfire>.Instance.m_aoMembers[0], SceneSingleton<Campfire>.Instance.m_aoMembers[0]);
        m_aoGenericCampfireSkills.Add(oSkill);
        DataManager.SaveDataRun.addSkillSeen(oSkill);
    }

    public void startCampfireSkillPhase()
    {
        SceneSingleton<CombatUI>.Instance.showCampfire();
        SceneSingleton<CombatUI>.Instance.showCampfirePoints();
        updateAddWoodButton();
        showActionsUI(true);
        updateSkills();
    }

    /// <summary>
    /// Negative amounts are allowed and clamped; with 4 points, +3 and a max of 5 the result is 5,
    /// and with -6 it is 0.
    /// </summary>
    public void addCampfireAPs(int iCampfireAps)
    {
        m_iCampfirePoints = Math.Clamp(m_iCampfirePoints + iCampfireAps, 0, m_iMaxAPPoints);
        SceneSingleton<CombatUI>.Instance.setCampfirePoints(m_iCampfirePoints, m_iCampfireGenericPoints);
        updateSkills();
    }

    public void updateSkills()
    {
        SceneSingleton<CombatUI>.Instance.updateCampfireActions();
    }

    /// <summary>
    /// Per-frame poll that returns true only when the camp button is clicked while no skill is
    /// running. It returns false every other frame, including while the equipment manager is still
    /// busy. Gamepad input is turned into the same CursorManager.TargetClicked that a mouse click
    /// sets, so one branch below handles both.
    /// </summary>
    public bool updateCampfireSkillPhase()
    {
        if (!SceneSingleton<EquipmentManager>.Instance.isEquipmentManagerFinished())
            return false;
        //update the state of the skills so the animations can play

        if (m_oCurrentSkill == null)
        {
            if (RewiredManager.USING_GAMEPAD)
            {
                // UIRandom presses the camp button and records it as the clicked target, so the
                // click handling further down ends the phase in this same frame.
                if (m_oCampButton.enabled && m_oCampButton.gameObject.activeInHierarchy && SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("UIRandom", true))
                {
                    m_oCampButton.onMouseClick();
                    CursorManager.TargetClicked = m_oCampButton;
                }
                if (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("UIDelete", true))
                    addWoodButtonPressed();

                // setting selected element with analog sticks / buttons
                if (m_oCurrentGameEntity == null)
                    selectNextGameEntity(false);
                else if (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("RB", true))
                    selectNextGameEntity(false);
                else if (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("LB", true))
                    selectNextGameEntity(true);

                if (m_oCurrentGameEntity != null)
                {
                    if (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("UIRight", true))
                        selectNextCampfireSkill(false);
                    else if (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("UILeft", true))
                        selectNextCampfireSkill(true);
                    else if (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("UISubmit", false))
                    {
                        // selecting with the gamepad
                        if (m_oSkillSelectedWithGamepad != null)
                        {
                            m_oSkillSelectedWithGamepad.GetComponentInChildren<CursorTarget>().onMouseClick();
                            CursorManager.TargetClicked = m_oSkillSelectedWithGamepad.GetComponentInChildren<CursorTarget>();
                        }
                    }
                }
            }
            else
            {
                // In mouse mode, any gamepad highlight and hero hover are dropped.
                resetGamepadSkillSelected(true);
                resetEntitySelected(true);
            }

            // if an action has been clicked do it (only one frame, so put method here)
            CursorTarget oCT = CursorManager.TargetClicked;
            if (oCT != null)
            {
                GameObject oSelectable = oCT.m_goSelectableTarget;

                // Only an enabled action UI starts a skill; a disabled one falls through to the
                // other checks.
                if (oSelectable != null && oSelectable.GetComponent<CampfireActionUI>() != null && oSelectable.GetComponent<CampfireActionUI>().isEnabled())
                {
                    selectCampfireUIAction(oSelectable.GetComponent<CampfireActionUI>());
                    return false;
                }
                else if (oCT == SceneSingleton<CombatUI>.Instance.m_oAddWoodButton.GetComponent<CursorTarget>())
                    addWoodButtonPressed();
                else if (oCT == m_oCampButton)
                {
                    if (m_oCurrentSkill != null)
                        setCurrentSkill(null);
                    return true;
                }
            }
        }
        else if (m_oCurrentSkill.hasFinishedSequence() || !m_oCurrentSkill.isActiveAndEnabled)
            finishCurrentSkill();
        else
        {
            // While a skill plays, it is driven from here and the life and blight bars are
            // refreshed each frame.
            m_oCurrentSkill.update();
            SceneSingleton<CombatUI>.Instance.updateLifeBars();
            SceneSingleton<CombatUI>.Instance.updateBlightBars();
        }
        return false;
    }

    /// <summary>
    /// Cost is charged only on completion, checked in this order: a generic skill takes a generic
    /// point; a swift skill takes a swift point while one is left; anything else pays
    /// m_iActionPoints. Example: a swift skill costing 2 with no swift point left takes 2 action
    /// points. A cancelled skill costs nothing, but it clears the whole analytics list of skills
    /// used this campfire.
    /// </summary>
    public void finishCurrentSkill()
    {
        if (m_oCurrentSkill == null)
            return;
        bool cancelled = m_oCurrentSkill.hasCancelled();
        if (!cancelled)
        {
            // substract the side points spent
            if (m_oCurrentSkill.isGenericCampfire())
                m_iCampfireGenericPoints--;
            else if (m_oCurrentSkill.isSwift() && m_iCampfireSwiftPoints > 0)
                m_iCampfireSwiftPoints--;
            // substract the action points spent
            else
                m_iCampfirePoints -= m_oCurrentSkill.m_iActionPoints;
            SceneSingleton<CombatUI>.Instance.setCampfirePoints(m_iCampfirePoints, m_iCampfireGenericPoints);
        }
        else
            SceneSingleton<AnalyticsManager>.Instance.m_asSkillsUsedInLastCampfire.Clear();

        m_oCurrentSkill.cleanAllSteps();
        setCurrentSkill(null);
        updateSkills();
        // The end button is highlighted only when nothing can be done any more.
        SceneSingleton<CombatUI>.Instance.highLightEndCampfire(!anySelectableEntitiesAndSkillsAvailable());
        updateAddWoodButton();
    }

    /// <summary>
    /// Marks the action selected and starts its skill; points are only spent later, in
    /// finishCurrentSkill.
    /// </summary>
    public void selectCampfireUIAction(CampfireActionUI _oAction)
    {
        m_oCurrentAction = _oAction;
        m_oCurrentAction.setSelected(true);
        Skill oSkill = m_oCurrentAction.m_oSkill;
        setCurrentSkill(m_oCurrentAction);

        SceneSingleton<AnalyticsManager>.Instance.m_asSkillsUsedInLastCampfire.Add(oSkill.ID);
    }

    public bool updateCampfireGenericSkillPhase()
    {
        return false;
    }

    /// <summary>
    /// Generic skills count only while a generic point is left, and members only while regular
    /// points are left; swift points are not checked. It also switches the end-button highlight off
    /// when a member qualifies.
    /// </summary>
    public bool anySelectableEntitiesAndSkillsAvailable()
    {
        // check which actions for each entity are available given the points
        if (m_iCampfireGenericPoints > 0)
            foreach (Skill oSkill in m_aoGenericCampfireSkills)
                if (oSkill.isAvailable(false))
                    return true;

        if (m_iCampfirePoints > 0)
            foreach (GameEntity oMember in m_aoMembers)
            {
                if (oMember.isSelectable(false, true, true) || oMember.isActing(true, false))
                {
                    SceneSingleton<CombatUI>.Instance.highLightEndCampfire(false);
                    return true;
                }
            }
        return false;
    }

    /// <summary>
    /// The previous action UI is deselected only if a skill was running. Passing null ends the
    /// current selection, and enableCampfireActions receives true in that case.
    /// </summary>
    public void setCurrentSkill(CampfireActionUI _oAction)
    {
        // deselect with gamepad
        resetGamepadSkillSelected(true);

        //deselect the current skillUI
        if (m_oCurrentSkill != null && m_oCurrentAction != null)
            m_oCurrentAction.setSelected(false);

        // set the new current one
        m_oCurrentSkill = _oAction?.m_oSkill;

        // activate the new current skill
        if (m_oCurrentSkill != null)
            m_oCurrentSkill.activate(true);

        SceneSingleton<CombatUI>.Instance.enableCampfireActions(_oAction == null, _oAction);
    }

    private void showActionsUI(bool _bShow)
    {
        SceneSingleton<CombatUI>.Instance.showCampfireActions(_bShow, false);
    }

    /// <summary>
    /// Drops any running skill and hides the points, wood button and action UI.
    /// </summary>
    public void endCampfireSkillsPhase()
    {
        // end with current skill
        setCurrentSkill(null);

        showActionsUI(false);
        SceneSingleton<CombatUI>.Instance.showAddWoodButton(false);
        SceneSingleton<CombatUI>.Instance.m_oPointContainer.SetActive(false);
        SceneSingleton<CombatUI>.Instance.m_oGenericPointContainer.SetActive(false);
        SceneSingleton<CombatUI>.Instance.showCampfireActions(false, true); // force showing for new game otherwise it won't show
    }

    /// <summary>
    /// Advances to the next morning and day. Members are saved before removeDeadMembers drops dead
    /// characters from the party data.
    /// </summary>
    public void endCampfire()
    {
        m_bInCampfire = false;
        DataManager.SaveDataRun.m_eTimeOfDay = eTimeOfDay.Morning;
        DataManager.SaveDataRun.m_iDay++;

        this.m_iDeadPerDay = 0;

        foreach (GameEntity oMember in this.m_aoMembers)
            oMember.saveCharacter();

        removeDeadMembers();

        SceneSingleton<AnalyticsManager>.Instance.handleRiftEvent(new end_campfire(true));
        SceneSingleton<CombatUI>.Instance.m_oVignetteCampfireObject.SetActive(false);
    }

    /// <summary>
    /// Walks CombatManager's allies, not m_aoMembers: each dead follower is removed from its
    /// leader's data first, then the leader is removed if it is dead itself.
    /// </summary>
    private void removeDeadMembers()
    {
        List<GameEntity> allAllies = StateMachineSingleton<CombatManager>.Instance.getAllAllies();
        for (int i = 0; i < allAllies.Count; i++)
        {
            for (int j = 0; j < allAllies[i].m_aoCurrentFollowersAdded.Count; j++)
            {
                if (!allAllies[i].m_aoCurrentFollowersAdded[j].m_oCombat.isAlive())
                    GameCommon.CurrentRun.m_oParty.removeFollower(allAllies[i].m_oCharacter, allAllies[i].m_aoCurrentFollowersAdded[j].m_oCharacter);
            }

            if (!allAllies[i].m_oCombat.isAlive())
                GameCommon.CurrentRun.m_oParty.removeCharacter(allAllies[i].m_oCharacter);
        }
    }

    /// <summary>
    /// Adds every member's life, followers included, to the end total and counts dead ones; the
    /// counters were reset in prepareCampfire.
    /// </summary>
    public void finishCampfireStuff()
    {
        foreach (GameEntity oEntity in m_aoMembers)
        {
            StateMachineSingleton<CombatManager>.Instance.m_iTotalLifeTeamEnd += (int)oEntity.m_oCombat.m_fCurrentLife;
            if (!oEntity.m_oCombat.isAlive())
                StateMachineSingleton<CombatManager>.Instance.m_iAlliesKilled++;
        }
    }

    /// <summary>
    /// Leaves the camp straight to the map without endCampfire, so the day does not advance here.
    /// </summary>
    public void quit()
    {
        m_bInCampfire = false;
        SceneSingleton<CombatUI>.Instance.hideCampfire();
        SceneSingleton<CombatUI>.Instance.m_oVignetteCampfireObject.SetActive(false);
        SceneSingleton<GameplayManager>.Instance.toMap();
    }
    #endregion

    #region Utils

    /// <summary>
    /// One log per press: lowers risk, takes one wood from the run's stock, and updates every
    /// CampfireLight with the new log count.
    /// </summary>
    public void addWoodButtonPressed()
    {
        if (canAddMoreWood())
        {
            addWood(1);

            GameCommon.CurrentRun.consumeMaterials(emItem.Wood, 1);
            updateAddWoodButton();
            UnityEngine.Object.FindObjectsByType<CampfireLight>(FindObjectsSortMode.None).ToList().ForEach(oCampfireLight => oCampfireLight.setWood(m_iWood));
        }
    }

    public void updateAddWoodButton()
    {
        SceneSingleton<CombatUI>.Instance.showAddWoodButton(canAddMoreWood());
    }

    /// <summary>
    /// Adds each member's CampfireRiskEvent100 modifier to the base and clamps to 0..1; a base of
    /// 0.5 with modifiers 0.1 and 0.2 gives 0.8, and a base of -0.1 with none gives 0.
    /// </summary>
    public float getRiskPercentage()
    {
        float fAddedRisk = 0;
        foreach (GameEntity oEntity in m_aoMembers)
            fAddedRisk += oEntity.m_oModifiers.getEffectValue(eModifierStat.CampfireRiskEvent100, false, false, true);

        return Mathf.Clamp01(m_fRisk + fAddedRisk);
    }

    /// <summary>
    /// All three must hold: risk above 0.01, wood left in the run stock, and fewer than m_iMaxWood
    /// logs added this campfire.
    /// </summary>
    public bool canAddMoreWood()
    {
        return (m_fRisk > 0.01f && DataManager.SaveDataRun.m_iWood > 0 && m_iWood < m_iMaxWood);
    }

    /// <summary>
    /// Plays one sound per call regardless of the amount. With m_iMinWood 3, 0.2 automatic and 0.1
    /// extra, four logs from 1.0 remove 0.2 three times while m_iWood is 0, 1 and 2, then 0.1,
    /// leaving 0.3.
    /// </summary>
    public void addWood(int _iWood)
    {
        m_aoSounds.Add(SceneSingleton<AudioManager>.Instance.playSoundUnit(SceneSingleton<SoundManager>.Instance.m_sConsumeWoodSound, 1, false, 0, true));
        for (; _iWood > 0; _iWood--)
        {
            if (m_iWood < m_iMinWood)
                reduceRisk(m_fRiskReductionByAutomaticWood);
            else
                reduceRisk(m_fRiskReductionByExtraWood);

            m_iWood++;
        }
        updateRisk();
    }

    public int getWood()
    {
        return m_iWood;
    }

    /// <summary>
    /// Percentage mode removes a share of the current value, flat mode a fixed amount: from 0.5
    /// with 0.2, that gives 0.4 or 0.3. Neither mode is clamped here.
    /// </summary>
    public void reduceRisk(float _fValue, bool _bPercentage = false)
    {
        if (_bPercentage)
            m_fRisk -= m_fRisk * _fValue;
        else
            m_fRisk -= _fValue;
        updateRisk();
    }

    public void previewReduceRisk(float _fValue, bool _bPercentage = false)
    {
    }

    public void greatFire()
    {
    }

    /// <summary>
    /// Shows a rounded whole percent, for example 0.347 as 35.
    /// </summary>
    private void updateRisk()
    {
        SceneSingleton<CombatUI>.Instance.showRisk(Mathf.RoundToInt(getRiskPercentage() * 100));
    }

    /// <summary>
    /// Activates the entity and registers it with CombatManager as an actor.
    /// </summary>
    private void addGameEntity(GameEntity _oGameEntity)
    {
        m_aoMembers.Add(_oGameEntity);
        _oGameEntity.gameObject.SetActive(true);
        StateMachineSingleton<CombatManager>.Instance.addActorFromCampfire(_oGameEntity);
    }

    /// <summary>
    /// Recursive over followers. Only heroes hide their action slot, and every removed entity
    /// leaves m_aoMembers and the slot map.
    /// </summary>
    public void removeEntity(GameEntity _oGameEntity)
    {
        if (!_oGameEntity.isFollower())
            SceneSingleton<CombatUI>.Instance.hideCampfireAction(getHeroCampfireActionsIndex(_oGameEntity));
        StateMachineSingleton<CombatManager>.Instance.removeActorFromCampfire(_oGameEntity);

        m_dCharactersGameEntities[_oGameEntity.m_oCharacter] = null;
        m_diAdventurerPositions.Remove(_oGameEntity);
        m_aoMembers.Remove(_oGameEntity);

        foreach (GameEntity oFollower in _oGameEntity.m_aoCurrentFollowersAdded)
            removeEntity(oFollower);
    }

    /// <summary>
    /// Swaps slots. If another hero holds the target slot, it takes this hero's old slot and UI; if
    /// the target is empty, the old slot's UI is hidden. Moving onto the entity's own slot changes
    /// nothing. Followers move with their leaders through setPosition.
    /// </summary>
    public void moveEntity(GameEntity _oAdventurer, int _iTargetPosition)
    {
        int iInitialPosition = getHeroCampfireActionsIndex(_oAdventurer);
        GameEntity other = null;

        foreach (var kvp in m_diAdventurerPositions)
        {
            var entity = kvp.Key;
            var position = kvp.Value;
            if (position == _iTargetPosition)
                other = entity;
        }

        if (other != _oAdventurer)
        {
            if (other != null)
            {
                setPosition(other, iInitialPosition, false, true);
                SceneSingleton<CombatUI>.Instance.setCampfireActions(iInitialPosition, other);
            }
            else
            {
                SceneSingleton<CombatUI>.Instance.hideCampfireAction(iInitialPosition);
            }

            setPosition(_oAdventurer, _iTargetPosition, false, true);
            SceneSingleton<CombatUI>.Instance.setCampfireActions(_iTargetPosition, _oAdventurer);
            updateSkills();
        }
    }

    /// <summary>
    /// Creates saved follower data under the leader, spawns it on the leader's team at the leader's
    /// slot, and refreshes the leader's action UI.
    /// </summary>
    public void addCompanion(GameEntity _oLeader, GameEntity _oCompanion)
    {
        PartyCharacterData poGameCharacter = _oLeader.m_oCharacter;
        PartyCharacterData oNewFollower = PartyCharacterData.createCharacter(_oCompanion, false, true, true);
        poGameCharacter.m_aoSavedFollowers.Add(oNewFollower);
        oNewFollower.m_bIsFollower = true;
        SceneSingleton<GameCommon>.Instance.setPosition(oNewFollower, -1, true);

        GameEntity oAdventurer = oNewFollower.instantiateEntity(transform);
        addGameEntity(oAdventurer);
        oAdventurer.initializeEntity(_oLeader.m_oCombat.m_oTeam, oNewFollower, _oLeader, true);

        int iIndex = getHeroCampfireActionsIndex(_oLeader);
        setPosition(oAdventurer, iIndex, true);
        SceneSingleton<CombatUI>.Instance.setCampfireActions(getHeroCampfireActionsIndex(_oLeader), _oLeader);

        StateMachineSingleton<CombatManager>.Instance.setActiveUIAndCursorTarget(true, oAdventurer);
        GameUtils.updateEntities(m_aoMembers);
    }

    /// <summary>
    /// A new hero takes the lowest free slot, and its followers get UI and cursor targets too.
    /// </summary>
    public void addAdventurer(PartyCharacterData _oNewAdventurer)
    {
        GameEntity oAdventurer = createAdventurer(_oNewAdventurer);

        int iIndex = getNextFreeCampfireActionIndex();
        setPosition(oAdventurer, iIndex, false);
        SceneSingleton<CombatUI>.Instance.setCampfireActions(iIndex, oAdventurer);

        StateMachineSingleton<CombatManager>.Instance.setActiveUIAndCursorTarget(true, oAdventurer);
        StateMachineSingleton<CombatManager>.Instance.setActiveUIAndCursorTargets(true, oAdventurer.m_aoCurrentFollowersAdded);
        GameUtils.updateEntities(m_aoMembers);
        setEntityForCampfireSkillPhase(oAdventurer);
    }

    /// <summary>
    /// Shows the blight UI for heroes and life bars for the entity and its direct followers.
    /// </summary>
    private void setEntityForCampfireSkillPhase(GameEntity oAdventurer)
    {
        if (oAdventurer.m_oHero != null)
            oAdventurer.m_oHero.showBlightUI(true);
        oAdventurer.m_oCombat.showLifeBar(true);
        if (oAdventurer.m_aoCurrentFollowersAdded.Count > 0)
        {
            for (int i = 0; i < oAdventurer.m_aoCurrentFollowersAdded.Count; i++)
                oAdventurer.m_aoCurrentFollowersAdded[i].m_oCombat.showLifeBar(true);
        }
    }

    /// <summary>
    /// Looks up the slot that setPosition recorded for a hero.
    /// </summary>
    public int getHeroCampfireActionsIndex(GameEntity _oEntity)
    {
        int iIndex = -1;
        m_diAdventurerPositions.TryGetValue(_oEntity, out iIndex);
        return iIndex;
    }

    /// <summary>
    /// Returns the lowest slot not in use: with slots 0 and 2 taken it returns 1, and with every
    /// slot taken it returns -1.
    /// </summary>
    public int getNextFreeCampfireActionIndex()
    {
        int i = 0;
        int max = getCampfirePositionsCount();
        for (; i < max && m_diAdventurerPositions.ContainsValue(i); i++)
        {
            ;
        }

        if (i >= max)
            return -1;

        return i;
    }

    /// <summary>
    /// Fades out every stored sound over 1 and forgets them.
    /// </summary>
    public void clearSounds()
    {
        foreach (AudioSource oSound in m_aoSounds)
            SceneSingleton<AudioManager>.Instance.fadeOutAndStop(oSound, 1);
        m_aoSounds.Clear();
    }

    public bool isInCampfire()
    {
        return m_bInCampfire;
    }

    public bool ateExtraFood(PartyCharacterData _oGameCharacter)
    {
        return m_aoCharactersAteExtra.Contains(_oGameCharacter);
    }

    /// <summary>
    /// Consumes the food from the run's materials, then applies the eat effect and animation to the
    /// character's spawned entity.
    /// </summary>
    public void eat(PartyCharacterData _oCharacter, int _iQuantity)
    {
        m_aoSounds.Add(SceneSingleton<AudioManager>.Instance.playSoundUnit(SceneSingleton<SoundManager>.Instance.m_sConsumeFoodSound, 1, false, 0, true));
        GameCommon.CurrentRun.consumeMaterials(emItem.Food, _iQuantity);
        GameEntity oEntity = SceneSingleton<Campfire>.Instance.m_dCharactersGameEntities[_oCharacter];
        SceneSingleton<DamageManager>.Instance.doEat(oEntity);
        oEntity.m_oVisual.playAnimation(m_sAnimationEat, false);
    }

    /// <summary>
    /// Each call records the character again; duplicates do not change the result of ateExtraFood.
    /// </summary>
    public void eatExtra(PartyCharacterData _oCharacter, int _iQuantity)
    {
        eat(_oCharacter, _iQuantity);
        m_aoCharactersAteExtra.Add(_oCharacter);
    }

    /// <summary>
    /// Cyclic search for the next hero, skipping followers. With 5 members and current index 1,
    /// forward checks 2, 3, 4, 0, 1, and reverse checks 0, 4, 3, 2, 1. With no current entity the
    /// start is 0, so forward tries index 1 first. An entity no longer in the list gives IndexOf
    /// -1, so forward starts at 0.
    /// </summary>
    private void selectNextGameEntity(bool _bReverse)
    {
        int index;

        int currentIndex = m_oCurrentGameEntity == null ? 0 : m_aoMembers.IndexOf(m_oCurrentGameEntity);
        for (int i = 0; i < m_aoMembers.Count; i++)
        {
            if (_bReverse)
            {
                int result = currentIndex - i - 1;
                index = result < 0 ? m_aoMembers.Count + result : currentIndex - i - 1;
            }
            else
            {
                index = (currentIndex + i + 1) % m_aoMembers.Count;
            }

            if (!m_aoMembers[index].isFollower())
            {
                selecteEntity(m_aoMembers[index]);
                return;
            }
        }
    }

    /// <summary>
    /// Moves hover to the new hero and highlights its first action slot.
    /// </summary>
    private void selecteEntity(GameEntity _oE)
    {
        resetEntitySelected();
        m_oCurrentGameEntity = _oE;
        m_oCurrentGameEntity.m_oSelectable?.setHover(true);
        resetGamepadSkillSelected(true);
        selectCampfireSkill(0);
    }

    /// <summary>
    /// Same wrap-around stepping as selectNextGameEntity, over the hero's action slots, skipping
    /// inactive ones. The reference is kept, not nulled, so IndexOf can find the current position.
    /// </summary>
    private void selectNextCampfireSkill(bool _bReverse)
    {
        resetGamepadSkillSelected();
        List<CampfireActionUI> aoActions = SceneSingleton<CombatUI>.Instance.m_aoCampfireActionsContainer[getHeroCampfireActionsIndex(m_oCurrentGameEntity)].m_aoCampfireActions;
        int index;

        int currentIndex = m_oSkillSelectedWithGamepad == null ? 0 : aoActions.IndexOf(m_oSkillSelectedWithGamepad);
        for (int i = 0; i < aoActions.Count; i++)
        {
            if (_bReverse)
            {
                int result = currentIndex - i - 1;
                index = result < 0 ? aoActions.Count + result : currentIndex - i - 1;
            }
            else
                index = (currentIndex + i + 1) % aoActions.Count;

            if (aoActions[index].gameObject.activeInHierarchy == true)
            {
                selectCampfireSkill(index);
                return;
            }
        }
    }

    /// <summary>
    /// Highlights the slot at this index without checking that it is active; selecteEntity always
    /// starts at 0.
    /// </summary>
    private void selectCampfireSkill(int _iIndex)
    {
        CampfireActionsContainer oContainer = SceneSingleton<CombatUI>.Instance.m_aoCampfireActionsContainer[getHeroCampfireActionsIndex(m_oCurrentGameEntity)];
        m_oSkillSelectedWithGamepad = oContainer.m_aoCampfireActions[_iIndex];
        SceneSingleton<CursorManager>.Instance.setGamepadCursorTarget(m_oSkillSelectedWithGamepad.getCT());
    }

    /// <summary>
    /// The gamepad cursor target is cleared only when an action was highlighted.
    /// </summary>
    public void resetGamepadSkillSelected(bool _bSetNull = false)
    {
        if (m_oSkillSelectedWithGamepad != null)
        {
            SceneSingleton<CursorManager>.Instance.setGamepadCursorTarget(null);
        }

        if (_bSetNull)
            m_oSkillSelectedWithGamepad = null;
    }

    public void resetEntitySelected(bool _bSetNull = false)
    {
        if (m_oCurrentGameEntity != null)
        {
            m_oCurrentGameEntity.m_oSelectable?.setHover(false);
        }

        if (_bSetNull)
            m_oCurrentGameEntity = null;
    }

    /// <summary>
    /// The setter skips setCurrentSkill, so assigning through it neither activates the skill nor
    /// updates the action UI.
    /// </summary>
    public Skill CurrentSkill
    {
        get { return m_oCurrentSkill; }
        set { m_oCurrentSkill = value; }
    }

    /// <summary>
    /// Returns a copy, so callers cannot change the stored list.
    /// </summary>
    public Skill[] getCampfireSkills()
    {
        return m_aoGenericCampfireSkills.ToArray();
    }
    #endregion
}
