/*
 * Acts as the root behaviour of a combat entity. It finds the entity's feature components (shape,
 * combat, skills, modifiers, state machine and others) among the children of a container
 * transform, wires them together, and then answers many of the questions other systems ask about
 * the entity. Awake runs component discovery, a spawner then calls basicInitializeEntity or
 * initializeEntity to bind team, character data, leader and visuals, and the turn loop drives
 * startTeamTurn, setSelected and endTeamTurn. A preview layer keeps a position offset and a list
 * of crossed zones and triggers, so previews can be replayed and reset without moving the real
 * transform. Teardown goes through die, destroyGameEntity or destroyOnEndCombat, which either
 * return the object to a pool or deactivate it and dispose of its detached navmesh collider
 * object.
 */
using System.Collections.Generic;
using UnityEngine;
using RangeAttribute = UnityEngine.RangeAttribute;
using System.Linq;
using UnityEngine.AI;
using System;
using System.Runtime.CompilerServices;
using StateChangeCollapse;

/// <summary>
/// Implements IIdentifiable through the ID property, which is backed by the serialized m_sID
/// string.
/// </summary>
public class GameEntity : MonoBehaviour, IIdentifiable
{
    // ----------------------
    // --- Public Vars -----
    // ---------------------

    #region public_vars

    [SerializeField] private Transform m_oComponentsContainer;
    /// <summary>
    /// Filled by initializeEntityComponents from the children of m_oComponentsContainer. A
    /// reference already assigned in the inspector is kept, and a field left null means the entity
    /// lacks that feature, which is why many calls below use the null-conditional operator.
    /// </summary>
    public EShape m_oShapeC;
    public ESelectable m_oSelectable;
    public ECollidable m_oCollidable;
    public ECombat m_oCombat;
    public ECrystal m_oCrystal;
    public EHero m_oHero;
    public EEnemy m_oEnemy;
    public EPathfinding m_oPathfinding;
    public ESkills m_oSkills;
    public EPropellable m_oPropellable;
    public EVisual m_oVisual;
    public EMachine m_oMachine;
    public EModifiers m_oModifiers;
    public EParts m_oParts;

    /// <summary>
    /// Prefix-joined into translation keys (name_, description_, mainName_, secondaryName_) and
    /// into the GameObject name; when empty, getName falls back to the GameObject name.
    /// </summary>
    public string m_sClassKey;
    /// <summary>
    /// Flag set tested bit by bit with HasFlag by isProjectile, isCommanded and similar queries;
    /// onLeaderDie adds the AUTONOMOUS bit at runtime.
    /// </summary>
    public eEntityType m_eEntityType;
    /// <summary>
    /// Second flag set, read by isHealable, isTrappable, canBeBlighted, hasAttribute and the push,
    /// pick-up and move checks.
    /// </summary>
    public eEntityAttributes m_eEntityAttributes;
    /// <summary>
    /// Supplies the innate source flags for hasSource and the use count read by reduceSource.
    /// </summary>
    public ElementSource m_oElementSource;
    /// <summary>
    /// Added to m_fCharacterHeight in getUIHeight and getShootingHeight.
    /// </summary>
    public float m_fCharacterHeightBase;
    [SerializeField] private bool m_bIsBoss;
    [SerializeField] private bool m_bIsPrimaryHero;
    [SerializeField] private Sprite m_oIcon;
    public Collider m_oCollider;
    public bool m_bCheckShadows;
    [SerializeField] private string m_sID = "";
    [System.NonSerialized] public float m_fLastVelocity = -1f;
    public bool m_bFinishedTurn;

    public eEntityLocation m_eEntityLocation = eEntityLocation.Ground; //Stores the current location of the enemy, AIR is the flying ones, GROUND are the rest.
    public GameEntityUI m_oElementUI; //An UI gameobject that appears above the enemy displaying its information.

    [UnityEngine.TooltipAttribute("Transform will move with animation events, grabs...")]
    [UnityEngine.Serialization.FormerlySerializedAs("m_oVisual")]
    public Transform m_oCharacterVisual;

    public float m_fCharacterHeight = 2.4f; //Character height, used to offset the selected circle and bounds
    public float m_fUIHeightOff = 0.6f; //Offset of the UI above the character height

    /// <summary>
    /// Runtime links to other entities from recent combat interactions; they are not serialized, so
    /// they start null on each instance.
    /// </summary>
    [System.NonSerialized] public GameEntity m_oLastAttacker;
    [System.NonSerialized] public bool m_bWasLastAttackedMelee;
    [System.NonSerialized] public GameEntity m_oLastAttacked;
    [System.NonSerialized] public bool m_bWasLastAttackMelee;
    [System.NonSerialized] public GameEntity m_oLastContacted;
    [System.NonSerialized] public GameEntity m_oOwnerSpawner;
    [System.NonSerialized] public GameEntity m_oLastTargeted;
    [System.NonSerialized] public GameEntity m_oLastTargeter;
    public List<GameEntity> m_aoCurrentFollowersAdded = new List<GameEntity>();//all the units that are now the followers of this leader. A follower is added in the list when the leader triggers a skill onDeath, onAct,...
    public List<GameEntity> m_aoFollowersPrefabs = new List<GameEntity>();//all the prefabs needed to spawn when a boss has followers. Like weapon holder boss

    [SerializeField] public CrystalVisual m_oCrystalVisual = null; //visuals for the crystals
    [SerializeField] public GameObject[] m_aoCrystalLevelVisual; //visuals for the crystals

    /// <summary>
    /// m_bUnableToDoAnything makes hasActionsAvailable return false at once and is cleared by both
    /// startTeamTurn and endTeamTurn; m_bPerformingAction is cleared by stopMoveAndSkills.
    /// </summary>
    [System.NonSerialized] public bool m_bUnableToDoAnything;
    [System.NonSerialized] public bool m_bPerformingAction;

    public bool m_bDontDeactivateCollidersOnDie;//For example if it scales back after dying, colliders will never be disable, dummy does this
    public Transform m_oStatesContainer;//Where the machine is activated
    public GameObject m_oBossDieGameObject;
    public GameObject m_oNavMeshColliderParent2;
    /// <summary>
    /// When true, initNavmesh leaves the navmesh collider object under this entity instead of
    /// detaching it to the scene root.
    /// </summary>
    public bool m_bDontUnParent;

    public GameEntity m_oLeader;//The entity leader
    public Transform m_oItemsRoot;
    public Transform m_oTracesRoot;
    public Transform m_oFXsWithoutMovementRoot;
    /// <summary>
    /// Read by getPosition and getUIPosition: while it is true, the preview offset is added unless
    /// the caller asks for the real position.
    /// </summary>
    [System.NonSerialized] public bool m_bAffectedByPreview; //Is pushed somewhere with preview position, used to reset it back when re-drawing previews
    [System.NonSerialized] public Vector2 m_vFacingTo;

    //SFX
    public SoundManager.BarkSoundsAndEntity m_oOnInteractSounds;
    public SoundUnit m_oOnHitSoundUnit;
    public SoundUnit m_oOnDieSoundUnit;
    public SoundUnit m_oOnActSoundUnit;
    /// <summary>
    /// Each entry's m_bPlaySFX is set back to true whenever the entity is deselected.
    /// </summary>
    [System.NonSerialized] public List<PlaySoundUnitOneTime> m_aoOnActSoundsEvents = new List<PlaySoundUnitOneTime>();
    
    //Preview
    [System.NonSerialized] public Vector2 m_vPreviewPosition = Vector2.zero; //For the previews. Temporary dragging position compared to the real position.
    /// <summary>
    /// Footstep category and size used for this entity's step sounds.
    /// </summary>
    public eFootStepEntity eFootStepEntityType = eFootStepEntity.Biped;
    public eFootStepSize eFootStepEntitySize = eFootStepSize.Small;

    /// <summary>
    /// Entries are added by addZoneCalculationOnContactOrEnter and addTriggerCalculation, replayed
    /// in order by previewTriggersAndZonesSteps, and cleared in resetBasicEntity.
    /// </summary>
    [System.NonSerialized]
    public List<EntityZoneOrTriggersCrossedInPreview>
        m_aoEntityZoneOrTriggersCrossedInPreviews =
            new List<EntityZoneOrTriggersCrossedInPreview>(); //List of all the zones this entity has stepped inside on the preview, so both trigger steps and zone can be removed when calling reset

    #endregion

    // ----------------------
    // --- Private Vars -----
    // ---------------------

    #region private_vars

    private bool m_bHasBeenInit;
    /// <summary>
    /// setControl fills m_oControlledBy here and the mirror m_oControlling on the controller, so
    /// the two ends of the link are set together.
    /// </summary>
    private StepControl m_oStepControl; //reference to the control component if someone is controlling this entity
    private GameEntity m_oControlledBy; //reference to the entity which is controlling this
    private GameEntity m_oControlling; // reference to the entity controlled by this
    /// <summary>
    /// Taken with GetComponent on this same object during initializeEntityComponents, so only
    /// entities that carry a Zone themselves have it.
    /// </summary>
    [System.NonSerialized] public Zone m_oZone;

    private List<GameEntity> aoTempEntities = new List<GameEntity>();
    private List<ImpassStatus> aoTempStatus = new List<ImpassStatus>();
    private List<ImpassEffect> aoTempModifiers = new List<ImpassEffect>();
    private List<ImpassModifier> aoTempEntityEffects = new List<ImpassModifier>();

    [System.NonSerialized] public PartyCharacterData m_oCharacter = null;//If this entity is from a character is saved here.
    [System.NonSerialized] public int m_iActionsDoneThisTurn = 0; //Variable for [NewStepTemporaryRemoveModifierPerAction]
    [System.NonSerialized] public bool m_bVisualHided;
    [System.NonSerialized] public bool m_bShowNumbers;
    [System.NonSerialized] public Vector2 m_fLastDirection; //Used by multiturn skills to reset
    [System.NonSerialized] public bool m_bDeadSkillDone;

    /// <summary>
    /// Filled by stopMoveAndSkills when it defers stopping until a move ends; stopSavedSkills later
    /// stops these skills and empties the list.
    /// </summary>
    private List<Skill> m_aoToStopSkills = new List<Skill>(); //list of skills that have to be stopped after multiturn skill executes

    #endregion

    // -------------------
    // --- Static Vars ---
    // -------------------

    #region statis_vars

    public static bool ATTACKS_FROM_STATUS;

    #endregion

    // ------------------------------
    // --- Callback Declarations ----
    // ------------------------------

    #region callback_methods

    public void update()
    {
        // Drives the state machine once per call. Unity only sends messages to methods named
        // exactly Update, so this lowercase update runs only when some other code calls it.
        m_oMachine.updateMachineNormal();
    }

    #endregion

    // -------------------------
    // --- Inspectable Fields --
    // -------------------------

    #region inspectable_methods

    private void tryCacheEnabledComponent<T>(Transform child, ref T cacheField) where T : Component
    {
        // Keeps the first value: once the field holds a component, later children cannot replace
        // it, and an inspector-assigned reference is never overwritten.
        if (cacheField != null)
        {
            return;
        }

        T child_component = child.GetComponent<T>();
        if (child_component != null)
        {
            var behaw = child_component as Behaviour;
            // A disabled Behaviour is skipped, so a switched-off child does not become the active
            // feature; components that are not Behaviours have no enabled flag and are always
            // accepted.
            if (behaw != null && behaw.enabled == false)
            {
                return;
            }

            cacheField = child_component;
        }
    }

    /// <summary>
    /// Guards against a second discovery pass: Awake calls initializeEntityComponents, and any
    /// later call returns immediately.
    /// </summary>
    bool m_bAlreadyEComponentsInitialized = false;
    public void initializeEntityComponents() //Only called from GameEntity
    {
        if (m_bAlreadyEComponentsInitialized)
        {
            return;
        }

        m_oZone = GetComponent<Zone>();
        // Set before the UI and components initialize, so a re-entrant call made during their
        // setup returns early instead of running discovery twice.
        m_bAlreadyEComponentsInitialized = true;

        if (m_oElementUI != null)
        {
            m_oElementUI.initializeUI(this);
        }

        //Get references
        List<EComponent> attachedComponents = new List<EComponent>();

        // Iterates only the direct children of the container; one child can fill several cached
        // fields if it carries several component types.
        foreach (Transform childT in m_oComponentsContainer)
        {
            tryCacheEnabledComponent(childT, ref m_oSelectable);
            tryCacheEnabledComponent(childT, ref m_oCollidable);
            tryCacheEnabledComponent(childT, ref m_oShapeC);
            tryCacheEnabledComponent(childT, ref m_oCombat);
            tryCacheEnabledComponent(childT, ref m_oCrystal);
            tryCacheEnabledComponent(childT, ref m_oHero);
            tryCacheEnabledComponent(childT, ref m_oEnemy);
            tryCacheEnabledComponent(childT, ref m_oPathfinding);
            tryCacheEnabledComponent(childT, ref m_oSkills);
            tryCacheEnabledComponent(childT, ref m_oPropellable);
            tryCacheEnabledComponent(childT, ref m_oVisual);
            tryCacheEnabledComponent(childT, ref m_oMachine);
            tryCacheEnabledComponent(childT, ref m_oModifiers);
            tryCacheEnabledComponent(childT, ref m_oParts);

            // Every enabled EComponent child is also collected, so the two passes below run over
            // them in child order.
            var childComponent = childT.GetComponent<EComponent>();
            if (childComponent != null)
            {
                if (childComponent.enabled)
                {
                    attachedComponents.Add(childComponent);
                }
            }
        }

        //Call Intialize on each component now that we have all the references.
        foreach (EComponent entityComponent in attachedComponents)
        {
            // initialize runs on every component before any afterInitialized call in the next
            // loop, so in its second pass each component can rely on all its siblings having been
            // initialized.
            entityComponent.initialize();
        }

        foreach (EComponent entityComponent in attachedComponents)
        {
            entityComponent.afterInitialized();
        }
    }

