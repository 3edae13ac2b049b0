/*
 * A timed event that, when played, enables or disables a configured Image according to
 * m_bActivate.
 */
using UnityEngine;
using UnityEngine.UI;

public class ActivateImageEvent : TimedEvent
{
    [SerializeField]
    private Image m_oImage;

    [SerializeField]
    private bool m_bActivate;


    public override void play()
    {
        base.play();
        m_oImage.enabled = m_bActivate;
    }
}
