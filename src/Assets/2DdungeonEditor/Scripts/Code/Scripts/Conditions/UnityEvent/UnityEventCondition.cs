/*
 * Lets scene-wired listeners decide a condition. isMet hands a fresh BoolContainer to the event
 * and returns the m_bValue the listeners leave in it, which is false if none sets it.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class BoolContainer
{
    public bool m_bValue;
}

[Serializable]
public class UnityEventCondition : Condition
{
    public UnityEvent<BoolContainer> m_oEvent;

    public override bool isMet(ICondition iC = null)
    {
        BoolContainer oContainer = new BoolContainer();
        m_oEvent.Invoke(oContainer); 
        return oContainer.m_bValue;
    }
    public override object Clone()
    {
        // The clone refers to the same UnityEvent object, so both conditions call the same
        // listeners.
        return new UnityEventCondition()
        {
            m_oEvent = m_oEvent,
        };
    }
}
