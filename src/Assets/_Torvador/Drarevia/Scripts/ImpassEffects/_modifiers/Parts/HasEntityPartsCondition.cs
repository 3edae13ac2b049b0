/// <summary>
/// Met when the condition's game entity has parts and at least m_iPartCount parts tagged
/// m_sPartTag.
/// </summary>
public class HasEntityPartsCondition : GameEntityCondition
{
    public string m_sPartTag;

    public int m_iPartCount = 1;

    public override bool isMet(ICondition iC = null)
    {
        return getGameEntity() != null && getGameEntity().m_oParts != null && getGameEntity().m_oParts.hasAnyPart(m_sPartTag, m_iPartCount);
    }
}
