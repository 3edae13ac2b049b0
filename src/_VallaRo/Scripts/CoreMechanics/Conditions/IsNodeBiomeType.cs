/*
 * Met when the static node info map exists and its biome equals m_eBiome; with no map it is never
 * met.
 */
using static SystemManager;

public class IsNodeBiomeType : Condition
{
    public eBiome m_eBiome;
    public override bool isMet(ICondition iC = null)
    {
        return NodeInfo.NodeInfoMap != null && NodeInfo.NodeInfoMap.m_oBiome == m_eBiome;
    }

    public override object Clone()
    {
        var oReturn = new IsNodeBiomeType();
        oReturn.m_eBiome = m_eBiome;
        return oReturn;
    }
}
