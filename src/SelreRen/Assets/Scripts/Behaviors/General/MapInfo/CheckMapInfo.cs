/*
 * Decides whether map infos remain to be shown. After the controller handles null entries, it
 * either moves to the next sequential state or switches to the state for available infos.
 */
using UnityEngine;

public class CheckMapInfo : SequentialBehavior
{
	[SerializeField]
	private State m_oOnMapInfoAvailable = null;

	public override void activate()
	{
		base.activate();
		StateMachineSingleton<MapManager>.Instance.MapInfoController.handleNullMapInfos();
		if(!StateMachineSingleton<MapManager>.Instance.MapInfoController.isAnyMapInfoLeftToShow())
		{
			toNextState();
		}
		else
		{
			m_oOnMapInfoAvailable.changeToMe(false);
		}
	}

	/// <summary>
	/// Runs the same null handling and check as activate but changes no state; returns true when
	/// infos remain.
	/// </summary>
	public bool checkMapInfos()
	{
		StateMachineSingleton<MapManager>.Instance.MapInfoController.handleNullMapInfos();
		return StateMachineSingleton<MapManager>.Instance.MapInfoController.isAnyMapInfoLeftToShow();
	}
}
