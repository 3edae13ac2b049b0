/*
 * Met when the map part saved for the current run equals the configured one.
 */
using UnityEngine;
using static SystemManager;

public class IsInMapPart : Condition
{
    [SerializeField]
    private eMapPart m_eMapPart;
    public override bool isMet(ICondition iC = null)
    {
        return DataManager.SaveDataRun.m_eMapPart == m_eMapPart;
    }

    public override object Clone()
    {
        var oReturn = new IsInMapPart();
        oReturn.m_eMapPart = m_eMapPart;
        return oReturn;
    }
}
