/*
 * True when the character's illness state equals m_eStatusIllness, false without an entity. The
 * text is "is " followed by the lowercased enum name, with no translation.
 */
using System;
using UnityEngine;

public class StatusIllnesCondition : GameEntityCondition
{
    public eStatusIllness m_eStatusIllness;

    public override bool isMet(ICondition iC = null)
    { 
        return (getGameEntity() != null) && (getGameEntity().m_oCharacter.m_eStatusIllness == m_eStatusIllness);
    }
    public override string getConditionText()
    {
        return "is " + m_eStatusIllness.ToString().ToLower(); 
    }

    public override object Clone()
    {
        return new StatusIllnesCondition()
        {
            m_eStatusIllness = m_eStatusIllness,
        };
    }
}
