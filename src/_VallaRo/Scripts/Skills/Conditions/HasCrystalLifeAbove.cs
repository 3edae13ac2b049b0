/*
 * Met when the combat manager has a crystal whose current life is strictly above m_iMinLife.
 */
using static StateMachine;

public class HasCrystalLifeAbove : Condition
{
    public int m_iMinLife = 0;
    public override bool isMet(ICondition iC = null)
    {
        // The float life is compared with the int threshold; for example, life 0.5 passes a
        // threshold of 0, and with no crystal the result is false.
        if (StateMachineSingleton<CombatManager>.Instance.getCrystal() != null && StateMachineSingleton<CombatManager>.Instance.getCrystal().m_oCombat.m_fCurrentLife > m_iMinLife)
        {
            return true;
        }
        return false;
    }

    public override object Clone()
    {
        var oReturn = new HasCrystalLifeAbove();
        oReturn.m_iMinLife = m_iMinLife;
        return oReturn;
    }
}
