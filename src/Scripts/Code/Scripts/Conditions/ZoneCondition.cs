/*
 * Asks the scene's ZoneManager whether the entity is in a zone of m_eZoneType, false without an
 * entity. The text is untranslated.
 */
using System;
using UnityEngine;

public class ZoneCondition : GameEntityCondition
{
    public eZoneType m_eZoneType;
    
    public override bool isMet(ICondition iC = null)
    {
        return (getGameEntity() != null) && SceneSingleton<ZoneManager>.Instance.isEntityInZoneType(getGameEntity(), m_eZoneType);
    }
    public override string getConditionText()
    {
        return "is in " + m_eZoneType.ToString().ToLower();
    }

    public override object Clone()
    {
        return new ZoneCondition()
        {
            m_eZoneType = m_eZoneType,
        };
    }
}