    /// <summary>
    /// Read-only view of m_bShowNumbers, which initializeEntity sets to true.
    /// </summary>
    public bool ShowNumbers
    {
        get
        {
            return m_bShowNumbers;
        }
    }

    #endregion

    // ----------------------
    // --- Constructors -----
    // ----------------------

    #region constructors

    void Awake()
    {
        // Discovery happens in Awake, so the component references exist before any spawner calls
        // basicInitializeEntity or initializeEntity.
        initializeEntityComponents();
    }

    /// <summary>
    /// Registers with the bark manager when enabled, and OnDisable unregisters it; both return
    /// quietly when that manager does not exist.
    /// </summary>
    private void OnEnable()
    {
        if (BarkManager.isNull())
        {
            return;
        }

        BarkManager.Instance.BarkerEntities.addIfNotContains(this);
    }

    private void OnDisable()
    {
        if (BarkManager.isNull())
        {
            return;
        }

        BarkManager.Instance.BarkerEntities.remove(this);
    }

    /// <summary>
    /// Removes the entity from raycast bookkeeping and pending pathfinding, and destroys the
    /// navmesh collider object, which initNavmesh may have detached from this hierarchy and which
    /// would otherwise stay in the scene.
    /// </summary>
    private void OnDestroy()
    {
        if (!Raycast.isNull())
        {
            Raycast.Instance.removeFromRayCast(this);
        }

        if (!CombatManager.isNull() && m_oPathfinding != null)
        {
            PathfindingManager.Instance.cancel(this);
        }

        if (m_oNavMeshColliderParent2 != null)
        {
            Utils.destroy(m_oNavMeshColliderParent2.gameObject);
        }
    }

    /// <summary>
    /// Lighter setup path that binds team, character data and leader, resets modifiers and raycast
    /// colliders, and equips default items on non-character enemies. Unlike initializeEntity, it
    /// does not activate the state machine or initialize skills.
    /// </summary>
    public void basicInitializeEntity(
        Team _oTeam = null, PartyCharacterData _oCharacter = null, GameEntity _oLeader = null,
        bool _bCampfire = false, bool _bCheckPassiveSkills = true //ONLY USED for heroes
    )
    {
        // Cleared so that die can again run the OnDie event skill before the dies state on a
        // reused entity.
        m_bDeadSkillDone = false;

        m_oCollidable?.initializeObstacles();

        m_oCombat?.setTeam(_oTeam);

        m_oCharacter = _oCharacter;

        // initializeBasicVisualCharacter also stores _oCharacter, so it and the assignment above
        // set the same value.
        initializeBasicVisualCharacter(_oCharacter);

        // A character drives equipment, blight and the UI name from its saved data; only entities
        // without one but with an enemy component get the basic items.
        if (_oCharacter != null)
        {
            updateInfoFromCharacter(true);
        }
        else if (m_oEnemy != null) //Equip test items for each enemy
        {
            m_oEnemy.equipBasicItemsNonHero();
        }

        if (_oLeader != null)
        {
            setLeader(_oLeader);
        }

        // Projectiles and sources stop here, before the fog check on the UI.
        if (isProjectile()) return;
        if (isSource()) return;

        if (m_oElementUI != null)
        {
            // An enemy-team entity in foggy weather has its hide-on-death UI object hidden; any
            // other entity has it shown.
            if (isUIFoggHidden())
            {
                showHideOnDeathObject(false);
            }
            else
            {
                showHideOnDeathObject(true);
            }
        }
    }

    /// <summary>
    /// Full setup path when an entity enters combat. It detaches the navmesh collider, binds zone,
    /// team, visuals and leader, activates the machine and skills for non-projectiles, then
    /// refreshes collisions, raycast colliders, animation, UI position and finally max life.
    /// </summary>
    public void initializeEntity(Team _oTeam = null, PartyCharacterData _oCharacter = null,
        GameEntity _oLeader = null, bool _bCampfire = false, bool _bIsPoolEntity = false)
    {
        // Runs first so the navmesh collider object is placed at the entity's position before
        // anything else uses it.
        initNavmesh();

        // Reads m_oCharacter as left by an earlier basicInitializeEntity call, because the
        // parameter is only stored further down. A fresh entity with no earlier call therefore
        // takes the enemy branch or neither branch.
        if (m_oCharacter != null) //If it is [Character] a [Hero]
        {
            m_bIsPrimaryHero = m_oCharacter.m_bIsFromInitialParty;
            m_oVisual.afterInitialized();
        }
        else if (m_oEnemy != null) //Equip test items for each enemy
        {
            m_oEnemy.equipBasicItemsNonHero();
        }

        // Only pooled entities try to merge sprites at this point.
        if (_bIsPoolEntity)
        {
            m_oVisual?.tryMergeSprite(this, _bIsPoolEntity);
        }

        m_bShowNumbers = true;
        m_oCharacter = _oCharacter;

        if (m_oZone != null)
        {
            m_oZone.initialize(this);
        }

        m_oCombat?.setTeam(_oTeam);

        // Passes the primary-hero flag resolved above from the earlier character data.
        initializeVisualCharacter(_oCharacter, true, m_bIsPrimaryHero);

        if (_oLeader != null)
        {
            setLeader(_oLeader);
        }

        // Projectiles never get their state machine activated or their skills initialized.
        if (!isProjectile())
        {
            m_oMachine?.activate();

            m_oSkills?.initializeSkills(_bCampfire);
        }

        m_oCombat?.updateCollisions(this);
        m_oVisual?.enableRaycast(true); //Enable raycast: The colliders are recalculated because it's a new instance(from the pool)

        updateAnimationsAndUI();

        // Max life is recalculated last, after team, skills and modifiers have been set up.
        m_oCombat?.reCalculateMaxLife();
    }

    /// <summary>
    /// Used only by basicInitializeEntity: stores the character, activates the static character
    /// object through setActiveDelayed, re-enables raycast colliders and resets modifiers.
    /// </summary>
    private void initializeBasicVisualCharacter(PartyCharacterData _oCharacter)
    {
        m_oCharacter = _oCharacter;

        //Basic visuals
        var selectable = m_oSelectable;
        if (selectable != null)
        {
            var staticCharacterObj = selectable.m_oStaticCharacterObj;
            if (staticCharacterObj != null)
            {
                staticCharacterObj.setActiveDelayed(true);
            }
        }

        m_oVisual?.enableRaycast(true); //Enable raycast: The colliders are recalculated because it's a new instance(from the pool)
        m_oModifiers?.resetModifiers();
    }

    /// <summary>
    /// Stores the character, renames the GameObject to class key plus character key, and refreshes
    /// hero data from the character. It then resets the UI transform and label and recomputes the
    /// safe-zone colliders. The label is the character's name when one is set; otherwise the local
    /// getClass builds it.
    /// </summary>
    public void initializeVisualCharacter(PartyCharacterData _oCharacter, bool _bCheckRaycast, bool _bIsPrimaryHero,
        bool _bInitializeOtherEffects = true)
    {
        m_oCharacter = _oCharacter;

        // Marks that visual setup has run at least once.
        if (!m_bHasBeenInit)
        {
            m_bHasBeenInit = true;
        }

        if (m_oCharacter != null)
        {
            gameObject.name = m_sClassKey + " - " + m_oCharacter.m_sKey;
            updateInfoFromCharacter(true);
        }

        // Builds the non-character label from the first matching corruption, checked demonic, then
        // blighted, then tainted, with the name substituted into the translated template;
        // otherwise it is the plain name. An adventurer with Tainted status counts as blighted in
        // isBlighted, so it gets the blighted label rather than the tainted one.
        string getClass()
        {
            string sName = getName();
            string sClass = "";

            if (isDemon())
            {
                string sDemonic = Utils.getTranslation("ui_demonic");
                GameUtils.substituteTag(ref sDemonic, new string[] { sName });

                sClass += sDemonic;
            }
            else if (isBlighted())
            {
                string sBlighted = Utils.getTranslation("ui_blighted");
                GameUtils.substituteTag(ref sBlighted, new string[] { sName });

                sClass += sBlighted;
            }
            else if (isTainted())
            {
                string sTainted = Utils.getTranslation("ui_tainted");
                GameUtils.substituteTag(ref sTainted, new string[] { sName });

                sClass += sTainted;
            }
            else
            {
                sClass += sName;
            }

            return sClass;
        }

        m_oModifiers?.resetModifiers();

        //Reset the position of the UI
        if (m_oElementUI != null)
        {
            // Clears any rotation and, below, forces unit global scale, so the UI is not tilted or
            // scaled by the entity's own transform.
            m_oElementUI.transform.eulerAngles = Vector3.zero;
        }

        if (m_oElementUI != null)
        {
            Utils.setGlobalScale(m_oElementUI.transform, Vector3.one);
        }

        if (m_oCharacter != null)
        {
            m_oElementUI.setInfo(m_oCharacter.getName());
        }
        else
        {
            m_oElementUI.setInfo(getClass());
        }

        m_oModifiers?.updateModifiersUI();

        // Runs after the label and modifiers UI are set, and sizes the UI's colliders from the
        // current shape.
        setSafeZonesColliders();
        m_oVisual?.m_oAvatar?.tryMergeSprite(this, false);
    }

    /// <summary>
    /// Sizes the UI's popup and head-bark box colliders from the entity's radius, using 1.5 when
    /// the shape is not a ShapeRadius.
    /// </summary>
    private void setSafeZonesColliders()
    {
        //Popup collider
        if (m_oElementUI.m_oSafeZonePopupCollider != null)
        {
            float radius;
            var shapeC = m_oShapeC.m_oShape as ShapeRadius;
            // Example with m_fCharacterHeightBase at 0 and the default heights 2.4 and 0.6: radius
            // 1.5 and UI height 3 give a popup size of (3, 3) and an offset of (0, 1).
            radius = shapeC != null ? shapeC.getRadius() : 1.5f;
            m_oElementUI.m_oSafeZonePopupCollider.size = new Vector2(radius * 2, getUIHeight());
            m_oElementUI.m_oSafeZonePopupCollider.offset = new Vector2(0, getUIHeight() / 2 - 0.5f);
        }
        
        //Head bark collider
        if (m_oElementUI.m_oSafeZoneHeadBarkCollider != null)
        {
            // The head-bark offset is the head transform's local position, or zero when no active
            // PortraitCameraTransform child exists.
            var gameEntity = GetComponentInParent<GameEntity>(true);
            float radius;
            var shapeC = m_oShapeC.m_oShape as ShapeRadius;
            radius = shapeC != null ? shapeC.getRadius() : 1.5f;
            m_oElementUI.m_oSafeZoneHeadBarkCollider.size = new Vector2(radius * 2, radius * 2);
            m_oElementUI.m_oSafeZoneHeadBarkCollider.offset = gameEntity.getHeadLocalPosition();
        }
    }

    /// <summary>
    /// Reads m_oCharacter without a null check; both callers in this class call it only when a
    /// character is set. The hero calls are skipped when there is no hero component.
    /// </summary>
    public void updateInfoFromCharacter(bool _bFirstTime, bool _bTryMergeSprites = false)
    {
        m_oHero?.setBlight(m_oCharacter.m_fBlight); //sets the entity hero blight from the character hero blight
        m_oHero?.setEquippedItemsFromCharacter(_bTryMergeSprites);
        m_oHero?.GameEntityUI.setInfo(m_oCharacter.getName());
    }

    /// <summary>
    /// Refreshes animation events and the animator, then places the screen-dependent UI at the
    /// entity's real position in camera space.
    /// </summary>
    public void updateAnimationsAndUI()
    {
        m_oVisual?.updateAnimationEvents();
        m_oVisual?.updateAnimator();

        m_oElementUI.m_oUIScreenDependant.transform.position = getUIPosition(true);
    }

    #endregion


    // -------------------
    // --- Methods -----
    // -------------------

    #region public_methods

    #region entity_movement

