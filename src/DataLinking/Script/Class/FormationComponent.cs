/*
 * Shows the chosen party as draggable 3D characters on a formation ring and reuses the spawned
 * GameEntity objects each time the screen opens. activate runs initFormation, which hides every
 * spawned entity, clears the formation list and rebuilds it from the team screen or from the
 * progression save, depending on m_eGetCharactersFrom; each leader pulls in its saved followers.
 * Two lists share the state: m_aoSpawnedEntities holds every entity created here, and
 * m_aoEntitiesInFormation holds the active subset. Lookups reuse an idle spawned entity with the
 * same prefab before instantiating a new one. The drag helpers turn the cursor into
 * formation-local xz coordinates and test ring limits and collisions, and savedFormationPosition
 * writes current positions back through GameCommon.
 */
using System.Collections.Generic;
using System.Linq;
using Rewired;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;

///
/// Formation that the players use
/// it is an extension of the characters portrait used in the various party screen. (it is the combat ui version of the portrait).
/// 
public class FormationComponent : Behavior
{
    #region EDITOR_FIELDS
    
    [SerializeField] private bool m_bShowLifebars;
    /// <summary>
    /// Chooses where setUpCharacters and updateFormation read the party. TeamScreen also makes
    /// createGameEntity counter-rotate each entity's UI element.
    /// </summary>
    [SerializeField] private eOrigin m_eGetCharactersFrom;
    public enum eOrigin
    {
        TeamScreen,
        Progression,
    }
    /// <summary>
    /// Parent of every spawned entity. initFormation sets its local rotation, and createGameEntity
    /// scales each child by the inverse of its x scale.
    /// </summary>
    public Transform m_oFormationRoot;
    [SerializeField] private GameObject m_oFormationRing;
    /// <summary>
    /// The only collider that getScreenCursorPositionInFormation accepts among mouse raycast hits.
    /// </summary>
    [SerializeField] private Collider m_oFormationCollider;
    [SerializeField] private Vector2 m_vUniqueCharacterShownPosition;
    [SerializeField] private Vector2[] m_avUniqueCharacterFollowersShownPosition;
    /// <summary>
    /// Copied into the static MAX_DISTANCE at Start. isOutOfRing subtracts the dragged actor's
    /// radius from it, so 2 with a radius of 0.5 gives a limit of 1.5.
    /// </summary>
    [SerializeField] private float m_fMaxDistance = 2;
    [SerializeField] private float m_fOutterRingDistance = 2;
    /// <summary>
    /// Gap added to both radii in getCollidingActor before the sum is scaled.
    /// </summary>
    [SerializeField] private float m_fExtraDistanceBetweenCharacters = 0.2f;
    /// <summary>
    /// When true, spawned entities go on the menu 3D layer and render to texture, and mouse
    /// raycasts use the management camera instead of the combat camera.
    /// </summary>
    [SerializeField] private bool m_bIsInUI = true;
    /// <summary>
    /// The active subset of the spawned entities. Its order matters because getFormationIndex
    /// numbers leaders in list order.
    /// </summary>
    [SerializeField] private List<GameEntity> m_aoEntitiesInFormation = new List<GameEntity>();
    /// <summary>
    /// Entities are added here only by createGameEntity. When they leave the formation they are
    /// hidden, not removed, so later set-ups can reuse them.
    /// </summary>
    [SerializeField] private List<GameEntity> m_aoSpawnedEntities = new List<GameEntity>();
    /// <summary>
    /// When set, activate also spawns hidden entities for unlocked hero classes that have no
    /// spawned entity yet.
    /// </summary>
    [SerializeField] private bool m_bAddedDisableUnlockedHeroes;

    #endregion
    #region VARIABLES

    private int m_iCharacterCount;
    /// <summary>
    /// Set by setCursorDelta to the entity's xz position minus the cursor's formation position at
    /// that moment.
    /// </summary>
    public Vector2 m_vCursorDelta;
    /// <summary>
    /// While set, update calls updateCharacterLayers, which clears it again.
    /// </summary>
    private bool m_bUpdateLayers;
    private GameEntity m_oSelectedEntity;

    #endregion
    #region PROPERTIES

