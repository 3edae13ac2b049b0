/// <summary>
/// Avatar part selector with ROBES at 0 and WEAPON at 1.
/// </summary>
public enum eAvatarPart
{
    ROBES,
    WEAPON
}
