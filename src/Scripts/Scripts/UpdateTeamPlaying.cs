/*
 * Behavior whose update, after the base update, changes to m_oNextState once the combat manager
 * reports the team has finished.
 */
using UnityEngine;
using Sirenix.OdinInspector;

public class UpdateTeamPlaying : Behavior
{
	[SerializeField]
	private State m_oNextState;

	public override void update()
	{
		base.update ();

		if (StateMachineSingleton<CombatManager>.Instance.hasTeamFinished ())
		{
			m_oNextState.changeToMe ();
		}
	}
}
