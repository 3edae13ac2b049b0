/// <summary>
/// A single layer depth, Default, with the value zero.
/// </summary>
public enum eLayerDepth
{
    Default
}
