/*
 * When played, runs the base event logic, then prepares the hub screen and starts the game's
 * progression systems.
 */
using UnityEngine;

public class MainMenuPrepareHubTimedEvent : TimedEvent
{
    [SerializeField]
    private HubScreenState m_oHUBState;

    public override void play()
    {
        base.play();

        m_oHUBState.prepareHub();
        SceneSingleton<GameCommon>.Instance.initProgressionSystems();
    }
}
