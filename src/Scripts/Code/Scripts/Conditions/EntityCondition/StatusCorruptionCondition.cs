/*
 * True when the character's corruption status equals m_eStatus, which defaults to Tainted. It is
 * false without an entity.
 */
using UnityEngine;

public class StatusCorruptionCondition : GameEntityCondition
{
    public eStatus m_eStatus = eStatus.Tainted;
    
    public override bool isMet(ICondition iC = null)
    { 
        return (getGameEntity() != null) && (getGameEntity().m_oCharacter.getCorruptionStatus() == m_eStatus);
    }
    public override string getConditionText()
    {
        // Only the status name is translated, and the leading "is " stays in English.
        return "is " + GameUtils.translatedText(m_eStatus);
    }

    public override object Clone()
    {
        return new StatusCorruptionCondition()
        {
            m_eStatus = m_eStatus,
        };
    }
}
