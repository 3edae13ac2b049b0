/*
 * Timed event that runs the base play, then shows the management UI team screen.
 */
using UnityEngine;

public class ShowTeamScreenTimedEvent : TimedEvent 
{
    public override void play()
    {
		base.play();

		SceneSingleton<ManagementUI>.Instance.m_oTeamScreen.showTeamScreen();
	}
}
