/*
 * Timed event that starts the current team's turn through the combat manager.
 */
using UnityEngine;
using Sirenix.OdinInspector;

public class StartCurrentTeamTurn : TimedEvent
{
	public override void play()
	{
		base.play ();

		StateMachineSingleton<CombatManager>.Instance.startCurrentTeamTurn ();
	}
}
