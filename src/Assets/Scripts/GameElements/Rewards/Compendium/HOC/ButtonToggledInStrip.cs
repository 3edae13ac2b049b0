/*
 * A timed event that, when played, tells its strip that its button was toggled, so every other
 * button in the strip is switched Off.
 */
using UnityEngine;

public class ButtonToggledInStrip : TimedEvent
{
    [SerializeField]
    private ButtonToggleComponent m_oButton;

    [SerializeField]
    private ButtonToggleStripComponent m_oStrip;

    public override void play()
    {
        base.play();
        m_oStrip.onButtonToggled(m_oButton);
    }
}
