/*
 * Sets the saved analytics option and error sending to true on activation and calls toNextState at
 * once, without waiting for a click. Deactivation hides the pop-up, and update also advances when
 * the accept target is clicked.
 */
using UnityEngine;

public class UpdateAnalyticsConsent : SequentialBehavior
{
	[SerializeField]
	private GameObject m_oPopUp;
	[SerializeField]
	private CursorTarget m_oAcceptCursor;

	public override void activate()
	{
		base.activate();

		DataManager.SaveDataOptions.m_bSendAnalyticsData = true;
		SceneSingleton<RiftAnalytics.AnalyticsManager>.Instance.SendErrors = true;
		
		toNextState();
	}

	public override void deactivate()
	{
		base.deactivate();

		GameUtils.setActive(m_oPopUp, false, true, false);
	}

	public override void update()
	{
		base.update();

		if(CursorManager.TargetClicked == m_oAcceptCursor)
		{
			toNextState();
		}
	}
}
