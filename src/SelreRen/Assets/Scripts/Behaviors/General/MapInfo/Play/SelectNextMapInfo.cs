/*
 * A state that, on activation, plays the on-select events of the last first-type bark under the
 * parent UpdateMapInfo, then switches at once to the configured state.
 */
using UnityEngine;

public class SelectNextMapInfo : State
{
	private UpdateMapInfo m_oController = null;
	[SerializeField]
	private State m_oTransitionTo = null;

	public override void Awake()
	{
		base.Awake();
		m_oController = GetComponentInParent<UpdateMapInfo>();
	}

	public override void activate(bool _bActivateChildren = true)
	{
		base.activate(_bActivateChildren);
		m_oController.getMapInfoBark(MapInfoBarpType.First).playOnSelectEvents();
		m_oTransitionTo.changeToMe(false);
	}
}
