/*
 * Runs the hub screen. It spawns the hub's characters from prefabs at configured positions and
 * lets the player select them by clicking. It also routes the hub's buttons to other states and
 * shows notification badges. Instances are kept in m_aoSpawnedEntities across visits and matched
 * by ID, so prepareHub reuses them instead of creating new ones, while m_aoCurrentEntities is
 * rebuilt on every prepareHub. prepareHub subscribes to two events that deactivate unsubscribes.
 * m_bTransitionToCinematicStateOnActivate is a one-shot flag: button transitions clear it, and
 * resetCinematics sets it again.
 */
using System.Collections.Generic;
using UnityEngine;

public class HubScreenState : State
{
    [SerializeField] private State m_oTeamScreenState;
    [SerializeField] private State m_oStateToGoBackTo;
    [SerializeField] private State m_oJewelState;
    [SerializeField] private State m_oCrystalRuneState;
    [SerializeField] private State m_oAyanurCraftsState;
    [SerializeField] private State m_oAyanurCraftsUnlockState;
    [SerializeField] private State m_oCinematicParentState;
    [SerializeField] private State m_oCinematicInitState;
    [SerializeField] private State m_oCinematicIdleState;

    [SerializeField] private State m_oStartRunState;
    [SerializeField] private State m_oStartRunTutorialState;

    /// <summary>
    /// Prefabs to show in the hub. Each one is matched by ID against m_aoAdventurerPositionPair and
    /// against save data, and its index is the formation slot passed to instantiation.
    /// </summary>
    [SerializeField] private GameEntity[] m_aoEntitiesToSpawn;

    /// <summary>
    /// Each entry links an entity (matched by ID) to a spawn position, companion positions and a
    /// facing.
    /// </summary>
    [SerializeField] private AdventurerHUBPositionComponent[] m_aoAdventurerPositionPair;

    [SerializeField] private Transform m_oEntitiesParent;
    [SerializeField] private UpdateMachines m_oUpdateEntitiesMachine;

    [SerializeField] private CursorTarget m_oStartRunButton;
    [SerializeField] private CursorTarget m_oJewelButton;
    [SerializeField] private CursorTarget m_oCrystalRunesButton;
    [SerializeField] private CursorTarget m_oAyanurCraftsButton;

    [SerializeField] private GameObject m_oNewJewelIcon;
    [SerializeField] private GameObject m_oAvailableRuneIcon;
    [SerializeField] private GameObject m_oAyanurCraftsAvailableToBuyIcon;

    /// <summary>
    /// Only ever appended to, by instantiateEntity. It holds leaders and followers, and its
    /// instances live across hub visits.
    /// </summary>
    private List<GameEntity> m_aoSpawnedEntities = new();
    private List<GameEntity> m_aoCurrentEntities = new();

    private GameEntity m_oSelectedEntity;

    [SerializeField] private string m_sPartyNotFullErrorMessage;

    /// <summary>
    /// Every entity created by instantiateEntity is put on the DEFAULT mask.
    /// </summary>
    public static RenderingLayerMask ENTITIES_RENDERING_LAYER_DEFAULT = 4;
    public static RenderingLayerMask ENTITIES_RENDERING_LAYER_ON_DRAG = 1;

    [SerializeField] private Transform m_oCinematicsParent;
    [SerializeField] private FormationComponent m_oFormationComponent;

    [SerializeField] private Vector3 m_vOffsetToCombatCamera;

    /// <summary>
    /// Starts true so the first hub entry plays the cinematics. Hub button transitions set it to
    /// false so that returning from a sub-screen skips them.
    /// </summary>
    private bool m_bTransitionToCinematicStateOnActivate = true;

    private enum eCinematicState
    {
        Pause,
        Resume,
    }
    
