/*
 * Plays the base event, then prepares the jewel screen on the controller assigned in the
 * inspector.
 */
using UnityEngine;

public class MainMenuPrepareJewelScreenTimedEvent : TimedEvent
{
    [SerializeField]
    private JewelScreenController m_oJewelScreenState;

    public override void play()
    {
        base.play();

        m_oJewelScreenState.prepareJewelScreen();
    }
}
