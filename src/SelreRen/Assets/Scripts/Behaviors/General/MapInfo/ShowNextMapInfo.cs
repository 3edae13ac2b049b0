/*
 * When played, clears extra icons under the title parent, shows one icon for the first valid info
 * left to show, and switches to the configured state. The icon is reused from child 0 when any
 * child exists, otherwise instantiated from the prefab. It then plays start events for the info
 * type, has its target enabled, is activated and is placed on the info's node.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShowNextMapInfo : TimedEvent
{
	[SerializeField]
	private Transform m_oMapInfoTitleParent = null;
	[SerializeField]
	private GameObject m_oIconPrefab		= null;
	[SerializeField]
	private State m_oTransitionTo			= null;

	public override void play()
	{
		base.play();
		initMapInfo();
		m_oTransitionTo.changeToMe(false);
	}

	public void initMapInfo()
	{
		int iChildsCount = m_oMapInfoTitleParent.childCount;
		// Starting at index 2 keeps the first two children. Object.Destroy takes effect at the end
		// of the frame, so childCount in instantianteIcon still counts the destroyed children.
		for (int i = 2; i < iChildsCount; i++)
		{
			Object.Destroy(m_oMapInfoTitleParent.GetChild(i).gameObject);
		}

		instantianteIcon();
	}

	private void instantianteIcon()
	{
		int iChildsCount = m_oMapInfoTitleParent.childCount;
		MapInfoData oData = getNextMapInfoData();
		MapInfoIcon oIcon;
		if (iChildsCount > 0)
		{
			oIcon = m_oMapInfoTitleParent.GetChild(0).GetComponent<MapInfoIcon>();
		}
		else
		{
			oIcon = Object.Instantiate(m_oIconPrefab, m_oMapInfoTitleParent).GetComponent<MapInfoIcon>();
		}
		oIcon.playOnStartHOCEvents(oData.m_eMapInfo);
		oIcon.Target.enable(false);
		oIcon.gameObject.SetActive(true);
		StateMachineSingleton<MapManager>.Instance.MapInfoController.initiateMapNodeInfo(0);
		MapNode oNode;
		// Extra and Quest infos use their node ID. HiddenNode uses the first previous connection
		// of the last entry in MapNodes. All other types use the previous node ID.
		if (oData.m_eMapInfo == eMapInfo.Extra || oData.m_eMapInfo == eMapInfo.Quest)
		{
			oNode = StateMachineSingleton<MapManager>.Instance.getNode(oData.m_iNodeID);
		}
		else if(oData.m_eMapInfo == eMapInfo.HiddenNode)
		{
			List<MapNode> aoMapNodes = StateMachineSingleton<MapManager>.Instance.MapNodes;
			oNode = aoMapNodes[aoMapNodes.Count - 1].getPreviousConnections()[0];
		}
		else 
		{
			oNode = StateMachineSingleton<MapManager>.Instance.getNode(oData.m_iPreviousNodeID);
		}
		oIcon.transform.position = oNode.transform.position;
		oIcon.Data = oData;
	}
	/// <summary>
	/// Returns the first entry whose isValid is true, or null when none is. instantianteIcon reads
	/// the result without a null check, so at least one valid entry must exist.
	/// </summary>
	private MapInfoData getNextMapInfoData()
	{
		MapInfoData[] aoData = StateMachineSingleton<MapManager>.Instance.MapInfoController.MapInfoDataLeftToShow;
		for (int i = 0; i < aoData.Length; i++)
		{
			if (aoData[i].isValid())
			{
				return aoData[i];
			}
		}
		return null;
	}
}