    public override void activate(bool _bActivateChildren = true)
    {
        // The button refreshes below read save data and tutorial state, so each activation
        // reflects progress made since the last visit.
        base.activate(_bActivateChildren);
        SceneSingleton<GameplayManager>.Instance.m_bInXanderTower = true;
        updateContinuumForgeButtons();
        updateButtons();
    }

    public void updateContinuumForgeButtons()
    {
        // The Ayanur button needs both no tutorial in save data and crafts unlocked. The
        // "available to buy" badge is set separately and depends only on whether the crafts have
        // been bought.
        bool bIsAyanurButtonOn = !SceneSingleton<TutorialManager>.Instance.isTutorialInSaveData()
                                 && SceneSingleton<GameCommon>.Instance.areAyanurCraftsUnlocked();

        m_oAyanurCraftsButton.gameObject.SetActive(bIsAyanurButtonOn);
        m_oAyanurCraftsAvailableToBuyIcon.gameObject.SetActive(!DataManager.SaveDataProgression.m_bHasAyanurCraftsBeenBought);
    }

    private void updateButtons()
    {
        bool bIsInTutorial = SceneSingleton<TutorialManager>.Instance.isTutorialInSaveData();
        m_oCrystalRunesButton.gameObject.SetActive(!bIsInTutorial);
    }

    public void prepareHub()
    {
        Singleton<EventManager>.Instance.StartListening("new_rune_checked", checkNewRuneIcon);
        Singleton<EventManager>.Instance.StartListening("new_jewel_checked", checkNewJewelIcon);

        m_aoCurrentEntities.Clear();
        // Incremented for every prefab, including hidden ones, so a prefab's formation slot always
        // equals its array index. For example, the third prefab gets slot 2 even if the first is
        // locked.
        int iFormationPos = 0;
        for (int i = 0; i < m_aoEntitiesToSpawn.Length; i++)
        {
            GameEntity oEntityToInstantiate = m_aoEntitiesToSpawn[i];
            // Reuses the instance spawned on an earlier visit, if any. A new instance is created
            // only when no spawned entity shares the prefab's ID.
            GameEntity oSpawnedEntity = getEntitySpawned(oEntityToInstantiate);

            if(oSpawnedEntity == null)
            {
                oSpawnedEntity = instiantiateEntityAtTower(oEntityToInstantiate, iFormationPos);
            }

            // A hero prefab whose class is locked is hidden and left out of m_aoCurrentEntities.
            // Prefabs with no hero are always shown.
            if (oEntityToInstantiate.m_oHero != null && !SceneSingleton<GameCommon>.Instance.isClassUnlock(oEntityToInstantiate.m_oHero.m_eAdventurerClass, true))
            {
                oSpawnedEntity.gameObject.SetActive(false);
            }
            else
            {
                oSpawnedEntity.gameObject.SetActive(true);
                oSpawnedEntity.m_oVisual.setSpritesAlphaTo(1);

                // Followers are added before their leader, so the list runs followers first, then
                // the leader, for each prefab.
                foreach (GameEntity followerAdded in oSpawnedEntity.m_aoCurrentFollowersAdded)
                {
                    followerAdded.m_oVisual.setSpritesAlphaTo(1);
                    m_aoCurrentEntities.Add(followerAdded);
                }
                
                m_aoCurrentEntities.Add(oSpawnedEntity);
            }

            iFormationPos++;
        }

        checkNewJewelIcon();
        checkNewRuneIcon();

        // Selection is cleared only when cinematics are pending. Coming back from a sub-screen
        // keeps the previous selection.
        if (m_bTransitionToCinematicStateOnActivate)
        {
            setSelectedEntity(null);
        }
    }

