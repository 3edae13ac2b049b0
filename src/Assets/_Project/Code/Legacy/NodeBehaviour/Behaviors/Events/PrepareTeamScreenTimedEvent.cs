/*
 * Timed event that runs the base play, then prepares the management UI team screen.
 */
using UnityEngine;

public class PrepareTeamScreenTimedEvent : TimedEvent 
{
    public override void play()
    {
		base.play();

		SceneSingleton<ManagementUI>.Instance.m_oTeamScreen.prepareTeamScreen();
	}
}
