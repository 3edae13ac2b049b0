/*
 * Describes one configurable change to a skill or to one of its parts, applies it, and remembers
 * what it overwrote so the change can be undone. m_eObject picks the kind of target, and the
 * matching sub-enum picks the property to change. The value and reference fields supply the new
 * data. apply first calls captureBase, which on its first call stores the target's current values
 * along with the skill and ImpassOnEventSkill passed in, and then writes the change. reset writes
 * the stored values back through the cached skill, so it has no effect until apply has run once.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;

[Serializable]
public class SkillVariantChange
{
    /// <summary>
    /// Chooses what apply changes and which sub-enum below is consulted; StepRevive and Timeline
    /// changes reach their component through m_oStep rather than a field of their own.
    /// </summary>
    public enum eObject
    {
        Step,
        SkillAction,
        Skill,
        OnEventChange,
        StepRevive,
        Timeline,
        TimedEvent
    }

    public enum eSkillActionType
    {
        ActionValue,
        ActionDamageType,
        SkillActionAccuracy,
        SkillActionCritical
    }

    public enum eSkillType
    {
        Name,
        Description,
        Uses
    }

    public enum eStepRevive
    {
        AllLife,
        LifeExtra
    }

    public enum eStepType
    {
        Enabled
    }

    /// <summary>
    /// How apply combines the configured value with the current one: for floats Addition adds and
    /// Substract subtracts, for damage types they set and clear bits; Step, Skill, StepRevive,
    /// TimedEvent, OnEventChange and Timeline changes ignore it.
    /// </summary>
    public enum eApply
    {
        Value,
        Addition,
        Substract
    }

    public eObject m_eObject;
    public eSkillActionType m_eSkillActionType;
    public eStepType m_eStepType;
    public eSkillType m_eSkillType;
    public eOnEventSkillType m_eOnEventSkillType;
    public eStepRevive m_eStepReviveType;
    /// <summary>
    /// Target of Step changes, and also the object whose StepRevive or Step component is looked up
    /// for StepRevive and Timeline changes.
    /// </summary>
    public SequencedState m_oStep;
    public State m_oTimelineNew;
    public TimedEvent m_oTimedEvent;
    public SkillAction m_oSkillAction;
    /// <summary>
    /// Index into m_oSkillAction.m_aoActions used by ActionValue and ActionDamageType changes;
    /// captureBase and reset skip their work when it falls outside the list.
    /// </summary>
    public int m_iActionNumber = 0;
    public eApply m_eApply = eApply.Value;
    
    /// <summary>
    /// Only one of these is read per change, chosen by the enums: m_bValue for Step Enabled and
    /// TimedEvent, m_fValue for action value, accuracy and critical, m_iValue for Uses and
    /// LifeExtra, m_eDamageType for damage type, m_sI2NewKey for Name and Description.
    /// </summary>
    public bool m_bValue;
    public float m_fValue;
    public int m_iValue;
    public eDamageType m_eDamageType;
    public string m_sI2NewKey;

    // Base capture variables
    private bool m_bBaseCaptured = false;
    /// <summary>
    /// Only the group belonging to m_eObject at capture time is filled; the rest keep their
    /// defaults.
    /// </summary>
    private bool m_bBaseStepActive;
    private float m_fBaseActionValue;
    private eDamageType m_eBaseDamageType;
    private float m_fBaseAccuracy;
    private float m_fBaseCriticalBonus;
    private string m_sBaseActionI2Key;
    private int m_iBaseUses;
    private bool m_bBaseUsePercentage;
    private float m_fBaseHealthReceivedPercentage;
    private float m_fBaseHealthReceived;
    private eOnEventSkillType m_eBaseOnEventSkillType;
    private State m_oBaseTimeline;
    private bool m_bBaseTimedEventEnabled;
    /// <summary>
    /// Skill and ImpassOnEventSkill from the first apply, used by the parameterless reset.
    /// </summary>
    private Skill m_oCachedSkill;
    private ImpassOnEventSkill m_oCachedOES;

    /// <summary>
    /// Runs on every apply but works only once, so the snapshot always holds the state before the
    /// first apply. Example: accuracy 50 with two Addition 10 applies gives 70, and reset returns
    /// 50, not 60.
    /// </summary>
    private void captureBase(Skill _oSkill, ImpassOnEventSkill _oOES)
    {
        if (!m_bBaseCaptured)
        {
            m_oCachedSkill = _oSkill;
            m_oCachedOES = _oOES;
        }

        if (m_bBaseCaptured) return;
        m_bBaseCaptured = true;

        switch (m_eObject)
        {
            case eObject.Step:
                // Records activeSelf, the object's own flag, which is the same flag SetActive
                // writes back in reset.
                if (m_oStep != null) m_bBaseStepActive = m_oStep.gameObject.activeSelf;
                break;
            case eObject.TimedEvent:
                if (m_oTimedEvent != null) m_bBaseTimedEventEnabled = m_oTimedEvent.enabled;
                break;
            case eObject.SkillAction:
                if (m_oSkillAction != null)
                {
                    switch (m_eSkillActionType)
                    {
                        case eSkillActionType.ActionValue:
                            // The base is read through getValue with the skill and
                            // m_bDontApplyEntityEffects; if that throws, the exception is
                            // swallowed and the base stays 0, which reset would later write back.
                            try
                            {
                                if (m_oSkillAction.m_aoActions != null && m_iActionNumber >= 0 && m_iActionNumber < m_oSkillAction.m_aoActions.Count)
                                    m_fBaseActionValue = m_oSkillAction.m_aoActions[m_iActionNumber].getValue(_oSkill, m_oSkillAction.m_bDontApplyEntityEffects);
                            }
                            catch { }
                            break;
                        case eSkillActionType.ActionDamageType:
                            if (m_oSkillAction.m_aoActions != null && m_iActionNumber >= 0 && m_iActionNumber < m_oSkillAction.m_aoActions.Count)
                                m_eBaseDamageType = m_oSkillAction.m_aoActions[m_iActionNumber].m_eDamageType;
                            break;
                        case eSkillActionType.SkillActionAccuracy:
                            m_fBaseAccuracy = m_oSkillAction.m_fAccuracy;
                            break;
                        case eSkillActionType.SkillActionCritical:
                            m_fBaseCriticalBonus = m_oSkillAction.m_fCriticalBonus;
                            break;
                    }
                }
                break;
            case eObject.Skill:
                if (_oSkill != null)
                {
                    m_sBaseActionI2Key = _oSkill.m_sActionI2Key;
                    // Both the key and the use count are stored whatever m_eSkillType is, so reset
                    // can restore either one.
                    m_iBaseUses = _oSkill.getCurrentUses();
                }
                break;
            case eObject.StepRevive:
                if (m_oStep != null)
                {
                    StepRevive oRevive = m_oStep.GetComponent<StepRevive>();
                    if (oRevive != null)
                    {
                        // All three revive fields are captured regardless of m_eStepReviveType.
                        m_bBaseUsePercentage = oRevive.m_bUsePercentage;
                        m_fBaseHealthReceivedPercentage = oRevive.m_fHealthReceivedPercentage;
                        m_fBaseHealthReceived = oRevive.m_fHealthReceived;
                    }
                }
                break;
            case eObject.OnEventChange:
                if (_oOES != null)
                {
                    m_eBaseOnEventSkillType = _oOES.m_eOnEventSkillType;
                }
                break;
            case eObject.Timeline:
                if (m_oStep != null)
                {
                    Step oSkillStep = m_oStep.GetComponent<Step>();
                    if (oSkillStep != null)
                    {
                        m_oBaseTimeline = oSkillStep.m_oTimeline;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Captures the base on the first call, then writes the configured change; repeated calls with
    /// Addition or Substract compound on the current value. TimedEvent and OnEventChange do nothing
    /// when their target is null.
    /// </summary>
    public void apply(Skill _oSkill, ImpassOnEventSkill _oOES)
    {
        captureBase(_oSkill, _oOES);

        switch (m_eObject)
        {
            case eObject.Step:
                if (m_eStepType == eStepType.Enabled)
                {
                    // Activation and the skill's state list move together: enabling adds m_oStep
                    // as a state, and disabling removes it.
                    m_oStep.gameObject.SetActive(m_bValue);
                    if (m_bValue)
                        _oSkill.addState(m_oStep);
                    else
                        _oSkill.removeState(m_oStep);
                }
                break;
            case eObject.SkillAction:
                switch (m_eSkillActionType)
                {
                    case eSkillActionType.ActionValue:
                        // Value overwrites the action's value; Addition and Substract both go
                        // through addValue, with Substract passing the negated amount.
                        if (m_eApply == eApply.Value)
                            m_oSkillAction.m_aoActions[m_iActionNumber].setValue(m_fValue);
                        else if (m_eApply == eApply.Addition)
                            m_oSkillAction.m_aoActions[m_iActionNumber].addValue(m_fValue);
                        else if (m_eApply == eApply.Substract)
                            m_oSkillAction.m_aoActions[m_iActionNumber].addValue(-m_fValue);
                        break;
                    case eSkillActionType.ActionDamageType:
                        // Damage type is combined as bit flags: Addition ORs in the configured
                        // bits and Substract clears them. Example: a type holding bits A and B,
                        // with B configured, keeps only A after Substract.
                        if (m_eApply == eApply.Value)
                            m_oSkillAction.m_aoActions[m_iActionNumber].m_eDamageType = m_eDamageType;
                        else if (m_eApply == eApply.Addition)
                            m_oSkillAction.m_aoActions[m_iActionNumber].m_eDamageType |= m_eDamageType;
                        else if (m_eApply == eApply.Substract)
                            m_oSkillAction.m_aoActions[m_iActionNumber].m_eDamageType &= ~m_eDamageType;
                        break;
                    case eSkillActionType.SkillActionAccuracy:
                        // Substract is floored at 0 while Addition is unbounded, so accuracy 5
                        // minus 8 gives 0.
                        if (m_eApply == eApply.Value)
                            m_oSkillAction.m_fAccuracy = m_fValue;
                        else if (m_eApply == eApply.Addition)
                            m_oSkillAction.m_fAccuracy += m_fValue;
                        else if (m_eApply == eApply.Substract)
                            m_oSkillAction.m_fAccuracy = Mathf.Max(0, m_oSkillAction.m_fAccuracy - m_fValue);
                        break;
                    case eSkillActionType.SkillActionCritical:
                        // Same rule as accuracy: a critical bonus of 0.2 minus 0.5 gives 0.
                        if (m_eApply == eApply.Value)
                            m_oSkillAction.m_fCriticalBonus = m_fValue;
                        else if (m_eApply == eApply.Addition)
                            m_oSkillAction.m_fCriticalBonus += m_fValue;
                        else if (m_eApply == eApply.Substract)
                            m_oSkillAction.m_fCriticalBonus = Mathf.Max(0, m_oSkillAction.m_fCriticalBonus - m_fValue);
                        break;
                }
                break;
            case eObject.Skill:
                switch (m_eSkillType)
                {
                    // Name and Description both replace the single m_sActionI2Key with
                    // m_sI2NewKey.
                    case eSkillType.Name:
                    case eSkillType.Description:
                        _oSkill.m_sActionI2Key = m_sI2NewKey;
                        break;
                    case eSkillType.Uses:
                        // Uses takes an absolute count from m_iValue; m_eApply is not consulted.
                        _oSkill.setUses(m_iValue);
                        break;
                }
                break;
            case eObject.StepRevive:
                StepRevive oStepRevive = m_oStep.GetComponent<StepRevive>();
                if (oStepRevive != null)
                {
                    switch (m_eStepReviveType)
                    {
                        // AllLife puts the revive into percentage mode with a percentage of 1.0.
                        case eStepRevive.AllLife:
                            oStepRevive.m_bUsePercentage = true;
                            oStepRevive.m_fHealthReceivedPercentage = 1.0f;
                            break;
                        case eStepRevive.LifeExtra:
                            // LifeExtra stacks on every apply: a flat heal of 50 with 20 applied
                            // twice gives 90, and reset restores 50.
                            oStepRevive.m_fHealthReceived += m_iValue;
                            break;
                    }
                }
                break;
            case eObject.TimedEvent:
                if (m_oTimedEvent != null)
                {
                    // The State lookup uses the timed event's own GameObject, and it is skipped if
                    // no State is there.
                    m_oTimedEvent.enabled = m_bValue;
                    State oState = m_oTimedEvent.GetComponent<State>();
                    if (oState != null) oState.setAllTimedEvents();
                }
                break;
            case eObject.OnEventChange:
                if (_oOES != null) _oOES.m_eOnEventSkillType = m_eOnEventSkillType;
                break;
            case eObject.Timeline:
                Step oSkillStep = m_oStep.GetComponent<Step>();
                if (oSkillStep != null)
                {
                    // Swaps the referenced timeline; the old timeline object itself is left
                    // untouched.
                    oSkillStep.m_oTimeline = m_oTimelineNew;
                }
                break;
        }
    }

    /// <summary>
    /// Undoes the change using the skill and ImpassOnEventSkill cached by the first apply; before
    /// any apply, or if that apply received a null skill, nothing happens.
    /// </summary>
    public void reset()
    {
        if (m_oCachedSkill != null)
        {
            reset(m_oCachedSkill, m_oCachedOES);
        }
    }

    /// <summary>
    /// Writes the snapshot back as absolute values, which undoes every apply since capture in one
    /// step. The snapshot is kept afterwards, so a later apply starts from the current state and
    /// another reset returns to the same original.
    /// </summary>
    private void reset(Skill _oSkill, ImpassOnEventSkill _oOES = null)
    {
        if (!m_bBaseCaptured) return;

        switch (m_eObject)
        {
            case eObject.Step:
                if (m_oStep != null)
                {
                    // Uses the same pairing as apply so the skill's state list matches the
                    // restored active flag.
                    m_oStep.gameObject.SetActive(m_bBaseStepActive);
                    if (m_bBaseStepActive)
                        _oSkill.addState(m_oStep);
                    else
                        _oSkill.removeState(m_oStep);
                }
                break;
            case eObject.SkillAction:
                if (m_oSkillAction != null)
                {
                    switch (m_eSkillActionType)
                    {
                        case eSkillActionType.ActionValue:
                            if (m_oSkillAction.m_aoActions != null && m_iActionNumber >= 0 && m_iActionNumber < m_oSkillAction.m_aoActions.Count)
                                m_oSkillAction.m_aoActions[m_iActionNumber].setValue(m_fBaseActionValue);
                            break;
                        case eSkillActionType.ActionDamageType:
                            if (m_oSkillAction.m_aoActions != null && m_iActionNumber >= 0 && m_iActionNumber < m_oSkillAction.m_aoActions.Count)
                                m_oSkillAction.m_aoActions[m_iActionNumber].m_eDamageType = m_eBaseDamageType;
                            break;
                        case eSkillActionType.SkillActionAccuracy:
                            m_oSkillAction.m_fAccuracy = m_fBaseAccuracy;
                            break;
                        case eSkillActionType.SkillActionCritical:
                            m_oSkillAction.m_fCriticalBonus = m_fBaseCriticalBonus;
                            break;
                    }
                }
                break;
            case eObject.Skill:
                if (_oSkill != null)
                {
                    switch (m_eSkillType)
                    {
                        case eSkillType.Name:
                        case eSkillType.Description:
                            // Restores the key that was current at capture, for Name and
                            // Description alike.
                            _oSkill.m_sActionI2Key = m_sBaseActionI2Key;
                            break;
                        case eSkillType.Uses:
                            _oSkill.setUses(m_iBaseUses);
                            break;
                    }
                }
                break;
            case eObject.StepRevive:
                if (m_oStep != null)
                {
                    StepRevive oStepRevive = m_oStep.GetComponent<StepRevive>();
                    if (oStepRevive != null)
                    {
                        switch (m_eStepReviveType)
                        {
                            case eStepRevive.AllLife:
                                // Each revive case restores only the fields its matching apply
                                // case changed.
                                oStepRevive.m_bUsePercentage = m_bBaseUsePercentage;
                                oStepRevive.m_fHealthReceivedPercentage = m_fBaseHealthReceivedPercentage;
                                break;
                            case eStepRevive.LifeExtra:
                                oStepRevive.m_fHealthReceived = m_fBaseHealthReceived;
                                break;
                        }
                    }
                }
                break;
            case eObject.OnEventChange:
                if (_oOES != null) _oOES.m_eOnEventSkillType = m_eBaseOnEventSkillType;
                break;
            case eObject.Timeline:
                if (m_oStep != null)
                {
                    Step oSkillStep = m_oStep.GetComponent<Step>();
                    if (oSkillStep != null)
                    {
                        oSkillStep.m_oTimeline = m_oBaseTimeline;
                    }
                }
                break;
            case eObject.TimedEvent:
                if (m_oTimedEvent != null)
                {
                    m_oTimedEvent.enabled = m_bBaseTimedEventEnabled;
                    State oState = m_oTimedEvent.GetComponent<State>();
                    if (oState != null) oState.setAllTimedEvents();
                }
                break;
        }
    }

    /// <summary>
    /// These predicates mirror the switches in apply, each reporting whether the current enum
    /// selection targets a given object or reads a given value field.
    /// </summary>
    private bool isStep() { return m_eObject == eObject.Step; }
    private bool isTimedEvent() { return m_eObject == eObject.TimedEvent; }
    private bool isStepRevive() { return m_eObject == eObject.StepRevive; }
    private bool isTimeline() { return m_eObject == eObject.Timeline; }
    private bool isSkillAction() { return m_eObject == eObject.SkillAction; }
    private bool isSkill() { return m_eObject == eObject.Skill; }
    private bool isOnEventSkill() { return m_eObject == eObject.OnEventChange; }
    /// <summary>
    /// True for the two SkillAction changes that index an action through m_iActionNumber.
    /// </summary>
    private bool isAction() { return isSkillAction() && (m_eSkillActionType == eSkillActionType.ActionValue || m_eSkillActionType == eSkillActionType.ActionDamageType); }
    private bool isValueBoolVisible() { return (isStep() && m_eStepType == eStepType.Enabled) || isTimedEvent(); }
    private bool isValueTextVisible() { return isSkill() && (m_eSkillType == eSkillType.Name || m_eSkillType == eSkillType.Description); }
    private bool isValueFloatVisible() { return isSkillAction() && (m_eSkillActionType == eSkillActionType.ActionValue || m_eSkillActionType == eSkillActionType.SkillActionAccuracy || m_eSkillActionType == eSkillActionType.SkillActionCritical); }
    /// <summary>
    /// The int value is read both by Uses and by LifeExtra.
    /// </summary>
    private bool isValueIntVisible() { return (isSkill() && m_eSkillType == eSkillType.Uses) || (isStepRevive() && m_eStepReviveType == eStepRevive.LifeExtra); }
    private bool isDamageTypeVisible() { return isSkillAction() && m_eSkillActionType == eSkillActionType.ActionDamageType; }
}
