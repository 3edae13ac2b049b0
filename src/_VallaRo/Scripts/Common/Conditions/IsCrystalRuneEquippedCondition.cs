/*
 * Met when GameCommon reports the serialized crystal rune as equipped.
 */
using UnityEngine;
using static GameCommon;

public class IsCrystalRuneEquippedCondition : Condition
{
    [SerializeField]
    private CrystalRune m_oCrystalRune;

    public override bool isMet(ICondition iC = null)
    {
        return SceneSingleton<GameCommon>.Instance.hasEquippedRune(m_oCrystalRune);
    }

    public override object Clone()
    {
        // The clone shares the same rune reference as the original.
        var oReturn = new IsCrystalRuneEquippedCondition();
        oReturn.m_oCrystalRune = m_oCrystalRune;
        return oReturn;
    }
}
