/*
 * Timed event that switches to the player-team state when the combat manager's current team is
 * human, otherwise to the AI-team state.
 */
using Sirenix.OdinInspector;
using UnityEngine;

public class ChooseNextTeam : TimedEvent
{
	[SerializeField]
	private State m_oPlayerTeam;

	[SerializeField]
	private State m_oAITeam;

	public override void play()
	{
		base.play ();

		if (StateMachineSingleton<CombatManager>.Instance.getCurrentTeam ().m_bHumanTeam)
		{
			m_oPlayerTeam.changeToMe ();
		}
		else
		{
			m_oAITeam.changeToMe ();
		}
	}
}
