/*
 * Describes one effect that a modifier carries: a stat change, an added skill or a skill variant,
 * chosen by m_eModifierType, together with the data each kind needs. Most helpers check isStat and
 * then test m_eStat against fixed lists. Those lists drive both comparison and display: isTheSame
 * decides whether two effects match, isPositive and getValueSign pick the sign, and getText,
 * getValueString and getVulnerableResistanceImmuneText build the translated description. duplicate
 * copies the effect fields and then passes the shared ones to the base copy step, which also
 * initializes the copy.
 */
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ImpassEffect : ImpassModifier
{
    /// <summary>
    /// Chooses which group of fields matters: the stat fields for Stat, m_oSkill for AddSkill, and
    /// m_sVariantName together with m_oSkill for SkillVariant.
    /// </summary>
    public eModifierType m_eModifierType;

    /// <summary>
    /// The skills this effect applies to. checkFuncForEachSkill walks this list, and duplicate
    /// copies its elements into the copy's own list.
    /// </summary>
    public List<Skill> m_aoSkills = new List<Skill>();
    public eModifierStat m_eStat;
    public eDamageType m_eDamageType = eDamageType.ALL;
    public eDamageType m_eNewDamageType = eDamageType.ALL;
    public bool m_bPierceOrShred;
    /// <summary>
    /// The statuses listed in the vulnerability, resistance or immunity text. An empty list leaves
    /// the status part out.
    /// </summary>
    public List<eStatus> m_eStatus = new List<eStatus>();
    /// <summary>
    /// The raw amount. Percentage stats store a fraction, so 0.25 becomes 25 in getValueAsInt.
    /// </summary>
    public float m_fValue;
    public List<string> m_asSkillTags = new List<string>();
    public string m_sVariantName;
    public eSource m_eSourceType;
    public DeathWardsUses.eDeathWardType m_eDeathWardType = DeathWardsUses.eDeathWardType.Heroes;
    public eSkillRarity m_eSkillRarity;
    public eEquipmentTier m_eEquipmentTier;
    /// <summary>
    /// Scales m_fValue in getValue. It is not serialized, so a loaded effect starts at 1, but
    /// duplicate carries the current value to the copy.
    /// </summary>
    [NonSerialized]
    public int m_iValueMultiplier = 1;
    public List<ResourceCount> m_aoResources;
    public bool m_bApplyToAllSkills;

    public bool m_bExecuteDirectly;
    public bool m_bJustInCampfire;
    public bool m_bGenericCampfireSkill;

    public bool m_bEndsAction;
    public bool m_bTemporaryArmor;

    public GameEntity m_oGenericEntityToDeathWard;

    /// <summary>
    /// A second condition. It is initialized alongside the base condition, and copies made by
    /// duplicate share it by reference.
    /// </summary>
    [SerializeReference]
    public Condition m_oAPsCondition;
    [Header("")]
    public bool m_bAffectOthers;
    public uint m_iMinIncrementFromPreviousValue;
    /// <summary>
    /// Not serialized and not copied by duplicate, so every copy starts it at zero.
    /// </summary>
    [NonSerialized]
    public int m_iConditionedAPsLeft;

    public Skill m_oSkill;

    public ImpassEffect() { }
    public ImpassEffect(eModifierStat _oE) { m_eStat = _oE; }

    void fill()
    {
        m_eStatus.Clear();
        m_eStatus.AddRange((eStatus[])Enum.GetValues(typeof(eStatus)));
    }

    /// <summary>
    /// m_aoSkills and m_eStatus are refilled element by element. m_asSkillTags, m_aoResources,
    /// m_oSkill, m_oAPsCondition and the death-ward entity are assigned as references, so the copy
    /// shares those objects with the original. copyBaseValues runs last because its initialize call
    /// needs m_oAPsCondition already set on the copy.
    /// </summary>
    public override ImpassModifier duplicate(GameObject _oObj = null)
    {
        ImpassEffect oEffect = new ImpassEffect();

        oEffect.m_eModifierType = m_eModifierType;
        oEffect.m_oSkill = m_oSkill;
        oEffect.m_aoSkills.Clear();
        oEffect.m_aoSkills.AddRange(m_aoSkills);
        oEffect.m_eStat = m_eStat;
        oEffect.m_eDamageType = m_eDamageType;
        oEffect.m_eNewDamageType = m_eNewDamageType;
        oEffect.m_bPierceOrShred = m_bPierceOrShred;
        oEffect.m_eStatus.Clear();
        oEffect.m_eStatus.AddRange(m_eStatus);
        oEffect.m_fValue = m_fValue;
        oEffect.m_sVariantName = m_sVariantName;
        oEffect.m_eSourceType = m_eSourceType;
        oEffect.m_asSkillTags = m_asSkillTags;
        oEffect.m_aoResources = m_aoResources;
        oEffect.m_bAffectOthers = m_bAffectOthers;
        oEffect.m_iValueMultiplier = m_iValueMultiplier;
        oEffect.m_bExecuteDirectly = m_bExecuteDirectly;
        oEffect.m_oAPsCondition = m_oAPsCondition;
        oEffect.m_iMinIncrementFromPreviousValue = m_iMinIncrementFromPreviousValue;
        oEffect.m_eSkillRarity = m_eSkillRarity;
        oEffect.m_eEquipmentTier = m_eEquipmentTier;
        oEffect.m_bTemporaryArmor = m_bTemporaryArmor;
        oEffect.m_bApplyToAllSkills = m_bApplyToAllSkills;
        oEffect.m_eDeathWardType = m_eDeathWardType;
        oEffect.m_bEndsAction = m_bEndsAction;
        oEffect.m_bJustInCampfire = m_bJustInCampfire;
        oEffect.m_bGenericCampfireSkill = m_bGenericCampfireSkill;
        oEffect.m_oGenericEntityToDeathWard = m_oGenericEntityToDeathWard;

        copyBaseValues(oEffect, _oObj);
        return oEffect;
    }

    public override void initialize(GameObject _oObj)
    {
        base.initialize(_oObj);
        if (m_oAPsCondition != null)
            m_oAPsCondition.initialize(_oObj);
    }

    /// <summary>
    /// For AddSkill effects, the added skill takes the same ID, so m_oSkill must be set.
    /// </summary>
    public override void setID(string _iID)
    {
        base.setID(_iID);

        if (addsSkill())
            m_oSkill.ID = _iID;
    }

    /// <summary>
    /// Verifies if module is of the same type, duration type and stat.
    /// </summary>
    /// <param name="_oEffect">Effect to compare with this one.</param>
    /// <returns>True if all equal, false otherwise.</returns>
    public bool isTheSame(ImpassEffect _oEffect)
    {
        // A condition on either side makes the effects differ, so conditioned effects never count
        // as matching.
        if (_oEffect.m_oCondition != null || m_oCondition != null)
            return false;

        if (m_eModifierType != _oEffect.m_eModifierType)
            return false;

        if (m_eDurationType != _oEffect.m_eDurationType)
            return false;

        // For stats, the rarity and tier stats must also agree on their rarity or tier.
        if (isStat())
        {
            if (m_eStat != _oEffect.m_eStat)
                return false;
            if (m_eStat == eModifierStat.SkillRarityProbability100 && m_eSkillRarity != _oEffect.m_eSkillRarity)
                return false;
            if (m_eStat == eModifierStat.EquipmentRarity100 && m_eEquipmentTier != _oEffect.m_eEquipmentTier)
                return false;
        }
        // AddSkill effects never match, not even an effect compared with itself.
        if (addsSkill())
            return false;

        // Stats that show damage types must also agree on the damage types they cover.
        if (isNewDamageTypeVisible())
        {
            if (m_eDamageType != _oEffect.m_eDamageType || m_eNewDamageType != _oEffect.m_eNewDamageType)
                return false;
        }

        if (isDamageTypeVisible())
        {
            if (m_eDamageType != _oEffect.m_eDamageType)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Effects that are not stats are always positive. For stats, a value above zero counts as
    /// positive, and so does any stat whose sign is hidden. Vulnerability is always negative. With
    /// _bSwapSigns, effects on others, Threat100 and BlightWhenSleeping are flipped, so a Threat100
    /// of 0.1 counts as negative.
    /// </summary>
    public bool isPositive(bool _bSwapSigns = true)
    {
        bool bPositive = true;

        if (isStat())
        {
            bPositive = getValue() > 0 || !isSignVisible();

            if (m_eStat == eModifierStat.Vulnerability)
                bPositive = false;

            if (_bSwapSigns)
            {
                if (m_bAffectOthers || m_eStat == eModifierStat.Threat100 || m_eStat == eModifierStat.BlightWhenSleeping)
                    bPositive = !bPositive;
            }
        }
        return bPositive;
    }

    bool isLifePoints100()
    {
        return isStat() && m_eStat == eModifierStat.LifePoints100;
    }

    /// <summary>
    /// Stops at the first skill for which func returns true. An empty list gives false.
    /// </summary>
    public bool checkFuncForEachSkill(Func<Skill, bool> func)
    {
        for (int i = 0; i < m_aoSkills.Count; i++)
        {
            if (func(m_aoSkills[i]))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Uses the absolute value by default. Percentage stats are scaled to whole percent, so
    /// m_fValue -0.15 gives 15. Other stats are only rounded, so 2.6 gives 3.
    /// </summary>
    public int getValueAsInt(bool _bAbsolute = true)
    {
        float fValue = getValue(_bAbsolute);

        if (isInPercentage())
            return Mathf.RoundToInt(fValue * 100);

        return Mathf.RoundToInt(fValue);
    }

    /// <summary>
    /// m_fValue 0.5 with m_iValueMultiplier 3 gives 1.5. With _bAbsolute, -1.5 becomes 1.5.
    /// </summary>
    public float getValue(bool _bAbsolute = false)
    {
        float fValue = m_fValue;
        fValue *= m_iValueMultiplier;

        if (_bAbsolute)
            return Math.Abs(fValue);

        return fValue;
    }


    /// <summary>
    /// With an entity given, the turn count holds while the zone manager or GameUtils reports this
    /// effect's ID in a zone or trigger of that entity. Without an entity, only the base check
    /// applies.
    /// </summary>
    public override bool canDecreaseTeamTurn(GameEntity _oE = null)
    {
        if (!base.canDecreaseTeamTurn(_oE))
            return false;

        return _oE == null || !SceneSingleton<ZoneManager>.Instance.isAnyIDFromEntityInZone(m_sID, _oE) && !GameUtils.isAnyIDFromEntityInTrigger(m_sID, _oE);
    }

    /// <summary>
    /// If module is positive, sign is '+', '-' otherwise (no sign if not visible).
    /// </summary>
    /// <returns>Sign string.</returns>
    public string getValueSign(bool _bSwapSigns = true)
    {
        // Non-stat effects and stats with a hidden sign get an empty string. Otherwise the sign
        // follows isPositive, not the sign of the stored value, so a swapped positive value shows
        // "-".
        if (isSignVisible())
        {
            if (!isPositive(_bSwapSigns))
                return "-";
            return "+";
        }
        else return "";
    }

    /// <summary>
    /// Gives the same result as getValueSign, since that method already returns empty when the sign
    /// is hidden.
    /// </summary>
    public string getValueSignSkill(bool _bSwapSigns = true)
    {
        if (isSignVisible())
            return getValueSign(_bSwapSigns);
        else return "";
    }

    /// <summary>
    /// If is a stat, returns the name and value.
    /// Otherwise returns the skill name amount.
    /// </summary>
    /// <returns>String.</returns>
    public string getModifierTextWithAmount(float _iValueMultiplier = 1f, float _fNewValue = -1)
    {
        // Stats other than vulnerability, resistance and immunity get the base condition and
        // chance text, an unswapped sign, and the value text scaled by _iValueMultiplier.
        // Everything else falls back to getText.
        if (isStat() && !isVulnerableResistanceImmune())
            return base.getText() + getValueSign(false) + getValueString(_iValueMultiplier, _fNewValue);
        else
            return getText();
    }

    /// <summary>
    /// Returns effect effect with value and percentage.
    /// </summary>
    /// <returns></returns>
    public string getSimpleValueText()
    {
        // Unlike getValueString, the number is neither rounded nor formatted: 0.25 on a percentage
        // stat becomes "25%", and 3 stays "3". Stats without a visible value give an empty string.
        string sText = "";

        if (isValueVisible())
        {
            float fValue = getValue(true);
            fValue = Mathf.Abs(fValue);

            if (isInPercentage())
                sText += (fValue * 100) + "%";
            else
                sText += fValue;
        }
        return sText;
    }

    public override string getText(bool _bForSelf = false)
    {
        // Starts from the condition and chance prefix, then adds text for the effect kind.
        // SkillVariant needs m_oSkill set, while AddSkill without a skill adds nothing.
        string sText = base.getText();

        if (isStat())
        {
            if (isVulnerableResistanceImmune())
                sText += getVulnerableResistanceImmuneText();
            else
                sText += getValueSign(false) + getValueString();
        }
        else if (isSkillVariant())
            sText += Utils.getTranslation("skill_variant", "combat") + " " + m_oSkill.getSkillVariant(m_sVariantName).getNewSkillName();
        else if (addsSkill() && m_oSkill != null)
            sText += m_oSkill.ActionDescription;

        return sText;
    }

    /// <summary>
    /// Gives "modifierPositive" or "modifierNegative" from isPositive with signs swapped.
    /// </summary>
    public string getKeyword()
    {
        return "modifier" + (isPositive() ? "Positive" : "Negative");
    }

    public string getVulnerableResistanceImmuneText()
    {
        // Builds the stat name, then "damage type(s)" with each flag set in m_eDamageType, then
        // "and status" with each listed status. Each list is joined with ", ", and the last two
        // characters are removed to drop the trailing separator.
        string sText = Utils.getTranslation("modifier_stat_" + m_eStat.ToString(), "effects") + " ";
        if (m_eDamageType != eDamageType.None)
        {
            sText += "damage type(s) ";
            foreach (eDamageType eD in Enum.GetValues(typeof(eDamageType)))
            {
                if (m_eDamageType.HasFlag(eD))
                    sText += GameUtils.translatedText(eD) + ", ";
            }
            sText = sText.Remove(sText.Length - 2, 2);
        }

        if (!Utils.isNullOrEmpty(m_eStatus))
        {
            if (m_eDamageType != eDamageType.None)
                sText += " and ";

            sText += "status ";
            foreach (eStatus eS in m_eStatus)
                sText += GameUtils.translatedText(eS) + ", ";
            sText = sText.Remove(sText.Length - 2, 2);
        }
        return sText;
    }

    public string getType()
    {
        string sType = m_eModifierType.ToString();
        // Drops the first six characters of the enum name (all of it if the name is shorter),
        // turns underscores into spaces and lowercases the rest.
        return sType[Math.Min(6, sType.Length)..].Replace("_", " ").ToLower();
    }
    public string getPercentageSign()
    {
        if (isInPercentage())
            return "%";
        return "";
    }
    /// <summary>
    /// Unlike getValueSign, this always gives a sign, even for stats whose sign is hidden, and it
    /// never swaps. Non-stat effects get "+".
    /// </summary>
    public string getPositiveNegativeSign()
    {
        if (isPositive(false))
            return "+";
        return "-";
    }

    /// <summary>
    /// Builds the value part of a stat's text. _fNewValue of -1 means use getValue; otherwise the
    /// given number replaces it. Either value is then scaled by _fValueMultiplier and made
    /// positive. Percentage stats use the P0 format and others use F0, so a fraction shows as a
    /// whole percent and 2.6 shows as 3.
    /// </summary>
    public string getValueString(float _fValueMultiplier = 1f, float _fNewValue = -1f)
    {
        string sText = "";

        if (isValueVisible())
        {
            float fValue = (_fNewValue == -1 ? getValue() : _fNewValue) * _fValueMultiplier;
            fValue = Mathf.Abs(fValue);

            if (isInPercentage())
                sText += fValue.ToString("P0");
            else
                sText += fValue.ToString("F0");
        }

        // Composed stats fill a translated template through its tags and return at once, so they
        // skip the damage-type list, stat name and attacker suffix below.
        if (isComposed())
        {
            string sString = Utils.getTranslation("modifier_stat_" + m_eStat.ToString(), "effects");

            if (m_eStat == eModifierStat.AddDamageType || m_eStat == eModifierStat.ChangeDamageType)
            {
                // When the source types include ALL, a separate _All template is used, and it
                // takes only the new damage type.
                if (m_eDamageType.HasFlag(eDamageType.ALL))
                {
                    sString = Utils.getTranslation("modifier_stat_" + m_eStat.ToString() + "_All", "effects");
                    GameUtils.substituteTag(ref sString, GameUtils.translatedText(m_eNewDamageType));
                }
                else
                {
                    GameUtils.substituteTag(ref sString, GameUtils.translatedText(m_eDamageType), GameUtils.translatedText(m_eNewDamageType));
                }
                return sString;
            }

            if (m_eStat == eModifierStat.ChangeSkillToSwift)
            {
                GameUtils.substituteTag(ref sString, m_oSkill.getName());
                return sString;
            }

            if (m_eStat == eModifierStat.NeedsResourceForSkill)
            {
                // All resources are joined into one substitution string, with no separator between
                // entries. This requires m_aoResources to be set.
                string[] sSubstitute = new string[1];
                for (int i = 0; i < m_aoResources.Count; i++)
                    sSubstitute[0] += m_aoResources[i].getNumberOfResources() + " " + GameUtils.translatedText(m_aoResources[i].getResource());

                GameUtils.substituteTag(ref sString, sSubstitute);
                return sString;
            }

            // These templates take the value text already built above.
            if (m_eStat == eModifierStat.ExtraSkillCooldown || m_eStat == eModifierStat.BlightWhenSleeping || m_eStat == eModifierStat.Deflect)
            {
                GameUtils.substituteTag(ref sString, sText);
                return sString;
            }

            if(m_eStat == eModifierStat.SkillRarityProbability100)
            {
                GameUtils.substituteTag(ref sString, GameUtils.translatedText(m_eSkillRarity), sText);
                return sString;
            }

            if (m_eStat == eModifierStat.EquipmentRarity100)
            {
                GameUtils.substituteTag(ref sString, GameUtils.translatedText(m_eEquipmentTier), sText);
                return sString;
            }
        }

        // Damage100 limited to particular types appends the name of each flag set, joined with ",
        // ", with the trailing separator cut.
        if (m_eStat == eModifierStat.Damage100 && m_eDamageType != eDamageType.ALL)
        {
            sText += " ";
            foreach (eDamageType eD in Enum.GetValues(typeof(eDamageType)))
            {
                if (m_eDamageType.HasFlag(eD))
                    sText += GameUtils.translatedText(eD) + ", ";
            }
            sText = sText.Remove(sText.Length - 2, 2);
        }

        if (!isComposed())
        {
            // The stat name follows the value, with a space only when a value was written.
            sText += (Utils.isNullOrEmpty(sText) ? "" : " ") + Utils.getTranslation("modifier_stat_" + m_eStat.ToString(), "effects");
            if (m_eStat == eModifierStat.AddSource)
                sText += " " + GameUtils.translatedText(m_eSourceType);
            else if (m_eStat == eModifierStat.ChangeDamageAction)
                sText += " " + Utils.getTranslation((m_bPierceOrShred ? "pierce" : "shred"), "UI");
        }

        // Effects on others end with a translated note about attackers.
        if (m_bAffectOthers)
            sText += " " + Utils.getTranslation("modifiers_fromAttackers", "UI");

        return sText;
    }


    /// <summary>
    /// Lists the stats whose text getValueString builds from a tagged template rather than from
    /// value plus name.
    /// </summary>
    public bool isComposed()
    {
        return m_eStat == eModifierStat.AddDamageType || m_eStat == eModifierStat.BlightWhenSleeping
            || m_eStat == eModifierStat.ChangeSkillToSwift || m_eStat == eModifierStat.NeedsResourceForSkill || m_eStat == eModifierStat.ExtraSkillCooldown || m_eStat == eModifierStat.EquipmentRarity100 || m_eStat == eModifierStat.ChangeDamageType || m_eStat == eModifierStat.Deflect || m_eStat == eModifierStat.SkillRarityProbability100;
    }
    public bool isVulnerableResistanceImmune()
    {
        if (!isStat())
            return false;
        return m_eStat == eModifierStat.Vulnerability || m_eStat == eModifierStat.Resistance || m_eStat == eModifierStat.Immune;
    }
    public bool isSource()
    {
        return isStat() && m_eStat == eModifierStat.AddSource;
    }
    public bool isStatType(eModifierStat _eModifierStat)
    {
        return isStat() && m_eStat == _eModifierStat;
    }
    public bool isStat()
    {
        return m_eModifierType == eModifierType.Stat;
    }
    public bool addsSkill()
    {
        return m_eModifierType == eModifierType.AddSkill;
    }
    public bool showSkill()
    {
        return addsSkill() || isSkillVariant();
    }
    public bool showMultipleSkills()
    {
        if (isStat())
        {
            if (m_eStat == eModifierStat.ExtraSkillCooldown)
                return !m_bApplyToAllSkills;
            return m_eStat == eModifierStat.ChangeSkillToSwift || m_eStat == eModifierStat.SkillEndsAction;
        }

        return false;
    }
    public bool isSkillVariant()
    {
        return m_eModifierType == eModifierType.SkillVariant;
    }

    /// <summary>
    /// Percentage stats store fractions. getValueAsInt, getSimpleValueText, getValueString and
    /// getPercentageSign scale them or mark them with a percent sign.
    /// </summary>
    bool isInPercentage()
    {
        if (!isStat())
            return false;

        return m_eStat == eModifierStat.Damage100 || m_eStat == eModifierStat.ChanceToGetAp100 ||
            m_eStat == eModifierStat.CritChance100 || m_eStat == eModifierStat.Range100 || m_eStat == eModifierStat.Heal100 ||
            m_eStat == eModifierStat.Cover100 || m_eStat == eModifierStat.AccuracyRanged100 ||
            m_eStat == eModifierStat.Move100 || m_eStat == eModifierStat.Dodge100 || m_eStat == eModifierStat.Luck100 || m_eStat == eModifierStat.CritDamage100 ||
            m_eStat == eModifierStat.AreaSize100 || m_eStat == eModifierStat.CampfireRiskEvent100 || m_eStat == eModifierStat.BlightResistance100 || m_eStat == eModifierStat.StoreDiscount100
            || m_eStat == eModifierStat.BossesLifePoints100 || m_eStat == eModifierStat.ExtraResources100 || m_eStat == eModifierStat.LifePoints100 || m_eStat == eModifierStat.Threat100 ||
            m_eStat == eModifierStat.StatusStackOrDurationMultiplier100 || m_eStat == eModifierStat.StatusStackMultiplier100 || m_eStat == eModifierStat.FindingAdventurer100 || m_eStat == eModifierStat.SkillRarityProbability100 || m_eStat == eModifierStat.EarthglassPieces100NoTranslated || m_eStat == eModifierStat.AdventurerKnowledgePoints100NoTranslated || m_eStat == eModifierStat.EquipmentRarity100;
    }
    /// <summary>
    /// Stats excluded here show no sign and count as positive in isPositive, unless they are
    /// Vulnerability or get swapped.
    /// </summary>
    bool isSignVisible()
    {
        if (!isStat())
            return false;

        return m_eStat != eModifierStat.AddDamageType && m_eStat != eModifierStat.Immune &&
               m_eStat != eModifierStat.Resistance && m_eStat != eModifierStat.Vulnerability &&
               m_eStat != eModifierStat.AlwaysInShadow && m_eStat != eModifierStat.ChangeDamageAction &&
               m_eStat != eModifierStat.ChangeSkillToSwift && m_eStat != eModifierStat.AddSource &&
               m_eStat != eModifierStat.NeedsResourceForSkill && m_eStat != eModifierStat.SkillsNoWarmup &&
               m_eStat != eModifierStat.ExtraSkillCooldown && m_eStat != eModifierStat.EquipmentRarity100 &&
               m_eStat != eModifierStat.SkillRarityProbability100 && m_eStat != eModifierStat.Deflect && m_eStat != eModifierStat.DeathWard
               && m_eStat != eModifierStat.ChangeDamageType;
    }

    public bool isDamageTypeVisible()
    {
        if (!isStat())
            return false;

        return m_eStat == eModifierStat.Damage100 || m_eStat == eModifierStat.Damage || m_eStat == eModifierStat.Vulnerability || m_eStat == eModifierStat.Resistance || m_eStat == eModifierStat.Immune || m_eStat == eModifierStat.AddDamageType || m_eStat == eModifierStat.ChangeDamageType;
    }

    public bool isNewDamageTypeVisible()
    {
        return isStat() && m_eStat == eModifierStat.ChangeDamageType || m_eStat == eModifierStat.AddDamageType;
    }
    public bool isStatusVisible()
    {
        if (!isStat())
            return false;

        return m_eStat == eModifierStat.Immune || m_eStat == eModifierStat.Resistance;
    }
    public bool isResourceVisible()
    {
        if (!isStat())
            return false;

        return m_eStat == eModifierStat.NeedsResourceForSkill;
    }
    public bool isTypeOfSkillVisible()
    {
        if (!isStat())
            return false;

        return m_eStat == eModifierStat.NeedsResourceForSkill;
    }

    public bool isSkillRarityVisible()
    {
        if (!isStat())
            return false;

        return m_eStat == eModifierStat.SkillRarityProbability100;
    }

    public bool isEquipmentTierVisible()
    {
        if (!isStat())
            return false;

        return m_eStat == eModifierStat.EquipmentRarity100;
    }

    public bool isDamageActionVisible()
    {
        if (!isStat())
            return false;

        return m_eStat == eModifierStat.ChangeDamageAction;

    }
    /// <summary>
    /// Mirrors isValueVisible, so the attacker option appears for exactly the stats that show a
    /// value.
    /// </summary>
    public bool isToAttackerVisible() { return isValueVisible(); }
    /// <summary>
    /// Stats not listed here produce no number in getValueString or getSimpleValueText.
    /// </summary>
    public bool isValueVisible()
    {
        if (!isStat())
            return false;

        return m_eStat == eModifierStat.Move100 || m_eStat == eModifierStat.ActionPoints ||
            m_eStat == eModifierStat.Damage100 || m_eStat == eModifierStat.Damage ||
            m_eStat == eModifierStat.ChanceToGetAp100 || m_eStat == eModifierStat.Range100 || m_eStat == eModifierStat.Heal100 ||
            m_eStat == eModifierStat.Armor || m_eStat == eModifierStat.UnshredabbleArmor || m_eStat == eModifierStat.TemporaryArmor || m_eStat == eModifierStat.LifePoints ||
            m_eStat == eModifierStat.Strength || m_eStat == eModifierStat.StrengthDamage || m_eStat == eModifierStat.Luck100 ||
            m_eStat == eModifierStat.Size || m_eStat == eModifierStat.AccuracyRanged100 || m_eStat == eModifierStat.Cover100 ||
            m_eStat == eModifierStat.Dodge100 || m_eStat == eModifierStat.CritChance100 || m_eStat == eModifierStat.Threat100 ||
            m_eStat == eModifierStat.PushDistance || m_eStat == eModifierStat.ArmorOnHealing || m_eStat == eModifierStat.CritDamage100 ||
             m_eStat == eModifierStat.BlightWhenSleeping || m_eStat == eModifierStat.CampfireRiskEvent100 || m_eStat == eModifierStat.AreaSize100
             || m_eStat == eModifierStat.BlightResistance100 || m_eStat == eModifierStat.BlightResistance || m_eStat == eModifierStat.BossesLifePoints100
             || m_eStat == eModifierStat.StoreDiscount100 || m_eStat == eModifierStat.ExtraResources100
             || m_eStat == eModifierStat.Move || m_eStat == eModifierStat.ExtraSkillCooldown || m_eStat == eModifierStat.LifePoints100 || m_eStat == eModifierStat.MaxPartySize ||
              m_eStat == eModifierStat.FindingAdventurer100 || m_eStat == eModifierStat.StatusStackMultiplier100 || m_eStat == eModifierStat.CampfireActions || m_eStat == eModifierStat.BlightPerDamage100
              || m_eStat == eModifierStat.StatusStackOrDurationMultiplier100 || m_eStat == eModifierStat.SkillRarityProbability100 || m_eStat == eModifierStat.EarthglassPieces100NoTranslated || m_eStat == eModifierStat.SwiftActionPoints || m_eStat == eModifierStat.AdventurerKnowledgePoints100NoTranslated || m_eStat == eModifierStat.CrystalRuneSquare || m_eStat == eModifierStat.CrystalRuneCircle || m_eStat == eModifierStat.Deflect || m_eStat == eModifierStat.EquipmentRarity100 || m_eStat == eModifierStat.RunExtraResources;
    }

    /// <summary>
    /// Immune, Resistance and the two crystal rune stats are hidden whatever m_bDontShowInUI says.
    /// Other effects follow the base flag.
    /// </summary>
    public override bool isShownInUI()
    {
        if (isStatType(eModifierStat.Immune) || isStatType(eModifierStat.Resistance) || isStatType(eModifierStat.CrystalRuneSquare) || isStatType(eModifierStat.CrystalRuneCircle))
            return false;

        return base.isShownInUI();
    }
}