    public void updateEntities()
    {
        // Hides every hero already in the chosen party, along with its followers, and shows the
        // rest. Entries without a hero are skipped and left as they are.
        eAdventurerClass[] aeClasses = SceneSingleton<GameCommon>.Instance.getChosenPartyClasses().ToArray();
        
        for (int i = 0; i < m_aoCurrentEntities.Count; i++)
        {
            GameEntity oEntity = m_aoCurrentEntities[i];

            if (oEntity.m_oHero == null)
            {
                continue;
            }

            bool bIsInChosenParty = aeClasses.contains(oEntity.m_oHero.m_eAdventurerClass);

            oEntity.gameObject.SetActive(!bIsInChosenParty);

            for (int j = 0; j < oEntity.m_aoCurrentFollowersAdded.Count; j++)
            {
                oEntity.m_aoCurrentFollowersAdded[j].gameObject.SetActive(!bIsInChosenParty);
            }
        }
    }
    
    private void checkNewRuneIcon()
    {
        // The rune badge is shown while equipped runes are fewer than the square plus circle
        // slots. For example, 3 equipped with 2 square and 2 circle slots gives 3 < 4, so the
        // badge is shown.
        bool bIsAvailableRune = SceneSingleton<GameCommon>.Instance.getAllEquippedRunes().Count < SceneSingleton<GameCommon>.Instance.getTotalCrystalRunesSquare() + SceneSingleton<GameCommon>.Instance.getTotalCrystalRunesCircle();
        m_oAvailableRuneIcon.gameObject.SetActive(bIsAvailableRune);
    }

    private void checkNewJewelIcon()
    {
        // The jewel badge is shown while any jewel skill is still waiting for its first use.
        bool bIsAvailableNewJewel = !DataManager.SaveDataProgression.m_asJewelSkillForFirstUse.isNullOrEmpty();
        m_oNewJewelIcon.gameObject.SetActive(bIsAvailableNewJewel);
    }

    public GameEntity SelectedEntity => m_oSelectedEntity;
    /// <summary>
    /// ToArray returns a new array on every call, so callers cannot change the internal list.
    /// </summary>
    public GameEntity[] CurrentEntitiesShowed => m_aoCurrentEntities.ToArray();
    public bool TransitionToCinematicStateOnActivate 
    { 
        get => m_bTransitionToCinematicStateOnActivate; 
        set => m_bTransitionToCinematicStateOnActivate = value; 
    }
    
    public override void deactivate()
    {
        base.deactivate();
        // Moves leaders and followers back to their spawn points. It then hides the resource UI
        // that the garden init behaviour shows, clears the tower flag and the selection, and drops
        // the event listeners added in prepareHub.
        resetEntitiesToInitialPosition();

        GameUtils.setActive(SceneSingleton<ManagementUI>.Instance.m_oPortraitsResourcesStripe, false);
        GameUtils.setActive(SceneSingleton<ManagementUI>.Instance.m_oResourcesModule, false);

        SceneSingleton<GameplayManager>.Instance.m_bInXanderTower = false;

        setSelectedEntity(null);

        Singleton<EventManager>.Instance.StopListening("new_rune_checked", checkNewRuneIcon);
        Singleton<EventManager>.Instance.StopListening("new_jewel_checked", checkNewJewelIcon);
    }

    public void updateHub()
    {
        // A button that changes state ends this frame's handling, so the same click is not also
        // taken as an entity selection.
        if (updateStateTransitionButtons())
        {
            return;
        }

        updateEntitiesSelect();
    }

    public void backToMainMenu()
    {
        // Switches state first, then resets the cinematic states and sets the flag again, so the
        // next hub entry plays the cinematics once more.
        m_oStateToGoBackTo.changeToMe();
        
        resetCinematics();
    }

