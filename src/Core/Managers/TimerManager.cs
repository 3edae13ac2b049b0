/*
 * Unscaled-time clock that stops while paused; repeated pause or unpause calls are ignored.
 */
using UnityEngine;

public class TimerManager : SceneSingleton<TimerManager>
{
    private bool m_bPaused;
    private float m_fPauseStart;
    private float m_fPausedTotal;

    public float UnpauseTimeSinceStartup
    {
        // While paused, the value is frozen at the pause start. Example: paused at 10s and resumed
        // at 15s makes the total 5, so at 20s this reads 15.
        get { return (m_bPaused ? m_fPauseStart : Time.unscaledTime) - m_fPausedTotal; }
    }

    public void pause()
    {
        if (!m_bPaused)
        {
            m_bPaused = true;
            m_fPauseStart = Time.unscaledTime;
        }
    }

    public void unpause()
    {
        if (m_bPaused)
        {
            m_bPaused = false;
            m_fPausedTotal += Time.unscaledTime - m_fPauseStart;
        }
    }
}
