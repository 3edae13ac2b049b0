/// <summary>
/// A single hit impact kind, None, with the value zero.
/// </summary>
public enum eHitImpactType
{
    None
}
