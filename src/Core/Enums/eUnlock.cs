/// <summary>
/// Unlock kinds: CRYSTAL_SKILL is zero and HERO is one.
/// </summary>
public enum eUnlock
{
    CRYSTAL_SKILL,
    HERO
}
