/*
 * Base for logic components attached to a State. The owning State assigns m_oState, calls
 * initialize, starts the behavior, calls update each frame while it runs and is not finished, and
 * stops it on deactivation. m_bFinished and m_bRunning form the run/finish status that the State
 * reads.
 */
using System;
using UnityEngine;

public class Behavior : MonoBehaviour
{
    [NonSerialized] public State m_oState;
    [NonSerialized] public bool m_bFinished;
    [NonSerialized] public bool m_bRunning;

    protected virtual void Awake()
    {
        if (m_oState == null)
        {
            // Includes inactive parents and this same GameObject when looking for the owning
            // state.
            m_oState = GetComponentInParent<State>(true);
        }
    }

    protected virtual void Start()
    {
    }

    public virtual void initialize()
    {
        if (m_oState == null)
        {
            m_oState = GetComponentInParent<State>(true);
        }
    }

    public virtual void activate()
    {
        m_bFinished = false;
        m_bRunning = true;
    }

    public virtual void update()
    {
    }

    public virtual void deactivate()
    {
        m_bRunning = false;
    }

    public bool isEnabledAndRunning()
    {
        // A finished behavior no longer counts as running, even though m_bRunning stays true.
        return isActiveAndEnabled && m_bRunning && !m_bFinished;
    }

    public void startBehavior()
    {
        m_bFinished = false;
        m_bRunning = true;
        // The flags are set before activate, so a subclass override that skips the base call still
        // starts as running.
        activate();
    }

    public void stopBehavior()
    {
        // Guarded by m_bRunning, so stopping twice calls deactivate only once.
        if (m_bRunning)
        {
            m_bRunning = false;
            deactivate();
        }
    }
}
