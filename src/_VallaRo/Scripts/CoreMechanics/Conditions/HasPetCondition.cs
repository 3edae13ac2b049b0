using UnityEngine;

public class HasPetCondition : GameEntityCondition
{
    public bool m_bHasPet;

    /// <summary>
    /// Check if the current entity is a leader (meaning if it has a pet or not).
    /// </summary>
    /// <param name="iC"></param>
    /// <returns></returns>
    public override bool isMet(ICondition iC = null)
    {
        return getGameEntity() != null && getGameEntity().isLeader() == m_bHasPet;
    }

    public override string getUnavailableText()
    {
        return getUnavailableConditionKeywordTranslation("hasPet");
    }

    public override object Clone()
    {
        var oReturn = new HasPetCondition();
        oReturn.m_bHasPet = m_bHasPet;
        return oReturn;
    }
}
