/*
 * Waits for the accept button. On a press it handles the first-type bark's info, then switches to
 * the configured state.
 */
using UnityEngine;

public class UpdateMapInfoClicked : Behavior
{
	[SerializeField]
	private State m_oTransitionTo	= null;

	[SerializeField]
	private Vector2 m_oOfsset		= Vector2.zero;

	private UpdateMapInfo m_oController = null;

	protected override void Awake()
	{
		base.Awake();
		m_oController = GetComponentInParent<UpdateMapInfo>();
	}

	public override void activate()
	{
		base.activate();
	}
	public override void update()
	{
		base.update();
        if (GameUtils.acceptButton())
		{
			onButtonClicked();
			m_oTransitionTo.changeToMe(false);
		}
	}

	private void onButtonClicked()
	{
		MapInfoData data = m_oController.getMapInfoBark(MapInfoBarpType.First).getMapInfoData();
		MapNode oNode = StateMachineSingleton<MapManager>.Instance.getNode(data.m_iNodeID);

		// Extra infos add a prize for their node through the loot manager and mark that node's map
		// info visible.
		if(data.m_eMapInfo == eMapInfo.Extra)
		{
			SceneSingleton<LootManager>.Instance.addExtraNodePrize(oNode);
			oNode.IsMapInfoVisible = true;
		}

		m_oController.getMapInfoBark(MapInfoBarpType.First).playOnDeactivateEvents();
		StateMachineSingleton<MapManager>.Instance.MapInfoController.onClick(data);
		// Non-hidden infos get a second-type bark right away. HiddenNode infos are cached on the
		// controller so triggerCachedBark can show them later.
		if (data.m_eMapInfo != eMapInfo.HiddenNode)
		{
			m_oController.getMapInfoFromPool(MapInfoBarpType.Second).init(data);
		}
		else
		{
			m_oController.cacheMapInfoBark(data);
		}
	}
}
