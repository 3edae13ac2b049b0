/// <summary>
/// Message holding a single entity id string, set by its constructor.
/// </summary>
public class FootstepStopSignal
{
    public string m_iEntityId;

    public FootstepStopSignal(string _sEntityId)
    {
        m_iEntityId = _sEntityId;
    }
}
