/*
 * Tests whether the entity's modifiers hold m_eStatus and compares that with m_bYesOrNo, so one
 * class covers both "has" and "hasn't". Both texts are built from translated templates with the
 * translated status put into the tag.
 */
using UnityEngine;

public class StatusCondition : GameEntityCondition
{
    public eStatus m_eStatus;
    public bool m_bYesOrNo;

    public override bool isMet(ICondition iC = null)
    { 
        if (getGameEntity() != null)
        { 
            bool bEquals = getGameEntity().m_oModifiers.hasStatus(m_eStatus, true);
            return bEquals == m_bYesOrNo;
        }
        // No entity gives false even when m_bYesOrNo asks for the status to be absent.
        return false;
    }
    public override string getConditionText()
    {
        string sKey = getConditionKeywordTranslation(m_bYesOrNo?"has":"hasnt");
        GameUtils.substituteTag(ref sKey,new string[]{getConditionKeywordTranslation("status") + " " + GameUtils.translatedText(m_eStatus)});
        return sKey;
    }
    public override string getUnavailableText()
    {
        // The key ends in "YES" or "NO", for example "statusNO" when the status must be absent.
        string sKey = getUnavailableConditionKeywordTranslation("status" + (m_bYesOrNo?"YES":"NO"));
        GameUtils.substituteTag(ref sKey, new string[] { GameUtils.translatedText(m_eStatus) });
        return sKey;
    }

    public override object Clone()
    {
        return new StatusCondition()
        {
            m_eStatus = m_eStatus,
            m_bYesOrNo = m_bYesOrNo,
        };
    }
}
