/*
 * Timed event that runs the base play, then asks the assigned hub state to refresh its continuum
 * forge buttons.
 */
using UnityEngine;

public class UpdateContinuumForgeButtonTimedEvent : TimedEvent 
{
	[SerializeField]
	private HubScreenState m_oHUBState;
    public override void play()
    {
		base.play();

		m_oHUBState.updateContinuumForgeButtons();
	}
}
