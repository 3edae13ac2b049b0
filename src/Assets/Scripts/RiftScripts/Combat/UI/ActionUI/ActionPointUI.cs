/*
 * Drives one action point pip's image colour. setFull and setEmpty fix its state, and setSpending
 * turns on a blink that Update draws each frame from real time. setExtra marks a bonus point that
 * shows the extra colour and is deactivated instead of greyed when emptied. reset clears the blink
 * and extra flags but leaves the empty flag and the current colour as they are.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ActionPointUI : MonoBehaviour
{
    public Image m_oImage;
    public Color m_cActionPointFull = Color.green;
    public Color m_cActionPointEmpty = Color.white;
    public Color m_cActionPointExtra = Color.blue;

    private float m_fBlinkTime = 0.2f;
    private bool m_bBlinking;
    private bool m_bEmpty;
    [NonSerialized]
    public bool m_bExtra;

    public bool isEmpty()
    {
        return m_bEmpty;
    }
    public void setFull()
    {
        m_bBlinking = false;
        m_bEmpty = false;
        m_oImage.color = getFullColor();
    }

    public void setEmpty()
    {
        m_bBlinking = false;
        m_bEmpty = true;
        if (m_bExtra)
        {
            StateChangeCollapse.GameObjectStateContextUtils.setActiveDelayed(gameObject, false);
        }
        else
        {
            m_oImage.color = m_cActionPointEmpty;
        }
    }

    public void setExtra()
    {
        m_bExtra = true;
    }

    public void reset()
    {
        m_bBlinking = false;
        m_bExtra = false;
    }

    private Color getFullColor()
    {
        if (!m_bExtra) { return m_cActionPointFull; }
        return m_cActionPointExtra;
    }

    public void setSpending(bool _bValue)
    {
        m_bBlinking = _bValue;
        // When spending stops, the colour is restored from m_bEmpty, because Update no longer
        // overwrites it.
        if (!_bValue)
        {
            if (m_bEmpty)
            {
                m_oImage.color = m_cActionPointEmpty;
            }
            else
            {
                m_oImage.color = getFullColor();
            }
        }
    }

    private void Update()
    {
        if (m_bBlinking)
        {
            // Blink phase is realtimeSinceStartup / 0.2 floored: even shows the empty colour, odd
            // shows the full one. For example 0.45s gives 2 (empty) and 0.65s gives 3 (full), so
            // each colour lasts 0.2s, using unscaled time.
            m_oImage.color = Mathf.FloorToInt(Time.realtimeSinceStartup / m_fBlinkTime) % 2 == 0 ? m_cActionPointEmpty : getFullColor();
        }
    }
}
