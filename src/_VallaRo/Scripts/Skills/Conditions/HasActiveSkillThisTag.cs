/*
 * Searches the entity's active skills, together with its current active skill, for one carrying
 * m_sTag. A missing entity returns false.
 */
using UnityEngine;
using static GameCommon;

public class HasActiveSkillThisTag : GameEntityCondition
{
    public string m_sTag = "";
    public override bool isMet(ICondition iC = null)
    {
        if (getGameEntity() != null)
        {
            // The current active skill is appended to the returned list so it is searched with the
            // others.
            var arrSkills = getGameEntity().m_oSkills.getEntityActiveSkills(false, false, false, true, false);
            arrSkills.Add(getGameEntity().m_oSkills.m_oActiveSkill);
            for (var i = 0; i < arrSkills.Count; i++)
            {
                // Null entries are skipped, which covers an entity with no current active skill;
                // the first tagged skill ends the search.
                if (arrSkills[i] != null && arrSkills[i].hasTag(m_sTag))
                {
                    return true;
                }
            }
        }
        return false;
    }

    public override string getConditionText()
    {
        return "(" + m_sTag + ")";
    }
    public override object Clone()
    {
        var oC = new HasActiveSkillThisTag();
        oC.m_sTag = m_sTag;
        return oC;
    }
}