    /// <summary>
    /// Static, so every reader sees the m_fMaxDistance of the instance whose Start ran last.
    /// </summary>
    private static float MAX_DISTANCE;
    public static float MaxDistance
    {
        get { return MAX_DISTANCE; }
    }

    /// <summary>
    /// Returns a constant that does not depend on the serialized m_fExtraDistanceBetweenCharacters.
    /// </summary>
    public static float ExtraDistanceBetweenCharacters
    {
        get { return 0.03f; }
    }

    /// <summary>
    /// Returns a copy, so changing the returned array does not change the formation list.
    /// </summary>
    public GameEntity[] EntitiesInFormation
    {
        get { return m_aoEntitiesInFormation.ToArray(); }
    }
    public GameEntity[] SpawnedEntities
    {
        get { return m_aoSpawnedEntities.ToArray(); }
    }

    #endregion

    #region UNITY_BASE

    protected override void Start()
    {
        base.Start();
        MAX_DISTANCE = m_fMaxDistance;
    }

    public override void activate()
    {
        base.activate();
        // initFormation must run first, because isClassInFormation checks the spawned entities it
        // produces.
        initFormation();
        if (m_bAddedDisableUnlockedHeroes)
        {
            addHeroesNotInFormation();
        }
        Singleton<EventManager>.Instance.StartListening("GameEntitySelected", new UnityAction(onSelectCharacter));
    }

    /// <summary>
    /// Add the unlocked heroes that are not in the formation to the formation - hiding them
    /// </summary>
    private void addHeroesNotInFormation()
    {
        // Only adventurers that have a hero with an unlocked class and no spawned entity of that
        // class are added. setUpCharacter still puts each one into m_aoEntitiesInFormation before
        // it is hidden.
        for (int i = 0; i < SceneSingleton<ContentManager>.Instance.m_aoAllAdventurers.Count; i++)
        {
            GameEntity oEntityTemp = SceneSingleton<ContentManager>.Instance.m_aoAllAdventurers[i];
            if (oEntityTemp.m_oHero != null && SceneSingleton<GameCommon>.Instance.isClassUnlock(oEntityTemp.m_oHero.m_eAdventurerClass))
            {
                if (!isClassInFormation(oEntityTemp.m_oHero.m_eAdventurerClass))
                {
                    setUpCharacter(PartyCharacterData.createCharacter(oEntityTemp, true, false), 0).gameObject.SetActive(false);
                }
            }
        }
    }

    private bool isClassInFormation(eAdventurerClass _eClass)
    {
        // Checks every spawned entity, not only the active ones, so an idle spawned entity of the
        // class also counts as present.
        for (int i = 0; i < m_aoSpawnedEntities.Count; ++i)
        {
            if (m_aoSpawnedEntities[i].m_oHero?.m_eAdventurerClass == _eClass)
            {
                return true;
            }
        }
        return false;
    }

    public override void deactivate()
    {
        base.deactivate();
        Singleton<EventManager>.Instance.StopListening("GameEntitySelected", new UnityAction(onSelectCharacter));
    }

    public override void update()
    {
        base.update();
        // While a drag is in progress, any release input named by cancelDragging ends it by
        // sending mouseUp to the dragged target.
        if (SceneSingleton<CursorManager>.Instance.IsDragging && cancelDragging())
        {
            SceneSingleton<CursorManager>.Instance.TargetBeingDragged.mouseUp();
        }
        if (m_bUpdateLayers)
        {
            updateCharacterLayers();
        }
    }
    private void onSelectCharacter()
    {
        // Clears the previous highlight before applying the team screen's current choice. select
        // also accepts null.
        unselect();
        GameEntity oSelected = SceneSingleton<ManagementUI>.Instance.m_oTeamScreen.getSelectedGameEntity();
        select(oSelected);
    }
    #endregion

    #region REGULAR_FUNCTION

