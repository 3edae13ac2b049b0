/*
 * Tests whether the entity has the source in m_eSourceType, false without an entity. The text
 * fills the translated "source" template with the translated source name.
 */
using UnityEngine;

public class SourceCondition : GameEntityCondition
{
    public ElementSource m_eSourceType = null;

    public override bool isMet(ICondition iC = null)
    {
        // m_eSourceType must be assigned, because it is dereferenced whenever an entity exists.
        return (getGameEntity() != null) && getGameEntity().hasSource(m_eSourceType.m_eSource);
    }
    public override string getConditionText()
    {
        string sKey = getConditionKeywordTranslation("source");
        GameUtils.substituteTag(ref sKey, new string[] { GameUtils.translatedText(m_eSourceType.m_eSource) });
        return sKey;
    }

    public override object Clone()
    {
        return new SourceCondition()
        {
            m_eSourceType = m_eSourceType
        };
    }
}   
