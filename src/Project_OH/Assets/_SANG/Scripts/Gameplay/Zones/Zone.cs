/*
 * Tracks which shaped combat entities touch or stand inside a ground zone, and applies the zone's
 * modifiers and hazards to them, either for real or as a preview that marks entities through
 * usedInPreview. initialize binds the zone to its GameEntity's shape, builds the 2D collider,
 * particle settings and plant list through createZone, and tags every configured modifier with a
 * random zone ID so those modifiers can be found again later. checkEntities reclassifies
 * candidates into contact and inside lists on each call, refreshes the modifiers of entities
 * already present, removes entities that left, and applies on-contact and on-enter effects only to
 * newcomers. Fire, lightning and damage propagation drive a vegetation state sequence (default,
 * Ignited, Burning, Destroyed). Its visible spread over the plants is started by
 * startVisualPropagation and then advanced each frame by updateVisualPropagation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.VFX;
using UnityEngine.Serialization;
using Sirenix.OdinInspector;

/// <summary>
/// Lives on the same GameObject as the zone's GameEntity, because getName, destroyZone and other
/// methods fetch that component with GetComponent.
/// </summary>
public class Zone : MonoBehaviour, ITriggerOrZone
{
    public enum eRandomVisualGenerationType
	{
        Random,
        Homogeneous
	}

    /// <summary>
    /// Per-entry particle configuration that createZone sizes to the zone's area and fits to the
    /// zone's shape.
    /// </summary>
    [System.Serializable]
    public class ZoneParticles
    {
        /// <summary>
        /// True means m_oParticleSystemVFX is configured and m_oParticleSystem is ignored; false
        /// means the reverse.
        /// </summary>
        public bool m_bVFXorParticleSystem = false;
        public VisualEffect m_oParticleSystemVFX;
        public ParticleSystem m_oParticleSystem;

        public bool m_bSetShape = false;
        public bool m_bSetMaxParticles = false;
        /// <summary>
        /// Names of exposed properties on the VisualEffect graph. These are used only on the VFX
        /// path, and only when the matching m_bSet flag is on and the name is not empty.
        /// </summary>
        public string m_sShapeVariable;
        public string m_sMaxParticlesVariable;
    };

    [Header("Base")]
    public eZoneType m_eZoneType;
    public eZoneState m_eZoneState;
    public bool m_bDontShowUI;
    public Transform m_oVisualsContainer;
    public Transform m_oPerksTransform;

    [SerializeField] private RuntimeAnimatorController m_oAnimator;
    /// <summary>
    /// Applied once when an entity becomes inside the zone; each entry is tagged with the zone ID
    /// in initialize.
    /// </summary>
    [SerializeReference] public List<ImpassModifier> m_aoModifiersOnEnter = new List<ImpassModifier>();
    /// <summary>
    /// Applied when an entity starts touching the zone. Having any entry here changes how
    /// checkEntities moves entities between contact and inside.
    /// </summary>
    [SerializeReference] public List<ImpassModifier> m_aoModifiersOnContact = new List<ImpassModifier>();
    [Header("Rules")]
    public bool m_bDontTriggerContactAndEnter;
    [Tooltip("Check Prefab Overlaps")]
    public bool m_bCheckOverlaps;
    public GameObject m_oTallGrassCollider3Rays;
    public GameObject m_oFXsOn;
    public GameObject m_oFXsOff;

    [Header("Targets")]
    public List<SkillTargetFilterList> m_aoTargetFilters = new List<SkillTargetFilterList>();
    [SerializeField] public List<GameEntity> m_aoCurrentTargetsInContact = new List<GameEntity>();
    [SerializeField] public List<GameEntity> m_aoCurrentTargetsInside = new List<GameEntity>();
    /// <summary>
    /// Scratch lists that checkEntities clears and refills on every call.
    /// m_aoTempCurrentTargetsInside also keeps its last contents between calls.
    /// </summary>
    List<GameEntity> m_aoTempCurrentTargetsContact = new List<GameEntity>();
    List<GameEntity> m_aoTempCurrentTargetsInside = new List<GameEntity>();
    /// <summary>
    /// Entities found in the current contact or inside lists but not in this call's results;
    /// destroyZone reuses it as a snapshot of every tracked entity.
    /// </summary>
    List<GameEntity> m_aoMissing = new List<GameEntity>();
    /// <summary>
    /// Newcomers of the current call. Entities already present are pruned from these lists, so only
    /// new arrivals get effects applied.
    /// </summary>
    List<GameEntity> m_aoThisFrameTargetsInContact = new List<GameEntity>();
    List<GameEntity> m_aoThisFrameTargetsInside = new List<GameEntity>();
    /// <summary>
    /// Snapshot of affected entities, taken when visual propagation starts in the Ignited state.
    /// They receive the burn status when a propagation pass turns the zone to Burning.
    /// </summary>
    [NonSerialized] public List<GameEntity> m_aoEntitiesToPropagate = new List<GameEntity>();

    [Header("Visuals")]
    public eRandomVisualGenerationType m_eRandomType = eRandomVisualGenerationType.Homogeneous;
    [Tooltip("Min/Max general scale of the prefabs")]
    public Vector2 m_vXZScale = new Vector2(0.9f, 1.1f);
    [Tooltip("Min/Max Y scale of the prefabs")]
    public Vector2 m_vYScale = new Vector2(0.9f, 1.1f);
    [Tooltip("Separation distance between spawn points")]
    public float m_fSeparationDistance = 0.2f;
    [Tooltip("Min separation distance between prefabs")]
    public float m_fContactDistance = 0.5f;
    [Tooltip("Proportion of assets to spawn based on the zone's area.")]
    public float m_fProportionOfPrefabsFromArea = 1.5f;
    [Tooltip("List of prefabs to instantiate as visuals.")]
    public List<GameObject> m_aoPrefabs = new List<GameObject>();

    [Header("Vegetation")]
    public float m_fPlantsRadius = 0.4f;
    /// <summary>
    /// Ground positions (XZ) of every plant ignited directly. updateVisualPropagation spreads fire
    /// outward from these points.
    /// </summary>
    List<Vector2> m_avIgnitedPoints = new List<Vector2>();
    /// <summary>
    /// Behaviours created at ignition points. startVisualPropagation advances them to burning or
    /// burnt.
    /// </summary>
    List<ZoneVegetationBehaviour> m_aoIgnitedPointsBehaviours = new List<ZoneVegetationBehaviour>();
    /// <summary>
    /// Behaviours created for each propagation wave; when this list is empty,
    /// hasVegetationFinishedPropagating can report that propagation is done.
    /// </summary>
    [HideInInspector] public List<ZoneVegetationBehaviour> m_aoZoneVegetationBehaviours = new List<ZoneVegetationBehaviour>();
    /// <summary>
    /// Plants that have not been ignited directly yet; ignition removes plants from this list.
    /// </summary>
    List<ZoneVegetation> m_aoPlants = new List<ZoneVegetation>();
    /// <summary>
    /// Plants still waiting for the visual fire front to reach them in the current propagation.
    /// </summary>
    List<ZoneVegetation> m_aoPlantsToPropagate = new List<ZoneVegetation>();
    /// <summary>
    /// Number of Burning propagation passes left before the zone is destroyed: the first pass
    /// lowers it to 1, the second to 0, and at 0 the zone is destroyed.
    /// </summary>
    int m_iBurningTurnsLeft = 2;

    [Header("FXs")]
    public List<ZoneParticles> m_aoParticleSystems = new List<ZoneParticles>();

    /// <summary>
    /// Sampling step along a preview movement path; see isEntityInsideZone.
    /// </summary>
    const float STEP_SIZE = 0.02f;

    private Collider2D m_oCollider2D;
    /// <summary>
    /// Random integer stored as text; every modifier applied by this zone carries it, so
    /// hasTheSameID can find those modifiers on an entity later.
    /// </summary>
    private string m_iZoneID;
    /// <summary>
    /// True while waves of visual spread are still being scheduled; cleared when no plants are left
    /// to hand out.
    /// </summary>
    private bool m_bPropagatingFirePlants = false;
    /// <summary>
    /// Behaviour currently receiving plants. It is replaced on each ignition and on each new wave.
    /// </summary>
    private ZoneVegetationBehaviour m_oZoneVegetationBehaviour;
    private List<ImpassModifier> m_aoTempModifiers = new List<ImpassModifier>();

    /// <summary>
    /// Outer radius of the expanding fire front; each frame only plants within the newly covered
    /// band join the front.
    /// </summary>
    float m_fMaxDistanceToCheckPlants;
    Timer m_oZoneVisualBehaviourTimer;
    Timer m_oZoneFireFXTimer;
    /// <summary>
    /// Running count of plants handed to behaviours; divided by the remaining plant count to decide
    /// when the "on" FX fires.
    /// </summary>
    float m_fCurrentPlantsPropagated = 0;

    /// <summary>
    /// Preview-only classification filled by calculateZoneEntities, kept apart from the live lists.
    /// </summary>
    private List<GameEntity> m_aoPreviewedOnContactEntities = new List<GameEntity>();
    private List<GameEntity> m_aoPreviewedOnEnterEntities = new List<GameEntity>();

    AudioSource m_oFireAudioSourceLoopSmall;
    AudioSource m_oFireAudioSourceLoopExtend;
    AudioSource m_oFireAudioSourceLoopBig;

    /// <summary>
    /// Shared with the owning entity's shape component; it is assigned in both initialize and
    /// createZone.
    /// </summary>
    [NonSerialized] public Shape m_oShape;
    /// <summary>
    /// Once-per-cycle guards that make fire and lightning propagate only once until
    /// resetZonePreviews clears them.
    /// </summary>
    [NonSerialized] public bool m_bFirePropagated;
    [NonSerialized] public bool m_bLightningPropagated;

    /// <summary>
    /// Area in world units, computed in createZone; particle counts scale with it.
    /// </summary>
    float m_fArea;

    /// <summary>
    /// Set in initialize whenever at least one on-contact modifier exists.
    /// </summary>
    bool m_bOnContacthasPerks;

	/// <summary>
	/// Both timers stop while the game is paused, so fire visuals freeze together with gameplay.
	/// </summary>
	void Awake()
    {
        m_oZoneVisualBehaviourTimer = new Timer(eType.StopWhenPaused);
        m_oZoneFireFXTimer = new Timer(eType.StopWhenPaused);
    }

    /// <summary>
    /// Must run before any checks, because it sets the zone ID that tags modifiers and builds the
    /// colliders through createZone.
    /// </summary>
    public void initialize(GameEntity _oE)
    {
        //---- Set ID
        m_iZoneID = RandomUtils.getInt("Zone", "[Zone] ID").ToString();

        m_oShape = _oE.m_oShapeC.m_oShape;

        createZone(_oE);

        // Each on-contact modifier is bound to the entity's GameObject and tagged with the zone
        // ID. Statuses are also flagged as coming from a zone.
        for(int i = 0; i< m_aoModifiersOnContact.Count; i++)
        {
            m_aoModifiersOnContact[i].initialize(_oE.gameObject);
            m_aoModifiersOnContact[i].setID(m_iZoneID);

            var status = m_aoModifiersOnContact[i] as ImpassStatus;
            if (status != null)
            {
                status.m_bIsFromZone = true;
            }

            //PERKS
            m_bOnContacthasPerks = true;
        }

        for(int i = 0; i< m_aoModifiersOnEnter.Count; i++)
        {
            m_aoModifiersOnEnter[i].initialize(_oE.gameObject);
            m_aoModifiersOnEnter[i].setID(m_iZoneID);

            var status = m_aoModifiersOnEnter[i] as ImpassStatus;
            if (status != null)
            {
                status.m_bIsFromZone = true;
            }
        }
    
        // An Animator is added to the visuals container only when a controller is configured and
        // no Animator exists there yet.
        if (m_oAnimator != null)
        {
            var oAnimator = m_oVisualsContainer.gameObject.GetComponent<Animator>();
            if(oAnimator == null)
			{
				oAnimator = m_oVisualsContainer.gameObject.AddComponent<Animator>();
			}
			oAnimator.runtimeAnimatorController = m_oAnimator;

            // Only Vegetation, WaterPuddle and Pond zones wire their PlayAnimationState
            // components. Components that already reference an Animator keep it.
            if (showFXs())
            {
                if (m_oFXsOn != null)
                {
                    var aoPlayAnimationStates = m_oFXsOn.GetComponents<PlayAnimationState>();
                    for (int i = 0; i < aoPlayAnimationStates.Length; ++i)
					{
						if(aoPlayAnimationStates[i].m_oAnimator == null)
						{
							aoPlayAnimationStates[i].m_oAnimator = oAnimator;
						}
					}
                }

                if (m_oFXsOff != null)
                {
                    var aoPlayAnimationStates = m_oFXsOff.GetComponents<PlayAnimationState>();
                    for (int i = 0; i < aoPlayAnimationStates.Length; ++i)
					{
                        if(aoPlayAnimationStates[i].m_oAnimator == null)
						{
							aoPlayAnimationStates[i].m_oAnimator = oAnimator;
						}
					}
                }
            }
        }
    }

    /// <summary>
    /// Live per-call update. It classifies entities as inside or in contact, keeps the tracked
    /// lists in step with the geometry, and fires enter or contact effects only for new arrivals.
    /// </summary>
    public void checkEntities()
    {
        // A Destroyed zone does not refresh its candidates; the loop below reclassifies whatever
        // the previous call left in the list.
        if (m_eZoneState != eZoneState.Destroyed)
        {
            m_aoTempCurrentTargetsInside.Clear();
            m_aoTempCurrentTargetsInside.AddRange(GameUtils.filterTargets(StateMachineSingleton<CombatManager>.Instance.getAllShapedEntitiesExceptZones(), null, null, m_aoTargetFilters, null));
        }

        m_aoThisFrameTargetsInContact.Clear();
        m_aoThisFrameTargetsInside.Clear();

        // checkEntityInZone returns 1 for inside and 0 for contact; any other value means the
        // entity is in neither list this call.
        for (int i = 0; i < m_aoTempCurrentTargetsInside.Count; i++)
        {
            int iCheck = checkEntityInZone(m_aoTempCurrentTargetsInside[i]);
            if (iCheck == 1)
            {
                m_aoThisFrameTargetsInside.Add(m_aoTempCurrentTargetsInside[i]);
            }
            else if (iCheck == 0)
            {
                m_aoThisFrameTargetsInContact.Add(m_aoTempCurrentTargetsInside[i]);
            }
        }

        // The inside results are copied so the loop can remove items from
        // m_aoThisFrameTargetsInside while walking the copy.
        m_aoTempCurrentTargetsInside.Clear();
        m_aoTempCurrentTargetsInside.AddRange(m_aoThisFrameTargetsInside);

        for (int i = 0; i < m_aoTempCurrentTargetsInside.Count; i++)
        {
            // An entity already inside keeps its zone modifiers alive through a duration reset. It
            // is then dropped from the newcomer list, so on-enter effects are not stacked again.
            if (m_aoCurrentTargetsInside.Contains(m_aoTempCurrentTargetsInside[i]))
            {
                m_aoTempModifiers.Clear();
                m_aoTempModifiers.AddRange(m_aoTempCurrentTargetsInside[i].m_oModifiers.getAllModifiers(false));
                for (int j = 0; j < m_aoTempModifiers.Count; j++)
                {
                    if (canResetDuration(m_aoTempModifiers[j]))
                    {
                        m_aoTempModifiers[j].resetDuration();
                    }
                }

                m_aoThisFrameTargetsInside.Remove(m_aoTempCurrentTargetsInside[i]);
            }
            else
            {
                // A new inside entity moves out of the contact list. When on-contact modifiers
                // exist, on-enter effects are skipped for this transition.
                addOrRemoveFromInside(true, m_aoTempCurrentTargetsInside[i]);
                if (m_aoCurrentTargetsInContact.Contains(m_aoTempCurrentTargetsInside[i]))
                {
                    m_aoCurrentTargetsInContact.Remove(m_aoTempCurrentTargetsInside[i]);

                    if (m_bOnContacthasPerks == true)
                        m_aoThisFrameTargetsInside.Remove(m_aoTempCurrentTargetsInside[i]);
                }

            }
        }

        // The contact pass mirrors the inside pass, and the full contact result is kept for the
        // missing-element check below.
        m_aoTempCurrentTargetsContact.Clear();
        m_aoTempCurrentTargetsContact.AddRange(m_aoThisFrameTargetsInContact);

        for (int i = 0; i < m_aoTempCurrentTargetsContact.Count; i++)
        {
            if(m_aoCurrentTargetsInContact.Contains(m_aoTempCurrentTargetsContact[i]))
            {
                m_aoTempModifiers.Clear();
                m_aoTempModifiers.AddRange(m_aoTempCurrentTargetsContact[i].m_oModifiers.getAllModifiers(false));
                for (int j = 0; j < m_aoTempModifiers.Count; j++)
                {
                    if(canResetDuration(m_aoTempModifiers[j]))
                    {
                        m_aoTempModifiers[j].resetDuration();
                    }
                }

                m_aoThisFrameTargetsInContact.Remove(m_aoTempCurrentTargetsContact[i]);
            }
            else
            {
                m_aoCurrentTargetsInContact.Add(m_aoTempCurrentTargetsContact[i]);

                // When an inside entity is now only touching and the zone has on-contact
                // modifiers, it leaves the inside list. Contact effects are not reapplied to it.
                if (m_aoCurrentTargetsInside.Contains(m_aoTempCurrentTargetsContact[i]) && m_bOnContacthasPerks == true)
                {
                    addOrRemoveFromInside(false, m_aoTempCurrentTargetsContact[i]);
                    m_aoThisFrameTargetsInContact.Remove(m_aoTempCurrentTargetsContact[i]);
                }
            }
        }

        // Entities that getMissingElements reports from each tracked list against this call's
        // results are removed. removeEntityFromZone clears their short-lived zone modifiers and
        // drops them from both lists.
        m_aoMissing.Clear();

        Utils.getMissingElements(m_aoMissing, m_aoCurrentTargetsInContact, m_aoTempCurrentTargetsContact);
        Utils.getMissingElements(m_aoMissing, m_aoCurrentTargetsInside, m_aoTempCurrentTargetsInside);

        for (int i = 0; i < m_aoMissing.Count; i++)
        {
            removeEntityFromZone(m_aoMissing[i], false);
        }

        // Only newcomers remain in these lists at this point.
        applyZoneEffectsOnContact(m_aoThisFrameTargetsInContact);
        applyZoneEffectsOnEnter(m_aoThisFrameTargetsInside);
    }

    /// <summary>
    /// Returns the GameEntity's name; the zone type string is not part of the result.
    /// </summary>
    public string getName()
    {
        string sName = "";
        sName += m_eZoneType.ToString();
        return GetComponent<GameEntity>().getName();
    }

    /// <summary>
    /// Live entry point for contact effects; it also records the entities in the contact list.
    /// </summary>
    public void applyZoneEffectsOnContact(List<GameEntity> _aoEntities, bool _bCheckInteractions = true, bool _bFromOnEnter = false)
    {
        checkZoneEffectsOnContactPreviewOrLive(_aoEntities, true, _bCheckInteractions, _bFromOnEnter);
    }

    /// <summary>
    /// Immediate hazards on contact. Spikes deal a fixed OnMove hit with no attacker; Precipice,
    /// BlightedFlux and Hole switch the entity's state machine to "falling", set up with this
    /// zone's shape and type.
    /// </summary>
    public void checkZoneInteractionsOnContact(GameEntity _oE)
    {
        if(m_eZoneType == eZoneType.Spikes)
        {
            new Attack(null, _oE, new Damage(SceneSingleton<CommonStats>.Instance.m_fDamageSpikes, eDamageType.NORMAL))
            { m_eAttackType = Attack.eHitType.OnMove }.doAttack(_oE.getDefaultAttackDirection(), true, false, true);
        }

        if(m_eZoneType == eZoneType.Precipice || m_eZoneType == eZoneType.BlightedFlux || m_eZoneType == eZoneType.Hole)
        {
            _oE.m_oMachine.getState("falling").GetComponent<EntityStateFalling>().setupFallState(m_oShape, m_eZoneType);
            _oE.m_oMachine.setState("falling");
        }
    }

    /// <summary>
    /// Shared body for live and preview contact effects. The preview flag passed to the modifier
    /// calls is the inverse of _bLive.
    /// </summary>
    void checkZoneEffectsOnContactPreviewOrLive(List<GameEntity> _aoEntities, bool _bLive, bool _bCheckInteractions = true, bool _bFromOnEnter = false)
    {
        if (m_eZoneState == eZoneState.Destroyed)
            return;
            
        for (int i = 0; i < _aoEntities.Count; i++)
        {
            var oEntity = _aoEntities[i];

            // When called from the on-enter path, only on-contact modifiers with a positive
            // m_iDuration are applied.
            for (int j = 0; j < m_aoModifiersOnContact.Count; j++)
            {
                if (_bFromOnEnter == false || m_aoModifiersOnContact[j].m_iDuration > 0)
                {
                    // Each modifier is applied as either an effect or a status; entries of any
                    // other type are skipped here.
                    if (m_aoModifiersOnContact[j] as ImpassEffect != null)
                    {
                        oEntity.m_oModifiers.addEffect(m_aoModifiersOnContact[j] as ImpassEffect, !_bLive);
                    }
                    else if (m_aoModifiersOnContact[j] as ImpassStatus != null)
                    {
                        oEntity.m_oModifiers.addStatus(m_aoModifiersOnContact[j] as ImpassStatus, !_bLive);
                    }
                }
            }

            // A burning vegetation zone also applies the vegetation burn status to everything
            // touching it.
            if (isBurning())
            {
                oEntity.m_oModifiers.addStatus(SceneSingleton<CommonStats>.Instance.m_oStatusBurnFromZoneVegetation, !_bLive, true);
            }

            // Live calls resolve hazards immediately, while preview calls only calculate their
            // damage.
            if (_bCheckInteractions)
            {
                if (_bLive)
                    checkZoneInteractionsOnContact(oEntity);
                else
                    calculateOrPreviewZoneInteractionsOnContact(oEntity, true);
            }

            // A burning entity walking in can ignite the zone; see checkStatusPropagating.
            if (oEntity != null)
                checkZonePropagatingOnContact(oEntity, !_bLive);

            if (_bLive)
                Utils.addIfNotContains(m_aoCurrentTargetsInContact, oEntity);
        }        
    }

    /// <summary>
    /// Preview for one entity. It runs only if the entity has no contact or enter calculation
    /// recorded for this zone yet, and it records one afterwards, so repeated preview queries do
    /// not stack.
    /// </summary>
    public void calculateZoneEffectsOnContact(GameEntity _oEntity, bool _bCheckInteractions = true, bool _bFromOnEnter = false)
    {
        if (_oEntity.previewIsInContactOrInsideZone(this, false) == false && _oEntity.previewIsInContactOrInsideZone(this, true) == false)
        {
            checkZoneEffectsOnContactPreviewOrLive(new List<GameEntity>(1) { _oEntity }, false, _bCheckInteractions, _bFromOnEnter);
            _oEntity.addZoneCalculationOnContactOrEnter(this, true);
        }
    }

    /// <summary>
    /// Preview damage for contact hazards. Hole damage is a fixed value and marks the entity
    /// InHole; Precipice deals twice the current life and BlightedFlux deals exactly the current
    /// life. With 30 life that is 60 or 30.
    /// </summary>
    public void calculateOrPreviewZoneInteractionsOnContact(GameEntity _oE, bool _bCalculateOrPreview)
    {
        if (m_eZoneType == eZoneType.Hole)
        {
            if (_bCalculateOrPreview)
            {
                var oAttack = new Attack(null, _oE, new Damage(SceneSingleton<CommonStats>.Instance.m_fDamageFallingHole, eDamageType.NORMAL), false, true);
                _oE.m_ePreviewSituations |= eSituations.InHole;
                oAttack.calculate();

                // Linked entities are removed as part of the preview, because the entity is shown
                // falling into the hole.
                StateMachineSingleton<CombatManager>.Instance.removeEntitiesLinkedWith(_oE, true);

                // On the contact path the icon is shown through setActiveDelayed, while the enter
                // variant activates it immediately.
                if (_oE.m_oElementUI.m_oFallingHoleIcon != null)
                    StateChangeCollapse.GameObjectStateContextUtils.setActiveDelayed(_oE.m_oElementUI.m_oFallingHoleIcon.gameObject, true);

                _oE.usedInPreview();
            }
        }
        if(m_eZoneType == eZoneType.Spikes)
        {
            if (_bCalculateOrPreview)
            {
                new Attack(null, _oE, new Damage(SceneSingleton<CommonStats>.Instance.m_fDamageSpikes, eDamageType.NORMAL), false, true)
                { m_eAttackType = Attack.eHitType.OnMove }.calculate();
                _oE.usedInPreview();
            }
        }
        if(m_eZoneType == eZoneType.Precipice || m_eZoneType == eZoneType.BlightedFlux)
        {
            if (_bCalculateOrPreview)
            {
                float f = _oE.m_oCombat.m_fCurrentLife * (m_eZoneType == eZoneType.Precipice ? 2 : 1);
                new Attack(null, _oE, new Damage(f, eDamageType.NORMAL), false, 
                    true)
                { m_eAttackType = Attack.eHitType.OnMove }.calculate();

                if (_oE.m_oElementUI.m_oFallingPrecipiceIcon != null)
                    StateChangeCollapse.GameObjectStateContextUtils.setActiveDelayed(_oE.m_oElementUI.m_oFallingPrecipiceIcon.gameObject, true);

                _oE.usedInPreview();
            }
        }
    }

    /// <summary>
    /// Live entry point for enter effects; it also adds the entities to the inside list.
    /// </summary>
    public void applyZoneEffectsOnEnter(List<GameEntity> _aoEntities, bool _bCheckInteractions = true)
    {
        checkZoneEffectsOnEnterPreviewOrLive(_aoEntities, true, _bCheckInteractions);
    }

    /// <summary>
    /// Resolves the same hazards in the same way as checkZoneInteractionsOnContact.
    /// </summary>
    public void checkZoneInteractionsOnEnter(GameEntity _oE)
    {
        if (m_eZoneType == eZoneType.Spikes)
        {
            new Attack(null, _oE, new Damage(SceneSingleton<CommonStats>.Instance.m_fDamageSpikes, eDamageType.NORMAL))
            { m_eAttackType = Attack.eHitType.OnMove }.doAttack(_oE.getDefaultAttackDirection(), true, false, true);
        }

        if (m_eZoneType == eZoneType.Precipice || m_eZoneType == eZoneType.BlightedFlux || m_eZoneType == eZoneType.Hole)
        {
            _oE.m_oMachine.getState("falling").GetComponent<EntityStateFalling>().setupFallState(m_oShape, m_eZoneType);
            _oE.m_oMachine.setState("falling");
        }

    }

    /// <summary>
    /// Unlike the contact variant, this applies every on-enter modifier without a duration filter,
    /// adds statuses with eStatusAddingType.Add, and runs no fire propagation check.
    /// </summary>
    void checkZoneEffectsOnEnterPreviewOrLive(List<GameEntity> _aoEntities, bool _bLive, bool _bCheckInteractions)
    {
        if (m_eZoneState == eZoneState.Destroyed)
            return;
            
        for (int i = 0; i < _aoEntities.Count; i++)
        {
            var oEntity = _aoEntities[i];

            for (int j = 0; j < m_aoModifiersOnEnter.Count; j++)
            {
                if (m_aoModifiersOnEnter[j] as ImpassEffect != null)
                {
                    oEntity.m_oModifiers.addEffect(m_aoModifiersOnEnter[j] as ImpassEffect, !_bLive);
                }
                else if (m_aoModifiersOnEnter[j] as ImpassStatus != null)
                {
                    oEntity.m_oModifiers.addStatus(m_aoModifiersOnEnter[j] as ImpassStatus, !_bLive, false, eStatusAddingType.Add);
                }
            }

            if (isBurning())
            {
                oEntity.m_oModifiers.addStatus(SceneSingleton<CommonStats>.Instance.m_oStatusBurnFromZoneVegetation, !_bLive, true);
            }

            if (_bCheckInteractions)
            {
                if (_bLive)
                    checkZoneInteractionsOnEnter(oEntity);
                else
                    calculateOrPreviewZoneInteractionsOnEnter(oEntity, true);
            }

            if (_bLive)
                addOrRemoveFromInside(true, oEntity);
        }
    }

    /// <summary>
    /// Same once-per-zone guard as calculateZoneEffectsOnContact, recorded as an enter calculation.
    /// </summary>
    public void calculateZoneEffectsOnEnter(GameEntity _oEntity, bool _bCheckInteractions)
    {
        if (_oEntity.previewIsInContactOrInsideZone(this, false) == false && _oEntity.previewIsInContactOrInsideZone(this, true) == false)
        {
            checkZoneEffectsOnEnterPreviewOrLive(new List<GameEntity>(1) { _oEntity }, false, _bCheckInteractions);
            _oEntity.addZoneCalculationOnContactOrEnter(this, false);
        }
    }

    /// <summary>
    /// Preview counterpart for enter hazards, using the same damage rules as the contact preview: a
    /// fixed hole damage, twice the life for Precipice and the full life for BlightedFlux.
    /// </summary>
    public void calculateOrPreviewZoneInteractionsOnEnter(GameEntity _oE, bool _bCalculateOrPreview)
    {
        if (m_eZoneType == eZoneType.Hole)
        {
            if (_bCalculateOrPreview)
            {
                var oAttack = new Attack(null, _oE, new Damage(SceneSingleton<CommonStats>.Instance.m_fDamageFallingHole, eDamageType.NORMAL), false, true);
                _oE.m_ePreviewSituations |= eSituations.InHole;
                oAttack.calculate();
                _oE.usedInPreview();

                StateMachineSingleton<CombatManager>.Instance.removeEntitiesLinkedWith(_oE, true);

                if (_oE.m_oElementUI.m_oFallingHoleIcon != null)
                    _oE.m_oElementUI.m_oFallingHoleIcon.gameObject.SetActive(true);

                _oE.usedInPreview();
            }
        }
        if(m_eZoneType == eZoneType.Spikes)
        {
            if (_bCalculateOrPreview)
            {
                new Attack(null, _oE, new Damage(SceneSingleton<CommonStats>.Instance.m_fDamageSpikes, eDamageType.NORMAL), false, true)
                { m_eAttackType = Attack.eHitType.OnMove }.calculate();
                _oE.usedInPreview();
            }
        }
        if(m_eZoneType == eZoneType.Precipice || m_eZoneType == eZoneType.BlightedFlux)
        {
            if (_bCalculateOrPreview)
            {
                float f = _oE.m_oCombat.m_fCurrentLife * (m_eZoneType == eZoneType.Precipice ? 2 : 1);
                new Attack(null, _oE, new Damage(f, eDamageType.NORMAL), false, 
                    true)
                { m_eAttackType = Attack.eHitType.OnMove }.calculate();

                if (_oE.m_oElementUI.m_oFallingPrecipiceIcon != null)
                    _oE.m_oElementUI.m_oFallingPrecipiceIcon.gameObject.SetActive(true);

                _oE.usedInPreview();
            }
        }
    }

    /// <summary>
    /// The cheap bounding test rejects distant circles before the exact containment test runs.
    /// </summary>
    public bool checkCircleInZone(Vector2 _vPoint, float _fRadius)
    {
        if (!m_oShape.cheapCheckCircle(_vPoint, _fRadius))
            return false;

        return m_oShape.circleInsideShape(_vPoint, _fRadius, false);
    }

    /// <summary>
    /// Same early rejection, followed by an overlap test instead of a containment test.
    /// </summary>
    public bool checkCircleContactsZone(Vector2 _vPoint, float _fRadius)
    {
        if (!m_oShape.cheapCheckCircle(_vPoint, _fRadius))
            return false;
        return m_oShape.circleContactsShape(_vPoint, _fRadius);
    }

    /// <summary>
    /// Preview-only version of checkEntities: it classifies entities into separate preview lists
    /// and previews effects on all of them without touching the live tracking lists.
    /// </summary>
    public void calculateZoneEntities()
    {
        m_aoPreviewedOnContactEntities.Clear();
        m_aoPreviewedOnEnterEntities.Clear();

        if (m_eZoneState != eZoneState.Destroyed)
        {
            m_aoPreviewedOnContactEntities.AddRange(GameUtils.filterTargets(StateMachineSingleton<CombatManager>.Instance.getAllShapedEntitiesExceptZones(), null, null, m_aoTargetFilters, null));
        }

        // After this loop the contact list holds only entities with result 0, and the enter list
        // holds those with result 1. Index i is stepped back after each RemoveAt so no element is
        // skipped.
        for (int i = 0; i < m_aoPreviewedOnContactEntities.Count; i++)
        {
            int iCheck = checkEntityInZone(m_aoPreviewedOnContactEntities[i]);
            if (iCheck == 1 )
            {
                m_aoPreviewedOnEnterEntities.Add(m_aoPreviewedOnContactEntities[i]);
            }
            if(iCheck != 0)
            {
                m_aoPreviewedOnContactEntities.RemoveAt(i);
                i--;
            }
        }

        checkZoneEffectsOnContactPreviewOrLive(m_aoPreviewedOnContactEntities, false);
        checkZoneEffectsOnEnterPreviewOrLive(m_aoPreviewedOnEnterEntities, false, true);
    }

    /// <summary>
    /// Realigns the circle collider after the zone moves. Polygon zones have no CircleCollider2D,
    /// so for them nothing changes.
    /// </summary>
    public void moveZone()
    {
        var pCollider = m_oPerksTransform.gameObject.GetComponent<CircleCollider2D>();
        if (pCollider)
        {
            // The world Z of the zone becomes the 2D collider's Y, and Z is flattened to 0, so the
            // ground plane maps onto 2D physics.
            Utils.setPositionY(pCollider.transform, this.transform.position.z);
            Utils.setPositionZ(pCollider.transform, 0);
        }
    }

    /// <summary>
    /// Only modifiers applied by this zone are refreshed; a Sinking status is excluded, so its
    /// duration still runs out.
    /// </summary>
    private bool canResetDuration(ImpassModifier _o)
    {
        if (_o.hasTheSameID(m_iZoneID))
        {
            var s = _o as ImpassStatus;
            if(s != null && s.m_eStatus == eStatus.Sinking)
            {
                return false;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Builds everything derived from the shape: area, 2D collider, navigation and wall meshes, the
    /// plant list and particle sizing. Any existing 2D colliders on the perks object are destroyed
    /// first.
    /// </summary>
    public void createZone(GameEntity _oE)
    {
        m_oShape = _oE.m_oShapeC.m_oShape;

        // A ShapePolygon takes its area from its 2D mesh; a ShapeRadius uses πr². With r = 2 that
        // gives about 12.57.
        var shapeRad = m_oShape as ShapePolygon;
        var shapePoly = m_oShape as ShapeRadius;
        if(shapeRad != null)
        {
            m_fArea = Utils.calculateMeshArea(shapeRad.m_oMesh2D);
        }
        else if(shapePoly != null)
        {
            m_fArea = Mathf.PI * Mathf.Pow(shapePoly.getRadius(), 2);
        }
        // The shape is recalculated before its points and meshes are read below.
        m_oShape.calculateShape();

        //Clean
        foreach(var col in m_oPerksTransform.gameObject.GetComponents<Collider2D>())
        {
            // Unity's Destroy takes effect at the end of the frame, so old colliders still exist
            // briefly next to the new one.
            Destroy(col);
        }

        switch (m_oShape)
        {
            case ShapePolygon _oShapePolygon:

                GameUtils.destroyShapePolygonUnusedStuff(_oShapePolygon);

                // UploadMeshData(false) keeps the mesh readable on the CPU, which the collider and
                // particle assignments below still need.
                if (_oShapePolygon.m_oMesh2D != null)
                    _oShapePolygon.m_oMesh2D.sharedMesh.UploadMeshData(false);

                if(_oShapePolygon.m_oMesh3D != null)
                {
                    _oShapePolygon.m_oMesh3D.sharedMesh.UploadMeshData(false);

                    // The navigation collider takes the 3D mesh and is moved to the mesh's
                    // position, with its first child reset to the local origin.
                    if (_oE.m_oNavMeshColliderParent2 != null && _oE.m_oNavMeshColliderParent2.GetComponentInChildren<MeshCollider>() != null)
                    {
                        _oE.m_oNavMeshColliderParent2.GetComponentInChildren<MeshCollider>().sharedMesh = _oShapePolygon.m_oMesh3D.mesh;
                        _oE.m_oNavMeshColliderParent2.transform.position = _oShapePolygon.m_oMesh3D.transform.position;
                        _oE.m_oNavMeshColliderParent2.transform.GetChild(0).localPosition = Vector3.zero;
                    }

                    if(_oE.m_oCollider != null)
					{
                        var oWallMeshCollider = _oE.m_oCollider as MeshCollider;
                        if(oWallMeshCollider is not null && _oShapePolygon.m_oMesh3D != null)
						{
							oWallMeshCollider.sharedMesh = _oShapePolygon.m_oMesh3D.sharedMesh;
                            oWallMeshCollider.transform.position = _oShapePolygon.m_oMesh3D.transform.position;
						}
					}
                }

                // The polygon collider's transform is placed at the world origin, so the polygon
                // points are used as world coordinates.
                PolygonCollider2D oPolygon = m_oPerksTransform.gameObject.AddComponent<PolygonCollider2D>();
                oPolygon.transform.position = Vector3.zero;
                oPolygon.SetPath(0, _oShapePolygon.getPolygonPoints());
                m_oCollider2D = oPolygon;
                break;

            case ShapeRadius _oShapeRadius:
                CircleCollider2D oCircle = m_oPerksTransform.gameObject.AddComponent<CircleCollider2D>();
                // The same XZ-to-2D mapping as in moveZone.
                Utils.setPositionY(oCircle.transform, this.transform.position.z);
                Utils.setPositionZ(oCircle.transform, 0);
                oCircle.radius = _oShapeRadius.getRadius();
                m_oCollider2D = oCircle;

                // getRadius(true) sizes the NavMeshObstacle, while the 2D and sphere colliders use
                // getRadius().
                if (_oE.m_oNavMeshColliderParent2 != null && _oE.m_oNavMeshColliderParent2.GetComponentInChildren<NavMeshObstacle>() != null)
                {
                    _oE.m_oNavMeshColliderParent2.GetComponentInChildren<NavMeshObstacle>().radius = _oShapeRadius.getRadius(true);
                }

                if (_oE.m_oCollider != null)
                {
                    var oCircleCollider = _oE.m_oCollider as SphereCollider;
                    if (oCircleCollider is not null)
                    {
                        oCircleCollider.radius = _oShapeRadius.getRadius();
                    }
                }
                break;
        }

        // Rotation and global scale are reset so shape units map one-to-one onto the collider.
        m_oCollider2D.transform.rotation = Quaternion.identity;
        Utils.setGlobalScale(m_oCollider2D.transform, Vector3.one);

        m_oCollider2D.gameObject.layer = Layers.ms_iLayer2DColliders;

        // Only direct children of the visuals container that carry ZoneVegetation become plants.
        if (isVegetation())
        {
            m_aoPlants.Clear();
            for (int i = 0; i < m_oVisualsContainer.childCount; ++i)
            {
                var oZoneVegetation = m_oVisualsContainer.GetChild(i).gameObject.GetComponent<ZoneVegetation>();
                if (oZoneVegetation != null)
                {
                    m_aoPlants.Add(oZoneVegetation);
                }
            }
        }

        if(m_aoParticleSystems.Count > 0)
        {
            // The particle count scales with the area. For example, an area of 12.57 with a
            // proportion of 1.5 gives 18.85, which rounds to 19.
            var iCount = Mathf.RoundToInt(m_fArea * m_fProportionOfPrefabsFromArea);
            for (int j = 0; j < m_aoParticleSystems.Count; j++)
            {
                if (m_aoParticleSystems[j].m_bVFXorParticleSystem == true)
                {
                    if (m_aoParticleSystems[j].m_oParticleSystemVFX != null)
                    {
                        // VFX properties are set by name and only when the flag is on and a name
                        // is given.
                        if (m_aoParticleSystems[j].m_bSetMaxParticles == true
                            && Utils.isNullOrEmpty(m_aoParticleSystems[j].m_sMaxParticlesVariable) == false)
                        {
                            m_aoParticleSystems[j].m_oParticleSystemVFX.SetFloat(m_aoParticleSystems[j].m_sMaxParticlesVariable, Mathf.RoundToInt(iCount));
                        }

                        if (m_aoParticleSystems[j].m_bSetShape == true
                            && Utils.isNullOrEmpty(m_aoParticleSystems[j].m_sShapeVariable) == false)
                        {
                            switch (m_oShape)
                            {
                                case ShapePolygon _oShapePolygon:

                                    m_aoParticleSystems[j].m_oParticleSystemVFX.SetMesh(m_aoParticleSystems[j].m_sShapeVariable, _oShapePolygon.m_oMesh2D.GetComponent<MeshFilter>().sharedMesh);
                                    m_aoParticleSystems[j].m_oParticleSystemVFX.transform.position = _oShapePolygon.m_oMesh2D.transform.position;
                                    break;

                                case ShapeRadius _oShapeRadius:

                                    m_aoParticleSystems[j].m_oParticleSystemVFX.SetFloat(m_aoParticleSystems[j].m_sShapeVariable, _oShapeRadius.getRadius());
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    // The legacy particle system's GameObject is switched off here.
                    if (m_aoParticleSystems[j].m_oParticleSystem != null)
                    {
                        m_aoParticleSystems[j].m_oParticleSystem.gameObject.SetActive(false);
                        if (m_aoParticleSystems[j].m_bSetMaxParticles == true)
                        {
                            // Particle system modules such as main and shape forward their
                            // assignments to the system itself, so setting fields on these local
                            // copies takes effect.
                            var main = m_aoParticleSystems[j].m_oParticleSystem.main;
                            main.maxParticles = Mathf.RoundToInt(iCount);
                        }

                        if (m_aoParticleSystems[j].m_bSetShape == true)
                        {
                            var oShape = m_aoParticleSystems[j].m_oParticleSystem.shape;

                            switch (m_oShape)
                            {
                                case ShapePolygon _oShapePolygon:

                                    oShape.mesh = _oShapePolygon.m_oMesh2D.GetComponent<MeshFilter>().sharedMesh;
                                    m_aoParticleSystems[j].m_oParticleSystem.transform.position = _oShapePolygon.m_oMesh2D.transform.position;
                                    break;

                                case ShapeRadius _oShapeRadius:

                                    oShape.radius = _oShapeRadius.getRadius();
                                    break;
                            }
                        }
                    }
                }
            }
        }        
    }

    /// <summary>
    /// Strips this zone's modifiers from an entity. Short-lived modifiers (or all, with _bAll) are
    /// deleted, lasting on-event skills are deleted, and any other lasting modifier stays. The
    /// method returns true if at least one such modifier was left.
    /// </summary>
    public bool removeEntityFromZone(GameEntity _oEntity, bool _bPreview, bool _bAll = false)
    {
        bool bStatusAdded = false;
        m_aoTempModifiers.Clear();
        m_aoTempModifiers.AddRange(_oEntity.m_oModifiers.getAllModifiers(_bPreview));
        for(int i = 0; i < m_aoTempModifiers.Count; i++)
        {
            if(m_aoTempModifiers[i].hasTheSameID(m_iZoneID))
            {
                if(m_aoTempModifiers[i].isTeamTurnDurationZero() || _bAll == true)
                {
                    var oStatus = m_aoTempModifiers[i] as ImpassStatus;
                    if(oStatus != null)
                    {
                        _oEntity.m_oModifiers.deleteStatus(oStatus, _bPreview, true);
                    }
                    else
                    {
                        var oEffect = m_aoTempModifiers[i] as ImpassEffect;
                        if (oEffect != null)
                        {
                            // Live removal of an effect first updates the displayed modifier
                            // numbers through DamageManager.
                            if (!_bPreview)
                            {
                                SceneSingleton<DamageManager>.Instance.setModifiersNumbers(oEffect, _oEntity, false);
                            }
                            _oEntity.m_oModifiers.deleteEffect(oEffect, _bPreview, true);
                        }
                    }
                }
                else
                {
                    var oSkill = m_aoTempModifiers[i] as ImpassOnEventSkill;
                    if (oSkill != null)
                    {
                        _oEntity.m_oSkills.deleteOnEventSkill(oSkill, _bPreview, true);
                    }
                    else
                    {
                        bStatusAdded = true;
                    }
                }
            }
        }

        // A preview only clears the calculation markers, so the entity can be previewed again;
        // live removal takes it out of both tracked lists.
        if(_bPreview)
        {
            _oEntity.removeZoneCalculationOnContactOrEnter(this, true);
            _oEntity.removeZoneCalculationOnContactOrEnter(this, false);
        }
        else
        {
            m_aoCurrentTargetsInContact.remove(_oEntity);
            addOrRemoveFromInside(false, _oEntity);
        }
            
        return bStatusAdded;
    }

    /// <summary>
    /// Footsteps are re-triggered only when the add or remove call reports that membership changed.
    /// </summary>
    public void addOrRemoveFromInside(bool _bAddOrRemove, GameEntity _oEntity)
    {
        if(_bAddOrRemove)
        {
            if(m_aoCurrentTargetsInside.addIfNotContains(_oEntity))
            {
                _oEntity.m_oPathfinding?.triggerChangeFootstep();
            }
        }
        else
        {
            if(m_aoCurrentTargetsInside.remove(_oEntity))
            {
                _oEntity.m_oPathfinding?.triggerChangeFootstep();
            }
        }
    }

    /// <summary>
    /// True only if the entity is tracked in either list and the given ID matches this zone's ID.
    /// </summary>
    public bool isEntityAndIDInZone(string _iID, GameEntity _oEntity)
    {
        return (m_aoCurrentTargetsInContact.Contains(_oEntity) || m_aoCurrentTargetsInside.Contains(_oEntity)) && _iID == m_iZoneID;
    }

    public bool isEntityInsideZone(GameEntity _oEntity)
    {
        return m_aoCurrentTargetsInside.Contains(_oEntity);
    }

    public bool isEntityInContactWithZone(GameEntity _oEntity)
    {
        return m_aoCurrentTargetsInContact.Contains(_oEntity);
    }

    /// <summary>
    /// Combines contact and inside entities into a new list. Remove drops only the first occurrence
    /// of the excluded entity.
    /// </summary>
    List<GameEntity> getAffectedEntities(GameEntity _oEntityToRemove = null)
    {
        var aoResult = new List<GameEntity>();
        aoResult.AddRange(m_aoCurrentTargetsInContact);
        aoResult.AddRange(m_aoCurrentTargetsInside);


        if (_oEntityToRemove != null)
        {
            aoResult.Remove(_oEntityToRemove);
        }

        return aoResult;
    }

    /// <summary>
    /// The tracked list and the live geometry must agree. An entity listed as inside but now only
    /// touching returns false.
    /// </summary>
    public bool isAffectedByContactAndInside(GameEntity _oEntity)
    {
        var iCheck = checkEntityInZone(_oEntity);
        if (m_aoCurrentTargetsInside.Contains(_oEntity) && iCheck == 1)
            return true;

        if (m_aoCurrentTargetsInContact.Contains(_oEntity) && iCheck == 0)
            return true;

        return false;
    }

    /// <summary>
    /// _bContactOrInside true tests the contact list, and false tests the inside list.
    /// </summary>
    public bool isAffectedByContactOrInside(GameEntity _oEntity, bool _bContactOrInside)
    {
        var iCheck = checkEntityInZone(_oEntity);
        if (_bContactOrInside == false && m_aoCurrentTargetsInside.Contains(_oEntity) && iCheck == 1)
            return true;

        if (_bContactOrInside == true && m_aoCurrentTargetsInContact.Contains(_oEntity) && iCheck == 0)
            return true;

        return false;
    }

    /// <summary>
    /// Searches on-enter modifiers for inside entities and on-contact modifiers for touching ones,
    /// returning the first status with the given type, or null if none matches.
    /// </summary>
    public ImpassStatus getAffectedStatusIfAny(GameEntity _oEntity, eStatus _eStatus)
    {
        var iCheck = checkEntityInZone(_oEntity);
        if (m_aoCurrentTargetsInside.Contains(_oEntity) && iCheck == 1)
        {
            for (int i = 0; i < m_aoModifiersOnEnter.Count; i++)
            {
                var oImpassStatus = m_aoModifiersOnEnter[i] as ImpassStatus;
                if (oImpassStatus != null && oImpassStatus.m_eStatus == _eStatus)
                {
                    return oImpassStatus;
                }
            }
        }
        else if (m_aoCurrentTargetsInContact.Contains(_oEntity) && iCheck == 0)
        {
            for (int i = 0; i < m_aoModifiersOnContact.Count; i++)
            {
                var oImpassStatus = m_aoModifiersOnContact[i] as ImpassStatus;
                if (oImpassStatus != null && oImpassStatus.m_eStatus == _eStatus)
                {
                    return oImpassStatus;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Spreads one copy of the base damage to every tracked entity except the base attack's target.
    /// All spawned attacks share that copy.
    /// </summary>
    public void propagateDamage(Attack _oBaseAttack, bool _bCalculate)
    {
        var aoAffected = getAffectedEntities(_oBaseAttack.m_oTarget);

        GameEntity oEntity;

        Damage oDamage = new Damage(_oBaseAttack.m_oDamage);

        for (int i = 0; i < aoAffected.Count; i++)
        {
            oEntity = aoAffected[i];

            var oAttack = new Attack(null, oEntity, oDamage, true, _bCalculate);

            // Calculating only previews the hit and marks the entity used in the preview;
            // otherwise the attack is carried out.
            if (_bCalculate)
            {
                oAttack.calculate();
                oEntity.usedInPreview();
            }
            else
            {
                oAttack.doAttack(oEntity.getDefaultAttackDirection(), false, false, true);
            }
        }
    }

    /// <summary>
    /// A burning entity takes a fixed 2 points of normal damage and then receives the given status.
    /// </summary>
    public void propagateFireStatus(GameEntity _oAffectedEntity, ImpassStatus _oStatus, bool _bPreview)
    {
        var oAttack = new Attack(null, _oAffectedEntity, new Damage(2f, eDamageType.NORMAL));

        if (_bPreview)
        {
            oAttack.calculate();
        }
        else
        {
            oAttack.doAttack(_oAffectedEntity.getDefaultAttackDirection(), true, false, false);
        }

        _oAffectedEntity.m_oModifiers.addStatus(_oStatus, _bPreview, true);
    }

    /// <summary>
    /// Runs at most once until resetZonePreviews is called. Only WaterPuddle and Pond conduct,
    /// converting the damage to LIGHTNING; a puddle halves the multiplier, so 1.0 becomes 0.5.
    /// </summary>
    public void propagateLightning(Attack _oBaseAttack, bool _bCalculate)
    {
        if (m_bLightningPropagated == false)
        {
            m_bLightningPropagated = true;

            if (m_eZoneType == eZoneType.WaterPuddle || m_eZoneType == eZoneType.Pond)
            {
                Damage oDamage = new Damage(_oBaseAttack.m_oDamage);
                oDamage.m_eDamageType = eDamageType.LIGHTNING;

                if (m_eZoneType == eZoneType.WaterPuddle)
                {
                    oDamage.m_fValueMultiplier *= 0.5f;
                }

                // The struck target is both attacker and target, so propagateDamage skips it and
                // hits everyone else in the zone.
                var oAttack = new Attack(_oBaseAttack.m_oTarget, _oBaseAttack.m_oTarget, oDamage);
                propagateDamage(oAttack, _bCalculate);
                if (!_bCalculate)
                {
                    HOCUtils.playHOCEvents(m_oFXsOn, false);
                }
            }
        }
    }

    /// <summary>
    /// Drives the fire states. A hit (_bPropagate false) ignites a default-state vegetation zone
    /// and marks fire as propagated. A propagation pass (_bPropagate true) moves Ignited to
    /// Burning, then counts down the burning passes until the zone is destroyed. Nothing happens
    /// while it rains.
    /// </summary>
    public void propagateFire(GameEntity _oPropagator = null, bool _bPreview = false, bool _bPropagate = false)
    {
        if (m_bFirePropagated == false  && SceneSingleton<WeatherManager>.Instance.isRainy() == false)
        {        
            // Propagation passes do not set the flag, but they are still blocked by it, so they
            // run only after resetZonePreviews has cleared it.
            if(_bPropagate == false)
                m_bFirePropagated = true;

            if (m_eZoneType == eZoneType.Vegetation)
            {
                // Vegetation previews change no state.
                if(_bPreview == true)
                {
                }
                else if(_bPropagate == true)
                {
                    if (m_eZoneState == eZoneState.Ignited)
                    {
                        stopAudioLoops();
                        m_oFireAudioSourceLoopBig = SceneSingleton<SoundManager>.Instance.m_oZoneFireBigLoop.play(1, false, null, true);
                        m_eZoneState = eZoneState.Burning;

                        // Entities captured by startVisualPropagation catch fire as the zone
                        // becomes Burning.
                        m_aoEntitiesToPropagate.ForEach(t => propagateFireStatus(t, SceneSingleton<CommonStats>.Instance.m_oStatusBurnFromZoneVegetation, false));
                    }
                    else if (m_eZoneState == eZoneState.Burning)
                    {
                        // With the starting value of 2, the second Burning pass reaches 0 and
                        // destroys the zone.
                        m_iBurningTurnsLeft--;
                        if (m_iBurningTurnsLeft == 0)
                        {
                            stopAudioLoops();
                            SceneSingleton<SoundManager>.Instance.m_oZoneFireEnd.play(1, false, null, true);
                            m_eZoneState = eZoneState.Destroyed;
                            destroyZone();
                        }
                    }
                }
                else
                {
                    // Only an unlit zone (the enum's default value) can become Ignited, so later
                    // hits do not restart the sounds.
                    if (m_eZoneState == default(eZoneState))
                    {
                        m_eZoneState = eZoneState.Ignited;
                        SceneSingleton<SoundManager>.Instance.m_oZoneFireSmallStart.play(1, false, null, true);
                        m_oFireAudioSourceLoopSmall = SceneSingleton<SoundManager>.Instance.m_oZoneFireSmallLoop.play(1, false, null, true);
                    }
                }
            }

            // An oil puddle ignites every tracked entity, including during previews, but only a
            // live call marks it Burning.
            if (m_eZoneType == eZoneType.OilPuddle)
            {
                var aoTargets = getAffectedEntities();
                aoTargets.ForEach(t => propagateFireStatus(t, SceneSingleton<CommonStats>.Instance.m_oStatusBurnFromZoneOiled, _bPreview));
                if(!_bPreview)
                    m_eZoneState = eZoneState.Burning;
            }
        }
    }

    /// <summary>
    /// Each loop fades out over 1 and its reference is cleared, so repeated calls do nothing.
    /// </summary>
    public void stopAudioLoops()
    {
        if (m_oFireAudioSourceLoopSmall != null)
        {
            SceneSingleton<AudioManager>.Instance.fadeOutAndStop(m_oFireAudioSourceLoopSmall, 1);
            m_oFireAudioSourceLoopSmall = null;
        }

        if (m_oFireAudioSourceLoopExtend != null)
        {
            SceneSingleton<AudioManager>.Instance.fadeOutAndStop(m_oFireAudioSourceLoopExtend, 1);
            m_oFireAudioSourceLoopExtend = null;
        }

        if (m_oFireAudioSourceLoopBig != null)
        {
            SceneSingleton<AudioManager>.Instance.fadeOutAndStop(m_oFireAudioSourceLoopBig, 1);
            m_oFireAudioSourceLoopBig = null;
        }
    }

    public void checkZonePropagatingOnContact(GameEntity _oE, bool _bPreview)
    {
        // Works on a separate list of statuses, because propagation can add a burn status to this
        // same entity, for example from an oil puddle.
        var aoStatuses = new List<ImpassStatus>();
        aoStatuses.AddRange(_oE.m_oModifiers.getAllStatus(_bPreview));

        for (int i = 0; i < aoStatuses.Count; i++)
        {
            checkStatusPropagating(aoStatuses[i], _oE, _bPreview);
        }
    }

    /// <summary>
    /// FIRE and LIGHTNING flags are checked independently, so damage with both flags does both.
    /// </summary>
    public void checkZonePropagatingOnHit(Attack _oAttack, GameEntity _oEntity, bool _bCalculate)
    {
        if (_oAttack.m_oDamage.m_eDamageType.HasFlag(eDamageType.FIRE))
        {
            // With an entity, plants near its footprint ignite; without one, a random plant is
            // chosen. Ignition points are placed only on live calls.
            if (_oEntity)
            {
                propagateFire(_oEntity, _bCalculate, false);
                if (isVegetation() && !_bCalculate)
                    setIgnitedPointByArea(_oEntity.getPosition(), _oEntity.getRadius());
            }
            else
            {
                propagateFire(null, _bCalculate, false);
                if (isVegetation() && !_bCalculate)
                    setIgnitedPoint();
            }

        }

        if (_oAttack.m_oDamage.m_eDamageType.HasFlag(eDamageType.LIGHTNING))
        {
            propagateLightning(_oAttack, _bCalculate);
        }
    }

    /// <summary>
    /// A burning entity ignites the zone on contact, taking every plant under its footprint, or the
    /// nearest plant on screen if none is under it.
    /// </summary>
    public void checkStatusPropagating(ImpassStatus _oS, GameEntity _oE, bool _bCalculate)
    {
        if (_oS.m_eStatus == eStatus.Burning)
        {
            propagateFire(_oE, _bCalculate, false);
            if (isVegetation() && !_bCalculate)
                setIgnitedPointByArea(_oE.getPosition(), _oE.getRadius(), true, true);
        }
    }

    /// <summary>
    /// Per-frame visual update for vegetation. It handles the FX timers and advances the fire
    /// front, and every time the wave timer finishes it hands the gathered plants to the current
    /// behaviour.
    /// </summary>
    public void updateVisualPropagation()
    {
        if (isVegetation())
        {
            if (m_oZoneFireFXTimer.isActive() == true)
            {
                // Once the removal timer finishes, the "off" events play if the zone is Burning,
                // and the timer is deactivated either way.
                if (m_oZoneFireFXTimer.isFinished() == true)
                {
                    if (m_eZoneState != eZoneState.Ignited)
                    {
                        if (m_eZoneState == eZoneState.Burning)
                        {
                            HOCUtils.playHOCEvents(m_oFXsOff, false);
                        }
                    }
                    m_oZoneFireFXTimer.deactivate();
                }
            }

            if (m_oFXsOn.gameObject.activeSelf == true)
            {
                // The "on" FX plays once the propagated fraction reaches the manager's threshold.
                // For example, with 4 of 10 plants propagated and a threshold of 0.3, 0.4 ≥ 0.3,
                // so it fires.
                if (SceneSingleton<ZoneManager>.Instance.m_fPercentageIgnitedForShowingFireFX <= (m_fCurrentPlantsPropagated / m_aoPlants.Count)
                    && m_eZoneState == eZoneState.Ignited)
                {
                    HOCUtils.playHOCEvents(m_oFXsOn, false);
                    m_oFXsOn.gameObject.SetActive(false);
                }
            }

            if (hasVegetationFinishedPropagating() == false)
            {
                if (m_eZoneState == eZoneState.Ignited)
                {
                    // While Ignited the front grows by speed × deltaTime each frame. With speed 2
                    // and a frame of 0.05 s the band is 0.1 wide, and plants whose distance from
                    // any ignition point falls inside that band join the current behaviour.
                    var fPreviousDistanceChecked = m_fMaxDistanceToCheckPlants;
                    m_fMaxDistanceToCheckPlants += SceneSingleton<ZoneManager>.Instance.m_fMaxPropagationSpeed * Time.deltaTime;

                    for (int i = 0; i < m_avIgnitedPoints.Count; i++)
                    {
                        for (int j = 0; j < m_aoPlantsToPropagate.Count; j++)
                        {
                            var fDistanceBetweenPlantAndIgnitedPoint = Utils.distance(m_avIgnitedPoints[i], m_aoPlantsToPropagate[j].transform.posXZ());
                            if (Utils.isBetween(fDistanceBetweenPlantAndIgnitedPoint, fPreviousDistanceChecked, m_fMaxDistanceToCheckPlants))
                            {
                                m_oZoneVegetationBehaviour.m_aoPlants.Add(m_aoPlantsToPropagate[j]);

                                // Index j is stepped back after RemoveAt so the next plant is not
                                // skipped.
                                m_aoPlantsToPropagate.RemoveAt(j);
                                j--;
                            }
                        }
                    }
                }
                else if (m_eZoneState == eZoneState.Burning)
                {
                    // Once Burning, every remaining plant joins the current behaviour at once.
                    m_oZoneVegetationBehaviour.m_aoPlants.AddRange(m_aoPlantsToPropagate);
                    m_aoPlantsToPropagate.Clear();
                }

                if (m_oZoneVisualBehaviourTimer.isFinished() && m_bPropagatingFirePlants)
                {
                    // Behaviours move to burning while the zone is Ignited, and to burnt only on
                    // the last Burning pass.
                    m_fCurrentPlantsPropagated += m_oZoneVegetationBehaviour.m_aoPlants.Count;

                    if (m_eZoneState == eZoneState.Ignited)
                    {
                        m_oZoneVegetationBehaviour.toBurning(true);
                    }
                    else if (m_eZoneState == eZoneState.Burning)
                    {
                        if (m_iBurningTurnsLeft == 1)
                            m_oZoneVegetationBehaviour.toBurnt();
                    }

                    // If plants are still waiting, a new behaviour is created and the timer is
                    // restarted for the next wave; otherwise scheduling stops.
                    if (m_aoPlantsToPropagate.Count > 0)
                    {
                        createNewVegetationBehaviour();
                        m_oZoneVisualBehaviourTimer.start(SceneSingleton<ZoneManager>.Instance.m_fSecondsOfCreatingBehaviour);
                    }
                    else
                    {
                        m_bPropagatingFirePlants = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts a fresh visual spread over all plants not yet ignited directly, beginning at the
    /// manager's maximum propagation distance. It also advances the ignition-point behaviours to
    /// match the current state.
    /// </summary>
    public void startVisualPropagation()
    {
        if (isVegetation())
        {
            if (m_eZoneState == eZoneState.Destroyed)
            {
                return;
            }

            m_bPropagatingFirePlants = true;
            m_aoZoneVegetationBehaviours.Clear();
            m_aoPlantsToPropagate.Clear();
            m_aoPlantsToPropagate.AddRange(m_aoPlants);
            m_fCurrentPlantsPropagated = 0;

            m_fMaxDistanceToCheckPlants = SceneSingleton<ZoneManager>.Instance.m_fMaxPropagationDistance;
            createNewVegetationBehaviour();
            m_oZoneVisualBehaviourTimer.start(SceneSingleton<ZoneManager>.Instance.m_fSecondsOfCreatingBehaviour);

            // While Ignited, the current occupants are captured for the burn status that
            // propagateFire applies later, and the extend loop sound starts.
            if (m_eZoneState == eZoneState.Ignited)
            {
                m_aoEntitiesToPropagate.Clear();
                m_aoEntitiesToPropagate.AddRange(getAffectedEntities());
                m_oFireAudioSourceLoopExtend = SceneSingleton<SoundManager>.Instance.m_oZoneFireExtend.play(1, false, null, true);
            }
            else if (m_eZoneState == eZoneState.Burning)
            {
                // On the last Burning pass the fire FX removal timer starts.
                if (m_iBurningTurnsLeft == 1)
                    m_oZoneFireFXTimer.start(SceneSingleton<ZoneManager>.Instance.m_fSecondsForRemovingFireFX);
            }


            for (int i = 0; i < m_aoIgnitedPointsBehaviours.Count; i++)
            {
                if (m_eZoneState == eZoneState.Ignited)
                {
                    m_aoIgnitedPointsBehaviours[i].toBurning(false);
                }
                else if (m_eZoneState == eZoneState.Burning)
                {
                    if (m_iBurningTurnsLeft == 1)
                    {
                        m_aoIgnitedPointsBehaviours[i].toBurnt();
                        m_aoIgnitedPointsBehaviours[i].setDestroy(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Ignites a random plant; with a radius of 0, only plants within m_fPlantsRadius of its
    /// position can qualify, so the nearest one is chosen.
    /// </summary>
    public void setIgnitedPoint()
    {
        var vIgnitedPoint = RandomUtils.getRandomElement(m_aoPlants, "NODE", "[Zone] Get ignited point").posXZ();

        setIgnitedPointByArea(vIgnitedPoint, 0);
    }

    /// <summary>
    /// Creates an ignition behaviour at a point. In all-plants mode every plant within _fRadius +
    /// m_fPlantsRadius is taken (radius 1 with 0.4 reaches 1.4); otherwise only the nearest plant
    /// in reach. _bIgniteNearest falls back to the closest plant inside the camera's safe zone.
    /// </summary>
    public void setIgnitedPointByArea(Vector2 _vPos, float _fRadius, bool _bAllPlantsInRadius = false, bool _bIgniteNearest = false)
    {
        // Nothing is ignited when there are no plants left, when the zone is already burning or
        // destroyed, or when it rains.
        if (m_aoPlants.Count == 0
            || isBurning()
            || m_eZoneState == eZoneState.Destroyed
            || SceneSingleton<WeatherManager>.Instance.isRainy() == true)
        {
            return;
        }

        m_oZoneVegetationBehaviour = SceneSingleton<ZoneManager>.Instance.m_oZoneVegetationBehaviourPrefab.clone();
        m_oZoneVegetationBehaviour.m_oReferencedZone = this;
        m_oZoneVegetationBehaviour.name = "ignitedBehaviourAtPos_" + _vPos;

        ZoneVegetation oClosestPlant = null;
        float fClosestPlantDistance = float.PositiveInfinity;

        if (_bAllPlantsInRadius == true)
        {
            for (int i = 0; i < m_aoPlants.Count; i++)
            {
                float fPlantDistToPos = Utils.distance(_vPos, m_aoPlants[i].transform.posXZ());
                if (fPlantDistToPos <= _fRadius + m_fPlantsRadius)
                {
                    m_oZoneVegetationBehaviour.m_aoPlants.Add(m_aoPlants[i]);
                    m_avIgnitedPoints.Add(m_aoPlants[i].transform.posXZ());

                    // Taken plants leave m_aoPlants, so later ignitions and visual spreads skip
                    // them; i is stepped back so the next plant is not skipped.
                    m_aoPlants.Remove(m_aoPlants[i]);
                    i--;
                }
                else if (fPlantDistToPos < fClosestPlantDistance && GameUtils.isPositionV2InCameraSafeZone(m_aoPlants[i].transform.posXZ()))
                {
                    fClosestPlantDistance = fPlantDistToPos;
                    oClosestPlant = m_aoPlants[i];
                }
            }

            // The fallback is used only if nothing was in reach.
            if(_bIgniteNearest == true)
            {
                if (m_oZoneVegetationBehaviour.m_aoPlants.Count == 0 && oClosestPlant != null)
                {
                    m_oZoneVegetationBehaviour.m_aoPlants.Add(oClosestPlant);
                    m_avIgnitedPoints.Add(oClosestPlant.transform.posXZ());
                    m_aoPlants.Remove(oClosestPlant);
                }
            }
        }
        else
        {
            ZoneVegetation oClosestPlantInRadius = null;
            float fClosestPlantInRadiusDistance = float.PositiveInfinity;
            for (int i = 0; i < m_aoPlants.Count; i++)
            {
                float fPlantDistToPos = Utils.distance(_vPos, m_aoPlants[i].transform.posXZ());
                // Within reach, the closest plant wins; plants out of reach and on screen feed the
                // fallback candidate.
                if (fPlantDistToPos < fClosestPlantInRadiusDistance && fPlantDistToPos <= _fRadius + m_fPlantsRadius)
                {
                    fClosestPlantInRadiusDistance = fPlantDistToPos;
                    oClosestPlantInRadius = m_aoPlants[i];
                }
                else if (fPlantDistToPos < fClosestPlantDistance && GameUtils.isPositionV2InCameraSafeZone(m_aoPlants[i].transform.posXZ()))
                {
                    fClosestPlantDistance = fPlantDistToPos;
                    oClosestPlant = m_aoPlants[i];
                }
            }

            if (_bIgniteNearest == true)
            {
                if(oClosestPlantInRadius == null)
                    oClosestPlantInRadius = oClosestPlant;
            }

            if(oClosestPlantInRadius != null)
            {
                m_oZoneVegetationBehaviour.m_aoPlants.Add(oClosestPlantInRadius);
                m_avIgnitedPoints.Add(oClosestPlantInRadius.transform.posXZ());
                m_aoPlants.Remove(oClosestPlantInRadius);
            }
        }

        // The behaviour is registered and ignited only if it received plants; otherwise the clone
        // is destroyed.
        if (m_oZoneVegetationBehaviour.m_aoPlants.Count > 0)
        {
            m_aoIgnitedPointsBehaviours.Add(m_oZoneVegetationBehaviour);
            m_oZoneVegetationBehaviour.setDestroy(false);
            m_oZoneVegetationBehaviour.toIgnited();
        }
        else
        {
            m_oZoneVegetationBehaviour.gameObject.destroy(0, false);
            Deb.log("Any vegetation close to ignitedPoint");
        }
    }

    /// <summary>
    /// Tests whether pointB lies within a cone of full angle coneAngle around dir. For example, a
    /// 90° cone accepts a dot product of at least cos 45° ≈ 0.707, so a point 30° off axis (cos 30°
    /// ≈ 0.866) is inside. Debug arrows show the result.
    /// </summary>
    private bool isPointInCone(Vector2 start, Vector2 dir, float coneAngle, Vector2 pointB)
    {
        Vector2 directionAB = pointB - start;
        float angleRad = coneAngle * Mathf.Deg2Rad;
        Vector2 coneDir = dir.normalized;
        Vector2 directionABNormalized = directionAB.normalized;

        SceneSingleton<Deb>.Instance.draw2DArrow(start, start + coneDir * 5, Color.blue, .5f, 10);

        // Unity normalizes a near-zero vector to zero, so a point at the cone's origin gets a dot
        // product of 0 and passes only for cones of 180° or more.
        float dotProduct = Vector2.Dot(coneDir, directionABNormalized);
        float limitDot = Mathf.Cos(angleRad / 2);

        if (dotProduct >= limitDot)
        {
            SceneSingleton<Deb>.Instance.draw2DArrow(start, start + directionABNormalized * 5, Color.green, .5f, 10);
        }
        else
        {
            SceneSingleton<Deb>.Instance.draw2DArrow(start, start + directionABNormalized * 5, Color.red, .5f, 10);
        }

        return dotProduct >= limitDot;
    }

    /// <summary>
    /// Same selection as setIgnitedPointByArea, with the extra condition that a plant must also lie
    /// inside the cone. Plants in reach but outside the cone can still serve as the on-screen
    /// fallback.
    /// </summary>
    public void setIgnitedPointByCone(Vector2 _vPos, float _fRadius, float _fConeAngle, Vector2 _vConeDirection, bool _bAllPlantsInCone = false, bool _bIgniteNearest = false)
    {
        if (m_aoPlants.Count == 0
        || isBurning()
        || m_eZoneState == eZoneState.Destroyed
        || SceneSingleton<WeatherManager>.Instance.isRainy() == true)
        {
            return;
        }

        m_oZoneVegetationBehaviour = SceneSingleton<ZoneManager>.Instance.m_oZoneVegetationBehaviourPrefab.clone();
        m_oZoneVegetationBehaviour.m_oReferencedZone = this;
        m_oZoneVegetationBehaviour.name = "ignitedBehaviourAtPos_" + _vPos;

        ZoneVegetation oClosestPlant = null;
        float fClosestPlantDistance = float.PositiveInfinity;

        if (_bAllPlantsInCone == true)
        {
            for (int i = 0; i < m_aoPlants.Count; i++)
            {
                Vector2 plantPos = m_aoPlants[i].transform.posXZ();
                float fPlantDistToPos = Utils.distance(_vPos, plantPos);

                if (fPlantDistToPos <= _fRadius + m_fPlantsRadius && isPointInCone(_vPos, _vConeDirection, _fConeAngle, plantPos))
                {
                    m_oZoneVegetationBehaviour.m_aoPlants.Add(m_aoPlants[i]);
                    m_avIgnitedPoints.Add(plantPos);

                    m_aoPlants.Remove(m_aoPlants[i]);
                    i--;
                }
                else if (fPlantDistToPos < fClosestPlantDistance && GameUtils.isPositionV2InCameraSafeZone(plantPos))
                {
                    fClosestPlantDistance = fPlantDistToPos;
                    oClosestPlant = m_aoPlants[i];
                }
            }

            if (_bIgniteNearest == true && m_oZoneVegetationBehaviour.m_aoPlants.Count == 0 && oClosestPlant != null)
            {
                m_oZoneVegetationBehaviour.m_aoPlants.Add(oClosestPlant);
                m_avIgnitedPoints.Add(oClosestPlant.transform.posXZ());
                m_aoPlants.Remove(oClosestPlant);
            }
        }
        else
        {
            ZoneVegetation oClosestPlantInCone = null;
            float fClosestPlantInConeDistance = float.PositiveInfinity;

            for (int i = 0; i < m_aoPlants.Count; i++)
            {
                Vector2 plantPos = m_aoPlants[i].transform.posXZ();
                float fPlantDistToPos = Utils.distance(_vPos, plantPos);

                // A plant must be closer than the current best, within reach, and inside the cone.
                if (fPlantDistToPos < fClosestPlantInConeDistance && fPlantDistToPos <= _fRadius + m_fPlantsRadius && isPointInCone(_vPos, _vConeDirection, _fConeAngle, plantPos))
                {
                    fClosestPlantInConeDistance = fPlantDistToPos;
                    oClosestPlantInCone = m_aoPlants[i];
                }
                else if (fPlantDistToPos < fClosestPlantDistance && GameUtils.isPositionV2InCameraSafeZone(plantPos))
                {
                    fClosestPlantDistance = fPlantDistToPos;
                    oClosestPlant = m_aoPlants[i];
                }
            }

            if (_bIgniteNearest == true && oClosestPlantInCone == null)
            {
                oClosestPlantInCone = oClosestPlant;
            }

            if (oClosestPlantInCone != null)
            {
                m_oZoneVegetationBehaviour.m_aoPlants.Add(oClosestPlantInCone);
                m_avIgnitedPoints.Add(oClosestPlantInCone.transform.posXZ());
                m_aoPlants.Remove(oClosestPlantInCone);
            }
        }

        if (m_oZoneVegetationBehaviour.m_aoPlants.Count > 0)
        {
            m_aoIgnitedPointsBehaviours.Add(m_oZoneVegetationBehaviour);
            m_oZoneVegetationBehaviour.setDestroy(false);
            m_oZoneVegetationBehaviour.toIgnited();
        }
        else
        {
            m_oZoneVegetationBehaviour.gameObject.destroy(0, false);
            Deb.log("Any vegetation close to ignitedPoint");
        }
    }

    /// <summary>
    /// Starts a new propagation wave; the behaviour is tracked in m_aoZoneVegetationBehaviours.
    /// </summary>
    void createNewVegetationBehaviour()
    {
        m_oZoneVegetationBehaviour = SceneSingleton<ZoneManager>.Instance.m_oZoneVegetationBehaviourPrefab.clone();
        m_oZoneVegetationBehaviour.m_oReferencedZone = this;
        m_aoZoneVegetationBehaviours.Add(m_oZoneVegetationBehaviour);
    }

    /// <summary>
    /// A burning zone with more than one pass left reports finished; otherwise propagation is
    /// finished only when no wave behaviours and no waiting plants remain.
    /// </summary>
    public bool hasVegetationFinishedPropagating()
    {
        if (isBurning())
        {
            if (m_iBurningTurnsLeft > 1)
            {
                return true;
            }
        }

        return m_aoZoneVegetationBehaviours.Count == 0 && m_aoPlantsToPropagate.Count == 0;
    }

    /// <summary>
    /// Only vegetation zones count, so a burning oil puddle returns false.
    /// </summary>
    public bool isBurning()
    {
        return m_eZoneType == eZoneType.Vegetation && m_eZoneState == eZoneState.Burning;
    }

    /// <summary>
    /// Removes the zone's short-lived modifiers and on-event skills from every tracked entity and
    /// releases the cursor and hover state. It then unregisters the zone from the zone and combat
    /// managers; the tracking lists themselves are not cleared.
    /// </summary>
    void destroyZone()
    {
        GetComponent<GameEntity>().m_oSelectable.mouseExit();
        GetComponent<GameEntity>().m_oSelectable.enableCursorTarget(false);

        // Works on a snapshot of both lists, because deleting modifiers happens while they are
        // iterated.
        m_aoMissing.Clear();
        m_aoMissing.AddRange(m_aoCurrentTargetsInContact);
        m_aoMissing.AddRange(m_aoCurrentTargetsInside);

        for (int i = 0; i < m_aoMissing.Count; i++)
        {
            m_aoTempModifiers.Clear();
            m_aoTempModifiers.AddRange(m_aoMissing[i].m_oModifiers.getAllModifiers(false));
            for (int j = 0; j < m_aoTempModifiers.Count; j++)
            {
                if (m_aoTempModifiers[j].hasTheSameID(m_iZoneID))
                {
                    if(m_aoTempModifiers[j].isTeamTurnDurationZero())
                    {
                        var oStatus = m_aoTempModifiers[j] as ImpassStatus;
                        if (oStatus != null)
                        {
                            m_aoMissing[i].m_oModifiers.deleteStatus(oStatus, false, true);
                        }
                        else
                        {
                            var oEffect = m_aoTempModifiers[j] as ImpassEffect;
                            if (oEffect != null)
                            {
                                SceneSingleton<DamageManager>.Instance.setModifiersNumbers(oEffect, m_aoMissing[i], false);
                                m_aoMissing[i].m_oModifiers.deleteEffect(oEffect, false, true);
                            }
                        }
                    }
                    else
                    {
                        var oSkill = m_aoTempModifiers[j] as ImpassOnEventSkill;
                        if (oSkill != null)
                        {
                            m_aoMissing[i].m_oSkills.deleteOnEventSkill(oSkill, false, true);
                        }
                    }
                    
                }
            }
        }

        // After this the managers no longer reference the zone.
        SceneSingleton<ZoneManager>.Instance.m_aoZones.Remove(this);
        StateMachineSingleton<CombatManager>.Instance.removeActorFromLists(GetComponent<GameEntity>());
    }

    /// <summary>
    /// Must be called between cycles so that fire and lightning can propagate again.
    /// </summary>
    public void resetZonePreviews()
    {
        m_bFirePropagated = false;
        m_bLightningPropagated = false;
    }

    /// <summary>
    /// Compares the entity's shape with the zone's shape; callers treat 1 as inside and 0 as
    /// contact.
    /// </summary>
    public int checkEntityInZone(GameEntity _oE)
    {
        return _oE.m_oShapeC.m_oShape.shapeGetIntForContactOrInside(m_oShape);
    }

    /// <summary>
    /// An entity is a target if it survives the zone's target filters on its own.
    /// </summary>
    public bool isEntityAZoneTarget(GameEntity _oE)
    {
        var oList = GameUtils.filterTargets(new List<GameEntity>(1) { _oE }, null, null, m_aoTargetFilters);
        return oList.Count > 0;
    }

    /// <summary>
    /// With _bPreview, points along the path are sampled every STEP_SIZE. For example, a 0.1 path
    /// gives 5 samples at 0, 0.02 … 0.08 from the start. The end point is always tested last.
    /// </summary>
    public bool isEntityInsideZone(Vector2 _vStart, Vector2 _vEnd, float _fRadius, bool _bPreview)
    {
        //while previewing we need to check in between since, usually, the movement path goes much faster then the entity radius. We check in between with STEP_SIZE

        if (_bPreview == true)
        {
            Vector2 vNormalized = (_vEnd - _vStart).normalized;
            
            float iStepsInbetween = 0;
            // FloorToInt excludes the end point, which is tested separately below; a zero-length
            // path gives no samples.
            iStepsInbetween = Mathf.FloorToInt(Vector2.Distance(_vStart, _vEnd) / STEP_SIZE);

            for (int s = 0; s < iStepsInbetween; ++s)
            {
                Vector2 vIterSample = _vStart + vNormalized * (STEP_SIZE * s);
                if (checkCircleInZone(vIterSample, _fRadius))
                {
                    return true;
                }
            }
        }

        if (checkCircleInZone(_vEnd, _fRadius))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Activates the tall-grass box and centres it at the ground position; the X size is twice the
    /// width, so a width of 0.5 gives 1.
    /// </summary>
    public void setTallGrassCollisions(Vector2 _vPos, float _fWidth)
    {
        setTallGrassCollider(true);
        var oBoxCollider = m_oTallGrassCollider3Rays.gameObject.GetComponent<BoxCollider>();
        if (oBoxCollider != null)
        {
            oBoxCollider.transform.position = _vPos.toVector3xz();
            oBoxCollider.size = new Vector3(_fWidth * 2, oBoxCollider.size.y, oBoxCollider.size.z);
        }
    }

    public void setTallGrassCollider(bool _bActive)
    {
        m_oTallGrassCollider3Rays.gameObject.SetActive(_bActive);
    }

    public bool isVegetation()
    {
        return m_eZoneType == eZoneType.Vegetation;
    }

    /// <summary>
    /// Only Vegetation and Spikes zones report prefabs.
    /// </summary>
    public bool hasPrefabs()
    {
        return m_eZoneType == eZoneType.Vegetation || m_eZoneType == eZoneType.Spikes;
    }

    /// <summary>
    /// Zone types whose PlayAnimationState components are wired to the zone's Animator in
    /// initialize.
    /// </summary>
    bool showFXs()
    {
        return m_eZoneType == eZoneType.Vegetation || m_eZoneType == eZoneType.WaterPuddle || m_eZoneType == eZoneType.Pond;
    }

    /// <summary>
    /// Only Hole and QuickSand zones report colliders.
    /// </summary>
    public bool hasColliders()
    {
        return m_eZoneType == eZoneType.Hole || m_eZoneType == eZoneType.QuickSand;
    }
}
