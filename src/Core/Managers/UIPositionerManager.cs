/*
 * Merges any number of recalculation requests made in one frame into a single
 * OnRecalculatePositions event, raised in LateUpdate.
 */
using System;

public class UIPositionerManager : SceneSingleton<UIPositionerManager>
{
    public event Action OnRecalculatePositions;
    private bool m_bNeedsRecalculate;

    public void needsToRecalculatePositions()
    {
        m_bNeedsRecalculate = true;
    }

    private void LateUpdate()
    {
        if (m_bNeedsRecalculate)
        {
            m_bNeedsRecalculate = false;
            OnRecalculatePositions?.Invoke();
        }
    }
}
