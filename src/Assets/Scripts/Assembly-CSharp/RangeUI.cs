/*
 * Draws a skill's range as a circle in local space on a line renderer and tints it with the outer
 * or inner colour. If no line renderer is assigned, one is found among the children and cached.
 * The colour's alpha is scaled down at night, which is read from the run's time-of-day flags.
 * reset clears only the inner flag and leaves the drawn circle in place.
 */
using UnityEngine;

public class RangeUI : UISkillPreview
{
    public LineRenderer m_oLine;
    public Color m_oOuterColor = Color.white;
    public Color m_oInnerColor = new Color(1f, 1f, 1f, 0.5f);
    public float m_fDayAlpha = 1f;
    public float m_fNightAlpha = 0.6f;

    private bool m_bInner;

    private LineRenderer Line => m_oLine != null ? m_oLine : (m_oLine = GetComponentInChildren<LineRenderer>(true));

    public void setRange(float _fRadius, bool _bInner)
    {
        m_bInner = _bInner;
        if (Line != null)
        {
            Line.useWorldSpace = false;
            GameUtils.calculateCircle(Line, _fRadius, 0f, 360f);
        }
        setAlphaFromTime();
    }

    public void setAlphaFromTime()
    {
        // Night is tested as a flag bit, so a combined time-of-day value that includes Night also
        // counts; without run data it is treated as day.
        bool l_bNight = DataManager.SaveDataRun != null && (DataManager.SaveDataRun.m_eTimeOfDay & eTimeOfDay.Night) != 0;
        if (Line == null)
            return;
        Color l_oColor = m_bInner ? m_oInnerColor : m_oOuterColor;
        // Example: the inner colour's alpha of 0.5 times the night factor of 0.6 gives 0.3.
        l_oColor.a *= l_bNight ? m_fNightAlpha : m_fDayAlpha;
        Line.startColor = l_oColor;
        Line.endColor = l_oColor;
    }

    public override void reset()
    {
        m_bInner = false;
    }
}
