/// <summary>
/// Carries one arc trigger event value, set by its constructor.
/// </summary>
public class ArcSelectionEvent
{
    public eArcTriggerEvent m_eEvent;

    public ArcSelectionEvent(eArcTriggerEvent _eEvent)
    {
        m_eEvent = _eEvent;
    }
}
