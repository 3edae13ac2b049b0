/*
 * On activation, walks every map info the controller has to show. For each one it initiates the
 * info by index and takes a first-type bark from the parent UpdateMapInfo pool, bound to the
 * info's node. It then switches straight to the configured state. UpdateMapInfo calls
 * clearMapInfoIcons on deactivation; that method plays each info node's exit events, then destroys
 * every MapInfoIcon child under the title parent. getNode uses the node ID for Extra and Quest
 * infos and the previous node ID for every other type.
 */
using UnityEngine;

public class CreateAllMapInfos : Behavior
{
	[SerializeField]
	private State m_oTransitionTo =			null;
	[SerializeField]
	private Transform m_oMapInfoTitleParent	= null;
	private UpdateMapInfo m_oController		= null;
	
	protected override void Awake()
	{
		base.Awake();
		// Needs an UpdateMapInfo on this object or a parent, because setUpBark draws its barks
		// from it.
		m_oController = GetComponentInParent<UpdateMapInfo>();	
	}
	public override void activate()
	{
		base.activate();
		init();
		m_oTransitionTo.changeToMe(false);
	}

	private void init()
	{
		MapInfoData[] aoData = StateMachineSingleton<MapManager>.Instance.MapInfoController.getMapInfosToShow();
		for (int i = 0; i < aoData.Length; i++)
		{
			MapInfoData oData = aoData[i];
			initMapInfoData(aoData[i], i);
			setUpBark(oData);
		}
	}

	private void setUpBark(MapInfoData _oData)
	{
		MapNode oNode = getNode(_oData);
		m_oController.getMapInfoFromPool(MapInfoBarpType.First).init(_oData, oNode);
	}

	private void initMapInfoData(MapInfoData oData, int _iIndex)
	{
		StateMachineSingleton<MapManager>.Instance.MapInfoController.initiateMapNodeInfo(_iIndex);
		getNode(oData);
	}

	public void clearMapInfoIcons()
	{
		MapInfoData[] aoData = StateMachineSingleton<MapManager>.Instance.MapInfoController.getMapInfosToShow();

		for (int i = 0; i < aoData.Length; i++)
		{
			HOCUtils.playHOCEvents(getNode(aoData[i]).m_oOnExitMapInfo, false);
		}
		MapInfoIcon[] aoMapInfoIcons = Utils.getChilds<MapInfoIcon>(m_oMapInfoTitleParent);
		foreach (MapInfoIcon oIcon in aoMapInfoIcons)
		{
			Utils.destroy(oIcon.gameObject);
		}
	}

	private MapNode getNode(MapInfoData _oMapInfo)
	{
		MapNode oNode;
		if (_oMapInfo.m_eMapInfo == eMapInfo.Extra || _oMapInfo.m_eMapInfo == eMapInfo.Quest)
		{
			oNode = StateMachineSingleton<MapManager>.Instance.getNode(_oMapInfo.m_iNodeID);
		}
		else
		{
			oNode = StateMachineSingleton<MapManager>.Instance.getNode(_oMapInfo.m_iPreviousNodeID);
		}
		return oNode;
	}
}