    public bool isTheFollowerOf(GameEntity oGameEntity)
    {
        // setLeader links follower and leader; this checks the follower side, and isTheCommanderOf
        // checks the leader's list.
        return m_oLeader == oGameEntity;
    }

    public bool isTheCommanderOf(GameEntity oGameEntity)
    {
        for (int i = 0; i < m_aoCurrentFollowersAdded.Count; i++)
        {
            if (m_aoCurrentFollowersAdded[i] == oGameEntity)
            {
                return true;
            }
        }

        return false;
    }

    public void setLeader(GameEntity oLeader)
    {
        // No duplicate check and no removal from a previous leader: calling it twice with the same
        // leader adds this entity to the list twice.
        oLeader.m_aoCurrentFollowersAdded.Add(this);
        m_oLeader = oLeader;
    }

    public void onLeaderDie()
    {
        // The follower becomes autonomous by gaining the AUTONOMOUS flag.
        m_eEntityType |= eEntityType.AUTONOMOUS;
    }
    public void onFollowerDie()
    {

    }

    /// <summary>
    /// A follower takes commands only when it has a leader and is not grabbed, not in a hole and
    /// not stunned.
    /// </summary>
    public bool isCommandable()
    {
        if (m_oLeader == null)
        {
            return false;
        }

        return !m_oCombat.isGrabbed() && !this.isInHole() && !m_oModifiers.hasStatus(eStatus.Stunned);
    }
    /// <summary>
    /// Checks stunned, grabbed and hole in that order and returns the first reason, or an empty
    /// string when none apply; a missing leader is not reported here.
    /// </summary>
    public string getCommandableUnavailableReason()
    {
        if (m_oModifiers.hasStatus(eStatus.Stunned))
        {
            string sStunned = Utils.getTranslation("command_stunned", "combat");
            GameUtils.substituteTag(ref sStunned, new string[] { getName() });
            return sStunned;
        }
        if (m_oCombat.isGrabbed())
        {
            string sGrabbed = Utils.getTranslation("command_grabbed", "combat");
            GameUtils.substituteTag(ref sGrabbed, new string[] { getName() });
            return sGrabbed;
        }
        if (isInHole())
        {
            string sHole = Utils.getTranslation("command_hole", "combat");
            GameUtils.substituteTag(ref sHole, new string[] { getName() });
            return sHole;
        }

        return "";
    }

    //[NewStepAmnesicStatus]
    public bool hasActionsAvailable(bool _bCheckSkillsAndMove, bool _bCheckMultiTurn = true,
        bool _bDontCheckNonAPSkills = false)
    {
        if (m_bUnableToDoAnything) // Easy way to cancel all checks
        {
            return false;
        }

        // While the machine's underground state is active, the entity has no actions.
        if (m_oMachine.isActive("underground"))
        {
            return false;
        }

        if (m_oModifiers.hasStatus(eStatus.Stunned) || isProjectile() || isObject())
        {
            //[NewStepStunnedStatus]
            return false;
        }

        // With _bCheckMultiTurn, an entity in the middle of a multiturn skill has no actions; a
        // missing skills component counts as not in multiturn.
        if (!m_oCombat.isAlive() || _bCheckMultiTurn && (m_oSkills?.inMultiturn() ?? false))
        {
            return false;
        }

        var pManager = PathfindingManager.Instance;

        // A pending path calculation toward targets counts as having actions, before any skill or
        // movement check runs.
        if (pManager.isCalculatingPathsToTargets(this))
        {
            return true;
        }

        if (_bCheckSkillsAndMove)
        {
            if (m_oSkills != null)
            {
                foreach (var skill in m_oSkills.getSkills())
                {
                    // A skill counts when it is not an interruption skill and is available. With
                    // _bDontCheckNonAPSkills, skills costing 0 action points are ignored, so an
                    // available 0-AP skill returns true only when that flag is false.
                    if (
                        !skill.m_bInterruptionSkill &&
                        (skill.m_iActionPoints != 0 || !_bDontCheckNonAPSkills) &&
                        skill.isAvailable()
                    )
                    {
                        return true;
                    }
                }
            }

            // Falls back to movement: canMove with AP checking needs action points left and usable
            // pathfinding.
            if (canMove(true))
            {
                return true;
            }

            return false;
        }
        else
        {
            // Without _bCheckSkillsAndMove, passing the status and life checks above is enough.
            return true;
        }
    }

    /// <summary>
    /// Finds the first AI custom calculation listing this skill by ID, increments both the
    /// calculation's and that entry's per-turn counters, and stops. A skill listed in several
    /// calculations is therefore counted only in the first; startTeamTurn calls reset on every
    /// calculation.
    /// </summary>
    public void countAICustomCalculation(Skill oSkill)
    {
        if (oSkill != null)
        {
            for (int i = 0; i < m_oCombat.m_aoAICustomCalculations.Count; i++)
            {
                for (int j = 0; j < m_oCombat.m_aoAICustomCalculations[i].m_aoSkillsToDo.Count; j++)
                {
                    if (oSkill.ID == m_oCombat.m_aoAICustomCalculations[i].m_aoSkillsToDo[j].m_oSkill.ID)
                    {
                        ++m_oCombat.m_aoAICustomCalculations[i].m_iTimesUsedThisTurn;
                        ++m_oCombat.m_aoAICustomCalculations[i].m_aoSkillsToDo[j].m_iTimesUsedThisTurn;
                        return;
                    }
                }
            }
        }
    }

    #endregion

    #region planning

    public void startTeamTurn() //Called from CombatManager canActCoroutine, on Enemies at beginning of turn, on heroes at end of turn
    {
        //Resets when starting the teamTurn
        m_bFinishedTurn = false;
        // Both turn flags are cleared even for dead entities or entities without combat, because
        // this happens before the life check.
        m_bUnableToDoAnything = false;

        // Obstacle mode is turned off at the start of the team's turn.
        m_oCollidable?.setObstacles(false);

        // The per-turn resets (AI counters, action count, APs, skill turns) only apply to a living
        // combat entity that is not in a hole.
        if (m_oCombat != null && m_oCombat.isAlive() && !isInHole())
        {
            foreach (AICustomCalculation aiCustom in m_oCombat.m_aoAICustomCalculations)
            {
                aiCustom.reset();
            }

            m_iActionsDoneThisTurn = 0;

            // The AP display is shown only for the human-controlled team.
            if (m_oCombat.m_oTeam.m_bHumanTeam)
            {
                m_oCombat.showActionPoints();
            }

            m_oCombat.resetAPs();

            if (m_oSkills != null)
            {
                // Interruption skills are skipped here; addInterruptionSkillCooldown advances them
                // separately.
                for (int i = 0; i < m_oSkills.m_aoAllSkills.Count; ++i)
                {
                    if (!m_oSkills.m_aoAllSkills[i].m_bInterruptionSkill)
                    {
                        m_oSkills.m_aoAllSkills[i].m_bAmnesicUnavailable = false;
                        m_oSkills.m_aoAllSkills[i].addTurn();
                    }
                }
            }
        }

        if (m_oSkills != null)
        {
            for (int i = 0; i < m_oSkills.m_aoAllSkills.Count; ++i)
            {
                // Triggers of enabled in-trigger skills gain a turn even when the entity is dead,
                // since this loop sits outside the life check.
                if (m_oSkills.m_aoAllSkills[i].isInTriggerSkill() && m_oSkills.m_aoAllSkills[i].enabled)
                {
                    m_oSkills.m_aoAllSkills[i].GetComponentInChildren<StepTrigger>().addTriggerTurns();
                }
            }

            //[NewStepAmnesicStatus]
            if (m_oModifiers.hasStatus(eStatus.Amnesic))
            {
                // With Amnesic status, one skill picked by getRandomElement is blocked for this
                // turn. Just above, the blocked flag was cleared on every non-interruption skill
                // of a living entity, so only the new pick stays blocked.
                var skills = m_oSkills.getSkills();
                if (!skills.isNullOrEmpty())
                {
                    var skill = skills.getRandomElement("NODE", "[GameEntity] Get skill for amnesic status");
                    skill.m_bAmnesicUnavailable = true;
                }
            }
        }
    }

    /// <summary>
    /// Counterpart of the startTeamTurn loop for interruption skills only: each one is unblocked
    /// and gains a turn. It is skipped for entities without combat, dead entities and entities in a
    /// hole.
    /// </summary>
    public void addInterruptionSkillCooldown()
    {
        if (!hasCombat()) return;

        if (!m_oCombat.isAlive()) return;
        if (isInHole()) return;

        for (int i = 0; i < m_oSkills.m_aoAllSkills.Count; ++i)
        {
            if (m_oSkills.m_aoAllSkills[i].m_bInterruptionSkill)
            {
                m_oSkills.m_aoAllSkills[i].m_bAmnesicUnavailable = false;
                m_oSkills.m_aoAllSkills[i].addTurn();
            }
        }
    }

    //Called from CombatManager canActCoroutine, on Enemies at beginning of turn, on heroes at end of turn
    public void endTeamTurn()
    {
        // The finished flag is set even when the entity has no combat or is dead.
        m_bFinishedTurn = true;
        m_bUnableToDoAnything = false;

        if (!hasCombat()) return;
        if (!m_oCombat.isAlive()) return;

        // Remaining action points are consumed and their display hidden before the entity is
        // deselected.
        m_oCombat.consumeAllAPs();
        m_oCombat.showActionPoints(false);

        setSelected(false);
    }

    /// <summary>
    /// Selecting fires the GameEntitySelected event, marks the selectable (passing false when
    /// autonomous) and enters a planning state through toPlanning. Deselecting resets the on-act
    /// sound flags and returns to idle only if a planning state was active.
    /// </summary>
    public void setSelected(bool _bValue, bool _bAutonomous = false, bool _bControlled = false)
    {
        if (_bValue)
        {
            //Sounds for when the unit is selected
            EventManager.Instance.TriggerEvent("GameEntitySelected");

            m_oSelectable?.setSelected(!_bAutonomous);

            toPlanning(_bAutonomous, _bControlled);
        }
        else
        {
            m_aoOnActSoundsEvents.ForEach(t => t.m_bPlaySFX = true);
            m_oSelectable?.setSelected(false);

            if (m_oMachine.isActive("plan") || m_oMachine.isActive("plan ai"))
            {
                m_oMachine.toIdle();
            }
        }
    }

    public bool isSelectable(bool _bAutonomous, bool _bCheckSkillsAndMove = true, bool _bCheckMultiTurn = true)
    {
        if (isInHole())
        {
            return false;
        }

        // An entity with neither a plan nor a plan ai state can never be selected; a missing
        // machine also ends here, because both null-conditional lookups yield null.
        if (m_oMachine?.getState("plan") == null)
        {
            if (m_oMachine?.getState("plan ai") == null)
            {
                return false;
            }
        }

        // Autonomous selection requires autonomous attitude, while manual selection below rejects
        // commanded entities and anything with that attitude.
        if (_bAutonomous)
        {
            if (!hasAutonomousActitude())
            {
                return false;
            }
        }
        else
        {
            if (isCommanded() || hasAutonomousActitude())
            {
                return false;
            }
        }

        // After these gates, selectability depends on hasActionsAvailable.
        return hasActionsAvailable(_bCheckSkillsAndMove, _bCheckMultiTurn);
    }

    /// <summary>
    /// Returns the translated reason for the first matching condition, in a fixed priority order
    /// from NPC and zone down to no APs, and the generic text when none match. ret stays empty, so
    /// each branch returns only the translation.
    /// </summary>
    public string notSelectableText()
    {
        string ret = "";

        if (isNPC())
        {
            return ret + Utils.getTranslation("ui_name_npc");
        }

        if (isZone())
        {
            return ret + Utils.getTranslation("ui_unselectable_zone");
        }

        if (m_oCombat?.isNeutral() ?? false)
        {
            return ret + Utils.getTranslation("ui_unselectable_prop");
        }

        if (m_oCombat?.isEnemyTeam() ?? false)
        {
            return ret + Utils.getTranslation("ui_unselectable_enemy");
        }

        if (isInHole())
        {
            return ret + Utils.getTranslation("ui_unselectable_inhole");
        }

        if (m_oModifiers?.hasStatus(eStatus.Sinking) ?? false)
        {
            return ret + Utils.getTranslation("ui_unselectable_sinking");
        }

        if (m_oCombat?.isAlive() == false)
        {
            return ret + Utils.getTranslation("ui_unselectable_dead");
        }

        if (isObject())
        {
            return ret + Utils.getTranslation("ui_unselectable_object");
        }

        if (isCommanded())
        {
            return ret + Utils.getTranslation("ui_unselectable_commanded");
        }

        if (m_oModifiers?.hasCrystalFrenzy() ?? false)
        {
            return ret + Utils.getTranslation("ui_unselectable_crystalfrenzy");
        }

        if (m_oModifiers?.isTaunted() ?? false)
        {
            return ret + Utils.getTranslation("ui_unselectable_taunted");
        }

        if (m_oModifiers?.isConfused() ?? false)
        {
            return ret + Utils.getTranslation("ui_unselectable_confused");
        }

        if (isAutonomous())
        {
            return ret + Utils.getTranslation("ui_unselectable_autonomous");
        }

        if (m_oModifiers?.hasStatus(eStatus.Stunned) ?? false)
        //[NewStepStunnedStatus]
        {
            return ret + Utils.getTranslation("ui_unselectable_stunned");
        }

        if (m_oSkills?.inMultiturn() ?? false)
        {
            return ret + Utils.getTranslation("ui_unselectable_multiturn");
        }

        // The lifted comparisons are false when a component is missing: this fires only for an
        // existing skills component with zero skills, or an existing pathfinding component that
        // reports false.
        if (m_oSkills?.getSkills()?.Count <= 0 || m_oPathfinding?.canUsePathfinding() == false)
        {
            return ret + Utils.getTranslation("ui_unselectable_noactions");
        }

        // Also false when combat is missing, for the same lifted-comparison reason.
        if (m_oCombat?.getActionPointsLeft(true) <= 0)
        {
            return ret + Utils.getTranslation("ui_unselectable_noaps");
        }

        return ret + Utils.getTranslation("ui_unselectable_generic");
    }
    
