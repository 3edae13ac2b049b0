/*
 * Checks the entity's last target, or the last entity that targeted it, against a list of target
 * filters. It is met as soon as one filter keeps at least one entity.
 */
using System.Collections.Generic;
using static GameCommon;

public class IsOwnTargetedByOrTargeterOf : GameEntityCondition
{
    public bool m_bTargetedOrTargeter;
    public List<eSkillTargetFilter> m_eTargetIs = new List<eSkillTargetFilter>();

    public override bool isMet(ICondition iC = null)
    {
        if (getGameEntity() != null)
        {
            for (var i = 0; i < m_eTargetIs.Count; i++)
            {
                // m_bTargetedOrTargeter true passes m_oLastTargeted and false passes
                // m_oLastTargeter; the entity itself is the third argument. An empty filter list
                // gives false.
                if (GameUtils.getOneFilterEntities(m_eTargetIs[i], m_bTargetedOrTargeter ? getGameEntity().m_oLastTargeted : getGameEntity().m_oLastTargeter, getGameEntity()).Count > 0)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public override string getConditionText()
    {
        var sWord = getConditionKeywordTranslation(m_bTargetedOrTargeter ? "target_by" : "target_to") + " ";
        for (var i = 0; i < m_eTargetIs.Count; i++)
        {
            sWord += m_eTargetIs[i].ToString().ToLower();
            // With three filters a, b and c this yields "a, b & c"; with two it yields "a & b";
            // with one, no separator is added.
            if (i + 1 < m_eTargetIs.Count - 1)
            {
                sWord += ", ";
            } else if (i < m_eTargetIs.Count - 1) {
                sWord += " & ";
            }
        }
        return sWord;
    }

    public override object Clone()
    {
        // The filter list is copied into a new list, so editing the clone's filters leaves the
        // original untouched.
        return new IsOwnTargetedByOrTargeterOf
        {
            m_eTargetIs = this.m_eTargetIs != null ? new List<eSkillTargetFilter>(this.m_eTargetIs) : null,
            m_bTargetedOrTargeter = m_bTargetedOrTargeter
        };
    }
}