    /// <summary>
    /// Initialize the formation, setting up all the adventurers currently chosen for this dungeon
    /// </summary>
    public void initFormation()
    {
        // Quaternion.identity times q equals q, so the root's local rotation becomes the inverse
        // of GameCommon's formation rotation.
        m_oFormationRoot.localRotation = Quaternion.identity * Quaternion.Inverse(SceneSingleton<GameCommon>.Instance.m_oFormationRotation.rotation);
        m_oFormationRing.gameObject.SetActive(true);
        // Hiding everything and clearing the list first makes every spawned entity idle, so
        // getAvailableEntity can hand them back out during setUpCharacters.
        deactivateEntities();
        setUpCharacters();
        updateCharacterLayers();
        GameUtils.updateEntities(m_aoEntitiesInFormation);
    }

    private void setUpCharacters()
    {
        // TeamScreen reads the team screen's current selection; Progression reads the saved
        // initial characters.
        PartyCharacterData[] aoCharacters =  m_eGetCharactersFrom == eOrigin.TeamScreen ? SceneSingleton<ManagementUI>.Instance.m_oTeamScreen.GameEntitiesUsed : DataManager.SaveDataProgression.m_aoInitialCharactersChosen.ToArray();
        for (int i = 0; i < aoCharacters.Length; i++)
        {
            PartyCharacterData oCharacterData = aoCharacters[i];
            setUpCharacter(oCharacterData, i);
        }
    }

    /// <summary>
    /// Finds or creates the entity for one character, attaches its saved followers, positions it
    /// and shows its markers. Returns the primary entity, not its followers.
    /// </summary>
    private GameEntity setUpCharacter(PartyCharacterData _oCharacter, int _iIndex)
    {
        bool bNewPrimaryHero = false;
        GameEntity oEntity = getEntity(_oCharacter.InstanceID);
        if (oEntity != null)//Entity was in the active party last closing of the menu
        {
            // True only when the entity's stored character has a different InstanceID from the
            // incoming one.
            bNewPrimaryHero = _oCharacter.InstanceID != oEntity.m_oCharacter.InstanceID;
            oEntity.m_oCharacter = _oCharacter;
            oEntity.gameObject.SetActive(true);
            m_aoEntitiesInFormation.Add(oEntity);

            if (oEntity.isLeader())
            {
                // The follower links are rebuilt from m_aoSavedFollowers on every set-up. Each
                // follower takes an idle spawned entity with the same prefab, or a new one if none
                // is idle.
                oEntity.m_aoCurrentFollowersAdded.Clear();

                for (int iFollower = 0; iFollower < _oCharacter.m_aoSavedFollowers.Count; iFollower++)
                {
                    PartyCharacterData oFollower = _oCharacter.m_aoSavedFollowers[iFollower];
                    GameEntity oChar = getAvailableEntity(oFollower);
                    if (oChar.isNull())
                    {
                        oChar = createGameEntity(oFollower);
                    }
                    else
                    {
                        oChar.m_oCharacter = oFollower;
                        oChar.gameObject.SetActive(true);
                    }

                    // The link is set both ways: follower to leader here, and leader to follower
                    // on the next line.
                    oChar.m_oLeader = oEntity;
                    oEntity.m_aoCurrentFollowersAdded.addIfNotContains(oChar);
                    m_aoEntitiesInFormation.Add(oChar);
                    oChar.gameObject.SetActive(true);
                }
            }
        }
        else
        {
            // No entity has this instance ID, so it takes any idle entity built from the same
            // prefab. A freshly created entity always counts as a new primary hero.
            oEntity = getAvailableEntity(_oCharacter);
            if (oEntity.isNull())
            {
                oEntity = createGameEntity(_oCharacter);
                bNewPrimaryHero = true;
            }
            else
            {
                bNewPrimaryHero = _oCharacter.InstanceID != oEntity.m_oCharacter.InstanceID;
                oEntity.m_oCharacter = _oCharacter;
                oEntity.gameObject.SetActive(true);
            }
            m_aoEntitiesInFormation.Add(oEntity);
            if (oEntity.isLeader())
            {
                oEntity.m_aoCurrentFollowersAdded.Clear();
                for (int i = 0; i < _oCharacter.m_aoSavedFollowers.Count; i++)
                {
                    PartyCharacterData oFollower = _oCharacter.m_aoSavedFollowers[i];
                    GameEntity oChar = getAvailableEntity(oFollower);
                    if (oChar.isNull())
                    {
                        oChar = createGameEntity(oFollower);
                    }
                    else
                    {
                        oChar.m_oCharacter = oFollower;
                        oChar.gameObject.SetActive(true);
                    }
                    oChar.m_oLeader = oEntity;
                    oEntity.m_aoCurrentFollowersAdded.addIfNotContains(oChar);
                    m_aoEntitiesInFormation.Add(oChar);
                }
            }
        }
        // Positioning comes after the followers are linked, so setPositionInFormation also places
        // them.
        setPositionInFormation(oEntity);
        oEntity.m_oSelectable.showMarkers(true);
        if (bNewPrimaryHero)
        {
            // Applied only when the entity now holds a different character.
            oEntity.setIsPrimaryHeroPreservingSavedData(_oCharacter.m_bIsFromInitialParty);
        }

        if (oEntity.isLeader())
        {
            for (int i = 0; i < oEntity.m_aoCurrentFollowersAdded.Count; i++)
            {
                oEntity.m_aoCurrentFollowersAdded[i].m_oSelectable.showMarkers(true);

            }
        }

        return oEntity;
    }

