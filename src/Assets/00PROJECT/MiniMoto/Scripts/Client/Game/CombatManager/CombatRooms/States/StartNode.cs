/// <summary>
/// On activation, hands control straight to the configured next state.
/// </summary>
public class StartNode : Behavior
{
    public State m_oNextState;

    public override void activate()
    {
        base.activate();
        m_oNextState.changeToMe();
    }
}
