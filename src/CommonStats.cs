/*
 * Holds one scene's shared combat tuning and inspector-authored data: falling and zone curves,
 * cover-ray heights, damage and armor numbers, blight thresholds, shop tier prices, and a modifier
 * list per status. Lookup methods turn an eStatus, an equipment object or an enum tier into the
 * matching list, flag or value, with a fallback for anything unmapped. initialize() binds the
 * modifier lists and the standalone status objects to this gameObject, so it has to run before
 * they are used. The pooling half builds one EntityPool per distinct prefab spawned by the four
 * skill pools' StepSpawn steps. Spawning then draws from those pools and falls back to
 * Instantiate, and deletePools() empties the shared m_aoEntityPools list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Other code reads these values through SceneSingleton&lt;CommonStats&gt;.Instance, and
/// instiantiateEntityFromPool calls that instance too rather than this. Inspector values therefore
/// come from whichever object the singleton resolves to.
/// </summary>
public class CommonStats : SceneSingleton<CommonStats>
{
    // CHARACTERS
    public int m_iMaxCharactersIncludingCrystal = 5;

    // ACTORS
    public int m_iCampfirePoints = 3;


    [Header("Falling Entities")]
    public float m_fFallingEndPointVelocityMultiplier = 0.1f;
    public float m_fFallingCurveInfluence = 0.1f;
    public AnimationCurve m_oFallingVelocityInfluenceCurve;
    public float m_fFallingDeactivateDuration = 0.5f;

    /// <summary>
    /// The zone range pair and m_oZoneNormalizedCurve are inspector-only, with no defaults here.
    /// Left unset in the scene, the ranges stay 0 and the curve null.
    /// </summary>
    public float m_fZoneMinRange;
    public float m_fZoneMaxRange;
    public AnimationCurve m_oZoneNormalizedCurve;
    public PushThrowTable m_oPushThrowTable;

    [Header("3Rays Stuff")]
    public float m_fShooting3RaysHeight = 0.6f;
    public float m_fMaxHeightDifferenceForCovering = 2f;
    public float m_fMinHeightForCovering = 0.3f;
    public float m_fPercentageForCollindantCollisions = 0.5f;
    /// <summary>
    /// Serialized list that starts empty, and no method in this class reads it.
    /// </summary>
    public List<PassiveSkill> m_aoStatUpgrades = new List<PassiveSkill>();


    [Header("Damage")]
    public float m_fVulnerabilityResistanceModifier=0.5f;
    public float m_fCriticalGreaterThan100=0.5f;
    public float m_fCriticalGreaterThan50=0.2f;
    public float m_fDamageCritMultiplier = 0.5f;

    public float m_fSizeHitModifier = 0.15f;
    public float m_fObstacleSizeHitModifier = 0.3f;
    public int m_iReferenceSize = 3;

    [Header("Armor")]
    public int m_iMaxArmorUsable = 5;

    [Header("Heights")]
    public float[] m_afHeights = new float[] { 0,0.25f,1.2f,5 };
    /// <summary>
    /// Indexes m_afHeights by the enum's integer value, so enum order must match array order. An
    /// enum value whose int is 2 reads 1.2. A value of 4 or more, with the default four entries,
    /// throws IndexOutOfRangeException.
    /// </summary>
    public static float getHeight(SkillsEnums.eHeight _eHeight)
    {
        return SceneSingleton<CommonStats>.Instance.m_afHeights[(int)_eHeight];
    }

    /// <summary>
    /// The three base thresholds below are private with no [SerializeField], so Unity does not
    /// serialize them and the inspector cannot change them. They are fixed at 30, 50 and 80 in
    /// code.
    /// </summary>
    [Header("Blight")]
    private float m_fMinToStatusTainted = 30f;
    private float m_fMinToStatusMad = 50f;
    private float m_fMinToStatusInsane = 80f;
    /// <summary>
    /// Each threshold gets a flat +15 while GameCommon reports an IncreaseBlightThreshold modifier,
    /// so 30/50/80 become 45/65/95. The check runs on every property read, so the result follows
    /// the modifier as it changes.
    /// </summary>
    public float MinToStatusTainted { get { return m_fMinToStatusTainted + (SceneSingleton<GameCommon>.Instance.hasModifierOfType(eModifierStat.IncreaseBlightThreshold) ? 15 : 0); } }
    public float MinToStatusMad { get { return m_fMinToStatusMad + (SceneSingleton<GameCommon>.Instance.hasModifierOfType(eModifierStat.IncreaseBlightThreshold) ? 15 : 0); } }
    public float MinToStatusInsane { get { return m_fMinToStatusInsane + (SceneSingleton<GameCommon>.Instance.hasModifierOfType(eModifierStat.IncreaseBlightThreshold) ? 15 : 0); } }

    [Header("Transmutation")]
    public TransmutationProbabilityTable m_oTransmutationLuckTable;


    [Header("Equipment levelup")]
    public GameObject m_oWeapon;
    public GameObject m_oRobes;


    /// <summary>
    /// One inspector entry per status. The lookup methods scan m_aoDefaultStatusAddingMethods in
    /// order and use only the first entry whose m_eStatus matches, so later duplicates are ignored.
    /// </summary>
    [Serializable]
    public class DefaultStatusAddingMethod
    {
        public eStatus m_eStatus;
        public bool m_bLevelMultiplesValues;
        public bool m_bLevelChangesSkillActionValue;
        /// <summary>
        /// Greater is also the value getDefaultStatusAddingType returns when a status has no entry,
        /// so an omitted entry behaves like one left at its default.
        /// </summary>
        public eStatusAddingType m_eStatusAddingType = eStatusAddingType.Greater;
        /// <summary>
        /// Returned by isStatusAppliedInFirstTurn, which also answers true for statuses with no
        /// entry.
        /// </summary>
        public bool m_bStartOrEndTurn = true;
    }

    [Header("Status and Zones Properties")]
    public float m_fDamageBurn=2;
    public float m_fDamageBleed = 2;
    public float m_fDamagePoison = 2;
    public float m_fDamageFallingHole = 5;
    public float m_fDamageSpikes = 2;
    public float m_fCorruptionFromBlightRush=5;
    public float m_fDeliriumConfusionProb = 0.5f;
    public float m_fInsaneConfusionProb = 0.2f;
    public float m_fInsaneCrystalFrenzyProb = 0.1f;
    public float m_fVitalLinkValueMultiplier = 0.5f;
    public float m_fUINumbersDelay = 0.5f;
    /// <summary>
    /// The source for getDefaultStatusAddingType, isStatusAppliedInFirstTurn,
    /// doesStatusMultiplyPerLevel and doesStatusChangeSkilLActionValuePerLevel.
    /// </summary>
    public List<DefaultStatusAddingMethod> m_aoDefaultStatusAddingMethods = new List<DefaultStatusAddingMethod>();



    /// <summary>
    /// [SerializeReference] lets each list hold concrete subclasses of ImpassModifier picked in the
    /// inspector. getEffectFrom depends on this, since it looks for ImpassEffect instances inside
    /// these lists.
    /// </summary>
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersBurn = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersWet = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersOiled = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersPoisoned = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersBleeding = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersStunned = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersCrystalFrenzy = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersMarked = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersConfused = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersVitalLink = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersConcealed = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersCovered = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersEnraged = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersImmobilized = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersSlow = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersSinking = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersHastened = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersRooted = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersRevive = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersInHole = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersBlinded = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersAmnesic = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersDoom = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersTaunt = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersDemonLink = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersCoveredByVegetation = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersThorned = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersBlightRush = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersResilient = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersHungry = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersStarving = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersSick = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersIll = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersDelirium = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersTainted = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersMad = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersInsane = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersTaintedVariant = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersBlightedVariant = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersDemonicVariant = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersBlighted = new List<ImpassModifier>();
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersDemonic = new List<ImpassModifier>();
    [Header("Status Resistances")]
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiersFromStunnedResistance = new List<ImpassModifier>();
    /// <summary>
    /// Standalone status and event objects, each initialized through ?. in initialize(), so any of
    /// them may be left empty in the inspector.
    /// </summary>
    [Header("Status Gameplay")]
    [SerializeReference] public ImpassStatus m_oStatusBurnFromFireDamageStatus;
    [SerializeReference] public ImpassStatus m_oStatusBurnFromContactStatus;
    [SerializeReference] public ImpassStatus m_oStatusConfusedFromCorruptionStatus;
    [SerializeReference] public ImpassStatus m_oStatusCrystalFrenzyFromCorruptionStatus;
    [SerializeReference] public ImpassOnEventSkill m_oStatusBlight100Event;

    [Header("Status Game Situations")]
    [SerializeReference] public ImpassStatus m_oStatusBurnFromZoneOiled;
    [SerializeReference] public ImpassStatus m_oStatusBurnFromZoneVegetation;
    [SerializeReference] public ImpassStatus m_oStatusCoveredFromObstacles;


    /// <summary>
    /// Returned by getUpgradedEquipmentPerks for Weapon and Robes equipment.
    /// </summary>
    [SerializeReference] public List<ImpassModifier> m_aoModifiersWeaponUpgrade = new List<ImpassModifier>();
    [SerializeReference] public List<ImpassModifier> m_aoModifiersRobesUpgrade = new List<ImpassModifier>();

    [Header("Shop")]
    public ItemTier m_oItemTierInfo;
    /// <summary>
    /// Serializable so the private [SerializeField] prices and frames can be edited through
    /// m_oItemTierInfo in the inspector.
    /// </summary>
    [Serializable]
    public class ItemTier
    {
        [SerializeField] int m_iCommonBasePrice;
        [SerializeField] int m_iRareBasePrice;
        [SerializeField] int m_iEpicBasePrice;
        [SerializeField] int m_iLegendaryBasePrice;
        [SerializeField] Sprite m_oCommonFrame;
        [SerializeField] Sprite m_oRareFrame;
        [SerializeField] Sprite m_oEpicFrame;
        [SerializeField] Sprite m_oLegendaryFrame;

        /// <summary>
        /// Maps a tier to its base price. An enum value outside the four cases falls back to the
        /// common price, so the initial -1 is never returned.
        /// </summary>
        public int getTierPrice(eEquipmentTier _eItemTier)
        {
            int iPrice = -1;
            switch (_eItemTier)
            {
                case eEquipmentTier.Common:
                    iPrice = m_iCommonBasePrice;
                    break;
                case eEquipmentTier.Rare:
                    iPrice = m_iRareBasePrice;
                    break;
                case eEquipmentTier.Epic:
                    iPrice = m_iEpicBasePrice;
                    break;
                case eEquipmentTier.Legendary:
                    iPrice = m_iLegendaryBasePrice;
                    break;
                default:
                    iPrice = m_iCommonBasePrice;
                    break;
            }
            return iPrice;
        }
        /// <summary>
        /// Same mapping as getTierPrice but for frame sprites. Unknown tiers also get the common
        /// frame, and an unassigned frame comes back null.
        /// </summary>
        public Sprite getTierFrame(eEquipmentTier _eTier)
        {
            Sprite oImage;
            switch (_eTier)
            {
                case eEquipmentTier.Common:
                    oImage= m_oCommonFrame;
                    break;
                case eEquipmentTier.Rare:
                    oImage = m_oRareFrame;
                    break;
                case eEquipmentTier.Epic:
                    oImage = m_oEpicFrame;
                    break;
                case eEquipmentTier.Legendary:
                    oImage = m_oLegendaryFrame;
                    break;
                default:
                    oImage = m_oCommonFrame;
                    break;
            }
            return oImage;

        }

    }

    /// <summary>
    /// Robes is tested before Weapon, so a type that is both takes the robes list. Any other
    /// Equipment, or null, yields null, so callers must check. The field itself is returned, so
    /// changes a caller makes to the list change the shared data.
    /// </summary>
    public List<ImpassModifier> getUpgradedEquipmentPerks(Equipment _oEquipment)
    {
        if(_oEquipment is Robes)
        {
            return m_aoModifiersRobesUpgrade;
        }
        if (_oEquipment is Weapon)
        {
            return m_aoModifiersWeaponUpgrade;
        }
        return null;
    }

    /// <summary>
    /// Only Stunned has a resistance list. Every other status returns null, unlike getStatusPerks,
    /// which returns an empty list.
    /// </summary>
    public List<ImpassModifier> getStatusResistedPerks(eStatus _eStatus)
    {
        if (_eStatus == eStatus.Stunned)
        {
            return m_aoModifiersFromStunnedResistance;
        }
        return null;
    }

    /// <summary>
    /// Linear scan with first-match-wins. With no entry for the status, Greater is returned, the
    /// same as the field's default.
    /// </summary>
    public eStatusAddingType getDefaultStatusAddingType(eStatus _eStatus)
    {
        for(int i=0; i<m_aoDefaultStatusAddingMethods.Count; i++)
        {
            if (m_aoDefaultStatusAddingMethods[i].m_eStatus == _eStatus)
            {
                return m_aoDefaultStatusAddingMethods[i].m_eStatusAddingType;
            }
        }
        return eStatusAddingType.Greater;
    }
    /// <summary>
    /// Same scan as above, returning m_bStartOrEndTurn of the first matching entry, or true when
    /// none matches.
    /// </summary>
    public bool isStatusAppliedInFirstTurn(eStatus _eStatus)
    {
        for (int i = 0; i < m_aoDefaultStatusAddingMethods.Count; i++)
        {
            if (m_aoDefaultStatusAddingMethods[i].m_eStatus == _eStatus)
            {
                return m_aoDefaultStatusAddingMethods[i].m_bStartOrEndTurn;
            }
        }
        return true;
    }
    /// <summary>
    /// Returns the shared field for a mapped status, so additions by callers persist. Some enum
    /// names differ from their list names: Deranged maps to m_aoModifiersMad, Fractured to
    /// m_aoModifiersInsane, RRR to m_aoModifiersInHole, Taunted to m_aoModifiersTaunt.
    /// </summary>
    public List<ImpassModifier> getStatusPerks(eStatus _eStatus)
    {
        switch (_eStatus)
        {
            case eStatus.Burning:
                return m_aoModifiersBurn;
            case eStatus.Wet:
                return m_aoModifiersWet;
            case eStatus.Oiled:
                return m_aoModifiersOiled;
            case eStatus.Poisoned:
                return m_aoModifiersPoisoned;
            case eStatus.Bleeding:
                return m_aoModifiersBleeding;
            case eStatus.Stunned:
                return m_aoModifiersStunned;
            case eStatus.CrystalFrenzy:
                return m_aoModifiersCrystalFrenzy;
            case eStatus.Marked:
                return m_aoModifiersMarked;
            case eStatus.Confused:
                return m_aoModifiersConfused;
            case eStatus.Immobilized:
                return m_aoModifiersImmobilized;
            case eStatus.Slowed:
                return m_aoModifiersSlow;
            case eStatus.Concealed:
                return m_aoModifiersConcealed;
            case eStatus.Covered:
                return m_aoModifiersCovered;
            case eStatus.Enraged:
                return m_aoModifiersEnraged;
            case eStatus.VitalLink:
                return m_aoModifiersVitalLink;
            case eStatus.Sinking:
                return m_aoModifiersSinking;
            case eStatus.Hastened:
                return m_aoModifiersHastened;
            case eStatus.Rooted:
                return m_aoModifiersRooted;
            case eStatus.Reviving:
                return m_aoModifiersRevive;
            case eStatus.RRR:
                return m_aoModifiersInHole;
            case eStatus.Blinded:
                return m_aoModifiersBlinded;
            case eStatus.Amnesic:
                return m_aoModifiersAmnesic;
            case eStatus.Doom:
                return m_aoModifiersDoom;
            case eStatus.Taunted:
                return m_aoModifiersTaunt;
            case eStatus.DemonLink:
                return m_aoModifiersDemonLink;
            case eStatus.CoveredByVegetation:
                return m_aoModifiersCoveredByVegetation;
            case eStatus.Thorned:
                return m_aoModifiersThorned;
            case eStatus.BlightRush:
                return m_aoModifiersBlightRush;
            case eStatus.Resilient:
                return m_aoModifiersResilient;
            case eStatus.Sick:
                return m_aoModifiersSick;
            case eStatus.Ill:
                return m_aoModifiersIll;
            case eStatus.Delirium:
                return m_aoModifiersDelirium;
            case eStatus.Hungry:
                return m_aoModifiersHungry;
            case eStatus.Starving:
                return m_aoModifiersStarving;
            case eStatus.Tainted:
                return m_aoModifiersTainted;
            case eStatus.Deranged:
                return m_aoModifiersMad;
            case eStatus.Fractured:
                return m_aoModifiersInsane;
            case eStatus.TaintedVariant:
                return m_aoModifiersTaintedVariant;
            case eStatus.Blighted:
                return m_aoModifiersBlighted;
            case eStatus.BlightedVariant:
                return m_aoModifiersBlightedVariant;
            case eStatus.Demonic:
                return m_aoModifiersDemonic;
            case eStatus.DemonicVariant:
                return m_aoModifiersDemonicVariant;
            // An unmapped status logs its name through Deb.logWarning and gets a fresh empty list
            // on each call. Nothing added to that list is kept, and getEffectFrom then returns 0.
            default:
                Deb.logWarning(_eStatus + " has no reference in CommonStats");
                return new List<ImpassModifier>();
        }
    }

    /// <summary>
    /// Both conditions must hold on the same entry. If ImpassStatus.hasLevel is false for this
    /// status, no entry can match and the answer is false whatever the inspector flag says.
    /// </summary>
    public bool doesStatusMultiplyPerLevel(eStatus _eStatus)
    {
        for (int i = 0; i < m_aoDefaultStatusAddingMethods.Count; i++)
        {
            // hasLevel is re-evaluated on each iteration with the same argument, so its result
            // cannot differ between entries.
            if (m_aoDefaultStatusAddingMethods[i].m_eStatus == _eStatus && ImpassStatus.hasLevel(_eStatus))
            {
                return m_aoDefaultStatusAddingMethods[i].m_bLevelMultiplesValues;
            }
        }
        return false;
    }
    /// <summary>
    /// Same rule as doesStatusMultiplyPerLevel but returns m_bLevelChangesSkillActionValue: false
    /// unless the status has levels and has an entry.
    /// </summary>
    public bool doesStatusChangeSkilLActionValuePerLevel(eStatus _eStatus)
    {
        for (int i = 0; i < m_aoDefaultStatusAddingMethods.Count; i++)
        {
            if (m_aoDefaultStatusAddingMethods[i].m_eStatus == _eStatus && ImpassStatus.hasLevel(_eStatus))
            {
                return m_aoDefaultStatusAddingMethods[i].m_bLevelChangesSkillActionValue;
            }
        }
        return false;
    }



    /// <summary>
    /// Scans the status's list from index iEffect and returns getValue(false) of the first
    /// ImpassEffect at or after it, skipping other modifier types. For a list [plain modifier,
    /// effect A, effect B], iEffect 0 or 1 gives A's value and 2 gives B's. An iEffect at or beyond
    /// Count, or no effect at all, gives 0. A negative iEffect throws on the first index.
    /// </summary>
    public float getEffectFrom(eStatus _eStatus, int iEffect=0)
    {
        List<ImpassModifier> oList =  getStatusPerks(_eStatus);
        for(int i= iEffect; i<oList.Count;i++)
        {
            ImpassEffect oEffect = oList[i] as ImpassEffect;
            if (oEffect != null)
                return oEffect.getValue(false);
        }
        return 0;
    }

    [Header("Skill Pools")]
    public Pool m_aoDeathWardPool;
    public Pool m_aoShockPool;
    public Pool m_aoQuickStepPool;
    public Pool m_aoStumblePool;
    public SkillPool m_aSkillPoolTemplate;

    /// <summary>
    /// Not serialized, so it starts empty on each load and is filled only by addEntityPoolOf at
    /// runtime.
    /// </summary>
    [NonSerialized]
    public List<Pool> m_aoEntityPools = new List<Pool>();

    [Header("Entity Pools")]
    public Transform m_aoEntityPoolsContainer;
    public EntityPool m_aoEntityPoolTemplate;


    /// <summary>
    /// Guards checkSpawns so the four skill pools are scanned once. It is set in checkSpawns, and
    /// deletePools leaves it as it is.
    /// </summary>
    private bool m_bCheckSpawns;
    /// <summary>
    /// The modifiers in each list named below get this gameObject, followed by the eight standalone
    /// status and event objects. A null element inside a list throws here, while null standalone
    /// objects are skipped by ?.
    /// </summary>
    public void initialize()
    {
        foreach (ImpassModifier oModifier in m_aoModifiersBurn)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersWet)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersOiled)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersPoisoned)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersBleeding)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersStunned)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersCrystalFrenzy)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersMarked)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersConfused)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersVitalLink)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersConcealed)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersCovered)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersEnraged)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersImmobilized)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersSlow)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersSinking)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersHastened)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersRooted)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersRevive)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersInHole)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersBlinded)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersAmnesic)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersDoom)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersTaunt)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersDemonLink)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersCoveredByVegetation)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersHungry)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersBlightRush)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersStarving)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersSick)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersIll)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersDelirium)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersTainted)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersMad)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersInsane)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersTaintedVariant)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersBlightedVariant)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersDemonicVariant)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersBlighted)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersDemonic)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersFromStunnedResistance)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersWeaponUpgrade)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersRobesUpgrade)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoModifiersThorned)
        {
            oModifier.initialize(gameObject);
        }
        // The standalone objects use ?. because they are optional inspector references, whereas
        // the lists are created with field initializers.
        m_oStatusBurnFromFireDamageStatus?.initialize(gameObject);
        m_oStatusBurnFromContactStatus?.initialize(gameObject);
        m_oStatusConfusedFromCorruptionStatus?.initialize(gameObject);
        m_oStatusCrystalFrenzyFromCorruptionStatus?.initialize(gameObject);
        m_oStatusBurnFromZoneOiled?.initialize(gameObject);
        m_oStatusBurnFromZoneVegetation?.initialize(gameObject);
        m_oStatusCoveredFromObstacles?.initialize(gameObject);
        m_oStatusBlight100Event?.initialize(gameObject);
    }

    /// <summary>
    /// Reads m_oObjectToPool from each of the four skill pools, so all four must be assigned and
    /// their prefabs must carry a Skill component. Otherwise this throws.
    /// </summary>
    public void checkSpawns()
    {
        if (!m_bCheckSpawns)
        {
            m_bCheckSpawns = true;
            // Each call registers pools for the entities that skill can spawn, so later spawns can
            // be taken from a pool.
            checkSpawnEntity(m_aoShockPool.m_oObjectToPool.GetComponent<Skill>());
            checkSpawnEntity(m_aoStumblePool.m_oObjectToPool.GetComponent<Skill>());
            checkSpawnEntity(m_aoDeathWardPool.m_oObjectToPool.GetComponent<Skill>());
            checkSpawnEntity(m_aoQuickStepPool.m_oObjectToPool.GetComponent<Skill>());
        }
    }

    /// <summary>
    /// Skips null and prefabs that already have a pool, so each prefab gets at most one pool even
    /// when several skills or steps spawn it. Matching is by the prefab's GameObject reference.
    /// </summary>
    public void addEntityPoolOf(GameEntity _o)
    {
        if (_o == null)
            return;
        for (int i = 0; i < m_aoEntityPools.Count; i++)
        {
            if (m_aoEntityPools[i].m_oObjectToPool == _o.gameObject)
            {
                return;
            }
        }
        // New pools are parented under m_aoEntityPoolsContainer and named from m_sClassKey plus "
        // Pool". Two prefabs sharing a class key get the same name but remain separate pools.
        EntityPool oPool = Instantiate(m_aoEntityPoolTemplate, m_aoEntityPoolsContainer);
        oPool.m_oObjectToPool = _o.gameObject;
        oPool.name = _o.m_sClassKey + " Pool";
        // m_oObjectToPool is assigned before fillPool is called and before the pool becomes
        // findable through m_aoEntityPools.
        oPool.fillPool();
        m_aoEntityPools.Add(oPool);
    }

    /// <summary>
    /// Destroys each pool's GameObject through Utils.destroy, then empties the list. After this,
    /// getEntityPoolOf returns null for every entity, and instiantiateEntityFromPool falls back to
    /// Instantiate.
    /// </summary>
    public void deletePools()
    {
        for (int i = 0; i < m_aoEntityPools.Count; i++)
        {
            Utils.destroy(m_aoEntityPools[i].gameObject, 0f, false);
        }
        m_aoEntityPools.Clear();
    }

    /// <summary>
    /// When the skill's step list is null or empty, reGetAllSteps is called before the loop. The
    /// loop still reads m_aoAllSteps.Count afterwards, so a null skill, or a list that stays null,
    /// throws.
    /// </summary>
    public void checkSpawnEntity(Skill _oS)
    {
        if (Utils.isNullOrEmpty(_oS.m_aoAllSteps))
        {
            _oS.reGetAllSteps();
        }

        for (int i = 0; i < _oS.m_aoAllSteps.Count; i++)
        {
            // Only StepSpawn steps matter here. Other step types fail the as cast and are skipped.
            StepSpawn oStep = _oS.m_aoAllSteps[i] as StepSpawn;
            if(oStep!=null)
            {
                // Every candidate entity in the step's probability pairs gets a pool, whatever its
                // probability. Null values are dropped by addEntityPoolOf.
                foreach(ProbabilityPair<GameEntity> oPair in oStep.m_aoEntities)
                {
                    addEntityPoolOf(oPair.value);
                }
            }
        }
    }

    /// <summary>
    /// Finds the pool whose prefab is this entity's GameObject and takes an object from it with
    /// getPoolObject(true). With no matching pool, null is returned, and a null argument throws on
    /// _o.gameObject.
    /// </summary>
    public GameEntity getEntityPoolOf(GameEntity _o)
    {
        for (int i = 0; i < m_aoEntityPools.Count; i++)
        {
            if (m_aoEntityPools[i].m_oObjectToPool == _o.gameObject)
            {
                return m_aoEntityPools[i].getPoolObject(true).GetComponent <GameEntity > ();
            }
        }
        return null;
    }

    /// <summary>
    /// Calls addInitialModifiers on the entity's modifiers, when present, before handing it back.
    /// The entity must carry a PooledObject component, or GetComponent returns null and the call
    /// throws.
    /// </summary>
    public void returnEntityToPool(GameEntity _oE)
    {
        if(_oE.m_oModifiers!=null)
            _oE.m_oModifiers.addInitialModifiers();
        _oE.GetComponent<PooledObject>().returnToPool();
    }
    /// <summary>
    /// _bFromPool stays true when a pool supplied the entity and becomes false when a new copy had
    /// to be instantiated. For a prefab registered by checkSpawns the result is pooled and true.
    /// After deletePools, or for an unregistered prefab, the result is a fresh Instantiate and
    /// false.
    /// </summary>
    public GameEntity instiantiateEntityFromPool(GameEntity _o, out bool _bFromPool)
    {
        _bFromPool = true;
        GameEntity oEntity = null;
        oEntity = SceneSingleton<CommonStats>.Instance.getEntityPoolOf(_o);
        if (oEntity == null)
        {
            // The fallback copy is made by Instantiate, so it is not taken from any pool.
            oEntity = Instantiate<GameEntity>(_o);
            _bFromPool = false;
        }
        return oEntity;
    }

}
