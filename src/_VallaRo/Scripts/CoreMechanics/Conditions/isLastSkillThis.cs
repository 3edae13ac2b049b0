/*
 * Met when the ID of the last skill executed in combat equals the configured skill's ID, and it
 * supplies translated condition and unavailable texts that name the skill.
 */
using static StateMachine;

public class isLastSkillThis : Condition
{
    public Skill m_oSkill;

    public override bool isMet(ICondition iC = null)
    {
        return StateMachineSingleton<CombatManager>.Instance.m_oLastSkillIDExecuted == m_oSkill.ID;
    }

    public override string getConditionText()
    {
        // The translated template gets the skill's display name through substituteTag.
        string sConditionText = getConditionKeywordTranslation("lastSkill");
        GameUtils.substituteTag(ref sConditionText, m_oSkill.getName());
        return sConditionText;
    }

    public override string getUnavailableText()
    {
        // The unavailable text fills its own keyword template with the same skill name.
        string sConditionText = getUnavailableConditionKeywordTranslation("lastSkill");
        GameUtils.substituteTag(ref sConditionText, m_oSkill.getName());
        return sConditionText;
    }

    public override object Clone()
    {
        var oReturn = new isLastSkillThis();
        oReturn.m_oSkill = m_oSkill;
        return oReturn;
    }
}
