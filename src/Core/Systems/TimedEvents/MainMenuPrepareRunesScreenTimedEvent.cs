/*
 * Plays the base event, then has the component assigned in the inspector prepare its runes screen.
 */
using UnityEngine;

public class MainMenuPrepareRunesScreenTimedEvent : TimedEvent
{
    [SerializeField]
    private MirrorOfNight m_oMirrorOfNightState;

    public override void play()
    {
        base.play();

        m_oMirrorOfNightState.prepareRunesScreen();
    }
}
