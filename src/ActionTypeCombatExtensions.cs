/// <summary>
/// Tells whether a combat action type is one of the three heal kinds: plain, blight or crystal.
/// </summary>
public static class ActionTypeCombatExtensions
{
    public static bool isHealAction(this eActionTypeCombat _eAction)
    {
        return _eAction == eActionTypeCombat.HEAL || _eAction == eActionTypeCombat.HEAL_BLIGHT || _eAction == eActionTypeCombat.HEAL_CRYSTAL;
    }
}
