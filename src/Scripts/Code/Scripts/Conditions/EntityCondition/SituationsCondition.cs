/*
 * Tests whether the entity's situation flags include m_iStatus and compares the answer with
 * m_bYesOrNo. Without an entity it is false for either setting.
 */
using System;
using UnityEngine;

public class SituationsCondition : GameEntityCondition
{
    public eSituations m_iStatus;
    public bool m_bYesOrNo;

    public override bool isMet(ICondition iC = null)
    {
        // HasFlag needs every bit of m_iStatus to be set, and a zero status always counts as
        // present.
        return (getGameEntity() != null) && (getGameEntity().m_eSituations.HasFlag(m_iStatus) == m_bYesOrNo);
    }
    public override string getConditionText()
    {
        return getConditionKeywordTranslation(m_bYesOrNo?"has":"hasnt") + " " + getConditionKeywordTranslation("situation") + " " + m_iStatus.ToString().ToLower();
    }

    public override object Clone()
    {
        return new SituationsCondition()
        {
            m_iStatus = m_iStatus,
            m_bYesOrNo = m_bYesOrNo,
        };
    }
}
