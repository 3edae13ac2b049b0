/// <summary>
/// Combat style, from NEUTRAL at 0 through CUSTOM at 3.
/// </summary>
public enum eCombatStyle
{
    NEUTRAL,
    MELEE,
    RANGED,
    CUSTOM
}
