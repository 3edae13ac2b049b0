/*
 * When played, checks whether the map info controller still has infos to show. If any remain it
 * goes to the info-left state; otherwise it clears completed infos and then switches to the finish
 * state.
 */
using UnityEngine;

public class CheckMapInfoLeft : TimedEvent
{
	[SerializeField]
	private State m_oTransitionToMapInfoLeft = null;

	[SerializeField]
	private State m_oTransitionToFinish = null;

	public override void play()
	{
		base.play();
		if (anyMapInfoLeft())
		{
			m_oTransitionToMapInfoLeft.changeToMe(false);
		}
		else
		{
			StateMachineSingleton<MapManager>.Instance.MapInfoController.clearCompletedMapInfos();
			m_oTransitionToFinish.changeToMe(false);
		}
	}

	private bool anyMapInfoLeft()
	{
		return StateMachineSingleton<MapManager>.Instance.MapInfoController.getMapInfosToShow().Length > 0;
	}
}