    private GameEntity instiantiateEntityAtTower(GameEntity _oEntityReference, int _iFormationPos)
    {
        // Places the leader at its configured spawn position with its formation slot. Only leaders
        // with a hero get a drag component. Each follower prefab i goes to companion position i
        // and is linked back to the leader in both directions.
        AdventurerHUBPositionComponent hubPositions = getAdventurerHUBPositionComponent(_oEntityReference);
        GameEntity oInstantiatedEntity = instantiateEntity(_oEntityReference, hubPositions, false, _iFormationPos);

        if(oInstantiatedEntity.m_oHero != null)
        {
            oInstantiatedEntity.m_oSelectable.initDraggable(new DragTowerComponent(oInstantiatedEntity));
        }

        for (int i = 0; i < _oEntityReference.m_aoFollowersPrefabs.Count; i++)
        {
            var oFollowerInstance = instantiateEntity(_oEntityReference.m_aoFollowersPrefabs[i], hubPositions, true, i);
            oFollowerInstance.m_oLeader = oInstantiatedEntity;
            oInstantiatedEntity.m_aoCurrentFollowersAdded.Add(oFollowerInstance);
        }

        return oInstantiatedEntity;
    }

    private void resetEntitiesToInitialPosition()
    {
        foreach (GameEntity entity in m_aoSpawnedEntities)
        {
            // Followers are skipped because they are placed through their leader's
            // m_aoCurrentFollowersAdded, the i-th at the i-th companion position.
            if (entity.isFollower())
            {
                continue;
            }

            AdventurerHUBPositionComponent hubPositions = getAdventurerHUBPositionComponent(entity);

            entity.transform.position = hubPositions.InstantiatePositionData.Position;
                
            for (int i = 0; i < entity.m_aoCurrentFollowersAdded.Count; i++)
            {
                entity.m_aoCurrentFollowersAdded[i].transform.position = hubPositions.InstantiatePositionData.CompanionPositions[i].position;
            }
        }
    }

    private GameEntity getEntitySpawned(GameEntity _oEntity)
    {
        // Linear search by ID that returns the first match, or null when the prefab has never been
        // spawned.
        for (int i = 0; i < m_aoSpawnedEntities.Count; i++)
        {
            var entity = m_aoSpawnedEntities[i];
            if (entity.ID == _oEntity.ID)
            {
                return entity;
            }
        }

        return null;
    }
    
    private PartyCharacterData getCharacterFromProgression(GameEntity _oEntity, int _iFormationPos)
    {
        // Searches the initially chosen characters by prefab ID, then each one's saved followers.
        // If nothing matches, fresh character data is created, given the formation slot, and
        // returned without being added to save data.
        foreach (PartyCharacterData data in DataManager.SaveDataProgression.m_aoInitialCharactersChosen)
        {
            if (data.EntityPrefab.ID == _oEntity.ID)
            {
                return data;
            }

            if (data.hasFollowers())
            {
                for (int i = 0; i < data.m_aoSavedFollowers.Count; i++)
                {
                    if (data.m_aoSavedFollowers[i].EntityPrefab.ID == _oEntity.ID)
                    {
                        return data.m_aoSavedFollowers[i];
                    }
                }
            }
        }

        var creation = PartyCharacterData.createCharacter(_oEntity, true, false, true);
        SceneSingleton<GameCommon>.Instance.setPosition(creation, _iFormationPos, false);
        return creation;
    }
    
