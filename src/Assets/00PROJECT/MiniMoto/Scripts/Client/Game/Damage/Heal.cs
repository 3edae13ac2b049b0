/*
 * Computes a heal from a healer to a target and either previews it or applies it. Both
 * constructors settle the amount at once. The base value is scaled by the Heal100 modifiers of
 * healer and target when effects apply, then rounded and clamped to the target's missing tentative
 * life. calculate feeds the amount into preview-side tentative state and registers the target with
 * PreviewManager. doHeal grants armor, triggers OnHeal skills, raises a bark and hands itself to
 * DamageManager. Both spread a scaled heal to vital-linked entities, guarded by the target's
 * checked flag.
 */
using System.Collections.Generic;
public class Heal
{
    public GameEntity m_oHealer;
    public GameEntity m_oTarget;
    /// <summary>
    /// Final heal after modifiers and clamping; it is fixed once the constructor returns.
    /// </summary>
    private float m_fHealAmount;
    /// <summary>
    /// Summed Heal100 bonus; it stays 0 when effects are not applied, leaving the amount only
    /// rounded and clamped.
    /// </summary>
    private float m_fModifiers;
    private bool m_bApplyEffects;
    /// <summary>
    /// Heals created for linked entities during calculate; doHeal builds its own and does not store
    /// them.
    /// </summary>
    private List<Heal> m_aoVitalLinkHeals = new List<Heal>();
    public Heal(GameEntity _oHealer, GameEntity _oTarget, SkillAction _oSkillAction, SkillAction.Action _oAction, bool _bPreview)
    {
        m_oHealer = _oHealer;
        m_oTarget = _oTarget;
        // The base value is resolved against the target, and this skill action's entity-effects
        // setting is passed along.
        m_fHealAmount = _oAction.getValue(_oSkillAction.getSkill(), _oSkillAction.m_bDontApplyEntityEffects, _oTarget);
        m_bApplyEffects = !_oSkillAction.m_bDontApplyEntityEffects;
        updateHeal(_bPreview);
    }

    public Heal(GameEntity _oHealer, GameEntity _oTarget, float _fAmount, bool _bApplyEffects, bool _bPreview)
    {
        m_oHealer = _oHealer;
        m_oTarget = _oTarget;
        m_fHealAmount = _fAmount;
        m_bApplyEffects = _bApplyEffects;
        updateHeal(_bPreview);
    }

    private void updateHeal(bool _bPreview)
    {
        if (m_bApplyEffects)
        {
            // The healer's outgoing bonus and the target's incoming bonus are added together, with
            // the preview flag passed through to both lookups.
            m_fModifiers = m_oHealer.m_oModifiers.getEffectValue(eModifierStat.Heal100, false, _bPreview) + m_oTarget.m_oModifiers.getEffectValue(eModifierStat.Heal100, true, _bPreview);
        }

        // E.g. if customRound leaves a base of 10 unchanged and the bonuses sum to 0.2, the heal
        // becomes 1.2 × 10 = 12.
        m_fHealAmount = (1 + m_fModifiers) * Utils.customRound(m_fHealAmount);
        // The heal is capped at the target's missing tentative life, so 12 on a target at 95/100
        // becomes 5; a negative result becomes 0.
        m_fHealAmount = UnityEngine.Mathf.Clamp(m_fHealAmount, 0, m_oTarget.m_oCombat.m_fMaxLife - m_oTarget.m_oCombat.m_fTentativeLife);
    }

    public float getHealAmount()
    {
        return m_fHealAmount;
    }