    /// <summary>
    /// ? saved formation position are actually for saved formation total number in a run. - this is done for testing purpose
    /// </summary>
    /// <param name="_oEntity"></param>
    public void setPositionInFormation(GameEntity _oEntity)
    {
        // The saved 2D position is converted by Utils.toVector3xz and multiplied by the entity's x
        // scale. With a root scale of 2, createGameEntity gives the entity a scale of 0.5, so the
        // saved vector is halved.
        _oEntity.transform.localPosition = Utils.toVector3xz(_oEntity.m_oCharacter.m_vFormationPosition) * _oEntity.transform.localScale.x;
        if (_oEntity.isLeader())
        {
            for (int i = 0; i < _oEntity.m_aoCurrentFollowersAdded.Count; i++)
            {
                // Follower i takes saved follower i's position, so the two lists must line up by
                // index, and the saved list must be at least as long.
                _oEntity.m_aoCurrentFollowersAdded[i].transform.localPosition = Utils.toVector3xz(_oEntity.m_oCharacter.m_aoSavedFollowers[i].m_vFormationPosition) * _oEntity.transform.localScale.x;
            }
        }
    }

    public void savedFormationPosition()
    {
        for (int i = 0; i < m_aoEntitiesInFormation.Count; i++)
        {
            GameEntity oGameEntity = m_aoEntitiesInFormation[i];
            // Followers are saved under their leader's index through the follower setter.
            int iIndex = getFormationIndex(oGameEntity);
            if (oGameEntity.isFollower())
            {
                SceneSingleton<GameCommon>.Instance.setSavedFormationPositionFollower(iIndex, Utils.xz(oGameEntity.transform.localPosition));
            }
            else
            {
                SceneSingleton<GameCommon>.Instance.setSavedFormationPosition(iIndex, Utils.xz(oGameEntity.transform.localPosition));
            }
        }
    }

