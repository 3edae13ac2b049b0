/*
 * Checks that the entity under test has a leader, that the leader is alive, and that GameUtils
 * finds m_Skill on the leader.
 */
using static GameCommon;

public class HasLeaderSkillCondition : GameEntityCondition
{
    public Skill m_Skill;

    public override bool isMet(ICondition iC = null)
    {
        // The && chain stops at the first failing test, so a missing entity or leader returns
        // false before any member is read.
        return getGameEntity() != null &&
            getGameEntity().m_oLeader != null &&
            getGameEntity().m_oLeader.m_oCombat.isAlive() &&
            GameUtils.hasSkill(getGameEntity().m_oLeader, m_Skill);
    }

    public override object Clone()
    {
        var oReturn = new HasLeaderSkillCondition();
        oReturn.m_Skill = m_Skill;
        return oReturn;
    }
}
