/// <summary>
/// Bit flags for three statuses; no member is 0, so 0 means none is set.
/// </summary>
[System.Flags]
public enum eDemonicStatus
{
    BLIGHTED = 1 << 0,
    DEMONIC = 1 << 1,
    TAINTED = 1 << 2
}
