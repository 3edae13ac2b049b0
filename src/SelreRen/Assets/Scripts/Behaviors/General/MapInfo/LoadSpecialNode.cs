/*
 * When played, loads the scene the party event's arc node picks for the next biome and records it
 * in run save data. It then stops the endDialogue listener, waits for a click, marks the party
 * stopped in a special node and deactivates the map manager.
 */
using UnityEngine;

public class LoadSpecialNode : TimedEvent
{
	public override void play()
	{
		base.play();
		loadNode();
		StateMachineSingleton<MapManager>.Instance.deactivate();
	}

	private void loadNode()
	{
		string sceneName = (StateMachineSingleton<MapManager>.Instance.m_oMapParty.m_oEvent as ArcNodeMapPartyEvent).ArcNode.getSceneNameMatchingNextBiomeNode();
		SceneSingleton<GameplayManager>.Instance.loadNode(sceneName);
		DataManager.SaveDataRun.m_asAssignedScenesMapNode.Add(new MapNodeIDAndSceneName(-1, sceneName));
		Singleton<EventManager>.Instance.StopListening("endDialogue", loadNode);
		StateMachineSingleton<MapManager>.Instance.waitForClick();
		DataManager.SaveDataRun.m_bPartyStopped = true;
		DataManager.SaveDataRun.m_bInSpecialNode = true;
	}
}
