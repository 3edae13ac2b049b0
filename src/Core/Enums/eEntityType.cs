/// <summary>
/// Eighteen bit flags, bits 0 to 17, so one entity can carry several types combined with |; no
/// member is 0, and the highest, ZONE, is 131072.
/// </summary>
[System.Flags]
public enum eEntityType
{
    AUTONOMOUS = 1 << 0,
    BANDIT = 1 << 1,
    BEAST = 1 << 2,
    CHARACTER = 1 << 3,
    COLLIDER = 1 << 4,
    COMMANDED = 1 << 5,
    CRYSTAL = 1 << 6,
    HUMANOID = 1 << 7,
    MACHINE = 1 << 8,
    MINIBOSS = 1 << 9,
    NPC = 1 << 10,
    OBJECT = 1 << 11,
    PLACEHOLDER = 1 << 12,
    PROJECTILE = 1 << 13,
    SOURCE = 1 << 14,
    UNDEAD = 1 << 15,
    WOLF = 1 << 16,
    ZONE = 1 << 17
}
