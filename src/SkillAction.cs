/*
 * Runs a skill's configured actions against one target at a time, either as a preview or for real.
 * The nested Action class turns its settings into a number from skill strength, rank and the
 * party-bound multiplier. calculateTarget works out a hit chance and stores it per entity, runs
 * every combat action in calculate mode and keeps the resulting Attack or Heal objects per entity.
 * previewTarget then takes back the stored chance to drive targeting UI and grab selection.
 * applyToTarget rolls hit, dodge or miss once into m_eActionResult and reuses that result on later
 * calls until setNotCalculated clears it. On a hit it adds perks, runs combat actions in execute
 * mode and runs the run-economy and campfire actions. State shared across calls includes the
 * targeting scope, the fixed hit and crit rolls from calculateFixRandom, and a child "holder"
 * object that addSkillActionPerks empties after use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class SkillAction : MonoBehaviour
{
    /// <summary>
    /// One configurable step of the skill, serialized inline in the owner's m_aoActions list. A
    /// flag picks which of two enums describes it, and the remaining fields are read only by the
    /// action types that need them.
    /// </summary>
    [Serializable]
    public class Action
    {
        /// <summary>
        /// Chooses which enum is meaningful: true reads m_eActionTypeCombat and false reads
        /// m_eActionTypeNotCombat. Every isCombatAction / isNotCombatAction check tests this flag
        /// first, so the unused enum's value is ignored by them.
        /// </summary>
        public bool m_bActionCombatOrNot = true;
        public eActionTypeCombat m_eActionTypeCombat = eActionTypeCombat.DAMAGE;
        public eActionTypeNotCombat m_eActionTypeNotCombat = eActionTypeNotCombat.CREATE_MATERIALS;
        /// <summary>
        /// Range for how many adventurers PARTY_DAMAGE hits, passed whole to RandomUtils.rangeInt.
        /// </summary>
        public Vector2 m_vAdventurersElected;
        public eDamageType m_eDamageType = eDamageType.NORMAL;
        public eWeather m_eWeather;
        public bool m_bCrystalAffected;
        public bool m_bPierce;
        /// <summary>
        /// When set on a damage action, getValue ignores m_fValue and builds the damage from the
        /// push/throw strength table instead.
        /// </summary>
        public bool m_bDamagePerStrength;
        public float m_fStatusMultiplier = 1f;
        public float m_fExtraDamage;
        /// <summary>
        /// Makes damage actions roll between m_fValue and m_fValueMax, but only on the getValue
        /// path that allows randomness.
        /// </summary>
        public bool m_bDamageRandom;
        [SerializeField]
        public float m_fValue;
        [SerializeField]
        private float m_fValueMax;
        /// <summary>
        /// When set, getValue multiplies the result by the game's bound-to-party multiplier unless
        /// effects are suppressed.
        /// </summary>
        public bool m_bPartyBound;
        public emItem m_eMaterial;
        public ItemSpawner m_oItemSpawner;
        public GameObject m_oCompanion;
        public bool m_bAllNegativeStatus;
        public eStatus m_eStatus;
        public ImpassStatus m_eChangeToImpassStatus;
        public bool m_bRandomStatus;
        public float m_fStatusBaseDamage;
        [SerializeReference]
        public List<ImpassModifier> m_aoRandomEffects = new List<ImpassModifier>();
        public bool m_bEquipped;
        public Skill m_oSkill;
        public GameObject m_oOnPurifyHealEvents;
        public GameObject m_oOnPurifyDamageEvents;
        public eEntityLocation m_eEntityLocation = eEntityLocation.Ground;
        public string m_sPartTag;
        public bool m_bEnableOrDisableColliders;
        public eHitImpactType m_eHitImpactSound;
        [NonSerialized]
        public GameEntity m_oMovedEntity;

        /// <summary>
        /// Public value with randomness allowed, so a random damage action can return a different
        /// number on each call.
        /// </summary>
        public float getValue(Skill _oSkill, bool _bDontApplyEffects, GameEntity _oTarget = null)
        {
            return getValue(m_fValue, _oSkill, _bDontApplyEffects, true, _oTarget);
        }

        /// <summary>
        /// Same value rounded by Utils.customRoundInt; SHRED, STUMBLE, ADD_COOLDOWN and EAT_EXTRA
        /// use this form.
        /// </summary>
        public int getValueInt(Skill _oSkill, bool _bDontApplyEffects, GameEntity _oTarget = null)
        {
            return Utils.customRoundInt(getValue(_oSkill, _bDontApplyEffects, _oTarget));
        }

        /// <summary>
        /// Evaluates m_fValueMax with the random roll disabled, so it gives the upper end of the
        /// range with the same multipliers as the lower end.
        /// </summary>
        public float getMaxValue(Skill _oSkill, bool _bDontApplyEffects, GameEntity _oTarget = null)
        {
            return getValue(m_fValueMax, _oSkill, _bDontApplyEffects, false, _oTarget);
        }

        /// <summary>
        /// Evaluates m_fValue with the random roll disabled, giving the lower end of a random range
        /// rather than a rolled value.
        /// </summary>
        public float getMinValue(Skill _oSkill, bool _bDontApplyEffects, GameEntity _oTarget = null)
        {
            return getValue(m_fValue, _oSkill, _bDontApplyEffects, false, _oTarget);
        }

        /// <summary>
        /// For percentual actions the value is scaled by 100 before the sign is appended; for
        /// example 0.25 becomes "25%".
        /// </summary>
        public string getValueString(Skill _oSkill, bool _bDontApplyEffects, GameEntity _oTarget = null)
        {
            float num = getValue(_oSkill, _bDontApplyEffects, _oTarget);
            if (isPercentual())
            {
                return (num * 100f) + "%";
            }
            return num.ToString();
        }

        /// <summary>
        /// Same as getValueString but rounded through Utils.customRound before it is formatted.
        /// </summary>
        public string getValueIntString(Skill _oSkill, bool _bDontApplyEffects, GameEntity _oTarget = null)
        {
            float num = getValue(_oSkill, _bDontApplyEffects, _oTarget);
            if (isPercentual())
            {
                return Utils.customRound(num * 100f) + "%";
            }

            return Utils.customRound(num).ToString();
        }

        /// <summary>
        /// Shared calculation behind every public value getter. Damage actions either derive the
        /// value from strength or roll it, then the party-bound multiplier is applied, then the
        /// skill rank scales the result. Example: value 5, party multiplier 1, ranked skill at
        /// m_iRank 2 gives (2 + 1) * 5 = 15.
        /// </summary>
        private float getValue(float _fValue, Skill _oSkill, bool _bDontApplyEffects, bool _bRandom, GameEntity _oTarget = null)
        {
            // Local helper: prefers the entity recorded by setMovedEntity over the target the
            // caller passed.
            GameEntity getTarget(GameEntity d)
            {
                if (m_oMovedEntity != null)
                {
                    return m_oMovedEntity;
                }
                return d;
            }

            // Only DAMAGE, PURIFY, PARTY_DAMAGE and DAMAGE_PER_STATUS enter here. Every other
            // type, DEFLECT_DAMAGE included, keeps the passed value unchanged.
            if (isDamageAction())
            {
                // In this branch the incoming _fValue is overwritten, so getMinValue and
                // getMaxValue both return the same strength-based figure.
                if (m_bDamagePerStrength)
                {
                    GameEntity oTarget = getTarget(_oTarget);

                    // Strength starts at the skill's own strength; the owner's strength is added
                    // only when effects are applied.
                    float strength = _oSkill.m_fSkillStrength;
                    if (!_bDontApplyEffects && _oSkill.Owner != null)
                    {
                        strength += _oSkill.Owner.getStrength();
                    }

                    // Stays 0 when there is no owner or no target, so the table is then looked up
                    // at a difference of zero.
                    float fStrengthDifference = 0;

                    if (_oSkill.Owner != null && oTarget != null)
                    {
                        fStrengthDifference = StepMove.getStrengthDifference(strength, _oSkill.Owner, oTarget);
                    }

                    // Base damage comes from the common push/throw table for this strength
                    // difference, plus this action's flat m_fExtraDamage.
                    _fValue = SceneSingleton<CommonStats>.Instance.m_oPushThrowTable.getDamageStrength(fStrengthDifference) + m_fExtraDamage;

                    // Owner strength damage and the target's push/throw extra damage are bonuses
                    // skipped when effects are suppressed.
                    if (!_bDontApplyEffects)
                    {
                        if (_oSkill.Owner != null)
                        {
                            _fValue += _oSkill.Owner.getStrengthDamage();
                        }
                        if (oTarget != null && oTarget.m_oPropellable != null)
                        {
                            _fValue += oTarget.m_oPropellable.PushAndThrowExtraDamage;
                        }
                    }
                }
                else if (m_bDamageRandom && _bRandom)
                {
                    _fValue = RandomUtils.range("NODE", m_fValue, m_fValueMax, "[SkillAction] Damage value");
                }
            }

            // The party-bound multiplier is applied before the rank multiplier, which changes
            // nothing for plain scaling but fixes the order of any rounding done by callers.
            if (!_bDontApplyEffects && m_bPartyBound)
            {
                _fValue *= SceneSingleton<GameCommon>.Instance.getBoundToPartyMultiplier();
            }

            // With no skill the value is returned unscaled. An unranked skill multiplies by 1, and
            // a ranked one by m_iRank + 1, so rank 0 leaves the value unchanged.
            return _oSkill == null ? _fValue : (_oSkill.m_bRanked ? _oSkill.m_iRank + 1 : 1) * _fValue;
        }

        public string getValueMaxString(Skill _oSkill, bool _bDontApplyEffects)
        {
            return getMaxValue(_oSkill, _bDontApplyEffects).ToString();
        }

        public string getValueMinString(Skill _oSkill, bool _bDontApplyEffects)
        {
            return getMinValue(_oSkill, _bDontApplyEffects).ToString();
        }

        /// <summary>
        /// Writes the raw base value directly; rank and the other multipliers are still applied
        /// when the value is read.
        /// </summary>
        public void setValue(float _f)
        {
            m_fValue = _f;
        }

        /// <summary>
        /// Adds to the raw base value, so later reads scale the new total by rank and the party
        /// multiplier.
        /// </summary>
        public void addValue(float _f)
        {
            m_fValue += _f;
        }

        public bool isCombatAction(eActionTypeCombat _eAction)
        {
            return m_bActionCombatOrNot && m_eActionTypeCombat == _eAction;
        }

        public bool isNotCombatAction(eActionTypeNotCombat _eAction)
        {
            return !m_bActionCombatOrNot && m_eActionTypeNotCombat == _eAction;
        }

        /// <summary>
        /// Tests NONE on whichever enum the combat flag selects.
        /// </summary>
        public bool isNone()
        {
            return m_bActionCombatOrNot ? m_eActionTypeCombat == eActionTypeCombat.NONE : m_eActionTypeNotCombat == eActionTypeNotCombat.NONE;
        }

        /// <summary>
        /// Equivalent to isNotCombatAction(ADD_RANDOM_EFFECT); calculateTarget uses this type to
        /// flag the random-status UI on the target.
        /// </summary>
        public bool isRandomStatus()
        {
            return !m_bActionCombatOrNot && m_eActionTypeNotCombat == eActionTypeNotCombat.ADD_RANDOM_EFFECT;
        }

        /// <summary>
        /// True only for the two material actions that read m_eMaterial.
        /// </summary>
        public bool isItemTypeVisible()
        {
            return isNotCombatAction(eActionTypeNotCombat.CREATE_MATERIALS) || isNotCombatAction(eActionTypeNotCombat.CONSUME_MATERIALS);
        }

        /// <summary>
        /// The set of types treated as damage by getValue, getDamage, getDamageAction and
        /// isOffensive.
        /// </summary>
        public bool isDamageAction()
        {
            return m_bActionCombatOrNot && (m_eActionTypeCombat == eActionTypeCombat.DAMAGE || m_eActionTypeCombat == eActionTypeCombat.PURIFY || m_eActionTypeCombat == eActionTypeCombat.PARTY_DAMAGE || m_eActionTypeCombat == eActionTypeCombat.DAMAGE_PER_STATUS);
        }

        public bool isPurify()
        {
            return isCombatAction(eActionTypeCombat.PURIFY);
        }

        /// <summary>
        /// True unless the action is NONE, a per-strength DAMAGE whose number comes from the
        /// strength table, or one of the listed types that the code handles without a configured
        /// amount.
        /// </summary>
        public bool isValueVisible()
        {
            return !isNone() && (!m_bDamagePerStrength || !isCombatAction(eActionTypeCombat.DAMAGE)) && !isNotCombatAction(eActionTypeNotCombat.LOSE_EQUIPMENT) && !isNotCombatAction(eActionTypeNotCombat.LOSE_SELECTED_EQUIPMENT) && !isNotCombatAction(eActionTypeNotCombat.INCREASE_ILLNESS) && !isNotCombatAction(eActionTypeNotCombat.SKIP_CAMPFIRE) && !isCombatAction(eActionTypeCombat.REMOVE_STATUS) && !isCombatAction(eActionTypeCombat.GRAB) && !isCombatAction(eActionTypeCombat.UNGRAB) && !isCombatAction(eActionTypeCombat.UNGRAB_ALL) && !isCombatAction(eActionTypeCombat.KILL) && !isCombatAction(eActionTypeCombat.HEAL_DAMAGE_DEALT) && !isCombatAction(eActionTypeCombat.DEFLECT_DAMAGE) && !isCombatAction(eActionTypeCombat.DESTROY) && !isNotCombatAction(eActionTypeNotCombat.LOSE_INFORMATION) && !isCombatAction(eActionTypeCombat.STUMBLE) && !isCombatAction(eActionTypeCombat.REMOVE_ENTITY_PART) && !isCombatAction(eActionTypeCombat.ENABLE_COLLIDERS) && !isCombatAction(eActionTypeCombat.CHANGE_LOCATION) && !isCombatAction(eActionTypeCombat.EXIT_HOLE) && !isNotCombatAction(eActionTypeNotCombat.ADD_COMPANION) && !isNotCombatAction(eActionTypeNotCombat.CHANGE_WEATHER) && !isNotCombatAction(eActionTypeNotCombat.DECREASE_HUNGER) && !isNotCombatAction(eActionTypeNotCombat.DECREASE_ILLNESS) && !isNotCombatAction(eActionTypeNotCombat.RECRUIT) && !isNotCombatAction(eActionTypeNotCombat.GAIN_RANDOM_ITEM) && !isNotCombatAction(eActionTypeNotCombat.PICK3_EQUIPMENT) && !isNotCombatAction(eActionTypeNotCombat.ADD_RANDOM_EFFECT);
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, the NONE check covers only the
        /// GAIN_RANDOM_ITEM test; a PICK3_EQUIPMENT action is never NONE, so the result equals
        /// either type check.
        /// </summary>
        public bool isItemSpawnerVisible()
        {
            return !isNone() && isNotCombatAction(eActionTypeNotCombat.GAIN_RANDOM_ITEM) || isNotCombatAction(eActionTypeNotCombat.PICK3_EQUIPMENT);
        }

        public bool isWeatherVisible()
        {
            return !isNone() && isNotCombatAction(eActionTypeNotCombat.CHANGE_WEATHER);
        }

        /// <summary>
        /// True for the actions that roll an amount between getValue and getMaxValue, including
        /// random damage that does not come from strength.
        /// </summary>
        public bool isValueMaxVisible()
        {
            return isNotCombatAction(eActionTypeNotCombat.CREATE_MATERIALS) || isNotCombatAction(eActionTypeNotCombat.CONSUME_MATERIALS) || isNotCombatAction(eActionTypeNotCombat.GIVE_RANDOM_MATERIAL) || isNotCombatAction(eActionTypeNotCombat.LOSE_RANDOM_RESOURCES) || (isDamageAction() && m_bDamageRandom && !m_bDamagePerStrength);
        }

        /// <summary>
        /// PARTY_DAMAGE is the only type that reads m_vAdventurersElected.
        /// </summary>
        public bool isPartyMembersVisible()
        {
            return isCombatAction(eActionTypeCombat.PARTY_DAMAGE);
        }

        public bool isCompanionVisible()
        {
            return isNotCombatAction(eActionTypeNotCombat.ADD_COMPANION);
        }

        public bool isDamagePerStatus()
        {
            return isCombatAction(eActionTypeCombat.DAMAGE_PER_STATUS);
        }

        /// <summary>
        /// These three types read m_eStatus to pick which status they count, decrease or remove.
        /// </summary>
        public bool isStatusShown()
        {
            return isCombatAction(eActionTypeCombat.DAMAGE_PER_STATUS) || isCombatAction(eActionTypeCombat.DECREASE_STATUS_STACK) || isCombatAction(eActionTypeCombat.REMOVE_STATUS);
        }

        /// <summary>
        /// Only REDUCE_RISK is shown as a percentage, which changes the formatting in both string
        /// getters.
        /// </summary>
        public bool isPercentual()
        {
            return isNotCombatAction(eActionTypeNotCombat.REDUCE_RISK);
        }

        public bool isGrab()
        {
            return isCombatAction(eActionTypeCombat.GRAB);
        }

        public bool isRandomItem()
        {
            return isNotCombatAction(eActionTypeNotCombat.LOSE_EQUIPMENT);
        }

        /// <summary>
        /// ADD_COOLDOWN reads m_oSkill to find the target's skill by ID.
        /// </summary>
        public bool showSkill()
        {
            return isCombatAction(eActionTypeCombat.ADD_COOLDOWN);
        }
    }

    /// <summary>
    /// Pairs a target with the Attack or Heal built for it during calculation. Each constructor
    /// sets only one of the two, leaving the other null, which getFirstAttack and getFirstHeal rely
    /// on when they search.
    /// </summary>
    public class ActionsAndEntities
    {
        public GameEntity m_oEntity;
        public Attack m_oAttack;
        public Heal m_oHeal;

        public ActionsAndEntities(GameEntity _oAttacked, Attack _oA)
        {
            m_oEntity = _oAttacked;
            m_oAttack = _oA;
        }

        public ActionsAndEntities(GameEntity _oAttacked, Heal _oH)
        {
            m_oEntity = _oAttacked;
            m_oHeal = _oH;
        }
    }

    /// <summary>
    /// Hit chance stored per target by calculateTarget so that previewTarget can read it back
    /// through getFirstAccuracy.
    /// </summary>
    public class AccuracyAndEntities
    {
        public GameEntity m_oEntity;
        public float _fAccuracy;

        public AccuracyAndEntities(GameEntity _oAttacked, float _fAcc)
        {
            m_oEntity = _oAttacked;
            _fAccuracy = _fAcc;
        }
    }

    /// <summary>
    /// Base accuracy fed to GameUtils.getTotalAccuracy. The attribute keeps data that was
    /// serialized under the old field name.
    /// </summary>
    [FormerlySerializedAs("m_fBasicAccuracy")]
    public float m_fAccuracy = 1f;
    public bool m_bOverrideAccuracy;
    public float m_fCriticalBonus;
    /// <summary>
    /// The actions run in list order on every target; getActions may reduce them to one random
    /// element.
    /// </summary>
    public List<Action> m_aoActions = new List<Action>();
    /// <summary>
    /// When set, each getActions call draws one action at random instead of returning the whole
    /// list.
    /// </summary>
    public bool m_bRandomAction;
    /// <summary>
    /// Inverted into the deadly flag passed to doAttack, and makes getDamage stop one point short
    /// of the target's life.
    /// </summary>
    public bool m_bNotDeadly;
    public bool m_bNoHitFX;
    /// <summary>
    /// Passed as _bDontApplyEffects to every Action value getter and into Attack and Heal, which
    /// suppresses owner and target bonuses.
    /// </summary>
    public bool m_bDontApplyEntityEffects;
    /// <summary>
    /// Inverted and passed to every Attack constructor as its on-hit trigger flag.
    /// </summary>
    public bool m_bDontTriggerOnHit;
    [NonSerialized]
    public bool m_bAddExtraAttackerCollidingDamage;
    /// <summary>
    /// Looks for a StepMove on this object or a parent, including inactive ones. True when that
    /// mover stumbles by itself, has a repel skill action, or this component has a STUMBLE action;
    /// false when no StepMove exists.
    /// </summary>
    public bool canStumble()
    {
        StepMove move = GetComponentInParent<StepMove>(true);
        return move != null && (move.m_bStumbles || move.m_oRepel.m_oRepelSkillAction != null || hasCombatAction(eActionTypeCombat.STUMBLE));
    }

    /// <summary>
    /// Base stumble strength, added to the owner's strength in getPushDamage and
    /// getStumbleStrength.
    /// </summary>
    public int m_iStumbleStrength;
    [SerializeField]
    private float m_fPushDistance;
    [SerializeField]
    private bool m_bStumbleDistancePerStrength = true;
    [SerializeField]
    private float m_fStumbleDamage = 4f;
    [SerializeField]
    private bool m_bStumbleDamagePerStrength;
    [SerializeReference]
    public List<ImpassModifier> m_aoModifiers = new List<ImpassModifier>();
    /// <summary>
    /// Attacks and heals built in calculate mode, one entry per target and action, removed one at a
    /// time by getFirstAttack / getFirstHeal.
    /// </summary>
    private List<ActionsAndEntities> m_aoActionsAndEntitiesList = new List<ActionsAndEntities>();
    /// <summary>
    /// Hit chances recorded by calculateTarget(bool), each removed when previewTarget reads it.
    /// </summary>
    private List<AccuracyAndEntities> m_aoAccuracyEntitiesList = new List<AccuracyAndEntities>();
    public bool m_bDirectContact;
    /// <summary>
    /// Last Attack built by any action, whether preview or execution; isFireAction reads its damage
    /// type.
    /// </summary>
    private Attack m_oAttack;
    private Heal m_oHeal;
    /// <summary>
    /// Set by calculateFixRandom and cleared by resetRandom. While set, applyToTarget uses
    /// m_fHitRandom instead of a fresh roll, and damage actions pass m_fCritRandom to
    /// Attack.setFixRandom.
    /// </summary>
    private bool m_bFixedRandom;
    private float m_fHitRandom;
    private float m_fCritRandom;
    /// <summary>
    /// Cache filled lazily by getSkill; some action cases read it directly when passing it to
    /// Attack, so it stays null there until getSkill has run once.
    /// </summary>
    private Skill m_oSkill;
    [SerializeField]
    private eActionResult m_eActionResult;
    [SerializeField]
    private TargetingScope m_oTargeterAndTargeted;
    /// <summary>
    /// Static, so it is shared by every instance. While it is true, canReceiveContact refuses
    /// contact unless the caller forces it.
    /// </summary>
    public static bool m_bOnContactApplied;
    /// <summary>
    /// Scratch child object where statuses are duplicated before they are handed to targets;
    /// addSkillActionPerks destroys its extra components at the end of every call.
    /// </summary>
    private GameObject m_oDuplicatedHolder;

    /// <summary>
    /// Turns off the fixed rolls so the next applyToTarget draws its hit roll again; the stored
    /// values themselves are left unchanged.
    /// </summary>
    public void resetRandom()
    {
        m_bFixedRandom = false;
    }

    /// <summary>
    /// Gives only the per-strength actions the entity to compare strength against. Passing null
    /// returns them to using the target that getValue receives.
    /// </summary>
    public void setMovedEntity(GameEntity _oMovedEntity)
    {
        foreach (Action action in m_aoActions)
        {
            if (action.m_bDamagePerStrength)
            {
                action.m_oMovedEntity = _oMovedEntity;
            }
        }
    }

    /// <summary>
    /// Creates the holder before any duplication happens, since addSkillActionPerks and
    /// DECREASE_STATUS_UPON_AND_ADD_EQUAL parent their copies under it.
    /// </summary>
    private void Awake()
    {
        m_oDuplicatedHolder = Utils.createChild(transform, "holder").gameObject;
    }

    /// <summary>
    /// Searches this object and its parents, inactive ones included, and caches the first Skill
    /// found; a null result is searched again on the next call.
    /// </summary>
    public Skill getSkill()
    {
        if (m_oSkill == null)
        {
            m_oSkill = GetComponentInParent<Skill>(true);
        }
        return m_oSkill;
    }

    /// <summary>
    /// Distance a stumble pushes the target. In per-strength mode it is the table distance for the
    /// skill strength against the performer plus the owner's PushDistance modifier, and it is 0
    /// when there is no owner. Otherwise it is the fixed distance plus the modifier, for example 2
    /// + 1 = 3.
    /// </summary>
    public float getPushDistance(GameEntity _oOwner, GameEntity _oPerformer)
    {
        if (m_bStumbleDistancePerStrength)
        {
            float distance = 0;
            if (_oOwner != null)
            {
                float fStrengthDifference = StepMove.getStrengthDifference(getSkill().m_fSkillStrength, _oOwner, _oPerformer);
                distance = SceneSingleton<CommonStats>.Instance.m_oPushThrowTable.getPushDistance(fStrengthDifference);
                distance += _oOwner.m_oModifiers.getEffectValue(eModifierStat.PushDistance);
            }
            return distance;
        }
        return m_fPushDistance + (_oOwner != null ? _oOwner.m_oModifiers.getEffectValue(eModifierStat.PushDistance) : 0f);
    }

    /// <summary>
    /// Damage a stumble deals. It starts from m_fStumbleDamage; in per-strength mode that is
    /// replaced by the table damage for (m_iStumbleStrength + owner strength) against the target,
    /// plus owner strength damage unless effects are suppressed. Any non-null target then adds its
    /// push/throw extra damage on top.
    /// </summary>
    public float getPushDamage(GameEntity _oOwner, GameEntity _oTarget)
    {
        float damage = m_fStumbleDamage;
        if (m_bStumbleDamagePerStrength)
        {
            float strength = m_iStumbleStrength;
            if (_oOwner != null)
            {
                strength += _oOwner.getStrength();
            }

            float fStrengthDifference = StepMove.getStrengthDifference(strength, _oOwner, _oTarget);
            damage = SceneSingleton<CommonStats>.Instance.m_oPushThrowTable.getDamageStrength(fStrengthDifference);
            if (!m_bDontApplyEntityEffects && _oOwner != null)
            {
                damage += _oOwner.getStrengthDamage();
            }
        }

        if (_oTarget != null) {
            damage += _oTarget.m_oPropellable.PushAndThrowExtraDamage;
        }

        return damage;
    }

    /// <summary>
    /// Base stumble strength plus the owner's strength, for example 2 + 3 = 5; with no owner only
    /// the base counts.
    /// </summary>
    public float getStumbleStrength(GameEntity _oOwner)
    {
        float strength = m_iStumbleStrength;
        if (_oOwner != null)
        {
            strength += _oOwner.getStrength();
        }
        return strength;
    }

    /// <summary>
    /// Random mode returns a new one-element list and draws again on each call, so callers should
    /// call it once per application. Otherwise it returns the live list itself, not a copy.
    /// </summary>
    public List<Action> getActions()
    {
        return m_bRandomAction ? new List<Action>() { RandomUtils.getRandomElement(m_aoActions, "NODE", "[SkillAction] Select action") } : m_aoActions;
    }

    /// <summary>
    /// Scans the full configured list, not getActions, so random-action mode still reports every
    /// configured type.
    /// </summary>
    public bool hasCombatAction(eActionTypeCombat _eActionTypeCombat)
    {
        for (int i = 0; i < m_aoActions.Count; i++)
        {
            if (m_aoActions[i].isCombatAction(_eActionTypeCombat))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Disposes the previous scope before replacing it, so only one pair is marked at a time.
    /// </summary>
    void setTargetedAndTargeter(GameEntity _oPerformer, GameEntity _oTarget)
    {
        m_oTargeterAndTargeted?.Dispose();

        m_oTargeterAndTargeted = new TargetingScope(_oPerformer, _oTarget);
    }

    /// <summary>
    /// Disposes the current scope but keeps the reference, so setTargetedAndTargeter may later call
    /// Dispose on it again.
    /// </summary>
    public void cleanTargets()
    {
        if (m_oTargeterAndTargeted != null)
        {
            m_oTargeterAndTargeted.Dispose();
        }
    }

    /// <summary>
    /// Preview entry point. Hit chance is accuracy minus the target's dodge, clamped to 0..1; for
    /// example 0.9 - 0.2 = 0.7, and an undodgeable skill uses 1. The chance is stored before
    /// calculation so that previewTarget(bool) can read it later, and it is also passed as the crit
    /// chance.
    /// </summary>
    public void calculateTarget(GameEntity _oPerformer, GameEntity _oTarget, bool _bUndodgeable)
    {
        float fHitChance;
        if (_bUndodgeable)
        {
            fHitChance = 1f;
        }
        else
        {
            fHitChance = GameUtils.getTotalAccuracy(m_fAccuracy, _oPerformer, _oTarget, false, true);
            float fTargetDodge = _oTarget.hasCombat() ? _oTarget.m_oCombat.getDodge(false, true) : 0f;
            fHitChance = Mathf.Clamp01(fHitChance - fTargetDodge);
        }
        m_aoAccuracyEntitiesList.Add(new AccuracyAndEntities(_oTarget, fHitChance));
        calculateTarget(_oPerformer, _oTarget, fHitChance, fHitChance);
    }

    /// <summary>
    /// Calculate-mode pass over every action for one target. Sources are skipped entirely.
    /// Otherwise the hit chance is shown, and a positive chance runs preview perks and each combat
    /// action with _bCalculate true. The scope is disposed at the end.
    /// </summary>
    public void calculateTarget(GameEntity _oPerformer, GameEntity _oTarget, float _fHitChance, float _fHitChanceForCritic)
    {
        if (_oTarget.isSource())
        {
            return;
        }

        setTargetedAndTargeter(_oPerformer, _oTarget);

        if (_oTarget.hasCombat())
        {
            _oTarget.m_oCombat.setHitChanceData(_fHitChance);
        }

        if (_fHitChance > 0)
        {
            // Contact uses the static guard here (no force), so a contact already applied this
            // turn suppresses burning exchange in the preview.
            addSkillActionPerks(_oPerformer, _oTarget, true, canReceiveContact(_oTarget));

            for (int i = 0; i < m_aoActions.Count; i++)
            {
                Action oAction = m_aoActions[i];
                if (oAction.m_bActionCombatOrNot)
                {
                    calculateOrExecuteCombatAction(oAction, _oPerformer, _oTarget, _fHitChance, _fHitChanceForCritic, Vector2.zero, true);
                }
                else if (oAction.m_eActionTypeNotCombat == eActionTypeNotCombat.ADD_RANDOM_EFFECT)
                {
                    _oTarget.m_oElementUI?.setRandomStatus();
                }

                // Called once per action, inside the loop, whether or not that action did
                // anything.
                _oTarget.usedInPreview();
            }
        }

        cleanTargets();
    }

    /// <summary>
    /// _bUndodgeable is not read; the chance comes from the entry calculateTarget stored, which is
    /// removed here. With no stored entry the chance is 0, so only the damage data is shown.
    /// </summary>
    public void previewTarget(GameEntity _oPerformer, GameEntity _oTarget, bool _bUndodgeable)
    {
        previewTarget(_oPerformer, _oTarget, getFirstAccuracy(_oTarget));
    }

    /// <summary>
    /// Drives targeting feedback for one target. GRAB and PICK update the performer's grab preview
    /// and gamepad skill selection; REDUCE_RISK previews the campfire value; any positive chance
    /// marks the target as targeted.
    /// </summary>
    public void previewTarget(GameEntity _oPerformer, GameEntity _oTarget, float _fHitChance)
    {
        if (_oTarget.isSource())
        {
            return;
        }

        if (_fHitChance > 0)
        {
            for (int i = 0; i < m_aoActions.Count; i++)
            {
                Action oAction = m_aoActions[i];
                if (oAction.m_bActionCombatOrNot)
                {
                    switch (oAction.m_eActionTypeCombat)
                    {
                        case eActionTypeCombat.GRAB:
                        case eActionTypeCombat.PICK:
                            EntityStatePlanHuman.m_bShowPrePreview = false;
                            // Compared before the assignment so the grabbing skill list is rebuilt
                            // only when the previewed target changes; calls for the same target
                            // handle gamepad input instead.
                            bool bIsDifferent = _oPerformer.m_oCombat.m_oPreviewGrabActionTarget != _oTarget;

                            _oPerformer.m_oCombat.m_oPreviewGrabActionTarget = _oTarget;

                            if (_oPerformer.m_oCombat.isAdventurerTeam())
                            {
                                if (bIsDifferent)
                                {
                                    System.Collections.Generic.List<Skill> grabbingSkills = _oPerformer.m_oSkills.getAvailableGrabbingSkillsForTarget(_oTarget);

                                    SceneSingleton<CombatUI>.Instance.showGrabbingSkills(_oPerformer, grabbingSkills, _oPerformer.m_oSkills.getPassivesSkills(false), _oPerformer.m_oSkills.m_oActiveSkill.getAfterGrabbingAPs(), _oPerformer.m_oSkills.m_oActiveSkill.getSwiftAPsLeft());
                                }
                                else if (!GameUtils.isPressingAttackDirection() && !GameUtils.isPressingAddIntermediatePoint())
                                {
                                    if (EntityStatePlanHuman.m_oSkillSelectedWithGamepad != null)
                                    {
                                        // UIRight and UILeft pass false and true to
                                        // selectNextSkill, and UIDown resets the gamepad
                                        // selection; these run only when a skill is already
                                        // selected with the gamepad.
                                        if (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("UIRight", true))
                                        {
                                            EntityStatePlanHuman.selectNextSkill(false);
                                        }
                                        else if (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("UILeft", true))
                                        {
                                            EntityStatePlanHuman.selectNextSkill(true);
                                        }

                                        if (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("UIDown", true))
                                        {
                                            EntityStatePlanHuman.resetGamepadSkillSelected(true);
                                        }
                                    }

                                    // UIUp selects the first action UI entry, and only when at
                                    // least one exists.
                                    if (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("UIUp", true) && SceneSingleton<CombatUI>.Instance.m_aoAllActionsUI.Count > 0)
                                    {
                                        EntityStatePlanHuman.selectSkill(0);
                                    }
                                }
                            }

                            break;
                    }
                }
                else if (oAction.m_eActionTypeNotCombat == eActionTypeNotCombat.REDUCE_RISK)
                {
                    SceneSingleton<Campfire>.Instance.previewReduceRisk(oAction.getValue(getSkill(), m_bDontApplyEntityEffects), false);
                }
            }
            _oTarget.showUIAsTargeted(true);
        }
        else if (_oTarget.m_oElementUI != null)
        {
            // Zero chance: only damage data is shown, and only for targets that have an element
            // UI.
            _oTarget.m_oCombat.showDamageData();
        }
    }

    /// <summary>
    /// Execution entry point. Accuracy is computed with its last flag false, unlike the preview
    /// call, and dodge is not subtracted here because applyToTarget compares the roll against dodge
    /// itself.
    /// </summary>
    public void applyToTarget(GameEntity _oPerformer, GameEntity _oTarget, Vector2 _vHitPoint, bool _bUndodgeable)
    {
        float fHitChance = GameUtils.getTotalAccuracy(m_fAccuracy, _oPerformer, _oTarget, false, false);
        applyToTarget(_oPerformer, _oTarget, _vHitPoint, fHitChance, fHitChance, _bUndodgeable);
    }

    /// <summary>
    /// One switch for both modes: _bCalculate true writes tentative or preview state and records
    /// Attack/Heal objects, false applies the action for real. Types not listed do nothing.
    /// </summary>
    public void calculateOrExecuteCombatAction(Action oAction, GameEntity _oPerformer, GameEntity _oTarget, float _fHitChance, float _fHitChanceForCritic, Vector2 _vHitPoint, bool _bCalculate)
    {
        switch (oAction.m_eActionTypeCombat)
        {
            case eActionTypeCombat.DAMAGE:
            case eActionTypeCombat.DEFLECT_DAMAGE:
            case eActionTypeCombat.DAMAGE_PER_STATUS:
                {
                    // A new Attack replaces m_oAttack on each call. Contact is forced here, so the
                    // static guard does not block it.
                    m_oAttack = new Attack(_oPerformer, _oTarget, this, oAction, _fHitChance, _fHitChanceForCritic, _bCalculate, true, canReceiveContact(_oTarget, true), m_bDontApplyEntityEffects, !m_bDontTriggerOnHit, m_oSkill);
                    if (_bCalculate)
                    {
                        // Preview results are kept per target so getFirstAttack can return them
                        // later.
                        m_oAttack.calculate();
                        m_aoActionsAndEntitiesList.Add(new ActionsAndEntities(_oTarget, m_oAttack));
                    }
                    else
                    {
                        // Makes the crit outcome match the roll drawn by calculateFixRandom.
                        if (m_bFixedRandom)
                        {
                            m_oAttack.setFixRandom(m_fCritRandom);
                        }

                        m_oAttack.doAttack(_vHitPoint, m_bNoHitFX, !m_bNotDeadly);
                    }

                    break;
                }
            // Only runs on execution and only while camping; the preview pass does nothing for it.
            case eActionTypeCombat.PARTY_DAMAGE:
                {
                    if (!_bCalculate)
                    {
                        // Both the number of adventurers and the total damage are rolled. Damage
                        // runs between the integer-truncated getValue and getMaxValue.
                        int iAffected = RandomUtils.rangeInt(oAction.m_vAdventurersElected, "NODE", "[SkillAction] Number of adventurers for party damage");
                        float fValue = RandomUtils.rangeInt("NODE", (int)oAction.getValue(getSkill(), m_bDontApplyEntityEffects, _oTarget), (int)oAction.getMaxValue(getSkill(), m_bDontApplyEntityEffects, _oTarget), "[SkillAction] Damage for party damage");
                        List<GameEntity> aoAffected = new List<GameEntity>();

                        if (SceneSingleton<GameplayManager>.Instance.isCamping())
                        {
                            List<GameEntity> oCandidateList = new List<GameEntity>();
                            oCandidateList.AddRange(SceneSingleton<Campfire>.Instance.m_aoMembers);
                            if (!oAction.m_bCrystalAffected)
                            {
                                // Crystals are filtered out of the candidates unless the action
                                // allows them.
                                GameUtils.checkListWithLambda(oCandidateList, t => !t.isCrystal());
                            }
                            for (int i = 0; i < iAffected; i++)
                            {
                                // Picks distinct members. When candidates run out, iAffected
                                // shrinks to the number actually picked, so the split below
                                // divides among real targets.
                                if (oCandidateList.Count > i)
                                {
                                    aoAffected.Add(RandomUtils.getRandomWithoutRepeating(oCandidateList, aoAffected, "NODE", "[SkillAction] Select affected adventurer por PARTY_DAMAGE"));
                                }
                                else
                                {
                                    iAffected = i;
                                    break;
                                }
                            }

                            // Even split with the remainder handed out one point at a time.
                            // Example: 10 damage over 3 gives floor 3 and rest 1, so the targets
                            // take 4, 3 and 3.
                            float fDamageForAdventurer = Mathf.Floor(fValue / iAffected);
                            float fRest = (fValue % iAffected);

                            for (int i = 0; i < aoAffected.Count; i++)
                            {
                                // Each victim gets its own targeting scope and a fresh Attack
                                // built in execute mode.
                                setTargetedAndTargeter(_oPerformer, aoAffected[i]);

                                m_oAttack = new Attack(_oPerformer, aoAffected[i], this, oAction, _fHitChance, _fHitChanceForCritic, false, true, canReceiveContact(aoAffected[i], true), m_bDontApplyEntityEffects, !m_bDontTriggerOnHit, m_oSkill);
                                if (m_bFixedRandom)
                                {
                                    m_oAttack.setFixRandom(m_fCritRandom);
                                }

                                // The Attack's damage is overwritten after construction, so the
                                // split share replaces whatever the Attack computed itself.
                                m_oAttack.m_oDamage.m_fValue = fDamageForAdventurer;
                                if (fRest > 0)
                                {
                                    m_oAttack.m_oDamage.m_fValue++;
                                    fRest--;
                                }

                                m_oAttack.doAttack(_vHitPoint, m_bNoHitFX, !m_bNotDeadly);
                                if (getSkill() != null)
                                {
                                    // Stops the skill from picking the same entity again.
                                    getSkill().dontRepeatEntity(aoAffected[i]);
                                }
                            }
                        }
                    }

                    break;
                }
            case eActionTypeCombat.PURIFY:
                {
                    // Unholy targets take damage and healable targets are healed, each followed by
                    // its own event object on execution; a target that is neither is left alone.
                    if (_oTarget.isUnHoly())
                    {
                        m_oAttack = new Attack(_oPerformer, _oTarget, this, oAction, _fHitChance, _fHitChanceForCritic, _bCalculate, false, canReceiveContact(_oTarget, true), m_bDontApplyEntityEffects, !m_bDontTriggerOnHit, m_oSkill);
                        if (_bCalculate)
                        {
                            m_oAttack.calculate();
                            m_aoActionsAndEntitiesList.Add(new ActionsAndEntities(_oTarget, m_oAttack));
                        }
                        else
                        {
                            if (m_bFixedRandom)
                            {
                                m_oAttack.setFixRandom(m_fCritRandom);
                            }

                            m_oAttack.doAttack(_vHitPoint, m_bNoHitFX, !m_bNotDeadly);

                            HOCUtils.playHOCEvents(oAction.m_oOnPurifyDamageEvents);
                        }

                    }
                    else if (_oTarget.isHealable())
                    {
                        m_oHeal = new Heal(_oPerformer, _oTarget, this, oAction, _bCalculate);
                        if (_bCalculate)
                        {
                            m_oHeal.calculate();
                            m_aoActionsAndEntitiesList.Add(new ActionsAndEntities(_oTarget, m_oHeal));
                        }
                        else
                        {
                            m_oHeal.doHeal();

                            HOCUtils.playHOCEvents(oAction.m_oOnPurifyHealEvents);
                        }
                    }
                    break;
                }
            // Armor shred that spends temporary armor first. wasArmor is read before any change so
            // shred feedback appears only if the target had some armor.
            case eActionTypeCombat.SHRED:
                {
                    if (_oTarget.m_oCombat != null)
                    {
                        bool wasArmor = _oTarget.m_oCombat.getArmor() > 0 || _oTarget.m_oCombat.getTemporaryArmor(_bCalculate) > 0;
                        int value = oAction.getValueInt(getSkill(), m_bDontApplyEntityEffects);
                        if (_oTarget.m_oCombat.getTemporaryArmor(_bCalculate) > 0)
                        {
                            // Example: value 5 against 3 temporary armor leaves 2 for regular
                            // armor, while temporary armor is lowered by the full rounded value of
                            // 5.
                            value = Mathf.Max(0, value - _oTarget.m_oCombat.getTemporaryArmor(_bCalculate));
                            _oTarget.m_oCombat.addTemporaryArmor(-oAction.getValueInt(getSkill(), m_bDontApplyEntityEffects), _bCalculate);
                        }
                        if (value > 0)
                        {
                            _oTarget.m_oCombat.addArmor(-value, _bCalculate);
                        }

                        // The reported amount is what remained after temporary armor, even when
                        // that is 0.
                        if (!_bCalculate && wasArmor)
                        {
                            SceneSingleton<DamageManager>.Instance.doShred(_oTarget, value);
                        }
                    }
                    break;
                }
            // The preview shows damage equal to the target's current life. Execution builds an
            // Attack with crit rolls fixed at 0 and checks for game over outside the campfire.
            case eActionTypeCombat.KILL:
                {
                    if (_bCalculate)
                    {
                        _oTarget.m_oCombat.addTentativeDamage(_oPerformer, _oTarget.m_oCombat.m_fCurrentLife);
                        SceneSingleton<PreviewManager>.Instance.addEntity(_oTarget);
                    }
                    else
                    {
                        m_oAttack = new Attack(_oPerformer, _oTarget, this, oAction, _fHitChance, _fHitChanceForCritic, false, false, false, false, !m_bDontTriggerOnHit, m_oSkill);
                        m_oAttack.setFixRandom(0);
                        m_oAttack.doAttack(_vHitPoint, m_bNoHitFX, false);
                        if (!SceneSingleton<Campfire>.Instance.isInCampfire() && StateMachineSingleton<UpdateDialogue>.Instance != null)
                        {
                            StateMachineSingleton<UpdateDialogue>.Instance.checkGameOver();
                        }
                    }
                    break;
                }
            case eActionTypeCombat.HEAL_BLIGHT:
                {
                    // Clamped to the blight the target has; for example a heal of 10 on 6 blight
                    // removes 6, and a negative value becomes 0.
                    float fValue = Mathf.Clamp(oAction.getValue(getSkill(), m_bDontApplyEntityEffects), 0f, _oTarget.m_oHero.m_fBlight);
                    _oTarget.m_oHero.addBlight(-fValue, _bCalculate);
                    if (!_bCalculate)
                    {
                        // The bark event and the heal feedback happen only on execution.
                        SceneSingleton<BarkManager>.Instance.addEvent(new BarkEventOnReceiveHeal(fValue, _oPerformer, _oTarget, true, SceneSingleton<GameplayManager>.Instance.isCamping()));
                        SceneSingleton<DamageManager>.Instance.doHealBlight(_oTarget, fValue);
                    }
                    break;
                }
            case eActionTypeCombat.ADD_BLIGHT:
                {
                    // The null-conditional means targets without a hero component are skipped.
                    _oTarget.m_oHero?.addBlight(oAction.getValue(getSkill(), m_bDontApplyEntityEffects), _bCalculate);
                    break;
                }
            case eActionTypeCombat.GRAB:
            case eActionTypeCombat.PICK:
                {
                    if (_bCalculate)
                    {
                        SceneSingleton<AIManager>.Instance.takeGrab(_oTarget);
                        _oTarget.m_vFacingTo = _oPerformer.getPosition();

                        // Show the "attack interruption" because the target will hurt the performer if the performer interrupts the skill.
                        if (_oTarget.m_oSkills != null && !_oTarget.m_oSkills.hasMultiturnSkillExecuteInGrab())
                        {
                            _oTarget.m_oCombat.setAttackInterruptionUIToCancelPreview();
                        }
                    }
                    else
                    {
                        // Execution links both sides of the grab: the performer records it is
                        // grabbing and the target that it is grabbed.
                        _oPerformer.m_oCombat.setGrabbing(_oTarget);
                        _oTarget.m_oCombat.setGrabbed(_oPerformer);
                    }

                    break;
                }
            case eActionTypeCombat.UNGRAB:
                // Clears the grab link in both directions between the pair, in calculate or
                // execute mode.
                _oPerformer.m_oCombat.resetGrabFrom(_oTarget, _bCalculate);
                _oTarget.m_oCombat.resetGrabFrom(_oPerformer, _bCalculate);

                if (_bCalculate)
                {
                    _oTarget.m_vFacingTo = _oPerformer.getPosition();
                }

                break;
            case eActionTypeCombat.UNGRAB_ALL:
                // Removes every grab involving the target, not only those with the performer.
                _oTarget.m_oCombat.resetAllGrabs(_bCalculate);

                if (_bCalculate)
                {
                    _oTarget.m_vFacingTo = _oPerformer.getPosition();
                }

                break;
            // Healing runs only on targets that report themselves healable; HEAL_CRYSTAL below has
            // no such check.
            case eActionTypeCombat.HEAL:
                {
                    if (_oTarget.isHealable())
                    {
                        m_oHeal = new Heal(_oPerformer, _oTarget, this, oAction, _bCalculate);
                        if (_bCalculate)
                        {
                            m_oHeal.calculate();
                            m_aoActionsAndEntitiesList.Add(new ActionsAndEntities(_oTarget, m_oHeal));
                        }
                        else
                        {
                            m_oHeal.doHeal();
                        }
                    }
                    break;
                }
            case eActionTypeCombat.HEAL_CRYSTAL:
                {
                    m_oHeal = new Heal(_oPerformer, _oTarget, this, oAction, _bCalculate);
                    if (_bCalculate)
                    {
                        m_oHeal.calculate();
                        m_aoActionsAndEntitiesList.Add(new ActionsAndEntities(_oTarget, m_oHeal));
                    }
                    else
                    {
                        m_oHeal.doHeal();
                    }
                    break;
                }
            case eActionTypeCombat.HEAL_DAMAGE_DEALT:
                {
                    if (_oTarget.isHealable())
                    {
                        // The heal amount is the damage this skill has dealt to the target so far,
                        // taken from DamageManager rather than from the action's value.
                        m_oHeal = new Heal(_oPerformer, _oTarget, SceneSingleton<DamageManager>.Instance.getDamageDealtInThisSkill(_oTarget, _bCalculate), m_bDontApplyEntityEffects, _bCalculate);
                        if (_bCalculate)
                        {
                            m_oHeal.calculate();
                            m_aoActionsAndEntitiesList.Add(new ActionsAndEntities(_oTarget, m_oHeal));
                        }
                        else
                        {
                            m_oHeal.doHeal();
                        }
                    }
                    break;
                }
            case eActionTypeCombat.DECREASE_STATUS_STACK:
            case eActionTypeCombat.DECREASE_STATUS_UPON_AND_ADD_EQUAL:
                {
                    int iDecreasedValue = 0;
                    // Uses the raw m_fValue truncated to int, so rank and party multipliers do not
                    // apply here.
                    int iValueToDecrease = (int)oAction.m_fValue;
                    // Only levelled statuses of the configured type are candidates.
                    List<ImpassStatus> allStatus = GameUtils.mixWithLamba(
                            _oTarget.m_oModifiers.getAllStatus(),
                            s => ImpassStatus.hasLevel(s.m_eStatus) && oAction.m_eStatus == s.m_eStatus);

                    // decreaseStatusStack consumes iValueToDecrease by reference, so the loop
                    // stops once the requested amount has been removed across statuses.
                    for (int i = 0; i < allStatus.Count && iValueToDecrease > 0; i++)
                    {
                        iDecreasedValue += _oTarget.m_oModifiers.decreaseStatusStack(allStatus[i], ref iValueToDecrease, _bCalculate);
                    }

                    if (oAction.m_eActionTypeCombat == eActionTypeCombat.DECREASE_STATUS_UPON_AND_ADD_EQUAL)
                    {
                        if (iDecreasedValue > 0)
                        {
                            // The replacement status is duplicated under the holder and given a
                            // level equal to what was removed; for example 3 stacks removed gives
                            // a new status at level 3.
                            ImpassStatus oNewStatus = oAction.m_eChangeToImpassStatus.duplicate(m_oDuplicatedHolder) as ImpassStatus;
                            oNewStatus.setLevel(iDecreasedValue);

                            _oTarget.m_oModifiers.addStatus(oNewStatus, _bCalculate, false, eStatusAddingType.Default);
                        }
                    }
                    break;
                }
            case eActionTypeCombat.REMOVE_STATUS:
                {
                    // With m_bAllNegativeStatus, either one random negative status is removed (on
                    // execution only, so the preview shows no change) or every negative status is
                    // removed.
                    if (oAction.m_bAllNegativeStatus)
                    {
                        List<ImpassStatus> allStatus = GameUtils.mixWithLamba(_oTarget.m_oModifiers.getAllStatus(), s => s.isNegative());
                        if (oAction.m_bRandomStatus)
                        {
                            if (!_bCalculate)
                            {
                                _oTarget.m_oModifiers.deleteStatus(RandomUtils.getRandomElement(allStatus, "NODE", "[SkillAction] Remove status"), false, true);
                            }
                        }
                        else
                        {
                            for (int i = 0; i < allStatus.Count; i++)
                            {
                                _oTarget.m_oModifiers.deleteStatus(allStatus[i], _bCalculate, true);
                            }
                        }
                    }
                    else
                    {
                        // Linked statuses are removed through the performer's link with this
                        // target, and the performer is marked as used in the preview as well.
                        if (oAction.m_eStatus == eStatus.VitalLink || oAction.m_eStatus == eStatus.Taunted || oAction.m_eStatus == eStatus.DemonLink)
                        {
                            _oPerformer.m_oModifiers.removeLinkedStatusWithEntity(_oTarget, _bCalculate, oAction.m_eStatus, true);
                            _oPerformer.usedInPreview();
                        }
                        else
                        {
                            _oTarget.m_oModifiers.deleteStatus(oAction.m_eStatus, _bCalculate, true);
                        }
                    }
                    break;
                }
            // Execution only: the target flees from the performer's XZ position using the action
            // value.
            case eActionTypeCombat.FLEE:
                {
                    if (!_bCalculate)
                    {
                        _oTarget.fleeFrom(_oPerformer.posXZ(), oAction.getValue(getSkill(), m_bDontApplyEntityEffects));
                    }
                    break;
                }
            case eActionTypeCombat.QUICKSTEP:
                {
                    if (_bCalculate)
                    {
                        // QUICKSTEP and SHOCK pass the raw m_fValue to CombatManager, which
                        // handles both preview and execution.
                        StateMachineSingleton<CombatManager>.Instance.calculateQuickstep(_oTarget, _oPerformer, oAction.m_fValue);
                    }
                    else
                    {
                        StateMachineSingleton<CombatManager>.Instance.executeQuickstep(_oTarget, _oPerformer, oAction.m_fValue);
                    }
                    break;
                }
            case eActionTypeCombat.SHOCK:
                {
                    if (_bCalculate)
                    {
                        StateMachineSingleton<CombatManager>.Instance.calculateShock(_oTarget, _oPerformer, oAction.m_fValue);
                    }
                    else
                    {
                        StateMachineSingleton<CombatManager>.Instance.executeShock(_oTarget, _oPerformer, oAction.m_fValue);
                    }
                    break;
                }
            // Destination is the target pushed along the performer-to-target direction. Example:
            // performer (0,0), target (3,4), distance 2 gives direction (0.6,0.8) and destination
            // (4.2,5.6).
            case eActionTypeCombat.STUMBLE:
                {
                    Vector2 oDestination = _oTarget.getPosition();
                    Vector2 p = (oDestination - _oPerformer.getPosition()).normalized;
                    oDestination += p * getPushDistance(_oPerformer, _oTarget);
                    // Stumble strength is the performer's strength plus the rounded action value,
                    // independent of getStumbleStrength.
                    float strength = _oPerformer.getStrength() + oAction.getValueInt(getSkill(), m_bDontApplyEntityEffects);

                    if (_bCalculate)
                    {
                        StateMachineSingleton<CombatManager>.Instance.calculateStumble(_oTarget, _oPerformer, oDestination, getPushDamage(_oPerformer, _oTarget), strength);
                    }
                    else
                    {
                        StateMachineSingleton<CombatManager>.Instance.executeStumble(_oTarget, _oPerformer, oDestination, getPushDamage(_oPerformer, _oTarget), strength);
                    }
                    break;
                }
            case eActionTypeCombat.ADD_COOLDOWN:
                {
                    if (!_bCalculate)
                    {
                        // Looks the configured skill up by ID on the target, so the cooldown
                        // changes the target's own instance; nothing happens if the target lacks
                        // it.
                        Skill oSkillToModify = GameUtils.getSkillByID(_oTarget, oAction.m_oSkill.ID);
                        if (oSkillToModify != null)
                        {
                            oSkillToModify.addCooldown(oAction.getValueInt(getSkill(), m_bDontApplyEntityEffects));
                        }
                    }
                    break;
                }
            // The preview shows lethal damage; execution only queues the target in the skill's
            // destroy list.
            case eActionTypeCombat.DESTROY:
                {
                    if (_bCalculate)
                    {
                        _oTarget.m_oCombat.addTentativeDamage(_oPerformer, _oTarget.m_oCombat.m_fCurrentLife);
                        SceneSingleton<PreviewManager>.Instance.addEntity(_oTarget);
                    }
                    else
                    {
                        getSkill().m_aoToDestroyEntities.Add(_oTarget);
                    }
                    break;
                }
            case eActionTypeCombat.REMOVE_ENTITY_PART:
                {
                    if (!_bCalculate)
                    {
                        // Removes one part carrying the configured tag.
                        _oTarget.m_oParts.removePartBy(oAction.m_sPartTag, 1);
                    }
                    break;
                }
            case eActionTypeCombat.ENABLE_COLLIDERS:
                {
                    if (!_bCalculate)
                    {
                        _oTarget.enableCollisions(oAction.m_bEnableOrDisableColliders);
                    }
                    break;
                }
            case eActionTypeCombat.CHANGE_LOCATION:
                {
                    if (!_bCalculate)
                    {
                        _oTarget.m_eEntityLocation = oAction.m_eEntityLocation;
                    }
                    break;
                }
            case eActionTypeCombat.EXIT_HOLE:
                {
                    if (!_bCalculate)
                    {
                        // Clears only the INSIDE_HOLE bit and leaves the other situation flags
                        // untouched.
                        _oTarget.m_eSituations &= ~eSituations.INSIDE_HOLE;
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// Applies the skill to one target. The hit check is rolled only when no result is stored, and
    /// that result then decides the branch for this call and for later calls until reset.
    /// </summary>
    public void applyToTarget(GameEntity _oPerformer, GameEntity _oTarget, Vector2 _vHitPoint, float _fHitChance, float _fHitChanceForCritic, bool _bUndodgeable)
    {
        if (_oTarget.isSource())
        {
            return;
        }

        // The scope is set before any action runs so that Attack, Heal and perks see the current
        // pair.
        setTargetedAndTargeter(_oPerformer, _oTarget);

        if (_oTarget != null)
        {
            // Taken once so that random-action mode uses the same chosen action for the effects
            // loop, the main loop and the DESTROY check below.
            List<Action> allAction = getActions();

            if (m_eActionResult == eActionResult.NOT_CALCULATED)
            {
                // The fixed roll from calculateFixRandom is reused when active; otherwise a new
                // roll is drawn.
                float fHitPercentage = m_bFixedRandom ? m_fHitRandom : RandomUtils.value("NODE", "[SkillAction] Target hit check");

                float fDodge = _oTarget.m_oCombat != null ? _oTarget.m_oCombat.getDodge(false, false) : 0;

                // Example with chance 0.8 and dodge 0.2: a roll of 0.5 hits, 0.7 is a dodge
                // because it only passes without dodge, and 0.9 misses.
                if (_bUndodgeable || fHitPercentage <= _fHitChance - fDodge)
                {
                    m_eActionResult = eActionResult.HIT;
                }
                else
                {
                    if (fDodge > 0 && fHitPercentage <= _fHitChance)
                    {
                        m_eActionResult = eActionResult.DODGE;
                    }
                    else
                    {
                        m_eActionResult = eActionResult.MISS;
                    }
                }
            }

            switch (m_eActionResult)
            {
                case eActionResult.HIT:
                    {
                        // IDs are stamped on GRAB modifiers before perks add them to the target.
                        for (int i = 0; i < allAction.Count; i++)
                        {
                            setEffects(allAction[i], _oPerformer);
                        }

                        // The static guard applies here, so contact perks fire only if no contact
                        // was already applied.
                        addSkillActionPerks(_oPerformer, _oTarget, false, canReceiveContact(_oTarget));

                        for (int i = 0; i < allAction.Count; i++)
                        {
                            Action oAction = allAction[i];
                            if (oAction.m_bActionCombatOrNot)
                            {
                                calculateOrExecuteCombatAction(oAction, _oPerformer, _oTarget, _fHitChance, _fHitChanceForCritic, _vHitPoint, false);
                            }
                            else
                            {
                                int min, max, amount;
                                switch (oAction.m_eActionTypeNotCombat)
                                {
                                    // Listed resource types add a random amount between the
                                    // truncated min and max. MapInfo creates map information
                                    // instead, and other materials do nothing.
                                    case eActionTypeNotCombat.CREATE_MATERIALS:
                                        switch (oAction.m_eMaterial)
                                        {
                                            case emItem.Gold:
                                            case emItem.Food:
                                            case emItem.Booze:
                                            case emItem.Wood:
                                            case emItem.Herbs:
                                            case emItem.Scrap:
                                            case emItem.EarthglassPieces:
                                            case emItem.StrandsOfTime:
                                                min = (int)oAction.getValue(getSkill(), m_bDontApplyEntityEffects);
                                                max = (int)oAction.getMaxValue(getSkill(), m_bDontApplyEntityEffects);
                                                amount = RandomUtils.rangeInt("NODE", min, max, "[SkillAction] Resource materials amount for CREATE_MATERIALS action");
                                                GameCommon.CurrentRun.addMaterials(oAction.m_eMaterial, amount);
                                                break;
                                            case emItem.MapInfo:
                                                StateMachineSingleton<MapManager>.Instance.MapInfoController.createMapInfo();
                                                break;
                                        }
                                        break;
                                    case eActionTypeNotCombat.GIVE_RANDOM_MATERIAL:
                                        // Picks among every emItem that reports itself a resource,
                                        // but only the six basic types get an amount; any other
                                        // pick adds nothing.
                                        emItem eRandomItem = RandomUtils.getRandomElement(((emItem[])Enum.GetValues(typeof(emItem))).Where(e => e.isResource()).ToArray(), "NODE", "[SkillAction] Select resource for GIVE_RANDOM_MATERIAL action");
                                        switch (eRandomItem)
                                        {
                                            case emItem.Gold:
                                            case emItem.Food:
                                            case emItem.Booze:
                                            case emItem.Wood:
                                            case emItem.Herbs:
                                            case emItem.Scrap:
                                                min = (int)oAction.getValue(getSkill(), m_bDontApplyEntityEffects);
                                                max = (int)oAction.getMaxValue(getSkill(), m_bDontApplyEntityEffects);
                                                amount = RandomUtils.rangeInt("NODE", min, max, "[SkillAction] Resource materials amount for GIVE_RANDOM_MATERIAL action");
                                                GameCommon.CurrentRun.addMaterials(eRandomItem, amount);
                                                break;
                                        }
                                        break;
                                    case eActionTypeNotCombat.CONSUME_MATERIALS:
                                        switch (oAction.m_eMaterial)
                                        {
                                            case emItem.Gold:
                                            case emItem.Food:
                                            case emItem.Booze:
                                            case emItem.Wood:
                                            case emItem.Herbs:
                                            case emItem.Scrap:
                                            case emItem.EarthglassPieces:
                                            case emItem.StrandsOfTime:
                                                min = (int)oAction.getValue(getSkill(), m_bDontApplyEntityEffects);
                                                max = (int)oAction.getMaxValue(getSkill(), m_bDontApplyEntityEffects);
                                                amount = RandomUtils.rangeInt("NODE", min, max, "[SkillAction] Resource materials amount for CONSUME_MATERIALS action");
                                                GameCommon.CurrentRun.consumeMaterials(oAction.m_eMaterial, amount);
                                                break;
                                        }
                                        break;
                                    case eActionTypeNotCombat.REDUCE_RISK:
                                        SceneSingleton<Campfire>.Instance.reduceRisk(oAction.getValue(getSkill(), m_bDontApplyEntityEffects), false);
                                        break;
                                    // Picks a random equipment (equipped or not, per m_bEquipped).
                                    // Feedback goes to the first campfire member when camping and
                                    // to the crystal otherwise, and the selection is then lost.
                                    case eActionTypeNotCombat.LOSE_EQUIPMENT:
                                        GameCommon.CurrentRun.selectRandomEquipment(oAction.m_bEquipped);
                                        if (GameCommon.CurrentRun.m_oSelectedEquipment != null)
                                        {
                                            GameEntity oAttacked;
                                            if (SceneSingleton<GameplayManager>.Instance.isCamping())
                                            {
                                                oAttacked = SceneSingleton<Campfire>.Instance.m_aoMembers[0];
                                            }
                                            else
                                            {
                                                oAttacked = StateMachineSingleton<CombatManager>.Instance.getCrystal();
                                            }
                                            SceneSingleton<DamageManager>.Instance.doItemLost(oAttacked, GameCommon.CurrentRun.m_oSelectedEquipment, 1);
                                        }
                                        GameCommon.CurrentRun.loseSelectedEquipment();
                                        break;
                                    // Uses whatever equipment was already selected on the run
                                    // rather than picking one.
                                    case eActionTypeNotCombat.LOSE_SELECTED_EQUIPMENT:
                                        if (GameCommon.CurrentRun.m_oSelectedEquipment != null)
                                        {
                                            GameEntity oAttacked;
                                            if (SceneSingleton<GameplayManager>.Instance.isCamping())
                                            {
                                                oAttacked = SceneSingleton<Campfire>.Instance.m_aoMembers[0];
                                            }
                                            else
                                            {
                                                oAttacked = StateMachineSingleton<CombatManager>.Instance.getCrystal();
                                            }
                                            SceneSingleton<DamageManager>.Instance.doItemLost(oAttacked, GameCommon.CurrentRun.m_oSelectedEquipment, 1);
                                        }
                                        GameCommon.CurrentRun.loseSelectedEquipment();
                                        break;
                                    case eActionTypeNotCombat.LOSE_RANDOM_RESOURCES:
                                        min = (int)oAction.getValue(getSkill(), m_bDontApplyEntityEffects);
                                        max = (int)oAction.getMaxValue(getSkill(), m_bDontApplyEntityEffects);
                                        // Rolls how many single units are lost, then draws a
                                        // resource type per unit from those the run currently
                                        // holds.
                                        int iResourcesLost = RandomUtils.rangeInt("NODE", min, max, "[SkillAction] Resource materials amount for LOSE_RANDOM_RESOURCES action");

                                        List<emItem> resourcesAvailable = Utils.getEnumList(emItem.Gold);
                                        List<(emItem, int)> lostResources = new List<(emItem, int)>();
                                        GameUtils.checkListWithLambda(resourcesAvailable, t => t.isResource() && GameCommon.CurrentRun.getMaterialQuantity(t) > 0);

                                        for (int k = 0; k < iResourcesLost; k++)
                                        {
                                            bool bAdd = true;
                                            emItem eToLose = RandomUtils.getRandomElement(resourcesAvailable, "NODE", "[SkillAction] Select resource for LOSE_RANDOM_RESOURCES action");
                                            // Tallies draws per type. Example: 3 draws of Wood,
                                            // Food, Wood become [(Wood,2),(Food,1)], giving one
                                            // consume and one feedback call per type.
                                            for (int j = 0; j < lostResources.Count; j++)
                                            {
                                                if (lostResources[j].Item1 == eToLose)
                                                {
                                                    lostResources[j] = (eToLose, lostResources[j].Item2 + 1);
                                                    bAdd = false;
                                                }
                                            }
                                            if (bAdd)
                                            {
                                                lostResources.Add((eToLose, 1));
                                            }
                                        }

                                        for (int k = 0; k < lostResources.Count; k++)
                                        {
                                            GameCommon.CurrentRun.consumeMaterials(lostResources[k].Item1, lostResources[k].Item2);

                                            GameEntity oAttacked;
                                            if (SceneSingleton<GameplayManager>.Instance.isCamping())
                                            {
                                                oAttacked = SceneSingleton<Campfire>.Instance.m_aoMembers[0];
                                            }
                                            else
                                            {
                                                oAttacked = StateMachineSingleton<CombatManager>.Instance.getCrystal();
                                            }
                                            SceneSingleton<DamageManager>.Instance.doItemLost(oAttacked, SceneSingleton<LootManager>.Instance.getResourceItem(lostResources[k].Item1), 1);
                                        }

                                        break;
                                    case eActionTypeNotCombat.INCREASE_ILLNESS:
                                        _oTarget.m_oCharacter.increaseIllness();
                                        _oTarget.m_oHero.checkIllnessStatus(true);
                                        break;
                                    case eActionTypeNotCombat.DECREASE_ILLNESS:
                                        _oTarget.m_oCharacter.decreaseIllness();
                                        _oTarget.m_oHero.checkIllnessStatus(true);
                                        break;
                                    // The target and any followers it added are queued for
                                    // destruction, and the character leaves the party.
                                    case eActionTypeNotCombat.FLEES:
                                        getSkill().m_aoToDestroyEntities.Add(_oTarget);
                                        if (_oTarget.m_aoCurrentFollowersAdded != null)
                                        {
                                            getSkill().m_aoToDestroyEntities.AddRange(_oTarget.m_aoCurrentFollowersAdded);
                                        }
                                        GameCommon.CurrentRun.m_oParty.removeCharacter(_oTarget.m_oCharacter);
                                        break;
                                    case eActionTypeNotCombat.EAT_EXTRA:
                                        SceneSingleton<Campfire>.Instance.eatExtra(_oTarget.m_oCharacter, oAction.getValueInt(getSkill(), m_bDontApplyEntityEffects));
                                        break;
                                    case eActionTypeNotCombat.SKIP_CAMPFIRE:
                                        // Marks dawn done, turns off every campfire light in the
                                        // scene and clears sounds. It then plays the biome's dawn
                                        // animation at normalized time 1, which jumps straight to
                                        // its end.
                                        SceneSingleton<Campfire>.Instance.m_bDawnDone = true;
                                        UnityEngine.Object.FindObjectsByType<CampfireLight>(FindObjectsSortMode.None).ToList().ForEach(delegate (CampfireLight oCampfireLight)
                                        {
                                            oCampfireLight.switchOff();
                                        });
                                        SceneSingleton<Campfire>.Instance.clearSounds();

                                        string sAnimationSet = "dawn_" + NodeInfo.NodeInfoMap.m_oBiome.ToString().ToLower();
                                        SceneSingleton<Campfire>.Instance.m_oSubScene.m_oLightConfiguration.enabled = true;
                                        SceneSingleton<Campfire>.Instance.m_oSubScene.m_oLightConfiguration.GetComponent<Animator>().Play(sAnimationSet, 0, 1);
                                        break;
                                    case eActionTypeNotCombat.DECREASE_HUNGER:
                                        _oTarget.m_oCharacter.decreaseHunger();
                                        _oTarget.m_oHero.checkHungryStatus(true);
                                        break;
                                    case eActionTypeNotCombat.ADD_COMPANION:
                                        // The companion prefab's GameEntity is handed to the
                                        // campfire, tied to this target.
                                        SceneSingleton<Campfire>.Instance.addCompanion(_oTarget, oAction.m_oCompanion.GetComponent<GameEntity>());
                                        break;
                                    case eActionTypeNotCombat.RECRUIT:
                                        handleRecruitAction();
                                        break;
                                    case eActionTypeNotCombat.GAIN_RANDOM_ITEM:
                                        Item oItem = oAction.m_oItemSpawner.getItem();
                                        // Used-item tracking is cleared right after the draw,
                                        // whether or not an item came out.
                                        ItemSpawner.cleanUsedItems();
                                        if (oItem != null)
                                        {
                                            GameCommon.CurrentRun.addItem(oItem, oAction.m_oItemSpawner.getQuantity());
                                            SceneSingleton<DamageManager>.Instance.doItem(_oPerformer, oItem, oAction.m_oItemSpawner.getQuantity());
                                        }
                                        else
                                        {
                                            // An empty spawner turns the stored result into MISS.
                                            // Later applyToTarget calls reuse that result until
                                            // reset, though the rest of this loop still runs.
                                            m_eActionResult = eActionResult.MISS;
                                        }
                                        break;
                                    case eActionTypeNotCombat.PICK3_EQUIPMENT:
                                        SceneSingleton<EquipmentManager>.Instance.showPick3Equipment(oAction.m_oItemSpawner);
                                        break;
                                    case eActionTypeNotCombat.ADD_RANDOM_EFFECT:
                                        // Adds one randomly chosen effect from the action's pool.
                                        _oTarget.m_oModifiers.addModifier(RandomUtils.getRandomElement(oAction.m_aoRandomEffects, "NODE", "[SkillAction] Select modifier for ADD_RANDOM_EFFECT"));
                                        break;
                                    case eActionTypeNotCombat.CHANGE_WEATHER:
                                        handleChangeWeatherAction(oAction);
                                        break;
                                    case eActionTypeNotCombat.LOSE_INFORMATION:
                                        StateMachineSingleton<MapManager>.Instance.MapInfoController.loseAllMapInfo();
                                        break;
                                    case eActionTypeNotCombat.LEVEL_UP_EQUIPMENT:
                                        SceneSingleton<EquipmentManager>.Instance.showLevelupEquipment();
                                        break;
                                }
                            }
                        }

                        if (getSkill() != null)
                        {
                            // A hit target is excluded from being picked again by the skill.
                            getSkill().dontRepeatEntity(_oTarget);
                        }

                        break;
                    }
                case eActionResult.DODGE:
                    SceneSingleton<DamageManager>.Instance.doDodge(_oTarget, _vHitPoint);
                    break;
                case eActionResult.MISS:
                    SceneSingleton<DamageManager>.Instance.doMiss(_oTarget);
                    break;
            }

            // Runs after the result switch, so every DESTROY action queues the target whether the
            // check hit, dodged or missed.
            for (int i = 0; i < allAction.Count; i++)
            {
                if (allAction[i].isCombatAction(eActionTypeCombat.DESTROY))
                {
                    getSkill().m_aoToDestroyEntities.Add(_oTarget);
                }
            }
        }
    }

    /// <summary>
    /// Only GRAB actions stamp this component's modifiers with the performer's instance ID. It
    /// reads the combat enum without checking the combat flag.
    /// </summary>
    private void setEffects(Action _oAction, GameEntity _oPerformer)
    {
        if (_oAction.m_eActionTypeCombat == eActionTypeCombat.GRAB)
        {
            foreach (ImpassModifier oModifier in m_aoModifiers)
            {
                oModifier.setID(_oPerformer.InstanceID);
            }
        }
    }

    /// <summary>
    /// Builds the recruit's character and adds it to the run. It then adds the last character in
    /// the saved run list to the campfire, and fires an event when the party is over its limit.
    /// </summary>
    private void handleRecruitAction()
    {
        Item oAdventurer = SceneSingleton<RecruitManager>.Instance.getRecruit();
        (oAdventurer as Adventurer).createGameCharacter();
        GameCommon.CurrentRun.addItem(oAdventurer);
        SceneSingleton<Campfire>.Instance.addAdventurer(DataManager.SaveDataRun.m_aoCharacters.Last());
        if (GameUtils.areThereTooManyPeople())
        {
            Singleton<EventManager>.Instance.TriggerEvent("adventurer_to_remove_start");
        }
    }

    /// <summary>
    /// Does nothing outside camping. Weather is unchecked for each member before the weather
    /// changes and rechecked afterwards, so old effects are removed and new ones applied in that
    /// order.
    /// </summary>
    private void handleChangeWeatherAction(Action _oAction)
    {
        if (!SceneSingleton<GameplayManager>.Instance.isCamping())
        {
            return;
        }

        for (int i = 0; i < SceneSingleton<Campfire>.Instance.m_aoMembers.Count; i++)
        {
            SceneSingleton<WeatherManager>.Instance.unCheckWeather(SceneSingleton<Campfire>.Instance.m_aoMembers[i]);
        }

        SceneSingleton<WeatherManager>.Instance.resetWeatherStuff(NodeInfo.NodeInfoMap.m_oBiome);
        SceneSingleton<WeatherManager>.Instance.m_eWeather = _oAction.m_eWeather;
        SceneSingleton<WeatherManager>.Instance.activateWeatherSceneStuff(NodeInfo.NodeInfoMap.m_oBiome);

        for (int i = 0; i < SceneSingleton<Campfire>.Instance.m_aoMembers.Count; i++)
        {
            SceneSingleton<WeatherManager>.Instance.checkWeather(SceneSingleton<Campfire>.Instance.m_aoMembers[i]);
        }
    }

    /// <summary>
    /// True when any modifier is a Burning status, or when the last Attack built carries the FIRE
    /// damage flag.
    /// </summary>
    public bool isFireAction()
    {
        for (int i = 0; i < m_aoModifiers.Count; i++)
        {
            ImpassStatus status = m_aoModifiers[i] as ImpassStatus;
            if (status != null && status.m_eStatus == eStatus.Burning)
            {
                return true;
            }
        }

        return m_oAttack != null && m_oAttack.m_oDamage.m_eDamageType.HasFlag(eDamageType.FIRE);
    }

    /// <summary>
    /// Sums the value of every damage action; random ones roll again on each call. Not-deadly
    /// skills cap the sum at current life minus one, for example life 10 and sum 15 give 9, and
    /// life 1 gives 0.
    /// </summary>
    public float getDamage(GameEntity _oT)
    {
        float returnDamage = 0f;
        for (int i = 0; i < m_aoActions.Count; i++)
        {
            if (m_aoActions[i].isDamageAction())
            {
                returnDamage += m_aoActions[i].getValue(getSkill(), m_bDontApplyEntityEffects);
            }
        }

        if (m_bNotDeadly)
        {
            return Mathf.Min(returnDamage, _oT.m_oCombat.m_fCurrentLife - 1 != 0 ? _oT.m_oCombat.m_fCurrentLife - 1 : 0);
        }
        else
        {
            return returnDamage;
        }
    }

    /// <summary>
    /// Forced calls only need direct contact; unforced ones also require that no contact has been
    /// applied yet according to the static flag.
    /// </summary>
    private bool canReceiveContact(GameEntity _oTarget, bool _bForce = false)
    {
        if (_bForce)
        {
            return m_bDirectContact;
        }
        else
        {
            return m_bDirectContact && !m_bOnContactApplied;
        }
    }

    /// <summary>
    /// Returns the first damage action in list order, or logs an error and returns null when there
    /// is none.
    /// </summary>
    public Action getDamageAction()
    {
        for (int i = 0; i < m_aoActions.Count; i++)
        {
            if (m_aoActions[i].isDamageAction())
            {
                return m_aoActions[i];
            }
        }

        Deb.logError("no damage actions, tell Robin");
        return null;
    }

    /// <summary>
    /// Draws the hit roll, then the crit roll, and keeps both until resetRandom, so preview and
    /// execution can share the same outcome.
    /// </summary>
    public void calculateFixRandom()
    {
        m_bFixedRandom = true;
        m_fHitRandom = RandomUtils.value("NODE", "[SkillAction] calculate hit");
        m_fCritRandom = RandomUtils.value("NODE", "[SkillAction] calculate crit");
    }

    /// <summary>
    /// True as soon as any configured action is a damage type.
    /// </summary>
    public bool isOffensive()
    {
        for (int i = 0; i < m_aoActions.Count; i++)
        {
            if (m_aoActions[i].isDamageAction())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True when any action's combat type reports itself a heal.
    /// </summary>
    public bool isCurative()
    {
        for (int i = 0; i < m_aoActions.Count; i++)
        {
            if (m_aoActions[i].m_eActionTypeCombat.isHealAction())
            {
                return true;
            }
        }
        return false;
    }

    public eActionResult getActionResult()
    {
        return m_eActionResult;
    }

    /// <summary>
    /// These setters let callers force the outcome; setNotCalculated makes the next applyToTarget
    /// roll again.
    /// </summary>
    public void setHit()
    {
        m_eActionResult = eActionResult.HIT;
    }

    public void setDodge()
    {
        m_eActionResult = eActionResult.DODGE;
    }

    public void setMiss()
    {
        m_eActionResult = eActionResult.MISS;
    }

    public void setNotCalculated()
    {
        m_eActionResult = eActionResult.NOT_CALCULATED;
    }

    /// <summary>
    /// Returns the first stored chance for the entity and removes it, so each chance is read once;
    /// 0 when none is stored.
    /// </summary>
    private float getFirstAccuracy(GameEntity _oE)
    {
        float fAccuracy = 0;
        for (int i = 0; i < m_aoAccuracyEntitiesList.Count; i++)
        {
            if (m_aoAccuracyEntitiesList[i].m_oEntity == _oE)
            {
                fAccuracy = m_aoAccuracyEntitiesList[i]._fAccuracy;
                m_aoAccuracyEntitiesList.RemoveAt(i);
                break;
            }
        }

        return fAccuracy;
    }

    /// <summary>
    /// Removes and returns the first preview Attack stored for the entity, skipping heal entries;
    /// null if none.
    /// </summary>
    private Attack getFirstAttack(GameEntity _oE)
    {
        Attack oReturn = null;
        for (int i = 0; i < m_aoActionsAndEntitiesList.Count; i++)
        {
            if (m_aoActionsAndEntitiesList[i].m_oAttack != null && m_aoActionsAndEntitiesList[i].m_oEntity == _oE)
            {
                oReturn = m_aoActionsAndEntitiesList[i].m_oAttack;
                m_aoActionsAndEntitiesList.RemoveAt(i);
                break;
            }
        }

        return oReturn;
    }

    /// <summary>
    /// Heal counterpart of getFirstAttack, returning null when no heal was stored for the entity.
    /// </summary>
    private Heal getFirstHeal(GameEntity _oE)
    {
        Heal oReturn = null;
        for (int i = 0; i < m_aoActionsAndEntitiesList.Count; i++)
        {
            if (m_aoActionsAndEntitiesList[i].m_oHeal != null && m_aoActionsAndEntitiesList[i].m_oEntity == _oE)
            {
                oReturn = m_aoActionsAndEntitiesList[i].m_oHeal;
                m_aoActionsAndEntitiesList.RemoveAt(i);
                break;
            }
        }

        return oReturn;
    }

    /// <summary>
    /// Applies this skill's on-contact extras to a target in preview or for real. It registers the
    /// contact, exchanges burning on direct contact, then adds each configured status, effect or
    /// on-event skill. In camp or store, persistent copies go onto the character. The scratch
    /// holder is cleared at the end.
    /// </summary>
    public void addSkillActionPerks(GameEntity _oPerformer, GameEntity _oTarget, bool _bPreview, bool _bDirectContact)
    {
        StateMachineSingleton<CombatManager>.Instance.addContactedEntity(_oTarget, getSkill());

        if (_oTarget.hasModifiersComponent())
        {
            // Burning spreads both ways on direct contact. The target's burning is captured first,
            // so the performer receives the target's earlier status rather than the one just
            // passed to it.
            if (_bDirectContact && _oPerformer != _oTarget)
            {
                ImpassStatus oBurning_OfTarget = _oTarget.m_oModifiers.getStatus(eStatus.Burning, _bPreview);

                if (_oPerformer.m_oModifiers.hasStatus(eStatus.Burning, _bPreview))
                {
                    _oTarget.m_oModifiers.addStatus(_oPerformer.m_oModifiers.getStatus(eStatus.Burning, _bPreview), _bPreview, false, eStatusAddingType.Greater);
                }

                if (oBurning_OfTarget != null)
                {
                    _oPerformer.m_oModifiers.addStatus(oBurning_OfTarget, _bPreview, false, eStatusAddingType.Greater);
                }
            }

            for (int t = 0; t < m_aoModifiers.Count; t++)
            {
                ImpassStatus status = m_aoModifiers[t] as ImpassStatus;
                if (status != null)
                {
                    // Duplicated under the holder so that scaling the level or turns does not
                    // touch the configured modifier.
                    ImpassStatus statusToAdd = status.duplicate(m_oDuplicatedHolder) as ImpassStatus;

                    if (statusToAdd.isStackable())
                    {
                        float fStackLevel = statusToAdd.getLevel();

                        // Stackable statuses scale their level by 1 plus two performer stats.
                        // Example: level 3 with a combined bonus of 0.5 gives ceil(4.5) = 5.
                        float fDuration = 1 + (_oPerformer.m_oModifiers.getEffectValue(eModifierStat.StatusStackMultiplier100, false, _bPreview)
                                                + _oPerformer.m_oModifiers.getEffectValue(eModifierStat.StatusStackOrDurationMultiplier100, false, _bPreview));
                        statusToAdd.setLevel(Mathf.CeilToInt(fStackLevel * fDuration));
                    }
                    else
                    {
                        float fDuration = 1;
                        // Non-stackable statuses scale their turns by 1 plus only the shared
                        // stack-or-duration stat.
                        fDuration += _oPerformer.m_oModifiers.getEffectValue(eModifierStat.StatusStackOrDurationMultiplier100, false, _bPreview);
                        statusToAdd.multiplyTurns(fDuration);
                    }

                    if (statusToAdd.m_eStatus == eStatus.VitalLink || statusToAdd.m_eStatus == eStatus.Taunted || statusToAdd.m_eStatus == eStatus.DemonLink)
                    {
                        if (!_bPreview)
                        {
                            // Only real applications get a random ID; previews leave the ID as
                            // duplicated.
                            string sStatus = RandomUtils.getInt("status", "[SkillAction] Status ID").ToString();
                            statusToAdd.setID(sStatus);
                        }

                        // The target's copy links back to the performer. Vital and demon links
                        // also add the status to the performer, linked to the target; Taunted
                        // stays on the target only.
                        statusToAdd.m_oLinkedEntity = _oPerformer;
                        _oTarget.m_oModifiers.addStatus(statusToAdd, _bPreview, false, eStatusAddingType.Default);

                        if (statusToAdd.m_eStatus == eStatus.VitalLink || statusToAdd.m_eStatus == eStatus.DemonLink)
                        {
                            statusToAdd.m_oLinkedEntity = _oTarget;
                            _oPerformer.m_oModifiers.addStatus(statusToAdd, _bPreview, false, eStatusAddingType.Default);
                        }
                        if (!_bPreview)
                        {
                            if (statusToAdd.m_eStatus == eStatus.VitalLink)
                            {
                                StateMachineSingleton<CombatManager>.Instance.setVitalLinkUI(_oTarget, _oPerformer);
                            }
                            else if (statusToAdd.m_eStatus == eStatus.Taunted)
                            {
                                StateMachineSingleton<CombatManager>.Instance.setTauntedUI(_oTarget, _oPerformer);
                            }
                            else if (statusToAdd.m_eStatus == eStatus.DemonLink)
                            {
                                StateMachineSingleton<CombatManager>.Instance.setDemonLinkUI(_oTarget, _oPerformer);
                            }
                        }
                    }
                    else
                    {
                        _oTarget.m_oModifiers.addStatus(statusToAdd, _bPreview, false, eStatusAddingType.Default);

						// In camp or store an extra copy duplicated onto the target object is
						// stored on the character, beyond the combat modifiers.
						if (!_bPreview && (SceneSingleton<GameplayManager>.Instance.isCamping() || SceneSingleton<GameplayManager>.Instance.isInStore()))
						{
							ImpassStatus modifier = (ImpassStatus)statusToAdd.duplicate(_oTarget.gameObject);
							_oTarget.m_oCharacter.addStatus(modifier);
						}
					}
                }
                else
                {
                    ImpassEffect effectAction = m_aoModifiers[t] as ImpassEffect;

                    if (effectAction != null)
                    {
                        // The returned instance is used below to find a skill the effect added.
                        ImpassEffect oAdded = _oTarget.m_oModifiers.addEffect(effectAction, _bPreview);
                        
                        if (!_bPreview)
                        {
                            if (SceneSingleton<GameplayManager>.Instance.isCamping() || SceneSingleton<GameplayManager>.Instance.isInStore())
                            {
                                ImpassEffect modifier = (ImpassEffect)effectAction.duplicate(_oTarget.gameObject);
                                _oTarget.m_oCharacter.addEffect(modifier);
                            }

                            if (effectAction.isShownInUI())
                            {
                                SceneSingleton<DamageManager>.Instance.setModifiersNumbers(effectAction, _oTarget, true);
                            }

                            // A skill added by the effect is flagged with m_bNotFromEvent when the
                            // target has it.
                            if (oAdded.addsSkill())
                            {
                                Skill o = GameUtils.getSkillByID(_oTarget, oAdded.m_oSkill.ID);
                                if (o != null)
                                {
                                    o.m_bNotFromEvent = true;
                                }
                            }
                        }
                            
                    }
                    else
                    {
                        ImpassOnEventSkill oImpassOnEventSkill = m_aoModifiers[t] as ImpassOnEventSkill;
                        // On-event skills are created only on real application, with the target
                        // passed as both arguments; previews skip them.
                        if (oImpassOnEventSkill != null && !_bPreview)
                        {
                            oImpassOnEventSkill.createEventSkill(_oTarget, _oTarget);
                            if (SceneSingleton<GameplayManager>.Instance.isCamping() || SceneSingleton<GameplayManager>.Instance.isInStore())
							{
                                ImpassOnEventSkill modifier = (ImpassOnEventSkill)oImpassOnEventSkill.duplicate(_oTarget.gameObject);
								_oTarget.m_oCharacter.addOnEventSkill(modifier);
							}
						}
                    }

                }
            }
        }

        // Every real application while camping raises a buff bark, whether or not the target has a
        // modifiers component.
        if (!_bPreview && SceneSingleton<GameplayManager>.Instance.isCamping())
        {
            SceneSingleton<BarkManager>.Instance.addEvent(new BarkEventOnReceiveBuffCampfire(_oTarget, _oTarget));
        }


        // Index 0 is the holder's Transform, which GetComponents returns first and which cannot be
        // destroyed. Every other component, meaning the duplicates made during this call or
        // earlier, is destroyed.
        Component[] allComponents = m_oDuplicatedHolder.GetComponents(typeof(Component));
        for (int i = 1; i < allComponents.Length; i++)
        {
            Destroy(allComponents[i]);
        }
    }
}