    private GameEntity instantiateEntity(GameEntity _oEntity, AdventurerHUBPositionComponent oComponent, bool _bIsFollower, int _iFormationPos)
    {
        var partyCharacterData = getCharacterFromProgression(_oEntity, _iFormationPos);
        GameEntity instantiatedEntity = partyCharacterData.instantiateEntity(m_oEntitiesParent);

        instantiatedEntity.initializeVisualCharacter(partyCharacterData, false,false,true);
        instantiatedEntity.showHideOnDeathObject(false);
        
        // Markers are shown for crystals, content-manager adventurers and every follower, which
        // are the same kinds that updateEntitiesSelect accepts.
        bool bIsCrystal = instantiatedEntity.isCrystal() || instantiatedEntity.isAdventurerFromContentManager() || _bIsFollower;
        instantiatedEntity.m_oSelectable.showMarkers(bIsCrystal);
        // Scales the life bar's local Y to 70%. For example, a local Y of 1.0 becomes 0.7.
        instantiatedEntity.m_oElementUI.m_oLife.transform.setLocalPositionY(instantiatedEntity.m_oElementUI.m_oLife.transform.localPosition.y * .7f);

        // For followers, _iFormationPos is the follower index, which picks the companion position.
        // Leaders use the main position.
        instantiatedEntity.transform.position = _bIsFollower ? oComponent.InstantiatePositionData.CompanionPositions[_iFormationPos].position : oComponent.InstantiatePositionData.Position;
        
        bool bFaceRight = oComponent.InstantiatePositionData.Facing == eFacing.Right;
        GameUtils.setFacing(instantiatedEntity, bFaceRight, true);
        
        // Copies the entity's rotation, after facing is applied, onto the marker container so the
        // markers face the same way.
        instantiatedEntity.m_oElementUI.m_oMarkersContainer.transform.eulerAngles = instantiatedEntity.transform.eulerAngles;
        instantiatedEntity.enabled = true;

        // Registering the instance here lets later prepareHub calls find it by ID instead of
        // spawning a duplicate.
        m_aoSpawnedEntities.Add(instantiatedEntity);

        instantiatedEntity.updateAnimationsAndUI();
        
        instantiatedEntity.m_oVisual.setEntitySpecificVisualsToLayer(ENTITIES_RENDERING_LAYER_DEFAULT);
        
        return instantiatedEntity;
    }

    private bool updateEntitiesSelect()
    {
        // Returns false when nothing is clicked or the clicked entity cannot be selected. Returns
        // true when it is already selected or becomes selected.
        GameEntity oClickedEntity = CursorManager.getClickedGameEntity();

        if (oClickedEntity == null)
        {
            return false;
        }

        if (m_oSelectedEntity == oClickedEntity)
        {
            return true;
        }

        if (!oClickedEntity.isCrystal() && !oClickedEntity.isAdventurerFromContentManager() && !oClickedEntity.isFollower())
        {
            return false;
        }

        setSelectedEntity(oClickedEntity);
        
        return true;
    }

    public bool isInParty(GameEntity _oEntity)
    {
        // Compares against the top-level chosen characters only. Unlike
        // getCharacterFromProgression, it does not search their followers.
        for (int i = 0; i < DataManager.SaveDataProgression.m_aoInitialCharactersChosen.Count; i++)
        {
            if (_oEntity.ID == DataManager.SaveDataProgression.m_aoInitialCharactersChosen[i].ID)
            {
                return true;
            }
        }

        return false;
    }

    private void setSelectedEntity(GameEntity _oEntity)
    {
        // Unselecting first removes the highlight from the previous leader and its followers
        // before the new group is marked.
        unselectEntity();
        selectEntity(_oEntity);
    }

    private void unselectEntity()
    {
        if (!m_oSelectedEntity.isNull())
        {
            m_oSelectedEntity.m_oSelectable.setSelected(false);

            for (int i = 0; i < m_oSelectedEntity.m_aoCurrentFollowersAdded.Count; i++)
            {
                m_oSelectedEntity.m_aoCurrentFollowersAdded[i].m_oSelectable.setSelected(false);
            }
        }
    }

    private void selectEntity(GameEntity _oEntity)
    {
        if (_oEntity == null)
        {
            m_oSelectedEntity = null;
            return;
        }

        // Clicking a follower selects its leader, so the whole group is always highlighted
        // together.
        m_oSelectedEntity = _oEntity.isFollower() ? _oEntity.m_oLeader : _oEntity;
        m_oSelectedEntity.m_oSelectable.setSelected(true);

        for (int i = 0; i < m_oSelectedEntity.m_aoCurrentFollowersAdded.Count; i++)
        {
            m_oSelectedEntity.m_aoCurrentFollowersAdded[i].m_oSelectable.setSelected(true);
        }
    }