    /// <summary>
    /// Manual and controlled entities use the plan state; only autonomous, uncontrolled ones use
    /// plan ai. Example: _bAutonomous true with _bControlled true still gives plan.
    /// </summary>
    public void toPlanning(bool _bAutonomous, bool _bControlled)
    {
        if (!_bAutonomous || _bControlled)
        {
            m_oMachine.setState("plan");
        }
        else
        {
            m_oMachine.setState("plan ai");
        }
    }

    #endregion

    #region state_variables

    /// <summary>
    /// Halts the entity's current activity. With _bWaitUntilMoveFinishes and an active move named
    /// mc1, it only flags that move and saves the active skills for stopSavedSkills. Otherwise it
    /// cancels pathfinding and propulsion, shakes and concealment, optionally stops skills,
    /// re-snaps the navmesh position, ends multiturn, unselects the actor and resets grabs.
    /// </summary>
    public void stopMoveAndSkills(bool _bWaitUntilMoveFinishes, bool _bStopSkills = true, bool _bResetPaths = true)
    {
        if (_bWaitUntilMoveFinishes)
        {
            Move oMove = m_oSkills?.m_oActiveSkill?.getMove("mc1");
            if (oMove != null)
            {
                //If he is performing a move, the ConsumeAPs(rest of skills) are done after he completes the movement
                oMove.m_bStopSkills = true;

                // The saved list replaces any earlier one rather than adding to it.
                m_aoToStopSkills = CombatManager.Instance.getActiveSkills(this);
                return;
            }
        }

        //We reset here the current action
        m_bPerformingAction = false;

        //If he has a path on his pathfinding, it cancels it
        m_oPathfinding?.cancel();

        //if has propellable, reset the movement to the closest legal tile.
        m_oPropellable?.setMovingLocationToNone();

        //Cancelling shakes
        ShakeManager.Instance.cancelShakes();

        //[NewStepConcealedStatus] removeStatus external request
        m_oModifiers?.deleteStatus(eStatus.Concealed, false, true);

        if (_bStopSkills && m_oMachine != null && m_oMachine.exists("hit") &&
            m_oMachine.getState("hit").GetComponent<EntityStateOnHit>().m_eOnOwnerHitAction !=
            eMultiturnAction.EXECUTE)
        //This way the other skill doesn't get cancelled if he is stopped when performing a multiturnSkill,
        //(he only stops moving if he is hit, else if he is performing a multiturn skill and then the other skill is stopped it wouldn't arrive to the multiturnSkill)!!
        {
            CombatManager.Instance.stopSkillsFromEntity(this);
        }

        m_oCombat?.setNavmeshPosition(Utils.posXZ(this.transform), false, _bResetPaths); //Reset the local position to the exactly position of the entity (they might offset il they enter a multiturn skill)

        if (m_oVisual != null)
        {
            // Clears the multiturn skill; this only runs when a visual component exists.
            m_oSkills?.setMultiturn(null, true); //This skill may has been not fully executed, so we stop it.
        }

        if (hasCombat() && !isControlled() && CombatManager.Instance.getCurrentTeam() != null &&
            CombatManager.Instance.getCurrentTeam().getSelectedActor() ==
            this) //Stop the unit from being the current selected actor for its team.
        {
            m_oCombat.m_oTeam.setCharacterUnselected();
        }

        // Interruption UI and grabs are reset last, after skills and selection have been handled.
        m_oCombat?.removeAttackInterruptionUI();
        m_oCombat?.resetAllGrabs(false);
    }

    /// <summary>
    /// Second half of a deferred stop: stops the skills saved by stopMoveAndSkills, then empties
    /// the list so they are not stopped twice.
    /// </summary>
    public void stopSavedSkills()
    {
        CombatManager.Instance.stopSkillsFromEntity(this, m_aoToStopSkills);
        m_aoToStopSkills.Clear();
    }

    /// <summary>
    /// Writes into the machine's hit state what happens to a multiturn skill when its performer is
    /// hit or dies; the machine must have a hit state carrying EntityStateOnHit.
    /// </summary>
    public void setActionsOnHitStateAsPerformer(eMultiturnAction _eOnPerformerHitAction,
        eMultiturnAction _eOnPerformerDieAction, GameEntity _oSkillPerfomer)
    {
        EntityStateOnHit oOnHit = m_oMachine.getState("hit").GetComponent<EntityStateOnHit>();
        oOnHit.m_eOnPerformerHitAction = _eOnPerformerHitAction;
        oOnHit.m_eOnPerformerDieAction = _eOnPerformerDieAction;
        oOnHit.m_oSkillPerformer = _oSkillPerfomer;
    }

    /// <summary>
    /// Owner-side counterpart; stopMoveAndSkills reads the owner hit action to decide whether to
    /// stop this entity's skills.
    /// </summary>
    public void setActionsOnHitStateAsOwner(eMultiturnAction _eOnOwnerHitAction, eMultiturnAction _eOnOwnerDieAction)
    {
        Component oOnHit = m_oMachine.getState("hit").GetComponent<EntityStateOnHit>();
        oOnHit.GetComponent<EntityStateOnHit>().m_eOnOwnerHitAction = _eOnOwnerHitAction;
        oOnHit.GetComponent<EntityStateOnHit>().m_eOnOwnerDieAction = _eOnOwnerDieAction;
    }

    /// <summary>
    /// Equal distances also return -1, so the result is never 0.
    /// </summary>
    public int sortEntitiesDistanceToPerformer(GameEntity _o1, GameEntity _o2) //Sorted by distance to a character => +near, -far
    {
        if (GameUtils.distance(this, _o1) > GameUtils.distance(this, _o2))
        {
            return 1;
        }

        return -1;
    }

    /// <summary>
    /// Dont set height into position, if you need to do that you have to recalculate the shapeC raise!!!
    /// </summary>
    public void setPosition(Vector2 _vPosition, bool _bEndPos = false, bool _bIsLocal = false)
    {
        // With _bIsLocal the point is written to the local position, otherwise to the world
        // position.
        if (_bIsLocal)
        {
            this.transform.localPosition = _vPosition.toVector3xz();
        }
        else
        {
            this.transform.position = _vPosition.toVector3xz();
        }

        // Only with _bEndPos does a zone entity move its zone along; intermediate positions leave
        // the zone where it is.
        if (_bEndPos)
        {
            if (m_oZone != null)
            {
                m_oZone.moveZone();
            }
        }
    }

    //Fixes the small float error when moving an entity by the transform
    public void truncateLocalPosition()
    {
        // Rounds each local coordinate to 6 decimal places; despite its name, truncateDecimals
        // rounds to the nearest value.
        transform.localPosition = new Vector3(truncateDecimals(transform.localPosition.x, 6),
            truncateDecimals(transform.localPosition.y, 6), truncateDecimals(transform.localPosition.z, 6));
    }

    float truncateDecimals(float value, int decimals)
    {
        float decimalMultiplier = Mathf.Pow(10, decimals);

        // Example: 1.23456789 times 10^6 is 1234567.89, which rounds to 1234568 and divides back
        // to 1.234568.
        return Mathf.Round(value * decimalMultiplier) / decimalMultiplier;
    }


    /// <summary>
    /// Runs combat death handling and then teardown with default arguments, so followers are kept
    /// and the object is deactivated rather than pooled.
    /// </summary>
    public void dieAndDestroy()
    {
        m_oCombat?.doDieStuff();
        destroyGameEntity();
    }

    /// <summary>
    /// Maps the first illness status found to a fraction, checked from mildest: Sick 0.25, Ill 0.5,
    /// Delirium 0.75, otherwise 0. When several are present, the milder one wins.
    /// </summary>
    public float CurrentIllness
    {
        get
        {
            if (m_oModifiers.hasStatus(eStatus.Sick)) return 0.25f;
            if (m_oModifiers.hasStatus(eStatus.Ill)) return 0.50f;
            if (m_oModifiers.hasStatus(eStatus.Delirium)) return 0.75f;
            return 0f;
        }
    }

    /// <summary>
    /// Hungry (0.5) is checked before Starving (0.75), so an entity with both gets 0.5.
    /// </summary>
    public float CurrentHungry
    {
        get
        {
            if (m_oModifiers.hasStatus(eStatus.Hungry)) return 0.5f;
            if (m_oModifiers.hasStatus(eStatus.Starving)) return 0.75f;
            return 0f;
        }
    }

    #endregion

    #region control

    /// <summary>
    /// Links this entity and its controller in both directions, stores the controlling step, and
    /// selects the entity with the controlled flag, so toPlanning picks the plan state.
    /// </summary>
    public void setControl(GameEntity _oEntity, StepControl _oControl)
    {
        m_oControlledBy = _oEntity;
        m_oControlledBy.m_oControlling = this;
        m_oStepControl = _oControl;
        setSelected(true, false, true);
    }

    /// <summary>
    /// With _bCancel, the default, only the step reference is dropped and the controller links
    /// stay; passing false also clears both links and deselects the entity.
    /// </summary>
    public void resetControl(bool _bCancel = true)
    {
        m_oStepControl = null;

        if (!_bCancel)
        {
            m_oControlledBy.m_oControlling = null;
            m_oControlledBy = null;
            setSelected(false);
        }
    }

    public void triggerConsumeAPIfAnyController(bool _bPreview = false)
    {
        if (m_oStepControl != null)
        {
            m_oStepControl.consumeAPsController(_bPreview);
        }
    }

    /// <summary>
    /// Without a controller step or without its LIMIT_APS flag, 9999 is returned as the cap.
    /// </summary>
    public int getLimitedAps()
    {
        if (m_oStepControl != null && m_oStepControl.m_eControlLimits.HasFlag(StepControl.eControlLimits.LIMIT_APS))
        {
            return m_oStepControl.m_iMaximumAPsUsed;
        }

        return 9999;
    }

    /// <summary>
    /// False whenever no controller step is attached.
    /// </summary>
    public bool hasLimit(StepControl.eControlLimits _eControlLimit)
    {
        return m_oStepControl != null && m_oStepControl.m_eControlLimits.HasFlag(_eControlLimit);
    }

    public bool isControlled()
    {
        return m_oControlledBy != null;
    }

    public bool isControlling()
    {
        return m_oControlling != null;
    }

    #endregion

    #region artistic

    public void showCharacter(bool _bShow)
    {
        m_oCharacterVisual.gameObject.setActiveDelayed(_bShow);
    }

    /// <summary>
    /// Shows or hides the visual, the life bar and the markers together.
    /// </summary>
    public void showCharacterAndLifeAndMarkers(bool _bShow)
    {
        if (m_bVisualHided) //If previewDead -> showIndicators is called after.
        {
            return;
        }

        showCharacter(_bShow);
        m_oCombat?.showLifeBar(_bShow);
        m_oSelectable?.showMarkers(_bShow);
    }

    /// <summary>
    /// Marks the entity as targeted and, unless told not to, shows its UI info with false as the
    /// argument.
    /// </summary>
    public void showUIAsTargeted(bool _bShowInfo = true)
    {
        m_oSelectable?.setTarget(true);

        if (_bShowInfo)
        {
            m_oElementUI.showInfo(false);
        }
    }

