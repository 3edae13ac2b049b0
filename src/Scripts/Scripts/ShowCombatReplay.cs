/*
 * Timed event that runs the base play step, then changes to the state set in m_oTransitionTo.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

public class ShowCombatReplay : TimedEvent
{
	[SerializeField]
	private State m_oTransitionTo;

	[SerializeField]
	private GameObject m_oEvents;

	public override void play()
	{
		base.play ();

		m_oTransitionTo.changeToMe ();
	}
}
