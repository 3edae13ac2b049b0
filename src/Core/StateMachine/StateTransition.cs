/*
 * Base transition hook: activate and update do nothing by default, and fire switches to the
 * configured next state, or does nothing when none is set.
 */
using System;
using UnityEngine;

public class StateTransition : MonoBehaviour
{
    public State m_oNextState;
    [NonSerialized] public State m_oState;

    public virtual void activate()
    {
    }

    public virtual bool update()
    {
        return false;
    }

    public void fire()
    {
        if (m_oNextState != null)
        {
            m_oNextState.changeToMe();
        }
    }
}
