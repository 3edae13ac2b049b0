/*
 * Rebuilds the run's map from saved data once the run save has loaded and the platform is not
 * saving, then moves to the next state. update holds back the passed-node list and the trailing
 * assigned-scene entries, and calls loadMap while MapManager is flagged as loading from save with
 * its maps shown. It then restores both lists and marks each passed node visited.
 * setUpSceneUsedLists must run before loadMap and recoverScenedUsedList after it, because they
 * share m_aoMapNodeIDAndSceneNameInLastMap.
 */
using System.Collections.Generic;
using UnityEngine;

public class LoadMap : SequentialBehavior
{
	/// <summary>
	/// Holds the assigned-scene entries taken off the end of the saved list while loadMap runs; it
	/// is null outside that window.
	/// </summary>
	private MapNodeIDAndSceneName[] m_aoMapNodeIDAndSceneNameInLastMap;

	public override void activate()
	{
		base.activate();
		SceneSingleton<DataManager>.Instance.loadRun();
	}

	public override void update()
	{
		base.update();
		// Runs every update until both conditions hold, so the map is built only once.
		if(SceneSingleton<DataManager>.Instance.IsLoadDone() && !PlatformManager.Current.IsSaving())
		{
			if(DataManager.SaveDataRun.m_aiPassedNodesIndexes == null)
			{
				DataManager.SaveDataRun.m_aiPassedNodesIndexes = new List<int>();
				Debug.LogException(new System.Exception("Passed node index is null for some reason."));
			}
			StateMachineSingleton<MapManager>.Instance.m_bIsLoadingMapFromSave = true;
			StateMachineSingleton<MapManager>.Instance.showMaps();
			int[] aiPassedNodesList = DataManager.SaveDataRun.m_aiPassedNodesIndexes.ToArray();
			// The passed list is emptied while the map is generated; a copy is kept in
			// aiPassedNodesList and put back afterwards.
			DataManager.SaveDataRun.m_aiPassedNodesIndexes.Clear();
			setUpSceneUsedLists();
			loadMap();
			recoverScenedUsedList();
			StateMachineSingleton<MapManager>.Instance.m_bIsLoadingMapFromSave = false;
			StateMachineSingleton<MapManager>.Instance.hideMaps();
			DataManager.SaveDataRun.m_aiPassedNodesIndexes = new List<int>(aiPassedNodesList);
			for (int i = 0; i < aiPassedNodesList.Length; i++)
			{
				// IDs with no node in the rebuilt map are skipped, but they stay in the restored
				// list.
				if (StateMachineSingleton<MapManager>.Instance.getNode(aiPassedNodesList[i]) != null)
				{
					StateMachineSingleton<MapManager>.Instance.getNode(aiPassedNodesList[i]).setVisited();
				}
			}
			toNextState();
		}
	}

	private void setUpSceneUsedLists()
	{
		if (DataManager.SaveDataRun.m_asAssignedScenesMapNode.Count > 0)
		{
			List<MapNodeIDAndSceneName> aoListToSave = new List<MapNodeIDAndSceneName>();
			// Pops entries from the end until one with node ID -1 is reached or the list is empty.
			// For [A(-1), B(3), C(5)], Insert(0) keeps [B, C] in order and leaves [A].
			while (DataManager.SaveDataRun.m_asAssignedScenesMapNode.Count > 0 && DataManager.SaveDataRun.m_asAssignedScenesMapNode[DataManager.SaveDataRun.m_asAssignedScenesMapNode.Count - 1].m_iNodeID != -1)
			{
				int iAssignedMapScenesCount = DataManager.SaveDataRun.m_asAssignedScenesMapNode.Count;
				MapNodeIDAndSceneName oID = DataManager.SaveDataRun.m_asAssignedScenesMapNode[iAssignedMapScenesCount - 1];
				aoListToSave.Insert(0, oID);
				DataManager.SaveDataRun.m_asAssignedScenesMapNode.RemoveAt(iAssignedMapScenesCount - 1);
			}
			m_aoMapNodeIDAndSceneNameInLastMap = aoListToSave.ToArray();
		}
		else
		{
			m_aoMapNodeIDAndSceneNameInLastMap = new MapNodeIDAndSceneName[0];
		}
	}

	private void recoverScenedUsedList()
	{
		// Appends the held entries back in their original order.
		for (int i = 0; i < m_aoMapNodeIDAndSceneNameInLastMap.Length; i++)
		{
			DataManager.SaveDataRun.m_asAssignedScenesMapNode.Add(m_aoMapNodeIDAndSceneNameInLastMap[i]);
		}
		m_aoMapNodeIDAndSceneNameInLastMap = null;
	}

	private void loadMap()
	{
		MapManager mapManager = StateMachineSingleton<MapManager>.Instance;
		// An index of -1 generates a map with true; otherwise it generates with false and applies
		// the saved map info.
		if(DataManager.SaveDataRun.m_iCurrentNodeIndex == -1)
		{
			mapManager.generateMap(true);
		}
		else
		{
			mapManager.generateMap(false);
			mapManager.setConnectionsTo(MapManager.eConnectionsState.Passed);
			StateMachineSingleton<MapManager>.Instance.MapInfoController.clearConnectionsLeft();
			for (int i = 0; i < DataManager.SaveDataRun.m_aoSavedMapInfo.Count; i++)
			{
				DataManager.SaveDataRun.m_aoSavedMapInfo[i].loadMapInfo();
			}
			StateMachineSingleton<MapManager>.Instance.MapInfoController.fixUnconnectedNodes();
			StateMachineSingleton<MapManager>.Instance.MapInfoController.clearConnectionsLeft();
			// An out-of-range index falls back to the first node; for example, index 12 with 10
			// nodes becomes 0.
			if (DataManager.SaveDataRun.m_iCurrentNodeIndex > mapManager.MapNodes.Count - 1)
			{
				DataManager.SaveDataRun.m_iCurrentNodeIndex = 0;
			}
			mapManager.setCurrentNode(mapManager.MapNodes[DataManager.SaveDataRun.m_iCurrentNodeIndex != -1 ? DataManager.SaveDataRun.m_iCurrentNodeIndex : 0], false);
			mapManager.setConnectionsTo(MapManager.eConnectionsState.Current);
			mapManager.paintMap();

			if(DataManager.SaveDataRun.m_bPartyStopped)
			{
				mapManager.setMapPartyStopped();
			}
		}
	}
}
