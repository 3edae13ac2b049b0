/// <summary>
/// Damage flags; None and NONE are both 0, and ALL combines the five single bits into 31.
/// </summary>
[System.Flags]
public enum eDamageType
{
    None = 0,
    NONE = 0,
    NORMAL = 1 << 0,
    FIRE = 1 << 1,
    LIGHTNING = 1 << 2,
    POISON = 1 << 3,
    HOLY = 1 << 4,
    ALL = NORMAL | FIRE | LIGHTNING | POISON | HOLY
}