    public void showHideOnDeathObject(bool _bActive)
    {
        if (m_oElementUI.m_oHideOnDeath != null)
        {
            if (_bActive)
            {
                m_oElementUI.m_oHideOnDeath.gameObject.SetActive(true);
            }
            else
            {
                m_oElementUI.m_oHideOnDeath.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Total character height scaled by the common shooting-height factor.
    /// </summary>
    public float getShootingHeight()
    {
        return (m_fCharacterHeight + m_fCharacterHeightBase) *
               CommonStats.Instance.m_fShooting3RaysHeight; //3 rays heights for amnesic effect
    }

    /// <summary>
    /// Both accuracy getters return 0 when the entity has no modifiers component.
    /// </summary>
    public float getAccuracy(bool _bAffectOthers, bool _bPreview)
    {
        if (m_oModifiers == null)
        {
            return 0f;
        }

        return m_oModifiers.getEffectValue(eModifierStat.Accuracy100, _bAffectOthers, _bPreview);
    }

    public float getRangedAccuracy(bool _bAffectOthers, bool _bPreview)
    {
        if (m_oModifiers == null)
        {
            return 0f;
        }

        return m_oModifiers.getEffectValue(eModifierStat.AccuracyRanged100, _bAffectOthers, _bPreview);
    }

    public float getUIHeight()
    {
        // Example with the default heights 2.4 and 0.6 and a base of 0: 3.0.
        return m_fCharacterHeight + m_fCharacterHeightBase + m_fUIHeightOff;
    }

    /// <summary>
    /// With modifiers, the range and area getters return 1 plus the effect value, for example 0.2
    /// gives 1.2; without a modifiers component they return 0.
    /// </summary>
    public float getTargetRangeBonus()
    {
        if (m_oModifiers == null)
        {
            return 0f;
        }

        return 1f + m_oModifiers.getEffectValue(eModifierStat.Range100);
    }

    public float getAreaSizeBonus()
    {
        if (m_oModifiers == null)
        {
            return 0f;
        }

        return 1f + m_oModifiers.getEffectValue(eModifierStat.AreaSize100);
    }

    #endregion

    #region character

    [System.NonSerialized] public eSituations
        m_eSituations; //Both used for the preview of StepControl or StepBlink(Hole doesn't come here)
    /// <summary>
    /// Preview-only situation flags: isInHole reads them when asked for the preview, and
    /// resetBasicEntity clears them.
    /// </summary>
    [System.NonSerialized] public eSituations m_ePreviewSituations;
    private string m_sInstanceID;
    /// <summary>
    /// Uses the character's instance ID when a character is bound; otherwise a GUID is created on
    /// first read and cached, and the setter can overwrite it. While a character is bound, the
    /// setter does not change what the getter returns.
    /// </summary>
    public string InstanceID
    {
        get
        {
            if (m_oCharacter != null)
            {
                return m_oCharacter.InstanceID;
            }
            else
            {
                //Heroes instantiated by code have no associated instanceID, so a unique one is generated for them
                if (m_sInstanceID.isNullOrEmpty())
                {
                    m_sInstanceID = Guid.NewGuid().ToString();
                }

                return m_sInstanceID;
            }
        }

        set
        {
            m_sInstanceID = value;
        }
    }

    /// <summary>
    /// Toggles the navmesh obstacle through combat as well as both colliders.
    /// </summary>
    public void enableCollisions(bool _bValue) //This value is changed once when the aiAction starts and returns to normal when aiActions are finished. It's also true by default, and on deadStates
    {
        m_oCombat?.enableNavMeshObstacle(_bValue);
        enableColliders(_bValue);
    }

    /// <summary>
    /// Toggles the main collider and, when present, the collidable's ranged collider.
    /// </summary>
    public void enableColliders(bool _bValue)
    {
        if (m_oCollider != null)
        {
            m_oCollider.enabled = _bValue;
        }

        if (m_oCollidable != null && m_oCollidable.m_oColliderRanged != null)
        {
            m_oCollidable.m_oColliderRanged.enabled = _bValue;
        }
    }

    /// <summary>
    /// Writes life back to the character as a fraction (30 of 40 life gives 0.75) and copies blight
    /// for heroes; without a character it does nothing.
    /// </summary>
    public void saveCharacter()
    {
        if (m_oCharacter == null)
        {
            return;
        }

        m_oCharacter.m_fPercentageLife = m_oCombat.m_fCurrentLife / m_oCombat.m_fMaxLife;
        if (m_oHero != null)
        {
            m_oCharacter.m_fBlight = m_oHero.m_fBlight;
        }
    }

    /// <summary>
    /// Resets all preview state: combat preview, UI info, recorded zones and triggers, preview
    /// offset, traces, target marker, preview modifier components and the interruption preview.
    /// </summary>
    public void resetBasicEntity()
    {
        m_ePreviewSituations = eSituations.None; //As these variables are readonly, the only way to reset them is here

        m_oCombat?.resetCombatEntity(); // Reset basic combat stuff

        m_oElementUI.resetInfo(); //Reset element UI (back to character's name, or no IA effect and zero for enemies)

        m_aoEntityZoneOrTriggersCrossedInPreviews.Clear();

        resetPreviewPosition();
        resetTracesContainer();
        m_oVisual?.showTarget(false);

        m_oModifiers?.removeModifiersPreviewComponents();
        m_oModifiers?.enableModifiersOnEntity();

        m_oCombat?.resetAttackInterruptionUIPreview();
    }

    /// <summary>
    /// Runs the full preview reset, then optionally hides the active skill's UIs and hides the
    /// target order.
    /// </summary>
    public void resetPreviews(bool _bHideSkillUIs = true)
    {
        resetBasicEntity();

        if (m_oSkills?.m_oActiveSkill != null & _bHideSkillUIs) //Unselect bach the skill UIs
        {
            m_oSkills.m_oActiveSkill.deactivateUIs();
        }

        m_oCombat?.showTargetOrder(false);
    }

    public void usedInPreview()
    {
        m_bAffectedByPreview = true;
    }

    //Used by entity drag to set the preview position, and POSTDEAD to keep the dead spot, CALCULATEPOINTSONRADIUS to spot adjacent entities
    public void setPreviewPosition(Vector2 _vPosition)
    {
        // Stores the target as an offset from the real transform, so the real position never
        // moves. Example: with the transform at x 5, z 3, a preview at (7, 3) stores (2, 0), and
        // getPosition returns (7, 3).
        usedInPreview();

        m_vPreviewPosition = _vPosition - Utils.xz(transform.position);
    }

    /// <summary>
    /// Clearing both the offset and the flag makes getPosition return the real position again.
    /// </summary>
    public void resetPreviewPosition()
    {
        m_vPreviewPosition = Vector2.zero;
        m_bAffectedByPreview = false;
    }

    /// <summary>
    /// Only zone entities move their above-lifebar info, to the camera-space XY of the given point.
    /// </summary>
    public void setUISnapPosition(Vector2 _vPos)
    {
        if (isZone())
        {
            var infoAboveLifebar = m_oElementUI.m_oInfoAboveLifebar;
            var infoAboveLifebarTransform = infoAboveLifebar.transform;
            Utils.setPositionXY(infoAboveLifebarTransform, GameUtils.getPositionInCamera(_vPos).xy());
        }
    }

    /// <summary>
    /// A point one unit in front of the entity on the side it faces, measured from the
    /// preview-aware position.
    /// </summary>
    public Vector2 getDefaultAttackDirection()
    {
        if (!m_oVisual.isFacingRight())
        {
            return getPosition() + Vector2.left;
        }

        return getPosition() + Vector2.right;
    }

    /// <summary>
    /// The preview offset applies only while the entity is flagged as affected and the caller did
    /// not ask for the real position.
    /// </summary>
    public Vector2 getPosition(bool _bRealPos = false)
    {
        if (m_bAffectedByPreview && !_bRealPos)
        {
            return m_vPreviewPosition + Utils.xz(transform.position);
        }

        return Utils.xz(this.transform.position);
    }

    /// <summary>
    /// Unlike getPosition, this defaults to the real position; the preview offset is applied on XZ
    /// before converting to camera space.
    /// </summary>
    public Vector3 getUIPosition(bool _bRealPos = true)
    {
        Vector3 vResult = transform.position;
        if (m_bAffectedByPreview && !_bRealPos)
        {
            vResult += m_vPreviewPosition.toVector3xz();
        }

        return GameUtils.getPositionInCamera(vResult);
    }

    public Transform getHeadTransform()
    {
        // Returns the first active PortraitCameraTransform child, or null when there is none.
        return GetComponentInChildren<PortraitCameraTransform>(false)?.transform;
    }

    public Vector3 getHeadLocalPosition()
    {
        if (getHeadTransform() != null)
        {
            return getHeadTransform().localPosition;
        }

        // Zero vector when there is no head transform.
        return new Vector3();
    }

    public float getStrength()
    {
        return m_oModifiers.getEffectValue(eModifierStat.Strength);
    }

    public float getStrengthDamage()
    {
        return m_oModifiers.getEffectValue(eModifierStat.StrengthDamage);
    }

    public bool isUIFoggHidden()
    {
        // The UI is fog-hidden only for enemy-team entities while the weather is foggy; without a
        // combat component, never.
        return (m_oCombat?.isEnemyTeam() ?? false) && WeatherManager.Instance.isFoggy();
    }

    /// <summary>
    /// Unless m_bDontUnParent is set, detaches the navmesh collider object to the scene root. It
    /// then moves that object to the entity's position and appends the entity name to its name;
    /// teardown later destroys or deactivates it.
    /// </summary>
    public void initNavmesh()
    {
        if (m_oNavMeshColliderParent2 != null)
        {
            if (!m_bDontUnParent)
            {
                m_oNavMeshColliderParent2.transform.SetParent(null);
            }

            m_oNavMeshColliderParent2.transform.position = this.transform.position;
            m_oNavMeshColliderParent2.name += getName();
        }
    }

    //For runes and crystal bonuses
    public void initializeCrystalRunesAndBounds(GameEntity _oCharacterJustDied = null)
    {
        // Runs only for entities bound to character data.
        if (m_oCharacter == null)
        {
            return;
        }

        m_oSkills?.initializeCrystalRunes(_oCharacterJustDied); //Initalize the boundCrystals runes
        m_oModifiers
            ?.initializeCrystalBoundModifiers(); //Initalize bond crystal modifiers to the hero (some happen when ON, in which does not need to)
        m_oCombat?.reCalculateMaxLife(); //To make the "MaxPV" update when a crystal is added
        m_oModifiers?.updateModifiersUI(); // Update scarly and wiggly
    }

    public void addZoneCalculationOnContactOrEnter(Zone _oZ, bool _bContact)
    {
        m_aoEntityZoneOrTriggersCrossedInPreviews.Add(new EntityZoneOrTriggersCrossedInPreview(_oZ, _bContact));
    }

    /// <summary>
    /// Removes every matching entry, not just the first; i-- keeps the index on the element that
    /// shifted into the removed slot. Example: matches at 0 and 1 remove 0, i goes back to -1, the
    /// loop returns to 0 and removes the former element 1.
    /// </summary>
    public void removeZoneCalculationOnContactOrEnter(Zone _oZ, bool _bContact)
    {
        //Remove from preview zones
        for (int i = 0; i < m_aoEntityZoneOrTriggersCrossedInPreviews.Count; i++)
        {
            if (m_aoEntityZoneOrTriggersCrossedInPreviews[i].m_oZone == _oZ &&
                _bContact == m_aoEntityZoneOrTriggersCrossedInPreviews[i].m_bOnContact)
            {
                m_aoEntityZoneOrTriggersCrossedInPreviews.RemoveAt(i);
                i--;
            }
        }
    }

    public void addTriggerCalculation(StepTrigger _oT)
    {
        m_aoEntityZoneOrTriggersCrossedInPreviews.Add(new EntityZoneOrTriggersCrossedInPreview(_oT));
    }

    /// <summary>
    /// True when a recorded preview entry has the same zone and the same contact-or-enter mode.
    /// </summary>
    public bool previewIsInContactOrInsideZone(Zone _oZ, bool _bContactOrEnter)
    {
        for (int i = 0; i < m_aoEntityZoneOrTriggersCrossedInPreviews.Count; i++)
        {
            if (m_aoEntityZoneOrTriggersCrossedInPreviews[i].m_oZone == _oZ &&
                _bContactOrEnter == m_aoEntityZoneOrTriggersCrossedInPreviews[i].m_bOnContact)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Deletes this trigger's modifiers that have a zero team-turn duration, then removes only the
    /// first preview entry for the trigger.
    /// </summary>
    public void removeTriggerCalculation(StepTrigger _oT)
    {
        List<ImpassModifier> aoModifiers = m_oModifiers.getAllModifiers(false);
        for (int j = 0; j < aoModifiers.Count; j++)
        {
            if (aoModifiers[j].hasTheSameID(_oT.m_sTriggerID) &&
                aoModifiers[j].isTeamTurnDurationZero())
            {
                m_oModifiers.deleteModifier(aoModifiers[j]);
            }
        }

        //Remove from preview zones
        for (int i = 0; i < m_aoEntityZoneOrTriggersCrossedInPreviews.Count; i++)
        {
            if (m_aoEntityZoneOrTriggersCrossedInPreviews[i].m_oTrigger == _oT)
            {
                m_aoEntityZoneOrTriggersCrossedInPreviews.RemoveAt(i);
                return;
            }
        }
    }

    /// <summary>
    /// Replays each recorded entry in insertion order: zones by their contact or enter mode, and
    /// entries without a zone through their trigger, each called with false as the second argument.
    /// </summary>
    public void previewTriggersAndZonesSteps()
    {
        for (int i = 0; i < m_aoEntityZoneOrTriggersCrossedInPreviews.Count; i++)
        {
            if (m_aoEntityZoneOrTriggersCrossedInPreviews[i].m_oZone != null)
            {
                if (m_aoEntityZoneOrTriggersCrossedInPreviews[i].m_bOnContact)
                {
                    m_aoEntityZoneOrTriggersCrossedInPreviews[i].m_oZone.calculateOrPreviewZoneInteractionsOnContact(
                        this, false);
                }
                else
                {
                    m_aoEntityZoneOrTriggersCrossedInPreviews[i].m_oZone.calculateOrPreviewZoneInteractionsOnEnter(
                        this, false);
                }
            }
            else
            {
                m_aoEntityZoneOrTriggersCrossedInPreviews[i].m_oTrigger.calculateOrPreviewTriggerEffects(this,
                    false);
            }
        }
    }

    /// <summary>
    /// Moves every non-fixed trace by the difference between vPos and the real position. Example:
    /// stored (1, 0, 0), real x 4 and vPos x 6 give (3, 0, 0); passing the real position puts each
    /// trace back at its stored spot.
    /// </summary>
    public void moveTraces(Vector2 vPos)
    {
        for (int i = 0; i < m_oTracesRoot.childCount; i++)
        {
            // Every child of the traces root needs a TraceType component.
            TraceType t = m_oTracesRoot.GetChild(i).GetComponent<TraceType>();
            if (!t.m_bIsFixed)
            {
                t.transform.localPosition =
                    t.m_vTracePosition + (vPos - this.getPosition(true)).toVector3xz();
            }
        }
    }

    /// <summary>
    /// Puts the traces back at their stored positions and shows the root; skipped when there is no
    /// traces root.
    /// </summary>
    public void resetTracesContainer()
    {
        if (m_oTracesRoot != null)
        {
            this.moveTraces(this.getPosition(true));
            this.showTrace(true);
        }
    }

    public void showTrace(bool _bActive)
    {
        m_oTracesRoot.gameObject.setActiveDelayed(_bActive);
    }

    #endregion

    #region gameentity_life_cycle

    /// <summary>
    /// End-of-combat cleanup. Followers are handled first, recursively. Pooled entities go back to
    /// the pool and hide their navmesh object, while others destroy it and deactivate; trace
    /// children are destroyed in both cases.
    /// </summary>
    public void destroyOnEndCombat()
    {
        for (int i = 0; i < m_aoCurrentFollowersAdded.Count; i++)
        {
            m_aoCurrentFollowersAdded[i].destroyOnEndCombat();
        }

        if (GetComponent<PooledObject>() != null)
        {
            CommonStats.Instance.returnEntityToPool(this);

            if (m_oNavMeshColliderParent2)
            {
                m_oNavMeshColliderParent2.gameObject.SetActive(false);
            }
        }
        else
        {
            if (m_oNavMeshColliderParent2 != null)
            {
                Utils.destroy(m_oNavMeshColliderParent2.gameObject);
            }

            gameObject.SetActive(false);
        }

        if (m_oTracesRoot != null)
        {
            Utils.destroyChildren(m_oTracesRoot);
        }
    }

    /// <summary>
    /// Full teardown while combat goes on. For non-projectiles it releases grabs, optionally
    /// destroys followers, unregisters the zone, returns pooled skills and stops movement unless
    /// cancelled. It then removes the character from the party, clears combat-manager lists,
    /// disables raycast colliders, recalculates covers, and pools or deactivates the object.
    /// </summary>
    public void destroyGameEntity(bool _bIncludeFollower = false, bool _bReturnToPool = false, bool _bCancelled = false)
    {
        //Stop all coroutines
        m_oMachine?.toIdle();

        if (!isProjectile())
        {
            if (hasCombat())
            {
                m_oCombat.resetAllGrabs(false);
            }

            if (_bIncludeFollower)
            {
                for (int i = 0; i < m_aoCurrentFollowersAdded.Count; i++)
                {
                    // Followers are destroyed with false, so their own followers are kept.
                    m_aoCurrentFollowersAdded[i].destroyGameEntity(false);
                }

                // The list is emptied afterwards, so a later call does not destroy the same
                // followers again.
                m_aoCurrentFollowersAdded.Clear();
            }

            if (m_oZone != null)
            {
                ZoneManager.Instance.m_aoZones.Remove(m_oZone);
            }

            if (hasSkills())
            {
                for (int i = 0; i < m_oSkills.m_aoAllSkills.Count; i++)
                {
                    // Only skills that the combat manager reports as pooled are returned, with AI
                    // mode cleared first.
                    if (CombatManager.Instance.isSkillFromPool(m_oSkills.m_aoAllSkills[i]))
                    {
                        m_oSkills.m_aoAllSkills[i].setIsAI(false);
                        GameUtils.returnToPool(m_oSkills.m_aoAllSkills[i]);
                    }
                }
            }

            // When cancelled, both this stop step and the cover recalculation below are skipped.
            if (!_bCancelled)
            {
                stopMoveAndSkills(false, false, false);
            }
        }

        if (m_oCharacter != null)
        {
            GameCommon.CurrentRun.m_oParty.removeCharacter(m_oCharacter);
        }

        CombatManager.Instance.stopSkillsFromEntity(this);
        CombatManager.Instance.removeActorFromLists(this);
        CombatManager.Instance.removeEntityNumbers(this);

        m_oVisual?.enableRaycast(false); //Disable raycast: destroy raycast colliders

        if (!this.isProjectile() && !_bCancelled)
        {
            CombatManager.Instance.reCalculateCovers(false);
        }

        // Pooling needs both the flag and a PooledObject component; otherwise the object is
        // deactivated and its navmesh collider object destroyed.
        if (_bReturnToPool && GetComponent<PooledObject>() != null)
        {
            CommonStats.Instance.returnEntityToPool(this);

            if (m_oNavMeshColliderParent2 != null)
            {
                m_oNavMeshColliderParent2.gameObject.SetActive(false);
            }
        }
        else
        {
            gameObject.SetActive(false);

            if (m_oNavMeshColliderParent2 != null)
            {
                Utils.destroy(m_oNavMeshColliderParent2.gameObject);
            }
        }

        if (m_oTracesRoot != null)
        {
            Utils.destroyChildren(m_oTracesRoot);
        }
    }

    #endregion

    #region equipmentStuff

    public MeshFilter[] getBodyShadowMeshes() //for renderShadow RenderImage for overlay shaders
    {
        // Body meshes are preferred; robes are used only when the body root is missing or has no
        // MeshFilter, and an empty array is returned when neither applies or there is no avatar.
        if (m_oVisual.m_oAvatar != null)
        {
            if (m_oVisual.m_oAvatar.m_oBodyRoot && m_oVisual.m_oAvatar.m_oBodyRoot.GetComponentInChildren<MeshFilter>() != null)
            {
                return m_oVisual.m_oAvatar.m_oBodyRoot.GetComponentsInChildren<MeshFilter>();
            }
            else if (m_oVisual.m_oAvatar.m_oRobesRoot && m_oVisual.m_oAvatar.m_oRobesRoot.GetComponentInChildren<MeshFilter>() != null)
            {
                return m_oVisual.m_oAvatar.m_oRobesRoot.GetComponentsInChildren<MeshFilter>();
            }
        }

        return new MeshFilter[] { };
    }

    /// <summary>
    /// Head meshes, or an empty array when there is no avatar, no head root or no MeshFilter under
    /// it.
    /// </summary>
    public MeshFilter[] getHeadShadowMeshes() //for renderShadow RenderImage for overlay shaders
    {
        if (m_oVisual.m_oAvatar != null && m_oVisual.m_oAvatar.m_oHeadRoot && m_oVisual.m_oAvatar.m_oHeadRoot.GetComponentInChildren<MeshFilter>() != null)
        {
            return m_oVisual.m_oAvatar.m_oHeadRoot.GetComponentsInChildren<MeshFilter>();
        }

        return new MeshFilter[] { };
    }

    /// <summary>
    /// Removes only the first equipped item of the given type: its modifiers go through
    /// checkModifier with false, then its object is deactivated and destroyed. Deactivating first
    /// hides it at once, since Unity's Destroy takes effect at the end of the frame.
    /// </summary>
    public void removeEquippedItemEffects(emItem _iItemType)
    {
        Equipment[] aoEquipments = m_oItemsRoot.GetComponentsInChildren<Equipment>();
        for (var i = 0; i < aoEquipments.Length; i++)
        {
            if (aoEquipments[i].m_iType == _iItemType)
            {
                aoEquipments[i].m_aoModifiers.ForEach(t => m_oModifiers.checkModifier(t, false));

                aoEquipments[i].gameObject.SetActive(false);
                Destroy(aoEquipments[i].gameObject);

                return;
            }
        }
    }

    public void addItemEffectsAndVisual(emItem _iType, Item _oItem, string _sInstanceID, bool _bTryMergeSprites = true) //Called by PartyCharacterData.setEquippedItem in the moment of equipping
    {
        // The item is instantiated under the items root, while the avatar equip below is given the
        // prefab cast to Weapon or Robes, not this instance.
        Equipment oItem = Instantiate(_oItem, m_oItemsRoot) as Equipment;
        oItem.InstanceID = _sInstanceID;

        //[AFTER EQUIPPING]
        if (_iType == emItem.Weapon)
        {
            Weapon oWeapon = (Weapon)_oItem;
            m_oVisual.m_oAvatar.equipItem(eAvatarPart.WEAPON, oWeapon, m_oCharacter, _bTryMergeSprites);
        }
        else if (_iType == emItem.Robes)
        {
            Robes oRobes = (Robes)_oItem;
            m_oVisual.m_oAvatar.equipItem(eAvatarPart.ROBES, oRobes, m_oCharacter, _bTryMergeSprites);
        }

        // Avatar layers are refreshed after any weapon or robe change.
        m_oVisual.m_oAvatar.updateLayers();

        //Add effect to the entity
        oItem.m_aoModifiers.ForEach(t => t.initialize(oItem.gameObject));

        //After Duplicate, add to entity
        List<ImpassModifier> aoModifiers = new List<ImpassModifier>();
        // Upgrade perks are added once per recorded upgrade: an item upgraded twice gets the perk
        // list twice, each perk duplicated onto the item's object.
        int iUpgradesNum = GameCommon.CurrentRun.getTimesUpgraded(oItem);
        for (int i = 0; i < iUpgradesNum; i++)
        {
            aoModifiers.AddRange(CommonStats.Instance.getUpgradedEquipmentPerks(oItem));
        }

        for (int i = 0; i < aoModifiers.Count; i++)
        {
            oItem.m_aoModifiers.Add(aoModifiers[i].duplicate(oItem.gameObject));
        }

        // Base and upgrade modifiers are all applied through checkModifier; the base ones were
        // initialized on the instance just above.
        oItem.m_aoModifiers.ForEach(t => m_oModifiers.checkModifier(t, false, true));
    }

    #endregion

    #region death

    /// <summary>
    /// Spends a death ward only for an adventurer-team character that is not autonomous (or is
    /// commanded) and whose run still has ward uses. With _bExecuteSkill false the use is still
    /// consumed but the ward is not executed; the result is true whenever a use was consumed.
    /// </summary>
    public bool checkDeathWard(bool _bExecuteSkill = true)
    {
        if (m_oCombat.isAdventurerTeam())
        {
            if (!isAutonomous() || isCommanded())
            {
                if (isCharacter() && DataManager.SaveDataRun.hasDeathWardUsesLeft(m_oCharacter))
                {
                    DataManager.SaveDataRun.removeDeathWard(m_oCharacter);

                    if (_bExecuteSkill)
                    {
                        CombatManager.Instance.executeDeathWard(this, this);
                    }

                    return true;
                }
            }
        }

        return false;
    }
    #endregion

    #region entity_info

    public void setupEntityUI()
    {
        // Polygon points are recomputed from the shape transform first, because the selectable
        // radius, UI height and collision dimensions below are derived from the shape.
        ShapePolygon shapeP = m_oShapeC.m_oShape as ShapePolygon;
        if (shapeP != null)
        {
            shapeP.calculatePoints(m_oShapeC.transform);
        }

        m_oSelectable?.reCalculateRadiusAndShapes(m_oShapeC.m_oShape, m_oElementUI, isZone());
        m_oElementUI?.setHeight(m_oShapeC.m_oShape, getUIHeight());

        m_oCombat?.updateCollisions(this);
        m_oCollidable?.setCollisionsDimensions(this);

        // Collision points are created only when the rotator object is active in the hierarchy.
        if (m_oCollidable?.m_oCollisionPointsParentRotator.gameObject.activeInHierarchy ?? false)
        {
            m_oCollidable?.createCollisionPoints(this);
        }
    }

    /// <summary>
    /// Radius for ShapeRadius shapes only, plus 0.01 with _bSkinWith; any other shape, or none,
    /// gives 0.
    /// </summary>
    public float getRadius(bool _bSkinWith = false)
    {
        if (m_oShapeC.m_oShape != null)
        {
            ShapeRadius shapeR = m_oShapeC.m_oShape as ShapeRadius;
            if (shapeR != null)
            {
                return shapeR.getRadius() + (_bSkinWith ? 0.01f : 0f);
            }
        }

        return 0f;
    }

    #endregion

    public string ID //Unique ID of the enemy (in snake case with its prefab name: [god_fist])
    {
        get { return m_sID; }
        set { m_sID = value; }
    }

    /// <summary>
    /// Both checks look up the content entity by ID and test whether it is in the matching content
    /// list.
    /// </summary>
    public bool isEnemyFromContentManager()
    {
        return ContentManager.Instance.m_aoAllEnemies.Contains(ContentManager.Instance.getEntity(ID));
    }

    public bool isAdventurerFromContentManager()
    {
        return ContentManager.Instance.m_aoAllAdventurers.Contains(ContentManager.Instance.getEntity(ID));
    }

    /// <summary>
    /// The team comes from combat, otherwise recursively from the spawner that owns this entity,
    /// otherwise null.
    /// </summary>
    public Team getTeam()
    {
        if (m_oCombat != null)
        {
            return m_oCombat.m_oTeam;
        }
        else if (m_oOwnerSpawner != null)
        {
            return m_oOwnerSpawner.getTeam();
        }

        return null;
    }

    /// <summary>
    /// Name precedence: character name (unless the class name is requested), then the GameObject
    /// name when there is no class key, then the translated name_ key, then the raw class key when
    /// the translation is empty.
    /// </summary>
    public string getName(bool _bGetClassName = false)
    {
        if (m_oCharacter != null && !_bGetClassName)
        {
            return m_oCharacter.getName();
        }

        if (m_sClassKey.isNullOrEmpty())
        {
            return gameObject.name;
        }

        string sText = Utils.getTranslation("name_" + m_sClassKey);
        if (sText.isNullOrEmpty())
        {
            return m_sClassKey;
        }

        return sText;
    }

    /// <summary>
    /// Without a translation, returns the class key followed by " description.".
    /// </summary>
    public string getDescription()
    {
        string sText = Utils.getTranslation("description_" + m_sClassKey);
        if (sText.isNullOrEmpty())
        {
            return m_sClassKey + " description.";
        }

        return sText;
    }

    public bool hasPropellable()
    {
        return m_oPropellable != null;
    }

    public bool hasPathfinding()
    {
        return m_oPathfinding != null;
    }

    public bool hasSkills()
    {
        return m_oSkills != null;
    }

    public bool hasCombat()
    {
        return m_oCombat != null;
    }

    public bool hasModifiersComponent()
    {
        return m_oModifiers != null;
    }

    public bool hasEnemy()
    {
        return m_oEnemy != null;
    }

    public bool isCrystal()
    {
        return m_eEntityType.HasFlag(eEntityType.CRYSTAL);
    }

    public bool isProjectile()
    {
        return m_eEntityType.HasFlag(eEntityType.PROJECTILE);
    }

    public bool isSource()
    {
        return m_eEntityType.HasFlag(eEntityType.SOURCE);
    }

    public bool isPlaceHolder()
    {
        return m_eEntityType.HasFlag(eEntityType.PLACEHOLDER);
    }

    public bool isZone()
    {
        return m_eEntityType.HasFlag(eEntityType.ZONE);
    }

    public bool isNPC()
    {
        return m_eEntityType.HasFlag(eEntityType.NPC);
    }

    public bool isAutonomous()
    {
        return m_eEntityType.HasFlag(eEntityType.AUTONOMOUS);
    }

    /// <summary>
    /// Autonomous attitude is the AUTONOMOUS flag or any of confused, crystal frenzy or taunted;
    /// this requires a modifiers component.
    /// </summary>
    public bool hasAutonomousActitude()
    {
        return isAutonomous() || m_oModifiers.isConfused() || m_oModifiers.hasCrystalFrenzy() ||
               m_oModifiers.isTaunted();
    }

    public bool isCollider()
    {
        return m_eEntityType.HasFlag(eEntityType.COLLIDER);
    }

    public bool isCharacter()
    {
        return m_eEntityType.HasFlag(eEntityType.CHARACTER);
    }

    public bool isObject()
    {
        return m_eEntityType.HasFlag(eEntityType.OBJECT);
    }

    public bool isCommanded()
    {
        return m_eEntityType.HasFlag(eEntityType.COMMANDED);
    }

    /// <summary>
    /// A follower has either a runtime leader or character data that marks it as a follower;
    /// isLeader is the matching test on followers.
    /// </summary>
    public bool isFollower()
    {
        return m_oLeader != null || (m_oCharacter != null && m_oCharacter.isFollower());
    }

    public bool isLeader()
    {
        return !m_aoCurrentFollowersAdded.isNullOrEmpty() || (m_oCharacter != null && m_oCharacter.hasFollowers());
    }

    public bool isHumanoid()
    {
        return m_eEntityType.HasFlag(eEntityType.HUMANOID);
    }

    public bool isBeast()
    {
        return m_eEntityType.HasFlag(eEntityType.BEAST);
    }

    public bool isWolf()
    {
        return m_eEntityType.HasFlag(eEntityType.WOLF);
    }

    /// <summary>
    /// Tainted or TaintedVariant; false without a modifiers component.
    /// </summary>
    public bool isTainted()
    {
        return (m_oModifiers?.hasStatus(eStatus.Tainted) ?? false) || (m_oModifiers?.hasStatus(eStatus.TaintedVariant) ?? false);
    }

    /// <summary>
    /// Adventurers known to the content manager count as blighted when Tainted, Deranged or
    /// Fractured; any entity counts when Blighted or BlightedVariant.
    /// </summary>
    public bool isBlighted()
    {
        if (isAdventurerFromContentManager())
        {
            if (m_oModifiers.hasStatus(eStatus.Tainted) || m_oModifiers.hasStatus(eStatus.Deranged) || m_oModifiers.hasStatus(eStatus.Fractured))
            {
                return true;
            }
        }

        return (m_oModifiers?.hasStatus(eStatus.BlightedVariant) ?? false) || (m_oModifiers?.hasStatus(eStatus.Blighted) ?? false);
    }

    public bool isDemon()
    {
        return (m_oModifiers?.hasStatus(eStatus.DemonicVariant) ?? false) || (m_oModifiers?.hasStatus(eStatus.Demonic) ?? false);
    }

    public bool isBandit()
    {
        return m_eEntityType.HasFlag(eEntityType.BANDIT);
    }

    public bool isMachine()
    {
        return m_eEntityType.HasFlag(eEntityType.MACHINE);
    }

    public bool isBoss()
    {
        return m_bIsBoss;
    }

    public bool isMiniBoss()
    {
        return m_eEntityType.HasFlag(eEntityType.MINIBOSS);
    }

    public bool getIsPrimaryHero()
    {
        return m_bIsPrimaryHero;
    }

    /// <summary>
    /// Both setters store the flag; they differ only in the argument passed to changeVisualType.
    /// </summary>
    public void setIsPrimaryHero(bool _bIsPrimaryHero)
    {
        this.m_bIsPrimaryHero = _bIsPrimaryHero;

        m_oVisual?.changeVisualType(true);
    }

    public void setIsPrimaryHeroPreservingSavedData(bool _bIsPrimaryHero)
    {
        this.m_bIsPrimaryHero = _bIsPrimaryHero;

        m_oVisual?.changeVisualType(false);
    }

    public Sprite getIcon()
    {
        return m_oIcon;
    }

    /// <summary>
    /// Crystals use a fixed key, initial-party heroes a mainName_ key, and others a random pick
    /// among secondaryName_ keys numbered from 1 that have a translation. Example: with keys 1, 2
    /// and 4, scanning stops at 3, so only 1 and 2 are candidates; an empty string means there is
    /// none.
    /// </summary>
    public string getKeyName(bool _bIsFromInitialParty)
    {
        if (isCrystal())
        {
            return "name_crystal";
        }

        if (_bIsFromInitialParty)
        {
            return "mainName_" + m_sClassKey;
        }

        List<string> asKeys = new List<string>();
        // At most 99 numbered keys are tried.
        for (int i = 1; i < 100; i++)
        {
            string sKey = string.Format("secondaryName_{0}_{1}", m_sClassKey, i);
            if (Utils.getTranslation(sKey, "other").isNullOrEmpty())
            {
                break;
            }

            asKeys.Add(sKey);
        }

        if (!asKeys.isNullOrEmpty())
        {
            return asKeys.getRandomElement("RUN", "[PartyCharacterData] Select secondary name");
        }

        return "";
    }

    public bool isHealable()
    {
        return !m_eEntityAttributes.HasFlag(eEntityAttributes.UNHEALABLE);
    }

    public bool isTrappable()
    {
        return !m_eEntityAttributes.HasFlag(eEntityAttributes.UNTRAPPABLE);
    }

    public bool hasAttribute(eEntityAttributes e)
    {
        return m_eEntityAttributes.HasFlag(e);
    }

    public bool isConcealed()
    {
        return m_eSituations.HasFlag(eSituations.Concealed);
    }

    /// <summary>
    /// With _bPreview, an InHole flag in the preview situations also counts.
    /// </summary>
    public bool isInHole(bool _bPreview = false)
    {
        return m_eSituations.HasFlag(eSituations.InHole) ||
               (_bPreview && m_ePreviewSituations.HasFlag(eSituations.InHole));
    }
    /// <summary>
    /// True while either planning state is active.
    /// </summary>
    public bool isPlanning()
    {
        return m_oMachine.isActive("plan") || m_oMachine.isActive("plan ai");
    }
    public bool isThinkingSkill()
    {
        //If the active skill is not multiturn and is thinking, the entity is basically thinking
        if (m_oSkills?.m_oActiveSkill != null && !m_oSkills.m_oActiveSkill.isMultiturnSkill() &&
            m_oSkills.m_oActiveSkill.isThinking())
        {
            return true;
        }

        return false;
    }
    /// <summary>
    /// Either pathfinding movement or propulsion counts as moving.
    /// </summary>
    public bool isMoving()
    {
        return hasPathfinding() && m_oPathfinding.m_bMovingByPathfinding ||
               hasPropellable() && m_oPropellable.isMoving();
    }

    /// <summary>
    /// Acting means the skill state (optionally ignoring the thinking phase of non-multiturn
    /// skills) or the hit, pathfinding, dies or falling state. Otherwise a multiturn skill counts
    /// only with _bCheckMultiturn, and a dead entity counts during the first second of its dead
    /// state, except zones and the waittodie case. Entities in a hole never act.
    /// </summary>
    public bool isActing(bool _bCheckThinking = true, bool _bCheckMultiturn = false)
    {
        if (isInHole())
        {
            return false;
        }

        bool bToReturn = m_oMachine.isActive("skill");

        if (!_bCheckThinking && isThinkingSkill())
        {
            bToReturn = false;
        }

        if (bToReturn || m_oMachine.isActive("hit") || m_oMachine.isActive("pathfinding") ||
            m_oMachine.isActive("dies") || m_oMachine.isActive("falling"))
        {
            return true;
        }

        if (m_oSkills?.inMultiturn() ?? false)
        {
            return _bCheckMultiturn;
        }

        if (m_oCombat?.isAlive() == false)
        {
            if (m_oMachine.isActive("waittodie"))
            {
                return false; //ignore this because waittodie is for dummies that don't want to die
            }

            // Example: with a dead-state timer of 0.4 a non-zone entity still acts; at 1.0 it no
            // longer does.
            return m_oMachine.getState("dead").m_fTimer < 1f && !isZone();
        }

        return false;
    }

    public bool isOnGround()
    {
        return isMovingOn(eEntityLocation.Ground);
    }

    public bool isUnderground()
    {
        return isMovingOn(eEntityLocation.Underground);
    }

    public bool isInAir(bool _bDontCheckMove = false)
    {
        return isMovingOn(eEntityLocation.Air);
    }

    public bool isInGlider()
    {
        return isMovingOn(eEntityLocation.Glider);
    }

    /// <summary>
    /// While pathfinding or propulsion is moving with a location other than None, that movement's
    /// location wins over m_eEntityLocation; pathfinding is checked before propulsion.
    /// </summary>
    private bool isMovingOn(eEntityLocation _eEntityLocation)
    {
        if (hasPathfinding() && m_oPathfinding.isMoving() && !m_oPathfinding.isMovingOn(eEntityLocation.None))
        {
            return m_oPathfinding.isMovingOn(_eEntityLocation);
        }

        if (hasPropellable() && m_oPropellable.isMoving() && !m_oPropellable.isMovingOn(eEntityLocation.None))
        {
            return m_oPropellable.isMovingOn(_eEntityLocation);
        }

        return m_eEntityLocation == _eEntityLocation;
    }

    public bool isUndead()
    {
        return m_eEntityType.HasFlag(eEntityType.UNDEAD);
    }

    /// <summary>
    /// Unholy covers Blighted, Demonic and their variants, TaintedVariant and undead, but not plain
    /// Tainted. Without a modifiers component this returns false, even for undead entities.
    /// </summary>
    public bool isUnHoly()
    {
        if (m_oModifiers == null)
        {
            return false;
        }

        return m_oModifiers.hasStatus(eStatus.TaintedVariant) || m_oModifiers.hasStatus(eStatus.Blighted) ||
               m_oModifiers.hasStatus(eStatus.BlightedVariant) || m_oModifiers.hasStatus(eStatus.Demonic) ||
               m_oModifiers.hasStatus(eStatus.DemonicVariant) || isUndead();
    }

    /// <summary>
    /// Only hero entities without the UNBLIGHTABLE attribute can be blighted.
    /// </summary>
    public bool canBeBlighted()
    {
        return m_oHero != null && !m_eEntityAttributes.HasFlag(eEntityAttributes.UNBLIGHTABLE);
    }

    /// <summary>
    /// True when this entity has an active skill and its leader's active skill lists it as a
    /// commandee; both need a skills component.
    /// </summary>
    public bool isBeingCommanded()
    {
        return m_oSkills.m_oActiveSkill != null &&
               m_oLeader != null &&
               m_oLeader.m_oSkills.m_oActiveSkill != null &&
               m_oLeader.m_oSkills.m_oActiveSkill.isCommandee(this);
    }

    /// <summary>
    /// Returns false as soon as a non-collider entity in the target list has a path to this one;
    /// true means no such entity exists.
    /// </summary>
    public bool isEntityClosedByColliders(List<GameEntity> _aoTargetsAvailable)
    {
        // Candidates come from this entity's pathfinding list of entities with paths.
        foreach (GameEntity oGe in m_oPathfinding.getEntitiesWithPath())
        {
            if (oGe.m_oPathfinding.hasPathTo(this) && _aoTargetsAvailable.Contains(oGe) && !oGe.isCollider())
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Checks AddSource effects from modifiers first, then the innate element source, then, for
    /// FIRE, a burning zone or the Burning status. Example: asking for FIRE on a Burning entity
    /// without the innate flag returns true.
    /// </summary>
    public bool hasSource(eSource _eSource)
    {
        if (hasModifiersComponent())
        {
            List<ImpassEffect> effects = m_oModifiers.getEffectsOfType(eModifierStat.AddSource);
            for (int i = 0; i < effects.Count; i++)
            {
                if (effects[i].m_eSourceType.HasFlag(_eSource))
                {
                    return true;
                }
            }
        }

        return m_oElementSource.m_eSource.HasFlag(_eSource) ||
               (_eSource.HasFlag(eSource.FIRE) && ((m_oZone != null && m_oZone.isBurning()) || m_oModifiers.hasStatus(eStatus.Burning)));
    }

    /// <summary>
    /// A max-use value of -1 means unlimited and does nothing; exactly 0 spawns the source effect.
    /// </summary>
    public void reduceSource()
    {
        if (m_oElementSource.m_fMaxUses == -1) return;

        if (m_oElementSource.m_fMaxUses == 0)
        {
            CombatManager.Instance.spawnSourceFX(m_oElementSource.m_eSource, this);
        }
    }

    public bool canReceiveCritic()
    {
        return !isSource() && !isZone();
    }

    /// <summary>
    /// Pushing fails on an UNPUSHABLE target, on a target that cannot be moved, or when the
    /// strength difference maps to a push distance of 0 or less in the table.
    /// </summary>
    public bool canPush(GameEntity _oToPushEntity, float _fStrength)
    {
        //Notice that an external unpushable value provides immunity to modifiers that take away external unpushable value
        if (_oToPushEntity.m_eEntityAttributes.HasFlag(eEntityAttributes.UNPUSHABLE))
        {
            return false;
        }

        // Moving with grab checks: the target must not be grabbing anything, and if it is grabbed,
        // this entity must be one of its grabbers.
        if (!_oToPushEntity.canBeMoved(false, true, this, eStatus.Rooted))
        {
            //[NewStepRootedStatus]
            return false;
        }

        float fStrengthDifference =
            StepMove.getStrengthDifference(_fStrength, this,
                _oToPushEntity);

        if (CommonStats.Instance.m_oPushThrowTable.getPushDistance(fStrengthDifference) <=
            0) //Push forces is related to stats and crystals that the character uses
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Pick-up succeeds when the combined strength exceeds the target's size, with 1 taken off the
    /// size for targets in the air. Example: _fStrength 2 plus own strength 1 gives 3; a size-3
    /// target fails on the ground (3 &lt;= 3) and passes in the air (3 &gt; 2).
    /// </summary>
    public bool canPickUp(GameEntity _oToThrowEntity, float _fStrength)
    {
        //Notice that an external unthrowable value provides immunity to modifiers that take away external unpushable value
        if (_oToThrowEntity.m_eEntityAttributes.HasFlag(eEntityAttributes.UNTHROWABLE))
        {
            return false;
        }

        if (!_oToThrowEntity.canBeMoved(false, true, this, eStatus.Rooted))
        {
            //[NewStepRootedStatus]
            return false;
        }

        float fStrengthForce = _fStrength + getStrength(); //pickerStrength + pickUpStrength(itemStrength)
        float fAntiAirBonus =
            _oToThrowEntity.isInAir() ? 1 : 0; //-1 penalizer for things on the air + less than the width of the unit
        float fThrowingForce = _oToThrowEntity.m_oCollidable.getSize() - fAntiAirBonus;

        if (fStrengthForce <= fThrowingForce)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Needs the propellable to allow stumbling on death. Then a skills component not in multiturn
    /// gives true, a multiturn skill decides through its step's StumbleIfDies flag, and no skills
    /// component gives false.
    /// </summary>
    public bool canStumbleIfDead()
    {
        if (m_oPropellable.m_bStumbleIfDead)
        {
            return !(m_oSkills?.inMultiturn() != false) || (m_oSkills?.m_oMultiturnSkill.GetComponentInChildren<StepMultiturn>().m_bStumbleIfDies ?? false);
        }

        return false;
    }
    /// <summary>
    /// Same rule for hits, without the propellable check.
    /// </summary>
    public bool canStumbleIfHit()
    {
        return !(m_oSkills?.inMultiturn() != false) || (m_oSkills?.m_oMultiturnSkill.GetComponentInChildren<StepMultiturn>().m_bStumbleIfHit ?? false);
    }

    /// <summary>
    /// Reports immobilizing statuses first, then grab state, then missing APs or pathfinding; the
    /// final fallback reuses the immobilized text.
    /// </summary>
    public string getUnavailablePathfindingMoveReason()
    {
        //[NewStepRootedStatus]
        if (!canBeMoved(false, false, null, eStatus.Immobilized, eStatus.Rooted, eStatus.Stunned))
        {
            return Utils.getTranslation("target_immobilized", "combat");
        }

        if (m_oCombat.isGrabbed() || m_oCombat.isGrabbing())
        {
            return Utils.getTranslation("target_immobilized", "combat");
        }

        bool bHasAPs = m_oCombat.getActionPointsLeft(true) > 0;
        bool bCanUsePathfinding = m_oPathfinding?.canUsePathfinding() ?? false;
        if (!bHasAPs || !bCanUsePathfinding)
        {
            return Utils.getTranslation("skill_reason_APs", "combat");
        }

        return Utils.getTranslation("target_immobilized", "combat");
    }

    /// <summary>
    /// Planning movement needs canMove with AP and pathfinding checks and no EXCLUDE_PATHFINDING
    /// limit from a controller step.
    /// </summary>
    public bool canUsePlanPathfinding()
    {
        return canMove(true, false, true, false) &&
               !hasLimit(StepControl.eControlLimits.EXCLUDE_PATHFINDING);
    }

    /// <summary>
    /// Extra statuses are appended to Immobilized, Rooted and Stunned, which are always checked.
    /// Being grabbed always blocks, grabbing blocks unless _bDontCheckGrabbing, and with _bCheckAPs
    /// the entity needs APs left and usable pathfinding.
    /// </summary>
    public bool canMove(bool _bCheckAPs = false, bool _bDontCheckGrabbing = false, bool _bCheckPathfindingMove = false,
        bool _bForceUsingPathfinding = false, params eStatus[] _aeStatusToCheck)
    {
        //[NewStepRootedStatus]
        eStatus[] aeStatus = new eStatus[] { eStatus.Immobilized, eStatus.Rooted, eStatus.Stunned }
            .Concat(_aeStatusToCheck).ToArray();
        if (!canBeMoved(false, false, null, aeStatus))
        {
            return false;
        }

        if (m_oCombat.isGrabbed())
        {
            return false;
        }

        if (!_bDontCheckGrabbing && m_oCombat.isGrabbing())
        {
            return false;
        }

        if (_bCheckAPs)
        {
            bool bHasAPs = m_oCombat.getActionPointsLeft(true) > 0;
            bool bCanUsePathfinding = m_oPathfinding?.canUsePathfinding(_bForceUsingPathfinding) ?? false;
            if (!bHasAPs || !bCanUsePathfinding)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Fails without a modifiers component, with UNMOVABLE, with unusable pathfinding when asked,
    /// on grab conflicts when asked, or when any listed status is present; a null or empty status
    /// list skips the status check.
    /// </summary>
    public bool canBeMoved(bool _bCheckPathfindingMove, bool _bCheckGrab, GameEntity _oGrabber = null,
        params eStatus[] aeStatusToCheck)
    {
        if (m_oModifiers == null)
        {
            return false;
        }

        if (hasAttribute(eEntityAttributes.UNMOVABLE))
        {
            return false;
        }

        if (_bCheckPathfindingMove)
        {
            if (m_oPathfinding?.canUsePathfinding() == false)
            {
                return false;
            }
        }

        if (_bCheckGrab && m_oCombat != null)
        {
            if (m_oCombat.isGrabbing())
            {
                return false;
            }

            // A grabbed entity can still be moved by one of its own grabbers, found among the
            // values of the grab targets.
            if (m_oCombat.isGrabbed() && !m_oCombat.m_aoGrabActionTargets.Values.Contains(_oGrabber))
            {
                return false;
            }
        }

        if (!aeStatusToCheck.isNullOrEmpty())
        {
            for (int i = 0; i < aeStatusToCheck.Length; i++)
            {
                if (m_oModifiers.hasStatus(aeStatusToCheck[i]))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Plans a pathfinding move along the line from _vOrigin through the entity to _fDistance
    /// beyond it, then starts the pathfinding state; nothing happens when no path is found.
    /// Standing exactly on _vOrigin normalizes to a zero direction, so the target is the entity's
    /// own position.
    /// </summary>
    public void fleeFrom(Vector2 _vOrigin, float _fDistance)
    {
        Vector2 vDirection = (Utils.posXZ(transform) - _vOrigin).normalized;
        Vector2 vTargetPos = Utils.posXZ(transform) + vDirection * _fDistance;

        List<Vector2> aoPath = GameUtils.getPath(Utils.posXZ(transform), vTargetPos, this,
            m_oPathfinding.getDistancePerAP(), 1f, 0.0f, 0.3f);

        if (!aoPath.isNullOrEmpty())
        {
            // The path is handed to the pathfinding state before the machine switches to it.
            m_oMachine.getState("pathfinding").GetComponent<EntityStatePathfinding>().planMove(aoPath);
            m_oMachine.setState("pathfinding");
        }
    }

    /// <summary>
    /// Runs the boss and hero side effects and stops skills, then picks a state: waittodie when
    /// combat asks to wait, dies when forced or once the OnDie skill has run, otherwise it marks
    /// the OnDie skill as done and tries it, entering dies only if none ran. A second call after
    /// that skill goes straight to dies.
    /// </summary>
    public void die(bool _bForce = false)
    {
        if (isBoss())
        {
            HOCUtils.playHOCEvents(ManagementUI.Instance.m_onWinBossBattle);
        }

        if (m_oHero != null)
        {
            BarkManager.Instance.reassignDeadHeroesIndex();
        }

        CombatManager.Instance.stopSkillsFromEntity(this);

        if (m_oCombat?.needsToWaitDeath() ?? false)
        {
            m_oMachine.setState("waittodie");
        }
        else if (_bForce || m_bDeadSkillDone)
        {
            m_oMachine.setState("dies");
        }
        else
        {
            m_bDeadSkillDone = true;
            if (!(m_oSkills?.checkOnEventSkill(eOnEventSkillType.OnDie) ?? false))
            {
                m_oMachine.setState("dies");
            }
        }

        if (m_oCharacter != null)
        {
            // Bound crystal modifiers are recalculated after a character dies.
            GameCommon.Instance.recalculateCrystalBoundModifiers();
        }
    }

    #endregion
}
