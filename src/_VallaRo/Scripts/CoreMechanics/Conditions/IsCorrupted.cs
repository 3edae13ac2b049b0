/*
 * Met when whether the entity counts as blighted or demon equals m_bIsCorrupted. A missing entity
 * is never met.
 */
using static GameCommon;

public class IsCorrupted : GameEntityCondition
{
    public bool m_bIsCorrupted;
    public override bool isMet(ICondition iC = null)
    {
        return getGameEntity() != null && ((getGameEntity().isBlighted() || getGameEntity().isDemon()) == m_bIsCorrupted);
    }

    public override string getConditionText()
    {
        // Builds English text directly, with no translation keyword, giving "is corrupted" or "is
        // not corrupted".
        return "is " + (m_bIsCorrupted ? "" : "not ") + "corrupted";
    }

    public override object Clone()
    {
        var oReturn = new IsCorrupted();
        oReturn.m_bIsCorrupted = m_bIsCorrupted;
        return oReturn;
    }
}
