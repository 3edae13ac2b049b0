/// <summary>
/// Pointer and hit-point hooks with empty default bodies; implementers override only what they
/// need.
/// </summary>
public interface SelectableTarget
{
    void mouseEnter() { }
    void mouseExit() { }
    void mouseClick() { }
    void mouseUp() { }
    void resetHitPoints() { }
}
