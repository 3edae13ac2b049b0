/*
 * Waits in two phases. The first accept press deactivates the current second-type bark, reports
 * its exit to the map info controller and clears the analytics manager's shown info. Later updates
 * switch to the configured state once no bark under the title parent is still deactivating. The
 * flag is reset on each activation, so every pass needs a fresh press. Deactivation clears the
 * pop-up manager's ignored pop-ups.
 */
using UnityEngine;

public class WaitForEndCurrentMapInfo : Behavior
{
	private UpdateMapInfo	m_oController		= null;
	[SerializeField]
	private State			m_oTransitionTo		= null;
	[SerializeField]
	private Transform       m_oMapInfoTitleParent   = null;
	[SerializeField]
	private UpdateMapInfoClicked			m_oMapInfoClickedComponent = null;

	private bool			m_bHasPressedAccept	= false;

	protected override void Awake()
	{
		base.Awake();
		m_oController = GetComponentInParent<UpdateMapInfo>();
	}

	public override void activate()
	{
		base.activate();
		m_bHasPressedAccept = false;
	}

	public override void update()
	{
		base.update();
		if (!m_bHasPressedAccept && GameUtils.acceptButton())
		{
			m_bHasPressedAccept = true;
			deactivateBarks();
		}
		else if (m_bHasPressedAccept && !anyBarkBeingDeactivated())
		{
			m_oTransitionTo.changeToMe(false);
		}
	}

	private bool anyBarkBeingDeactivated()
	{
		MapInfoBark[] aoBarks = m_oMapInfoTitleParent.GetComponentsInChildren<MapInfoBark>();
		foreach(MapInfoBark oBark in aoBarks)
		{
			if(oBark.getIsDeactivating())
			{
				return true;
			}
		}
		return false;
	}

	private void deactivateBarks()
	{
		MapInfoBark oBark = m_oController.getMapInfoBark(MapInfoBarpType.Second);
		MapInfoData data = oBark.getMapInfoData();
		oBark.playOnDeactivateEvents();
		StateMachineSingleton<MapManager>.Instance.MapInfoController.onExitMapInfo(data);
		SceneSingleton<RiftAnalytics.AnalyticsManager>.Instance.m_oMapInfoBeingShown = null;
	}

	public override void deactivate()
	{
		base.deactivate();
		SceneSingleton<PopUpManager>.Instance.clearIgnoredPopUps();
	}
}
