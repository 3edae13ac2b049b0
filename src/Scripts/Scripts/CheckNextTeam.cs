/*
 * Timed event whose play runs the base step, then the combat manager's next-team check.
 */
using UnityEngine;
using Sirenix.OdinInspector;

public class CheckNextTeam : TimedEvent
{
	public override void play()
	{
		base.play ();

		StateMachineSingleton<CombatManager>.Instance.checkNextTeam ();
	}
}
