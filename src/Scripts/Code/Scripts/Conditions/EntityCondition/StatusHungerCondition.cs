/*
 * True when the character's hunger state equals m_eStatusHunger, false without an entity. The text
 * is "is " followed by the lowercased enum name, with no translation.
 */
using System;
using UnityEngine;

public class StatusHungerCondition : GameEntityCondition
{
    public eStatusHunger m_eStatusHunger;

    public override bool isMet(ICondition iC = null)
    {
        return (getGameEntity() != null) && (getGameEntity().m_oCharacter.m_eStatusHunger == m_eStatusHunger);
    }
    public override string getConditionText()
    {
        return "is " + m_eStatusHunger.ToString().ToLower(); 
    }

    public override object Clone()
    {
        return new StatusHungerCondition()
        {
            m_eStatusHunger = m_eStatusHunger,
        };
    }
}   
