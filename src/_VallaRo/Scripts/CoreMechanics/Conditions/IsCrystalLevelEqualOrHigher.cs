/*
 * Compares the crystal level in progression save data with a threshold; m_bNegate switches the
 * test to strictly below.
 */
using UnityEngine;
using static SystemManager;

public class IsCrystalLevelEqualOrHigher : Condition
{
    [SerializeField]
    private uint m_iValue;
    [SerializeField]
    private bool m_bNegate;
    public override bool isMet(ICondition iC = null)
    {
        int iCrystalLevel = DataManager.SaveDataProgression.m_iCrystalLevel;
        if (!m_bNegate)
        {
            // The int and uint are both widened to long before comparing; for example, level 3
            // against 3 is met, and with m_bNegate it is not, since 3 < 3 fails.
            return iCrystalLevel >= m_iValue;
        } else
        {
            return iCrystalLevel < m_iValue;
        }
    }

    public override object Clone()
    {
        var oReturn = new IsCrystalLevelEqualOrHigher();
        oReturn.m_iValue = m_iValue;
        oReturn.m_bNegate = m_bNegate;
        return oReturn;
    }
}
