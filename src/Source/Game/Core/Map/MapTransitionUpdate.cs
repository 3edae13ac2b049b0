/*
 * Map-state behaviour that plays the configured initial events once per activation cycle, keeps
 * the dialogue manager ticking, and disables the team button on exit.
 */
using UnityEngine;

public class MapTransitionUpdate : Behavior
{
    [SerializeField] private GameObject m_aoInitialEvents;

    private bool m_bIsInit;

    public override void activate()
    {
        base.activate();

        // Resetting m_bIsInit in deactivate means the initial events replay the next time this
        // behaviour is activated.
        if (m_bIsInit)
        {
            return;
        }

        m_bIsInit = true;
        if (m_aoInitialEvents is null)
        {
            return;
        }
        HOCUtils.playHOCEvents(m_aoInitialEvents);
    }

    public override void deactivate()
    {
        m_bIsInit = false;
    		base.deactivate();	
        SceneSingleton<ManagementUI>.Instance.m_oTeamButton.enable(false);
    }

    public override void update()
    {
        base.update();

        SceneSingleton<DialogueManager>.Instance.update();
    }
}