    /// <summary>
    /// Returns the first spawned entity that is not in the formation and whose character uses the
    /// same EntityPrefab, or null if there is none. It reads the live formation list, so successive
    /// calls during set-up never hand out the same entity twice.
    /// </summary>
    public GameEntity getAvailableEntity(PartyCharacterData _oCharacter)
    {
        for (int i = 0; i < m_aoSpawnedEntities.Count; i++)
        {
            if (!m_aoEntitiesInFormation.Contains(m_aoSpawnedEntities[i]))
            {
                if (m_aoSpawnedEntities[i].m_oCharacter.EntityPrefab == _oCharacter.EntityPrefab)
                {
                    return m_aoSpawnedEntities[i];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Unlike initFormation, this keeps the entities that already exist, sets up only the missing
    /// characters and followers, and then swaps in the rebuilt list.
    /// </summary>
    public void updateFormation()
    {
        PartyCharacterData[] aoCharacters = m_eGetCharactersFrom == eOrigin.TeamScreen ? SceneSingleton<ManagementUI>.Instance.m_oTeamScreen.GameEntitiesUsed : DataManager.SaveDataProgression.m_aoInitialCharactersChosen.ToArray();

        List<GameEntity> newList = new List<GameEntity>();
        for (int i = 0; i < aoCharacters.Length; i++)
        {
            PartyCharacterData oCharacterData = aoCharacters[i];
            GameEntity oChar = getEntity(oCharacterData.InstanceID);
            if (oChar.isNull())
            {
                oChar = setUpCharacter(oCharacterData, i);
            }
            else if (oCharacterData.hasFollowers())//Check that leaders (non-active) has all saved followers.
            {
                for (int iFollower = 0; iFollower < oCharacterData.m_aoSavedFollowers.Count; iFollower++)
                {
                    PartyCharacterData oFollower = oCharacterData.m_aoSavedFollowers[iFollower];
                    GameEntity oFollowerCharacter = getEntity(oFollower.InstanceID);
                    if (oFollowerCharacter.isNull())
                    {
                        // A missing follower is set up like a primary character and then linked to
                        // the existing leader.
                        oFollowerCharacter = setUpCharacter(oFollower, i);
                        oFollowerCharacter.m_oLeader = oChar;
                        oChar.m_aoCurrentFollowersAdded.addIfNotContains(oFollowerCharacter);
                    }
                }
            }
            oChar.gameObject.SetActive(true);
            // addIfNotContains keeps each entity once, even when it is reached both as a character
            // and as a follower.
            newList.addIfNotContains(oChar);
            for (int j = 0; j < oChar.m_aoCurrentFollowersAdded.Count; j++)
            {
                oChar.m_aoCurrentFollowersAdded[j].gameObject.SetActive(true);
                newList.addIfNotContains(oChar.m_aoCurrentFollowersAdded[j]);
            }
        }

        // Entities that were dropped from the party are hidden but stay in the spawned list for
        // reuse.
        for (int i = 0; i < m_aoEntitiesInFormation.Count; i++)
        {
            if (!newList.Contains(m_aoEntitiesInFormation[i]))
            {
                m_aoEntitiesInFormation[i].gameObject.SetActive(false);
            }
        }
        m_aoEntitiesInFormation = newList;
    }

    public void updateCharacterLayers()
    {
        m_bUpdateLayers = false;
    }

    /// <summary>
    /// Linear search of the spawned entities by InstanceID. Returns null when none matches.
    /// </summary>
    public GameEntity getEntity(string _sInstanceID)
    {
        for (int i = 0; i < m_aoSpawnedEntities.Count; i++)
        {
            GameEntity oEntity = m_aoSpawnedEntities[i];
            if (oEntity.InstanceID == _sInstanceID)
            {
                return oEntity;
            }
        }
        return null;
    }

    private void deactivateEntities()
    {
        foreach (var oEntity in m_aoSpawnedEntities)
        {
            oEntity.gameObject.SetActive(false);
        }
        m_aoEntitiesInFormation.Clear();
    }

    public GameEntity createGameEntity(PartyCharacterData _oCharacter)
    {
        GameEntity oChar = _oCharacter.instantiateEntity(m_oFormationRoot);
        // Cancels the root's scale: with a root x scale of 4, the child gets 0.25, so its combined
        // scale is 1.
        oChar.transform.localScale = 1 / m_oFormationRoot.localScale.x * Vector3.one;
        m_aoSpawnedEntities.Add(oChar);

        oChar.initializeVisualCharacter(_oCharacter, false, false, true);

        if (m_bIsInUI)
        {
            GameUtils.setLayer(oChar.m_oElementUI.m_oMarkersContainer.transform, Layers.ms_iLayerMenu3D);
            oChar.m_oVisual.m_oAvatar.setLayers(Layers.ms_iLayerMenu3D);
        }

        m_iCharacterCount += 1;
        // The markers take the entity's world euler angles.
        oChar.m_oElementUI.m_oMarkersContainer.transform.eulerAngles = oChar.transform.eulerAngles;
        if (m_bIsInUI) oChar.m_oElementUI.setToRenderTexture();

        oChar.m_oCombat.showLifeBar(m_bShowLifebars);

        DataManager.SaveDataRun?.addEntitySeen(oChar);

        // Dragging is bound to this component, which supplies the cursor, ring and collision
        // queries.
        oChar.m_oSelectable.initDraggable(new DragFormationComponent(oChar, this));

        // Post-multiplies by the inverse of the root's local rotation so that the root's rotation
        // is offset.
        oChar.transform.localRotation *= Quaternion.Inverse(m_oFormationRoot.localRotation);
        if (m_eGetCharactersFrom == eOrigin.TeamScreen)
        {
            // Counter-rotates the UI element by the negated euler angles of the root's parent.
            oChar.m_oElementUI.transform.localEulerAngles = -m_oFormationRoot.parent.localRotation.eulerAngles;
        }

        return oChar;
    }

    private bool cancelDragging()
    {
        // A mouse release counts only when no gamepad is in use. Submit and cancel count for
        // either input device.
        if (!RewiredManager.USING_GAMEPAD && Input.GetMouseButtonUp(0))
        {
            return true;
        }
        if (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("UISubmit"))
        {
            return true;
        }
        if (GameUtils.cancelButton())
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// returns the formation index of the entity based on its position on the formation, not saved value; 
    /// </summary>
    /// <param name="_oEntity"></param>
    /// <returns></returns>
    public int getFormationIndex(GameEntity _oEntity)
    {
        // Only non-followers advance the index, in list order, and a follower gets its leader's
        // index. For [A, F (follower of A), B], A and F get 0 and B gets 1. An entity that is not
        // found gets -1.
        int iIndex = -1;
        for (int i = 0; i < m_aoEntitiesInFormation.Count; i++)
        {
            GameEntity oGameEntity = m_aoEntitiesInFormation[i];
            if (!oGameEntity.isFollower())
            {
                iIndex++;
                if (_oEntity.isFollower())
                {
                    if (oGameEntity.m_aoCurrentFollowersAdded.Contains(_oEntity))
                    {
                        return iIndex;
                    }
                }
                else
                {
                    if (oGameEntity == _oEntity)
                    {
                        return iIndex;
                    }
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Checks if the taken position is out of the formation drag area/ the "outside" area
    /// </summary>
    /// <param name="_vPosition"></param>
    /// <param name="_oActorDragged"></param>
    /// <returns></returns>
    public bool isOutOfRing(Vector2 _vPosition, GameEntity _oActorDragged)
    {
        return _vPosition.magnitude > m_fMaxDistance - _oActorDragged.getRadius();
    }

    public bool isOutOfOutterRing(Vector2 _vPosition, GameEntity _oActorDragged)
    {
        var distance = _vPosition.magnitude;
        var outterRingDistance = m_fOutterRingDistance;
        var radius = _oActorDragged.getRadius();
        // Same test as isOutOfRing, but against m_fOutterRingDistance.
        return distance > outterRingDistance - radius;
    }

    /// <summary>
    /// Check if the position taken is hitting any adventures and return them in the list
    /// </summary>
    /// <param name="_vPosition"></param>
    /// <param name="_aoExclude"></param>
    /// <param name="_oActorDragged"></param>
    /// <returns></returns>
    public GameEntity getCollidingActor(Vector2 _vPosition, List<GameEntity> _aoExclude, GameEntity _oActorDragged)
    {
        foreach (GameEntity oGameEntity in m_aoEntitiesInFormation)
        {
            if (!_aoExclude.Contains(oGameEntity))
            {
                // The hit distance is both radii plus the gap, scaled by the other entity's x
                // scale. Radii 0.3 and 0.4 with a gap of 0.2 give 0.9, which becomes 0.45 at scale
                // 0.5. The first entity hit in list order is returned, skipping excluded ones.
                Vector2 vPositionDifference = _vPosition - Utils.xz(oGameEntity.transform.localPosition);
                float fTotalCollisionRadius = oGameEntity.getRadius() + _oActorDragged.getRadius(true) + m_fExtraDistanceBetweenCharacters;
                fTotalCollisionRadius *= oGameEntity.transform.localScale.x;
                if (vPositionDifference.magnitude < fTotalCollisionRadius)
                {
                    return oGameEntity;
                }
            }
        }
        return null;
    }

    public void setCursorDelta(GameEntity _oGameEntity)
    {
        m_vCursorDelta = Utils.xz(_oGameEntity.transform.localPosition) - getScreenCursorPositionInFormation();
    }

    public Vector2 getScreenCursorPositionInFormation()
    {
        // With a gamepad there is no raycast. The result comes from the controller cursor
        // movement, using the team-screen stick amount for both axes.
        if (RewiredManager.USING_GAMEPAD)
        {
            return SceneSingleton<RewiredManager>.Instance.getControllerCursorMovement(SceneSingleton<RewiredManager>.Instance.m_fLSMovementAmountTeamScreen,
                SceneSingleton<RewiredManager>.Instance.m_fLSMovementAmountTeamScreen);
        }
        else
        {
            if (m_bIsInUI)
            {
                Vector3 vPos = Vector3.zero;
                // Casts a ray from the camera through the cursor and keeps the hit on the
                // formation collider, converted into root-local space. If several hits are on that
                // collider, the last one wins; if none is, the result is zero.
                RaycastHit[] aoRaycast = Physics.RaycastAll(SceneSingleton<GameplayManager>.Instance.m_oManagementCamera.ScreenPointToRay(SceneSingleton<CursorManager>.Instance.getScreenCursorPosition()), float.MaxValue);
                for (int iIndex = 0; iIndex < aoRaycast.Length; iIndex++)
                {
                    if (aoRaycast[iIndex].collider == m_oFormationCollider)
                    {
                        vPos = m_oFormationRoot.transform.InverseTransformPoint(aoRaycast[iIndex].point);
                    }
                }
                return Utils.xz(vPos);
            }
            else
            {
                Vector3 vPos = Vector3.zero;
                RaycastHit[] aoRaycast = Physics.RaycastAll(SceneSingleton<GameplayManager>.Instance.m_oCombatCamera.ScreenPointToRay(SceneSingleton<CursorManager>.Instance.getScreenCursorPosition()), float.MaxValue);
                for (int iIndex = 0; iIndex < aoRaycast.Length; iIndex++)
                {
                    if (aoRaycast[iIndex].collider == m_oFormationCollider)
                    {
                        vPos = m_oFormationRoot.transform.InverseTransformPoint(aoRaycast[iIndex].point);
                    }
                }
                return Utils.xz(vPos);
            }
        }
    }

    public void unselect()
    {
        // Does nothing when nothing is selected. Otherwise it clears hover and selection on the
        // entity and on a leader's followers.
        if (m_oSelectedEntity.isNull()) return;

        m_oSelectedEntity.m_oSelectable.setHover(false);
        m_oSelectedEntity.m_oSelectable.setSelected(false);
        if (m_oSelectedEntity.isLeader())
        {
            for (int i = 0; i < m_oSelectedEntity.m_aoCurrentFollowersAdded.Count; i++)
            {
                m_oSelectedEntity.m_aoCurrentFollowersAdded[i].m_oSelectable.setHover(false);
                m_oSelectedEntity.m_aoCurrentFollowersAdded[i].m_oSelectable.setSelected(false);
            }
        }
        m_oSelectedEntity = null;
    }
    public void select(GameEntity _oEntity)
    {
        // Stored even when null, so a later unselect does nothing.
        m_oSelectedEntity = _oEntity;
        if (_oEntity == null) return;
        m_oSelectedEntity.m_oSelectable.setSelected(true);
        if (m_oSelectedEntity.isLeader())
        {
            for (int i = 0; i < m_oSelectedEntity.m_aoCurrentFollowersAdded.Count; i++)
            {
                m_oSelectedEntity.m_aoCurrentFollowersAdded[i].m_oSelectable.setSelected(true);
            }
        }
    }

    public bool IsInUi()
    {
        return m_bIsInUI;
    }

    /// <summary>
    /// set the all the selectable as menu buttons which enable them to be selectable with keyboard
    /// </summary>
    public void setEntityAsMenuButtons()
    {
        // Adds a MenuButton to each cursor target at most once, so repeated calls do not stack
        // components.
        for (int i = 0; i < m_aoEntitiesInFormation.Count; i++)
        {
            GameEntity oEntity = m_aoEntitiesInFormation[i];
            if (oEntity.m_oSelectable.m_oCursorTarget.gameObject.GetComponent<MenuButton>() == null)
            {
                oEntity.m_oSelectable.m_oCursorTarget.gameObject.AddComponent<MenuButton>();
            }
        }
    }

    #endregion
}
