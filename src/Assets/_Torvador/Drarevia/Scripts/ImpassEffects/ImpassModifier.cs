/*
 * Holds the data shared by every modifier: how long it lasts, the chance it fires, an optional
 * condition, and an ID that links it to its source. A subclass overrides duplicate, builds a new
 * instance, fills its own fields and then calls copyBaseValues. copyBaseValues copies these shared
 * fields and calls initialize on the copy. Call initialize before using the duration, because it
 * prepares the condition and loads m_iCurrentDuration from m_iDuration.
 */
using System;
using UnityEngine;

[Serializable]
public class ImpassModifier
{
    public bool m_bDontShowInUI;
    public bool m_bDontCountInAIScore;

    public eDurationType m_eDurationType = eDurationType.Permanent;
    public int m_iDuration = 1;
    /// <summary>
    /// Counts down from m_iDuration, and resetDuration and initialize refill it. The
    /// ...DurationZero checks below treat any value at or below zero as spent.
    /// </summary>
    public int m_iCurrentDuration;
    public float m_fChance = 1f;
    /// <summary>
    /// Only getChance(true) applies this, so a preview can show a changed chance while
    /// conditionsMet still rolls against the plain m_fChance.
    /// </summary>
    [NonSerialized]
    public float m_fPreviewMultiplierChance = 1f;
    [SerializeReference]
    public Condition m_oCondition;

    public string m_sID = "";
    public string m_sSkillOrPassiveFromID = "";

    public virtual void initialize(GameObject _oObj)
    {
        if (m_oCondition != null)
            m_oCondition.initialize(_oObj);

        // An empty ID is replaced with a random integer, so the modifier has a non-empty ID after
        // initialize.
        if (m_sID == "")
            m_sID = RandomUtils.getInt(null, "[Modifier] ID").ToString(); // if passive or skill does not initialize the modifier ID.

        resetDuration();
    }

    /// <summary>
    /// The base version returns null, so a usable copy comes only from a subclass that overrides
    /// this.
    /// </summary>
    public virtual ImpassModifier duplicate(GameObject _o)
    {
        return null;
    }
    /// <summary>
    /// Copies the shared fields onto a copy made by a subclass. The condition is cloned, not
    /// shared. m_iCurrentDuration is not copied: the closing initialize resets it to m_iDuration
    /// and binds the cloned condition to _oObj, so the copy starts with a full duration.
    /// </summary>
    protected void copyBaseValues(ImpassModifier _oModifier, GameObject _oObj)
    {
        _oModifier.m_sSkillOrPassiveFromID = m_sSkillOrPassiveFromID;
        _oModifier.m_bDontShowInUI = m_bDontShowInUI;
        _oModifier.m_eDurationType = m_eDurationType;
        _oModifier.m_iDuration = m_iDuration;
        _oModifier.m_fChance = m_fChance;
        _oModifier.m_fPreviewMultiplierChance = m_fPreviewMultiplierChance;
        _oModifier.m_bDontCountInAIScore = m_bDontCountInAIScore;

        if (!GameUtils.isNullOrEmpty(m_oCondition))
        {
            _oModifier.m_oCondition = (Condition)m_oCondition.Clone();
        }
        else _oModifier.m_oCondition = null;

        _oModifier.m_sID = m_sID;
        _oModifier.initialize(_oObj);
    }

    /// <summary>
    /// The condition is checked first. The random roll happens only when _bCheckRandom is set and
    /// the chance is not 1. With m_fChance 0.3, a roll of 0.25 passes and a roll of 0.4 fails.
    /// </summary>
    public virtual bool conditionsMet(bool _bCheckRandom = false)
    {
        float fChance = getChance(false);

        if (!(m_oCondition == null || m_oCondition.isMet()))
            return false;

        return !_bCheckRandom || fChance == 1 || RandomUtils.value("NODE", "[EModifier] Condition met check") <= fChance;
    }

    public float getChance(bool _bPreview = false)
    {
        return m_fChance * (_bPreview ? m_fPreviewMultiplierChance : 1);
    }

    public bool hasTheSameID(string _sID)
    {
        return m_sID == _sID;
    }

    public virtual void setID(string _sID)
    {
        m_sID = _sID;
    }

    public bool isInfinite()
    {
        return m_eDurationType == eDurationType.Permanent;
    }
    /// <summary>
    /// NodeAndTurns counts as team-turned as well, so such a modifier passes both this check and
    /// isNodeTurned.
    /// </summary>
    public bool isTeamTurned()
    {
        return m_eDurationType == eDurationType.Turns || m_eDurationType == eDurationType.NodeAndTurns;
    }
    public bool isNodeTurned()
    {
        return m_eDurationType == eDurationType.NodeAndTurns;
    }

    public bool isDayStartTurned()
    {
        return m_eDurationType == eDurationType.DaysStart;
    }

    public bool isDayEndTurned()
    {
        return m_eDurationType == eDurationType.DaysEnd;
    }

    public bool isSkillUses()
    {
        return m_eDurationType == eDurationType.SkillUses;
    }
    public bool isUses()
    {
        return m_eDurationType == eDurationType.Uses;
    }
    public bool isUsesDurationZero()
    {
        return isUses() && m_iCurrentDuration <= 0;
    }
    public bool isTeamTurnDurationZero()
    {
        return isTeamTurned() && m_iCurrentDuration <= 0;
    }
    public bool isDayTurnDurationZero()
    {
        return isDayStartTurned() && m_iCurrentDuration <= 0;
    }
    /// <summary>
    /// Allows a decrease while the remaining count is not zero. Subclasses may add further limits.
    /// </summary>
    public virtual bool canDecreaseTeamTurn(GameEntity _oE = null)
    {
        return isTeamTurned() && m_iCurrentDuration != 0;
    }
    public virtual bool canDecreaseUses()
    {
        return isUses() && m_iCurrentDuration != 0;
    }

    /// <summary>
    /// Sets duration with base value.
    /// </summary>
    public void resetDuration()
    {
        m_iCurrentDuration = m_iDuration;
    }

    public virtual string getDuration()
    {
        return m_iCurrentDuration.ToString();
    }

    /// <summary>
    /// A chance of 0.5 gives "50% ", and a chance of 1 or more gives nothing. The trailing space
    /// lets getText join the condition, chance and effect text directly.
    /// </summary>
    public virtual string getChanceText()
    {
        if (getChance(false) < 1)
            return (getChance(false) * 100).ToString() + "% ";

        return "";
    }
    public virtual string getConditionText()
    {
        if (m_oCondition == null)
            return "";
        return m_oCondition.getConditionText() + " ";
    }

    public virtual string getText(bool _bForSelf = false)
    {
        return getConditionText() + getChanceText();
    }

    public virtual bool isShownInUI()
    {
        if (m_bDontShowInUI)
            return false;
        return true;
    }
}
