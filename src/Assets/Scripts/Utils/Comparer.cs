/*
 * Checks an integer against a stored threshold using a chosen Unity CompareFunction operator,
 * defaulting to greater-or-equal.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class Comparer
{
    public CompareFunction m_eComparison = CompareFunction.GreaterEqual;
    public int m_iMinQuantity;

    public bool checkFrom(int iActual)
    {
        switch (m_eComparison)
        {
            case CompareFunction.GreaterEqual:
                return iActual >= m_iMinQuantity;

            // With a threshold of 5, an input of 5 fails here but 6 passes.
            case CompareFunction.Greater:
                return iActual > m_iMinQuantity;

            case CompareFunction.Less:
                return iActual < m_iMinQuantity;

            case CompareFunction.LessEqual:
                return iActual <= m_iMinQuantity;

            case CompareFunction.Equal:
                return iActual == m_iMinQuantity;

            case CompareFunction.NotEqual:
                return iActual != m_iMinQuantity;

            // Never, Always and Disabled land here, so each returns false.
            default:
                return false;
        }
    }
}
