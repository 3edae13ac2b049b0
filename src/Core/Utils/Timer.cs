/*
 * Measures the time since start against a duration. Timers of type StopWhenPaused read the
 * registered TimerManager clock, or Time.time when none is registered; all others read unscaled
 * time. An inactive timer reads 0 elapsed and counts as finished.
 */
using UnityEngine;

public class Timer
{
    private eType m_eType;
    private float m_fDuration;
    private float m_fStartTime;
    private bool m_bActive;

    public Timer(float _fDuration)
    {
        m_fDuration = _fDuration;
        m_eType = eType.Normal;
    }

    public Timer(float _fDuration, eType _eType)
    {
        m_fDuration = _fDuration;
        m_eType = _eType;
    }

    // Enum, not eType: new Timer(0) stays a duration
    public Timer(System.Enum _eType) : this(0f, (eType)_eType) { }

    private float now()
    {
        if (m_eType == eType.StopWhenPaused)
        {
            // The fallback, Time.time, stops advancing while timeScale is 0.
            return SceneSingleton<TimerManager>.isNull() ? Time.time : SceneSingleton<TimerManager>.Instance.UnpauseTimeSinceStartup;
        }
        return Time.unscaledTime;
    }

    public void start()
    {
        m_fStartTime = now();
        m_bActive = true;
    }

    public void start(float _fDuration)
    {
        // A zero or negative argument keeps the current duration.
        if (_fDuration > 0f)
        {
            m_fDuration = _fDuration;
        }
        start();
    }

    public bool isActive()
    {
        return m_bActive;
    }

    public void deactivate()
    {
        m_bActive = false;
    }

    public float getTime()
    {
        return m_bActive ? now() - m_fStartTime : 0f;
    }

    public bool isFinished()
    {
        return !m_bActive || getTime() >= m_fDuration;
    }

    /// <summary>
    /// Gives the fraction 0..1 of the duration: 0.5 s into a 2 s timer gives 0.25. Inactive or
    /// zero-duration timers read 1.
    /// </summary>
    public float getElapsedTime()
    {
        if (!m_bActive || m_fDuration <= 0f)
        {
            return 1f;
        }
        return Mathf.Clamp01(getTime() / m_fDuration);
    }
}
