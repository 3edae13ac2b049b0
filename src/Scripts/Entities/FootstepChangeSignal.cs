/// <summary>
/// Message type that carries a single FootstepSignal.
/// </summary>
public class FootstepChangeSignal
{
    public FootstepSignal m_oSignal;

    public FootstepChangeSignal(FootstepSignal _oSignal)
    {
        m_oSignal = _oSignal;
    }
}
