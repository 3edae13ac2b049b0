/*
 * Behavior that marks itself finished and switches to its configured next state.
 */
using UnityEngine;

public class SequentialBehavior : Behavior
{
    public State m_oNextState;

    public virtual void toNextState()
    {
        m_bFinished = true;
        if (m_oNextState != null)
        {
            m_oNextState.changeToMe();
        }
    }
}
