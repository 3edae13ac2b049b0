/*
 * Models a single hit from an optional attacker on a target and drives both the preview pass and
 * the real hit. Construction copies the incoming damage and, when effects apply, rewrites its
 * damage type from the attacker's modifiers and scales its value by the target's immunities,
 * weaknesses and resistances. calculate() runs the preview side: tentative damage, preview armor
 * and histories, preview event skills. doAttack() runs the real side: the critical roll, armor,
 * real histories, event skills, barks and damage display. Both passes fan out to vital-linked
 * entities and to zone propagation, guarded by a static flag shared by every instance.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

public class Attack
{
    public enum eHitType
    {
        Normal,
        OnMove
    }

    public GameEntity m_oAttacker;
    public GameEntity m_oTarget;
    /// <summary>
    /// The attack's own copy of the damage; constructors build it with new Damage, so later changes
    /// here do not touch the caller's Damage.
    /// </summary>
    public Damage m_oDamage;
    private Skill m_oSkill;
    /// <summary>
    /// When true, doAttack uses m_fCritRandom as the critical roll in place of a random draw.
    /// </summary>
    private bool m_bFixedRandom;
    /// <summary>
    /// Only controls whether the hit spends the target's temporary armor; the damage is reduced by
    /// armor in both calculate and doAttack regardless of this flag.
    /// </summary>
    private bool m_bUseArmor;
    private bool m_bIsMelee;
    private bool m_bApplyEffects;
    private bool m_bDirectHitting;
    private float m_fCritRandom;
    [System.NonSerialized]
    public eHitType m_eAttackType;
    /// <summary>
    /// Sub-attacks created by calculate() for vital-linked entities; doAttack builds its linked
    /// attacks without storing them here.
    /// </summary>
    private List<Attack> m_aoVitalLinkAttacks = new List<Attack>();
    public eHitImpactType m_eHitImpactType = eHitImpactType.None;

    /// <summary>
    /// Static re-entrancy guard shared by all attacks: while one attack is inside
    /// checkZonePropagatingOnHit, any attack started from there skips its own zone propagation, so
    /// propagation does not recurse.
    /// </summary>
    public static bool m_bPropagate = false;

    /// <summary>
    /// Light constructor used for vital-link sub-attacks: it applies no modifiers, leaves
    /// m_bUseArmor and m_bApplyEffects false, so the linked hit spends no armor and fires no event
    /// skills.
    /// </summary>
    public Attack(GameEntity _oAttacker, GameEntity _oTarget, Damage _oDamage)
    {
        m_oAttacker = _oAttacker;
        m_oTarget = _oTarget;
        m_oDamage = new Damage(_oDamage);
        // The vital-link share is assigned explicitly after the copy; the callers set it per
        // linked entity on a reused Damage just before this constructor runs.
        m_oDamage.m_fVitalLink = _oDamage.m_fVitalLink;

        if (m_oTarget.m_oCombat != null)
        {
            m_oTarget.m_oCombat.setHitChanceData(m_oDamage.m_fAccuracy);
        }
    }

    /// <summary>
    /// Skill-driven constructor: the base value is the action's value plus, when the skill action
    /// asks for it, the attacker's colliding extra damage, and the not-deadly flag travels with the
    /// target's current life (0 without a combat component); armor is used only when both the
    /// caller and usesArmor agree.
    /// </summary>
    public Attack(GameEntity _oAttacker, GameEntity _oTarget, SkillAction _oSkillAction, SkillAction.Action _oAction, float _fHitChance, float _fHitChanceForCritic, bool _bPreview, bool _bUseArmor, bool _bIsMelee, bool _bDontApplyEffects, bool _bDirectHitting, Skill _oSkill)
        : this(
        _oAttacker,
        _oTarget,
        new Damage(
               _oAction.getValue(_oSkillAction.getSkill(), _oSkillAction.m_bDontApplyEntityEffects, _oTarget)
                + (_oSkillAction.m_bAddExtraAttackerCollidingDamage && _oAttacker != null && _oAttacker.m_oCollidable != null ? _oAttacker.m_oCollidable.m_fCollidingExtraDamage : 0f),
               _oAction.m_eDamageType,
               _fHitChance,
               _fHitChanceForCritic,
               (_oSkillAction.m_bNotDeadly, _oTarget.m_oCombat ? _oTarget.m_oCombat.m_fCurrentLife : 0f)
               ),
        !_bDontApplyEffects,
        _bPreview,
        _bUseArmor && usesArmor(_oAction),
         _oSkillAction.m_fCriticalBonus,
         _bIsMelee,
         _bDirectHitting,
         _oSkill,
         _oAction.m_eHitImpactSound
        )
    {
        // Runs after the chained constructor, so the per-status bonus and the deflect override
        // below are applied after the modifier pass in updateDamage and are not scaled by it.
        if (_oAttacker != null)
        {
            if (_oAction.isDamagePerStatus())
            {
                // Example: 3 matching statuses with a multiplier of 0.5 and a base damage of 4 add
                // 4 * 1.5 = 6 to the value.
                float lfStatusesCount = _oAttacker.m_oModifiers.getAllStatusCount(_oAction.m_eStatus, _bPreview) * _oAction.m_fStatusMultiplier;
                m_oDamage.addValue(_oAction.m_fStatusBaseDamage * lfStatusesCount);
            }

            // Deflecting replaces the value with the last damage the attacker recorded, taken from
            // the preview history when previewing and from the real history otherwise; with an
            // empty history the computed value stays.
            if (_oAction.isCombatAction(eActionTypeCombat.DEFLECT_DAMAGE))
            {
                if (_bPreview && _oAttacker.m_oCombat.m_aoDamageDealtPreviewHistory.Count > 0)
                    m_oDamage.m_fValue = (_oAttacker.m_oCombat.m_aoDamageDealtPreviewHistory[_oAttacker.m_oCombat.m_aoDamageDealtPreviewHistory.Count - 1].m_fDamage);
                else if (!_bPreview && _oAttacker.m_oCombat.m_aoDamageDealtHistory.Count > 0)
                    m_oDamage.m_fValue = (_oAttacker.m_oCombat.m_aoDamageDealtHistory[_oAttacker.m_oCombat.m_aoDamageDealtHistory.Count - 1].m_fDamage);
            }
        }
    }

    /// <summary>
    /// Main constructor; the order matters: damage-type changes run before updateDamage so that
    /// immunities and bonuses see the final type, and the armor check runs last so a type turned
    /// into LIGHTNING also skips armor.
    /// </summary>
    public Attack(GameEntity _oAttacker, GameEntity _oTarget, Damage _oDamage, bool _bApplyEffects, bool _bIsPreview, bool _bUseArmor = true, float _fExtraCritChance = 0f, bool _bIsMelee = false, bool _bDirectHitting = false, Skill _oSkill = null, eHitImpactType eHitImpactType = eHitImpactType.None)
    {
        m_oAttacker = _oAttacker;
        m_oTarget = _oTarget;
        m_oDamage = new Damage(_oDamage);

        m_bIsMelee = _bIsMelee;
        m_bApplyEffects = _bApplyEffects;
        m_bFixedRandom = false;
        m_bUseArmor = _bUseArmor;

        m_oDamage.m_fExtraCritChance = _fExtraCritChance;
        m_oSkill = _oSkill;
        m_bDirectHitting = _bDirectHitting;

        if (m_bApplyEffects)
        {
            applyChangeDamageTypeModifiers();
            updateDamage(_bIsPreview);

            if (m_bUseArmor)
            {
                // Armor is dropped when any attacker effect grants pierce or shred, or when the
                // final type includes LIGHTNING; this covers types gained through modifiers, which
                // usesArmor cannot see.
                m_bUseArmor = !hasPierceOrShredFromAnyEffect(true) && !m_oDamage.m_eDamageType.HasFlag(eDamageType.LIGHTNING);
            }
        }

        if (m_oTarget.m_oCombat != null)
        {
            m_oTarget.m_oCombat.setHitChanceData(m_oDamage.m_fAccuracy);
        }

        m_eHitImpactType = eHitImpactType;
    }

    /// <summary>
    /// Rewrites the damage type from the attacker's ChangeDamageType effects, then ORs in extra
    /// types. Example: FIRE damage with effects FIRE-&gt;HOLY and ALL-&gt;POISON ends as
    /// HOLY|POISON; if no effect matches, the type is left as it was before the extra types are
    /// added.
    /// </summary>
    private void applyChangeDamageTypeModifiers()
    {
        if (m_oAttacker != null)
        {
            var lDamageTypeModifiers = m_oAttacker.m_oModifiers.getEffectsOfType(eModifierStat.ChangeDamageType);

            if (lDamageTypeModifiers.Count > 0)
            {
                eDamageType lCurrentDamageType = 0;

                for (int liCurrentDamageTypeModifier = 0; liCurrentDamageTypeModifier < lDamageTypeModifiers.Count; liCurrentDamageTypeModifier++)
                {
                    eDamageType lFromDamageType = lDamageTypeModifiers[liCurrentDamageTypeModifier].m_eDamageType;
                    eDamageType lToDamageType = lDamageTypeModifiers[liCurrentDamageTypeModifier].m_eNewDamageType;

                    // The non-zero check is needed because Enum.HasFlag with a zero argument is
                    // always true, so an effect without a source type would otherwise match every
                    // damage.
                    if ((lFromDamageType != 0 && m_oDamage.m_eDamageType.HasFlag(lFromDamageType)) || lFromDamageType == eDamageType.ALL)
                    {
                        // Note that eDamageType entries can be added together.
                        lCurrentDamageType |= lToDamageType;
                    }
                }

                // Only replaces the type when at least one effect matched; otherwise a zero mask
                // would wipe the damage type.
                if (lCurrentDamageType != 0)
                {
                    m_oDamage.m_eDamageType = lCurrentDamageType;
                }
            }

            m_oDamage.m_eDamageType |= m_oAttacker.m_oModifiers.getExtraEffectsDamageType(m_oDamage.m_eDamageType);
        }
    }

    /// <summary>
    /// Applies the target's type-based defenses, then flat damage bonuses from attacker and target,
    /// then percentage bonuses from attacker and target, in that order.
    /// </summary>
    private void updateDamage(bool _bIsPreview)
    {
        if (m_oTarget.hasModifiersComponent())
        {
            // Resistance to type of damage
            eDamageType lBlockDamageTypes = m_oTarget.m_oModifiers.getEffectsDamagesTypes(eModifierStat.Immune, false, _bIsPreview);

            // Any damage type bit shared with the target's immunities cancels the whole hit, even
            // for multi-type damage where only one type is blocked.
            int liReduceFromImmune = Utils.numberOfBitsSetInMask((int)lBlockDamageTypes & (int)m_oDamage.m_eDamageType);

            if (liReduceFromImmune > 0)
            {
                m_oDamage.m_fValue = 0;

                // Returning here also skips the flat and percentage bonuses below, so an immune
                // target stays at zero.
                return;
            }
            else
            {
                // Prevent the damage from being reduced from immunities in next statements if there is no real immunity
                m_oDamage.m_eDamageType &= ~lBlockDamageTypes;
            }

            // Status checks below only add to these masks for types the damage carries, so each
            // condition contributes at most one bit to the counts.
            eDamageType lWeakDamageTypes = m_oTarget.m_oModifiers.getEffectsDamagesTypes(eModifierStat.Vulnerability, false, _bIsPreview);
            eDamageType lResistantDamageTypes = m_oTarget.m_oModifiers.getEffectsDamagesTypes(eModifierStat.Resistance, false, _bIsPreview);

            // Unholy targets get more damage from HOLY
            if (m_oDamage.m_eDamageType.HasFlag(eDamageType.HOLY) && m_oTarget.isUnHoly())
                m_oDamage.addMultiplier(1);

            // If target is oiled, it gets more damage from FIRE
            if (m_oDamage.m_eDamageType.HasFlag(eDamageType.FIRE) && m_oTarget.m_oModifiers.hasStatus(eStatus.Oiled))
                lWeakDamageTypes |= eDamageType.FIRE;

            // If target is wet, it gets more damage from LIGHTNING
            if (m_oDamage.m_eDamageType.HasFlag(eDamageType.LIGHTNING) && m_oTarget.m_oModifiers.hasStatus(eStatus.Wet))
                lWeakDamageTypes |= eDamageType.LIGHTNING;

            // If target is wet, it resist more FIRE
            if (m_oDamage.m_eDamageType.HasFlag(eDamageType.FIRE) && m_oTarget.m_oModifiers.hasStatus(eStatus.Wet))
                lResistantDamageTypes |= eDamageType.FIRE;

            // If target is Burning immune, it resists more FIRE
            if (m_oDamage.m_eDamageType.HasFlag(eDamageType.FIRE) && m_oTarget.m_oModifiers.isImmuneTo(eStatus.Burning))
                lResistantDamageTypes |= eDamageType.FIRE;

            // If target is Poison immune, it resists more POISON
            if (m_oDamage.m_eDamageType.HasFlag(eDamageType.POISON) && m_oTarget.m_oModifiers.isImmuneTo(eStatus.Poisoned))
                lResistantDamageTypes |= eDamageType.POISON;

            // Counts how many of the damage's types the target is weak or resistant to. Example:
            // FIRE|POISON damage on an oiled target immune to Poisoned gives 1 weakness and 1
            // resistance, so the net multiplier change is 0.
            int liWeakness = Utils.numberOfBitsSetInMask((int)lWeakDamageTypes & (int)m_oDamage.m_eDamageType);
            int liResistance = Utils.numberOfBitsSetInMask((int)lResistantDamageTypes & (int)m_oDamage.m_eDamageType);

            // A mask holding ALL adds one more step on top of the per-type count.
            if (lWeakDamageTypes.HasFlag(eDamageType.ALL))
                liWeakness++;

            if (lResistantDamageTypes.HasFlag(eDamageType.ALL))
                liResistance++;

            // Each net step of weakness minus resistance moves the multiplier by the shared
            // vulnerability/resistance factor; a negative difference lowers it.
            m_oDamage.addMultiplier((liWeakness - liResistance) * SceneSingleton<CommonStats>.Instance.m_fVulnerabilityResistanceModifier);
        }

        // Universal bonuses
        if (m_oAttacker != null)
        {
            // The false/true argument selects the attacker side versus the target side of the
            // Damage effects, the same pattern used for Damage100 below.
            m_oDamage.addValue(m_oAttacker.m_oModifiers.getEffectsDamageTypeValue(eModifierStat.Damage, m_oDamage.m_eDamageType, false, _bIsPreview));
        }

        if (m_oTarget.hasModifiersComponent())
        {
            m_oDamage.addValue(m_oTarget.m_oModifiers.getEffectsDamageTypeValue(eModifierStat.Damage, m_oDamage.m_eDamageType, true, _bIsPreview));
        }

        if (m_oAttacker != null)
        {
            m_oDamage.addMultiplier(m_oAttacker.m_oModifiers.getEffectsDamageTypeValue(eModifierStat.Damage100, m_oDamage.m_eDamageType, false, _bIsPreview));
        }

        if (m_oTarget.hasModifiersComponent())
        {
            m_oDamage.addMultiplier(m_oTarget.m_oModifiers.getEffectsDamageTypeValue(eModifierStat.Damage100, m_oDamage.m_eDamageType, true, _bIsPreview));
        }
    }

    /// <summary>
    /// Stores the roll doAttack reads in place of a random draw when m_bFixedRandom is set.
    /// </summary>
    public void setFixRandom(float _fCritRandom)
    {
        m_fCritRandom = _fCritRandom;
    }

    /// <summary>
    /// Preview pass: estimates the hit on the target and records it in the preview histories and
    /// tentative damage without the critical roll; the target is always registered with the
    /// PreviewManager at the end.
    /// </summary>
    public void calculate()
    {
        if (m_oTarget.hasCombat())
        {
            SceneSingleton<AIManager>.Instance.takeDamage(m_oAttacker, m_oTarget, m_oDamage);

            // Captured before armor reduction so the temporary armor spent equals the full
            // pre-armor damage, not what got through.
            int liReduceDamageForPreview = m_oDamage.getValueAsInt();

            // This damage is done before make it pass through the armor (so you know how much damage the entity could get)
            // We assume that if the entity has lethal damage, then it will have a critical damage (that's why we put after)
            m_oDamage.reduceDamageFromArmor(m_oTarget.m_oCombat.getTotalArmor(true));

            // Never give back the armor damage taken during previews
            if (m_bUseArmor)
            {
                // Armor is spent with the preview flag, keeping preview armor separate from the
                // real armor changed in doAttack.
                m_oTarget.m_oCombat.addTemporaryArmor(-liReduceDamageForPreview, true);
            }

            // The preview history entry is written before deflect is checked, so it keeps the
            // damage as it was before a deflect zeroes it.
            m_oTarget.m_oCombat.m_aoDamageDealtPreviewHistory.Add(new DamageHistory(m_oAttacker, m_oDamage.getValue()));

            List<ImpassEffect> laoDeflectEffects = m_oTarget.m_oModifiers.getEffectsOfType(eModifierStat.Deflect);

            if (laoDeflectEffects.Count > 0)
            {
                m_oDamage.m_fValue = 0;

                // Only the first deflect effect is consumed, so each deflect effect stops one hit.
                m_oTarget.m_oModifiers.deleteEffect(laoDeflectEffects[0], true);       // Destroy deflect effect
            }

            m_oTarget.m_oCombat.addTentativeDamage(m_oAttacker, m_oDamage.getValue());
            // The preview critical chance is reported rather than rolled, since calculate never
            // decides a critical.
            m_oTarget.m_oCombat.setCritChanceData(getCriticalChance(true));
        }

        // The effect, vital-link and zone part runs only when there is no attacker or the
        // attacker's combat reports checkSmartness as true; a missing combat component counts as
        // false.
        if (m_oAttacker == null || m_oAttacker.m_oCombat?.checkSmartness() == true)
        {
            if (m_oTarget.hasCombat())
            {
                if (m_bApplyEffects)
                {
                    if (m_oAttacker != null)
                    {
                        if (m_bDirectHitting)
                        {
                            m_oAttacker.m_oLastAttacked = m_oTarget;
                            m_oAttacker.m_bWasLastAttackedMelee = m_bIsMelee;

                            // On-hit skills of the attacker fire only for direct hits; contact and
                            // receive-damage skills below fire for any attack that applies
                            // effects.
                            m_oAttacker.m_oSkills?.calculateOrPreviewEventSkill(eOnEventSkillType.OnHit, m_oSkill);
                        }

                        m_oTarget.m_oLastAttacker = m_oAttacker;
                        m_oTarget.m_bWasLastAttackMelee = m_bIsMelee;

                        if (GameUtils.isEntityInContactWith(m_oAttacker, m_oTarget))
                        {
                            m_oTarget.m_oLastContacted = m_oAttacker;
                            m_oTarget.m_oSkills?.calculateOrPreviewEventSkill(eOnEventSkillType.OnContact, m_oSkill);

                            m_oAttacker.m_oLastContacted = m_oTarget;
                            m_oAttacker.m_oSkills?.calculateOrPreviewEventSkill(eOnEventSkillType.OnContact, m_oSkill);
                        }

                        if(m_oAttacker.m_oModifiers.hasEffectOfType(eModifierStat.BlightPerDamage100))
                        {
                            // Blight is only added when the target has a hero component; the
                            // amount is the final damage times the attacker's BlightPerDamage100
                            // value.
                            m_oTarget.m_oHero?.addBlight(m_oDamage.getValue() * m_oAttacker.m_oModifiers.getEffectValue(eModifierStat.BlightPerDamage100, false, false, true), true);
                        }
                    }

                    m_oTarget.m_oSkills?.calculateOrPreviewEventSkill(eOnEventSkillType.OnReceiveDamage, m_oSkill);
                }

                // Runs even when effects are not applied, so light vital-link sub-attacks also
                // reach the target's hit handling.
                m_oTarget.m_oCombat.onHitCalculate();

                // The checked flag marks the entity whose links are being handled; a linked entity
                // whose sub-attack reaches its own links will skip this target, which prevents
                // cycles.
                if (m_oTarget.m_oModifiers.isVitalLinked() && !m_oTarget.m_oCombat.m_bVitalLinkedChecked)
                {
                    m_oTarget.m_oCombat.m_bVitalLinkedChecked = true;
                    // Clone the List as we don't want alterations in the iterated List
                    var laoLinkedEntities = new List<GameEntity>();
                    laoLinkedEntities.AddRange(m_oTarget.m_oModifiers.getLinkedEntities());
                    Damage loDamage = new Damage(m_oDamage);
                    loDamage.m_fVitalLink = m_oDamage.m_fVitalLink;
                    float lfVitalLink = loDamage.m_fVitalLink;

                    for (int liLink = 0; liLink < laoLinkedEntities.Count; liLink++)
                    {
                        if (!laoLinkedEntities[liLink].m_oCombat.m_bVitalLinkedChecked)
                        {
                            // Each linked entity gets a share scaled by its link level as a
                            // percentage. Example: a vital link of 10 with a level 50 link gives
                            // 10 * 50 / 100 = 5.
                            loDamage.m_fVitalLink = lfVitalLink * m_oTarget.m_oModifiers.getLinkStatusFromEntity(laoLinkedEntities[liLink]).m_iLevel / 100;
                            // Reusing loDamage across iterations is fine because the constructor
                            // copies it and takes the vital-link value at this point.
                            Attack loAttack = new Attack(m_oAttacker, laoLinkedEntities[liLink], loDamage);
                            loAttack.calculate();
                            laoLinkedEntities[liLink].usedInPreview();
                            m_aoVitalLinkAttacks.Add(loAttack);
                        }
                    }

                    // Cleared after the loop so later attacks on this target can propagate through
                    // its links again.
                    m_oTarget.m_oCombat.m_bVitalLinkedChecked = false;
                }

            }

            if (!m_bPropagate)
            {
                m_bPropagate = true;
                if (m_oTarget.isZone())
                {
                    // A zone target propagates through its own zone object; any other target
                    // propagates from the entity itself. The true argument marks this as a
                    // preview.
                    SceneSingleton<ZoneManager>.Instance.checkZonePropagatingOnHit(this, m_oTarget.m_oZone, true);
                }
                else
                {
                    SceneSingleton<ZoneManager>.Instance.checkZonePropagatingOnHit(this, m_oTarget, true);
                }
                m_bPropagate = false;
            }
        }

        SceneSingleton<PreviewManager>.Instance.addEntity(m_oTarget);
    }

    /// <summary>
    /// Real hit: rolls the critical, resolves deflect and armor, records history, fires event
    /// skills, spreads to vital links and zones, and finally raises barks and the damage display if
    /// the target is still alive.
    /// </summary>
    public void doAttack(Vector2 _vHitPoint, bool _bHideFX, bool _bAllowCritical = true, bool _bShowText = true)
    {
        if (_bAllowCritical)
        {
            // The flag is reset before rolling so a critical from a previous roll does not carry
            // over; with _bAllowCritical false the damage keeps whatever critical flag it already
            // has.
            m_oDamage.m_bCritical = false;
            float lfRandCrit = m_bFixedRandom ? m_fCritRandom : RandomUtils.value("NODE", "[Attack] Crit chance");

            // The roll succeeds when it is at or below the chance, so a chance of 1 always crits
            // and a chance of 0 crits only on a roll of exactly 0.
            if (lfRandCrit <= getCriticalChance(false))
            {
                m_oDamage.m_bCritical = true;
                m_oDamage.addMultiplier(getCriticalDamage(m_oAttacker, m_oTarget));
            }
        }

        if (m_oTarget.hasModifiersComponent())
        {
            // Unlike calculate, deflect is checked before armor here, so a deflected hit reaches
            // armor as 0 and spends no temporary armor.
            List<ImpassEffect> laoDeflectEffects = m_oTarget.m_oModifiers.getEffectsOfType(eModifierStat.Deflect);

            if (laoDeflectEffects.Count > 0)
            {
                m_oDamage.m_fValue = 0;
                m_oTarget.m_oModifiers.deleteEffect(laoDeflectEffects[0]);       // Destroy deflect effect
            }
        }

        m_oTarget.usedInPreview();

        if (m_oTarget.hasCombat())
        {
            // As in calculate, armor spending uses the value before armor reduction.
            int liReduceDamageForCalc = m_oDamage.getValueAsInt();
            // We assume that if the entity has lethal damage, then it will have a critical damage (that's why we put after)
            m_oDamage.reduceDamageFromArmor(m_oTarget.m_oCombat.getTotalArmor(false));

            if (m_bUseArmor)
            {
                m_oTarget.m_oCombat.addTemporaryArmor(-liReduceDamageForCalc, false);
            }

            m_oTarget.m_oCombat.m_aoDamageDealtHistory.Add(new DamageHistory(m_oAttacker, m_oDamage.getValue()));
            m_oTarget.m_oCombat.addTentativeDamage(m_oAttacker, m_oDamage.getValue());

            if (m_bApplyEffects)
            {
                if (m_oAttacker != null)
                {
                    m_oTarget.m_oLastAttacker = m_oAttacker;
                    m_oTarget.m_bWasLastAttackMelee = m_bIsMelee;

                    if (m_bDirectHitting)
                    {
                        m_oAttacker.m_oLastAttacked = m_oTarget;
                        m_oAttacker.m_bWasLastAttackedMelee = m_bIsMelee;

                        // The real pass uses checkOnEventSkill instead of the preview call used in
                        // calculate.
                        m_oAttacker.m_oSkills?.checkOnEventSkill(eOnEventSkillType.OnHit, m_oSkill);
                    }

                    if (m_oTarget.isBoss())
                    {
                        // Boss hit events are played only when the attack applies effects and has
                        // an attacker.
                        HOCUtils.playHOCEvents(SceneSingleton<ManagementUI>.Instance.m_onBossHitted, false);
                    }

                    if (GameUtils.isEntityInContactWith(m_oAttacker, m_oTarget))
                    {
                        m_oTarget.m_oLastContacted = m_oAttacker;
                        m_oTarget.m_oSkills?.checkOnEventSkill(eOnEventSkillType.OnContact, m_oSkill);

                        m_oAttacker.m_oLastContacted = m_oTarget;
                        m_oAttacker.m_oSkills?.checkOnEventSkill(eOnEventSkillType.OnContact, m_oSkill);
                    }

                    if (m_oAttacker.m_oModifiers.hasEffectOfType(eModifierStat.BlightPerDamage100))
                    {
                        m_oTarget.m_oHero?.addBlight(m_oDamage.getValue() * m_oAttacker.m_oModifiers.getEffectValue(eModifierStat.BlightPerDamage100, false, false, true), false);
                    }
                }

                m_oTarget.m_oSkills?.checkOnEventSkill(eOnEventSkillType.OnReceiveDamage, m_oSkill);
            }

            // Preview data gathered by calculate is cleared here once the real hit has been
            // applied.
            m_oTarget.m_oCombat.resetTargetsAndTentatives();

            m_oTarget.m_bAffectedByPreview = false;

            if (m_oTarget.m_oModifiers.isVitalLinked() && !m_oTarget.m_oCombat.m_bVitalLinkedChecked)
            {
                m_oTarget.m_oCombat.m_bVitalLinkedChecked = true;
                // Clone the List as we don't want alterations in the iterated List
                var laoLinkedEntities = new List<GameEntity>();
                laoLinkedEntities.AddRange(m_oTarget.m_oModifiers.getLinkedEntities());
                Damage loDamage = new Damage(m_oDamage);
                loDamage.m_fVitalLink = m_oDamage.m_fVitalLink;
                float lfVitalLink = loDamage.m_fVitalLink;

                for (int liLink = 0; liLink < laoLinkedEntities.Count; liLink++)
                {
                    if (!laoLinkedEntities[liLink].m_oCombat.m_bVitalLinkedChecked)
                    {
                        loDamage.m_fVitalLink = lfVitalLink * m_oTarget.m_oModifiers.getLinkStatusFromEntity(laoLinkedEntities[liLink]).m_iLevel / 100;
                        Attack loAttack = new Attack(m_oAttacker, laoLinkedEntities[liLink], loDamage);
                        // Linked hits pass false for _bAllowCritical, so they never roll their own
                        // critical.
                        loAttack.doAttack(_vHitPoint, _bHideFX, false);
                    }
                }

                m_oTarget.m_oCombat.m_bVitalLinkedChecked = false;
            }
        }

        if (!m_bPropagate)
        {
            m_bPropagate = true;
            if (m_oTarget.isZone())
            {
                SceneSingleton<ZoneManager>.Instance.checkZonePropagatingOnHit(this, m_oTarget.m_oZone, false);
            }
            else
            {
                SceneSingleton<ZoneManager>.Instance.checkZonePropagatingOnHit(this, m_oTarget, false);
            }
            m_bPropagate = false;
        }

        // Barks and the damage display are skipped when the hit killed the target or it has no
        // combat component; without an attacker the target is used as the bark source.
        if (m_oTarget.m_oCombat?.isAlive() == true)
        {
            SceneSingleton<BarkManager>.Instance.addEvent(new BarkEventOnHit(m_oDamage.m_bCritical, m_oDamage.getValue(), m_oAttacker == null ? m_oTarget : m_oAttacker, m_oTarget));
            SceneSingleton<BarkManager>.Instance.addEvent(new BarkEventOnReceiveHit(m_oDamage.getValue(), m_oAttacker == null ? m_oTarget : m_oAttacker, m_oTarget));

            SceneSingleton<DamageManager>.Instance.attack(this, _vHitPoint, _bHideFX, true, _bShowText);
        }
    }

    /// <summary>
    /// Returns the critical chance, capped at 1 in the accuracy branches. Example: accuracy for
    /// critic 1.2, greater-than-100 factor 0.5, greater-than-50 factor 0.2, bonus 0.05 gives 0.2 *
    /// 0.5 + 0.5 * 0.2 + 0.05 = 0.25.
    /// </summary>
    private float getCriticalChance(bool _bPreview)
    {
        // Targets that cannot receive critics and any active tutorial force a chance of 0.
        if (!m_oTarget.canReceiveCritic() || SceneSingleton<TutorialManager>.Instance.isInTutorialActiveInScene())
        {
            return 0;
        }

        float lfCriticalChance = m_oDamage.m_fExtraCritChance;

        if (m_oAttacker != null)
        {
            lfCriticalChance += m_oAttacker.hasModifiersComponent() ? m_oAttacker.m_oModifiers.getEffectValue(eModifierStat.CritChance100, false, _bPreview, false) : 0;
        }

        lfCriticalChance += m_oTarget.hasModifiersComponent() ? m_oTarget.m_oModifiers.getEffectValue(eModifierStat.CritChance100, true, _bPreview, false) : 0;

        // The two accuracy branches meet at 1: both give 0.5 times the greater-than-50 factor plus
        // the bonus, so the chance rises without a jump.
        if (m_oDamage.m_fAccuracyForCritic > 1)
        {
            return Mathf.Min((m_oDamage.m_fAccuracyForCritic - 1) * SceneSingleton<CommonStats>.Instance.m_fCriticalGreaterThan100 + 0.5f * SceneSingleton<CommonStats>.Instance.m_fCriticalGreaterThan50 + lfCriticalChance, 1);
        }
        else if (m_oDamage.m_fAccuracyForCritic > 0.5f)
        {
            return Mathf.Min((m_oDamage.m_fAccuracyForCritic - 0.5f) * SceneSingleton<CommonStats>.Instance.m_fCriticalGreaterThan50 + lfCriticalChance, 1);
        }
        else
        {
            // At or below 0.5 accuracy only the flat bonuses count, and this value is not capped.
            return lfCriticalChance;
        }
    }

    /// <summary>
    /// Sums the shared critical multiplier, the attacker's and the target's critical damage and the
    /// damage's extra; example: 0.5 + 0.25 + 0 + 0.1 = 0.85, which doAttack adds as a multiplier.
    /// </summary>
    private float getCriticalDamage(GameEntity _oAttacker, GameEntity _oTarget)
    {
        float lfCriticalBonus = SceneSingleton<CommonStats>.Instance.m_fDamageCritMultiplier;

        if (_oAttacker != null)
        {
            lfCriticalBonus += _oAttacker.m_oCombat.getCriticalDamage(false);
        }

        lfCriticalBonus += _oTarget.m_oCombat.getCriticalDamage(true);
        lfCriticalBonus += m_oDamage.m_fExtraCritDamage;

        return lfCriticalBonus;
    }

    /// <summary>
    /// True when any ChangeDamageAction effect on the attacker has a pierce-or-shred flag equal to
    /// the argument; with no attacker it is false.
    /// </summary>
    private bool hasPierceOrShredFromAnyEffect(bool _bPierceOrShred)
    {
        if (m_oAttacker != null)
        {
            var laEffects = m_oAttacker.m_oModifiers.getEffectsOfType(eModifierStat.ChangeDamageAction, false, false, false);

            for (int i = 0; i < laEffects.Count; i++)
            {
                if (_bPierceOrShred == laEffects[i].m_bPierceOrShred)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Checks only the action's own data: a piercing DAMAGE action or a LIGHTNING type skips armor.
    /// Types added later by modifiers are handled in the main constructor.
    /// </summary>
    private static bool usesArmor(SkillAction.Action _oAction)
    {
        if (_oAction.isCombatAction(eActionTypeCombat.DAMAGE) && _oAction.m_bPierce)
        {
            return false;
        }

        if (_oAction.m_eDamageType.HasFlag(eDamageType.LIGHTNING))
        {
            return false;
        }

        return true;
    }
}
