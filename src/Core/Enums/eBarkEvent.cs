/// <summary>
/// Bark moments: OnEndCombat is 0 and OnStartCombat is 1.
/// </summary>
public enum eBarkEvent
{
    OnEndCombat,
    OnStartCombat
}
