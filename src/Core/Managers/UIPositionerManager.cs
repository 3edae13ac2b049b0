using System;

public class UIPositionerManager : SceneSingleton<UIPositionerManager>
{
    public event Action OnRecalculatePositions;
    private bool m_bNeedsRecalculate;
    private int m_iRecalculations;

    public bool NeedsRecalculate
    {
        get { return m_bNeedsRecalculate; }
    }

    public int Recalculations
    {
        get { return m_iRecalculations; }
    }

    public void needsToRecalculatePositions()
    {
        m_bNeedsRecalculate = true;
    }

    private void LateUpdate()
    {
        if (m_bNeedsRecalculate)
        {
            m_bNeedsRecalculate = false;
            m_iRecalculations++;
            OnRecalculatePositions?.Invoke();
        }
    }
}
