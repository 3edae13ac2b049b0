/*
 * When played, runs the base event, then pauses the game if the flag is set, otherwise unpauses
 * it.
 */
using UnityEngine;

public class PauseGame : TimedEvent 
{
    public bool m_bPauseOrUnpause = true;

    public override void play()
    {
		base.play();

		if(m_bPauseOrUnpause)
		{
			StateMachineSingleton<PauseManager>.Instance.pauseGame();
		}
		else
		{
			StateMachineSingleton<PauseManager>.Instance.unPauseGame();
		}
	}
}