    private AdventurerHUBPositionComponent getAdventurerHUBPositionComponent(GameEntity _oEntity)
    {
        // Returns the first entry whose configured entity shares the ID, or null when none does.
        for (int i = 0; i < m_aoAdventurerPositionPair.Length; i++)
        {
            AdventurerHUBPositionComponent oComponent = m_aoAdventurerPositionPair[i];
            var instantiateData = oComponent.InstantiatePositionData;
            GameEntity entity = instantiateData.Entity;
            if (_oEntity.ID == entity.ID)
            {
                return oComponent;
            }
        }

        return null;
    }

    private void resetCinematics()
    {
        State firstState = m_oCinematicParentState.GetComponent<State>();
        resetAllStates(firstState);
        m_bTransitionToCinematicStateOnActivate = true;
    }

    private void resetAllStates(State _oState)
    {
        // GetComponentsInChildren includes the object itself and every descendant, inactive ones
        // too. The self check stops infinite recursion, and deeper states are visited more than
        // once. Children are reset before their parent.
        State[] statesDirectlyBelow = _oState.GetComponentsInChildren<State>(true);
        foreach (State state in statesDirectlyBelow)
        {
            if(state == _oState)
            {
                continue;
            }
            resetAllStates(state);
        }
        // Only sequenced states are reset and reinitialised. Every state visited gets
        // disableStates after its children.
        SequencedState sequencedState = _oState as SequencedState;
        if (sequencedState != null)
        {
            sequencedState.resetChildren();
            sequencedState.resetSelf();
            sequencedState.initialize();
        }

        _oState.disableStates();
    }

    private bool updateStateTransitionButtons()
    {
        bool bChanged = false;
        // Buttons are checked in this order, and only the first clicked one is handled in a frame.
        if (SceneSingleton<CursorManager>.Instance.isClicked(m_oJewelButton))
        {
            m_oJewelState.changeToMe();
            bChanged = true;
        }
        else if (SceneSingleton<CursorManager>.Instance.isClicked(m_oStartRunButton))
        {
            // Starting a run returns at once and leaves the cinematic flag unchanged. The tutorial
            // flag in save data picks the tutorial start state.
            startNewRun();
            
            if (DataManager.SaveDataProgression.m_bTutorialActive)
            {
                m_oStartRunTutorialState.changeToMe();
            }
            else
            {
                m_oStartRunState.changeToMe();
            }
            return true;
        }
        else if (SceneSingleton<CursorManager>.Instance.isClicked(m_oCrystalRunesButton))
        {
            m_oCrystalRuneState.changeToMe();
            bChanged = true;
        }
        else if (SceneSingleton<CursorManager>.Instance.isClicked(m_oAyanurCraftsButton))
        {
            if (DataManager.SaveDataProgression.m_bHasAyanurCraftsBeenBought)
            {
                m_oAyanurCraftsState.changeToMe();
            }
            else
            {
                m_oAyanurCraftsUnlockState.changeToMe();
            }
            bChanged = true;
        }

        if (bChanged)
        {
            // Any other transition skips the cinematics when the player comes back to the hub.
            m_bTransitionToCinematicStateOnActivate = false;
        }
        return bChanged;
    }

    public void startNewRun()
    {
        // Marks the cinematics as shown, saves the formation, then starts the run.
        flagShownCinematics();
        m_oFormationComponent.savedFormationPosition();
        SceneSingleton<GameCommon>.Instance.startNewRun();
    }

    private void flagShownCinematics()
    {
        // Passing true includes inactive cinematics, so those not currently active are flagged
        // too.
        InGameCinematic[] aoCinematics = m_oCinematicsParent.GetComponentsInChildren<InGameCinematic>(true);

        foreach (var cinematic in aoCinematics)
        {
            cinematic.flagIfShown();
        }
    }

    public Vector3 getOffsetToCombatCamera()
    {
        return m_vOffsetToCombatCamera;
    }

    public GameObject getAyanurCraftsAvailableToBuyIcon()
    {
        return m_oAyanurCraftsAvailableToBuyIcon;
    }
}
