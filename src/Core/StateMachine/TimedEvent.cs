/*
 * Base for an event tied to a time value; it finds its owning State among its parents, inactive
 * ones included, unless one was already assigned.
 */
using System;
using UnityEngine;

public class TimedEvent : MonoBehaviour
{
    public float m_fTime;
    [NonSerialized] public State m_oState;

    protected virtual void Awake()
    {
        if (m_oState == null)
        {
            m_oState = GetComponentInParent<State>(true);
        }
    }

    /// <summary>
    /// Repeats the Awake lookup, so the state is found even when this runs before Awake, as for a
    /// component on an inactive object.
    /// </summary>
    public virtual void initialize()
    {
        if (m_oState == null)
        {
            m_oState = GetComponentInParent<State>(true);
        }
    }

    public virtual void play()
    {
    }
}