    /// <summary>
    /// Preview path: it changes only tentative combat values and AI and preview bookkeeping, not
    /// real life.
    /// </summary>
    public void calculate()
    {
        float _fHealAmount = getHealAmount();
        SceneSingleton<AIManager>.Instance.takeHeal(m_oTarget, _fHealAmount);

        if (m_bApplyEffects)
        {
            List<ImpassEffect> _aoEffects = new List<ImpassEffect>();
            _aoEffects.AddRange(m_oHealer.m_oModifiers.getEffectsOfType(eModifierStat.ArmorOnHealing));
            _aoEffects.AddRange(m_oTarget.m_oModifiers.getEffectsOfType(eModifierStat.ArmorOnHealing));

            if (_aoEffects.Count > 0)
            {
                int _iArmor = 0;
                int _iTempArmor = 0;

                for (int j = 0; j < _aoEffects.Count; j++)
                {
                    if (_aoEffects[j].m_bTemporaryArmor)
                    {
                        _iTempArmor += _aoEffects[j].getValueAsInt();
                    }
                    else
                    {
                        _iArmor += _aoEffects[j].getValueAsInt();
                    }
                }

                if (_iArmor > 0)
                    m_oTarget.m_oCombat.addArmor(_iArmor);

                if (_iTempArmor > 0)
                    m_oTarget.m_oCombat.addTemporaryArmor(_iTempArmor);
            }
        }

        // The heal is stored as negative tentative damage, so preview life rises by the heal
        // amount.
        m_oTarget.m_oCombat.addTentativeDamage(m_oHealer, -_fHealAmount);

        // Skill previews and the vital-link spread only run when the healer passes checkSmartness
        // and the target is not a zone.
        if (m_oHealer.m_oCombat.checkSmartness() && !m_oTarget.isZone())
        {
            if (m_bApplyEffects)
            {
                m_oHealer.m_oSkills.calculateOrPreviewEventSkill(eOnEventSkillType.OnHeal, null);
            }

            if (m_oTarget.m_oModifiers.isVitalLinked() && !m_oTarget.m_oCombat.m_bVitalLinkedChecked)
            {
                // The flag stops a loop: if a linked entity links back, its heal sees this target
                // already checked and does not spread again.
                m_oTarget.m_oCombat.m_bVitalLinkedChecked = true;

                var _aoLinkedTo = new List<GameEntity>();
                _aoLinkedTo.AddRange(m_oTarget.m_oModifiers.getLinkedEntities(false, eStatus.VitalLink));

                for (int i = 0; i < _aoLinkedTo.Count; i++)
                {
                    // Each linked entity gets the heal scaled by its link level as a percentage;
                    // e.g. 12 at level 50 gives 6, which the new Heal then re-modifies and clamps
                    // for that entity.
                    var _oHeal = new Heal(m_oHealer, _aoLinkedTo[i], _fHealAmount * m_oTarget.m_oModifiers.getLinkStatusFromEntity(_aoLinkedTo[i], false, eStatus.VitalLink).m_iLevel / 100, m_bApplyEffects, true);
                    _oHeal.calculate();
                    // Linked heals are always built as previews here, and the linked entity is
                    // flagged as used in the preview.
                    _aoLinkedTo[i].usedInPreview();
                    m_aoVitalLinkHeals.Add(_oHeal);
                }

                // The guard is cleared after the spread, so later heals on this target can spread
                // again.
                m_oTarget.m_oCombat.m_bVitalLinkedChecked = false;
            }
        }

        SceneSingleton<PreviewManager>.Instance.addEntity(m_oTarget);
    }

    /// <summary>
    /// Applying path: armor and on-event skills come first, then the vital-link spread, the bark
    /// and the actual heal through DamageManager.
    /// </summary>
    public void doHeal()
    {
        if (m_bApplyEffects)
        {
            List<ImpassEffect> _aoEffects = new List<ImpassEffect>();
            _aoEffects.AddRange(m_oHealer.m_oModifiers.getEffectsOfType(eModifierStat.ArmorOnHealing));
            _aoEffects.AddRange(m_oTarget.m_oModifiers.getEffectsOfType(eModifierStat.ArmorOnHealing));

            if (_aoEffects.Count > 0)
            {
                int _iArmor = 0;
                int _iTempArmor = 0;

                for (int j = 0; j < _aoEffects.Count; j++)
                {
                    if (_aoEffects[j].m_bTemporaryArmor)
                    {
                        _iTempArmor += _aoEffects[j].getValueAsInt();
                    }
                    else
                    {
                        _iArmor += _aoEffects[j].getValueAsInt();
                    }
                }

                if (_iArmor > 0)
                    m_oTarget.m_oCombat.addArmor(_iArmor, false);

                if (_iTempArmor > 0)
                    m_oTarget.m_oCombat.addTemporaryArmor(_iTempArmor, false);
            }

            // OnHeal skills fire only when entity effects apply.
            m_oHealer.m_oSkills.checkOnEventSkill(eOnEventSkillType.OnHeal, null);
        }

        // Linked heals scale from the already clamped amount, not the raw base.
        float _fHealAmount = getHealAmount();

        // Unlike calculate, this spread has no smartness or zone condition; the same checked-flag
        // guard prevents loops.
        if (m_oTarget.m_oModifiers.isVitalLinked() && !m_oTarget.m_oCombat.m_bVitalLinkedChecked)
        {
            m_oTarget.m_oCombat.m_bVitalLinkedChecked = true;

            var _aoLinkedTo = new List<GameEntity>();
            _aoLinkedTo.AddRange(m_oTarget.m_oModifiers.getLinkedEntities(false, eStatus.VitalLink));


            for (int i = 0; i < _aoLinkedTo.Count; i++)
            {
                // Linked heals are applied for real, each recursively running this method.
                var _oHeal = new Heal(m_oHealer, _aoLinkedTo[i], _fHealAmount * m_oTarget.m_oModifiers.getLinkStatusFromEntity(_aoLinkedTo[i], false, eStatus.VitalLink).m_iLevel / 100, m_bApplyEffects, false);
                _oHeal.doHeal();
            }

            m_oTarget.m_oCombat.m_bVitalLinkedChecked = false;
        }

        SceneSingleton<BarkManager>.Instance.addEvent(new BarkEventOnReceiveHeal(_fHealAmount, m_oHealer, m_oTarget, false, SceneSingleton<GameplayManager>.Instance.isCamping()), false);
        // DamageManager receives this Heal object, which carries the final amount through
        // getHealAmount.
        SceneSingleton<DamageManager>.Instance.heal(this);
    }
}
