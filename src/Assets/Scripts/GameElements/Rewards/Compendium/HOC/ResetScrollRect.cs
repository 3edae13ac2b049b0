/*
 * A timed event that, when played, moves a ScrollRect to configured normalized positions on each
 * axis whose flag is set. The Range attribute keeps targets between 0 and 1 in the Inspector: 0 is
 * the bottom or left edge and 1 is the top or right edge.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResetScrollRectEvent : TimedEvent
{

    [SerializeField]
    private ScrollRect m_oScrollRect;

    [SerializeField]
    private bool m_bSetVertical;

    [SerializeField, Range(0f, 1f)]
    private float m_fVerticalTarget;


    [SerializeField]
    private bool m_bSetHorizontal;

    [SerializeField, Range(0f, 1f)]
    private float m_fHorizontalTarget;


    public override void play()
    {
        base.play();

        if (m_bSetVertical)
        {
            m_oScrollRect.verticalNormalizedPosition = m_fVerticalTarget;
        }

        if(m_bSetHorizontal)
        {
            m_oScrollRect.horizontalNormalizedPosition = m_fHorizontalTarget;
        }
    }
}
