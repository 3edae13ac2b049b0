using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using Rewired.UI.ControlMapper;
using RiftAnalytics;
using Rewired;
using TMPro;
using static UnityEngine.GraphicsBuffer;
using UnityEngine.U2D.Animation;
#if UNITY_EDITOR
using Wayfarer.GameData;
#endif

using ConditionTuple = System.ValueTuple<CombatGold, int>;
using Mono.Data.Sqlite;
using System.IO.Compression;
using System.Linq;

public class MapManager : StateMachineSingleton<MapManager> {

	public enum eConnectionsState { Passed, Current, Travelled}

	[Serializable]
	public class NodeTypeSprite {
		public eMapNodeType m_eType;
		public Sprite m_oSprite;
	}

	[Serializable]
	public class MapSelectionConditionPair {
		public Map[] m_aoMaps;
		[SerializeReference]
		public Condition m_oCondition;
	}
	
	[SerializeField]
	private State m_oSaveAndExitState;
	[SerializeField]
	private State m_oAbandonState;

	public State m_oUpdateMap;
	[SerializeField]
	private GameObject m_oMapVisual;
	[SerializeField]
	private GameObject m_oMapsContainer;

	public MapConnection m_aoAllConnectionsTemplate;

	private Map m_oMap;

	public MapNodeGenerator m_oGenerator;
	public MapParty m_oMapParty;
	public Transform m_oNodesContainer;

	[HeaderAttribute("Biome Materials")]
	public PhysicsMaterial2D m_oWater;
	public PhysicsMaterial2D m_oForest;
	public PhysicsMaterial2D m_oMountain;
	public PhysicsMaterial2D m_oDesert;
	public PhysicsMaterial2D m_oCorruption;

	[SerializeField]
	private List<MapNode> m_aoNodes = new List<MapNode>();
	[SerializeField]
	private List<NodeTypeSprite> m_aoNodeTypeSprites = new List<NodeTypeSprite>();
	public float m_fVelocityParty = 5f;

	private MapNode m_oLastNode;

	private MapArcNodesController m_oArcNodesController;

	private MapNodeModificationComponent[] m_aoMapNodesModificationGeneric;
	private MapNodeModificationComponent[] m_aoMapNodesModificationSpecific;
	private MapNodeModificationTutorialComponent[] m_aoMapNodesModificationTutorial;

	private MapInfoController m_oMapInfoController;

	[SerializeField]
	private Transform m_oMapNodesModificationSpecificParent;
	[SerializeField]
	private Transform m_oMapNodesModificationGenericParent;
	[SerializeField]
	private Transform m_oMapNodesModificationTutorialParent;

	[SerializeField]
	private MapSelectionConditionPair[] m_aoMapsToBeSelected;
	[SerializeField]
	private Transform m_oMapsParent;
	[SerializeField]
	private int m_iTutorialMapSeed;

	public List<GameObject> m_aoObjectsToRemoveOnGenerateNewMap = new List<GameObject>();
	private bool m_bNeedsRedraw = false;
	private bool m_bWaitingNodeClick = false;

	public bool m_bIsLoadingMapFromSave = false;

	private struct PathNodeVisit {
		private int m_iNodeIndex;
		private int m_iPreviousNodeIndex;
		private int m_iNextNodeIndex;

		public PathNodeVisit(int _iNodeIndex, int _iPreviousNodeIndex, int _iNextNodeIndex) {
			m_iNodeIndex = _iNodeIndex;
			m_iPreviousNodeIndex = _iPreviousNodeIndex;
			m_iNextNodeIndex = _iNextNodeIndex;
		}

		public int NodeIndex => m_iNodeIndex;
		public int PreviousNodeIndex => m_iPreviousNodeIndex;
		public int NextNodeIndex => m_iNextNodeIndex;
	}

	[HideInInspector]
	public bool m_bIsGeneratingMap = false;

	public eMapPart MapPart => DataManager.SaveDataRun.m_eMapPart;
	public bool m_bCanRepeatNodes = false;

	[SerializeField]
	private SequencedState[] m_aoStatesToReset = null;
	private int m_iCount = 0;

	#region Core

	public override void Awake() {
		base.Awake();

		m_aoMapNodesModificationGeneric = m_oMapNodesModificationGenericParent.GetComponentsInChildrenActiveAndEnabled<MapNodeModificationComponent>();
		m_aoMapNodesModificationSpecific = m_oMapNodesModificationSpecificParent.GetComponentsInChildrenActiveAndEnabled<MapNodeModificationComponent>();
		m_aoMapNodesModificationTutorial = m_oMapNodesModificationTutorialParent.GetComponentsInChildrenActiveAndEnabled<MapNodeModificationTutorialComponent>();

		m_oArcNodesController = this.GetComponentInChildren<MapArcNodesController>(true);
		m_oMapInfoController = this.GetComponentInChildren<MapInfoController>();

		hideMaps();
	}

	public override void activate(bool _bActivateChildren = true) {
		showMaps();
		StateMachineSingleton<PauseManager>.Instance.enablePause();
		DataManager.SaveDataRun.m_bInSpecialNode = false;

		for(int i = 0; i < m_aoStatesToReset.Length; i++) {
			m_aoStatesToReset[i].resetChildren();
		}

		base.activate(_bActivateChildren);
	}

	public override void deactivate() {
		base.deactivate();

		hideMaps(); 
	}

	public override void update() {
		base.update();
		m_oMapParty.update();
	}

	public void showMaps() {
		if(m_oMapVisual != null) m_oMapVisual.gameObject.SetActive(true);
		if(m_oMapsContainer != null) m_oMapsContainer.gameObject.SetActive(true);
		if(m_oGenerator != null) m_oGenerator.gameObject.SetActive(true);
	}

	public void hideMaps() {
		if(m_oMapVisual != null) m_oMapVisual.gameObject.SetActive(false);
		if(m_oMapsContainer != null) m_oMapsContainer.gameObject.SetActive(false);
		if(m_oGenerator != null) m_oGenerator.gameObject.SetActive(false);  
	}

	private void destroyTempGameobjects() {
		foreach(GameObject go in m_aoObjectsToRemoveOnGenerateNewMap) {
			Destroy(go);
		}
		m_aoObjectsToRemoveOnGenerateNewMap.Clear();
	}

	public bool redrawMap() {
		return m_bNeedsRedraw;
	}

	#endregion

	#region Map Logic

	public MapNode getNode(int _iID) {
		if(_iID < 0) return null;

		if(_iID >= m_aoNodes.Count) return null;

		return m_aoNodes[_iID];
	}

	public MapNode getNode(Vector2Int _vCoordinates) {
		foreach(MapNode node in m_aoNodes) {
			if(node.m_iColumn == _vCoordinates.x && node.m_iRow == _vCoordinates.y) {
				return node;
			}
		}
		return null;
	}

	public Sprite getNodeIcon(eMapNodeType _eType) {
		for(int i = 0; i < m_aoNodeTypeSprites.Count; i++) {
			if(m_aoNodeTypeSprites[i].m_eType == _eType)
				return m_aoNodeTypeSprites[i].m_oSprite;
		}
		return null;
	}

	public float Progression {
		get {
			float progress = (float) getCurrentNodeTotalIndex();
			float numNodes = (float) getNumberOfTotalColumns() - 1;

			float progression = progress / numNodes;

			return progression;
		}
	}

	public float getMapProgression() {
	if(CurrentNode == null || m_oLastNode == null) return 0;
		return (float) CurrentNode.m_iColumn / (float) m_oLastNode.m_iColumn;
	}

	public List<MapNode> MapNodes {
		get { return m_aoNodes; }
	}

	public List<int> PassedNodes {
		get { return DataManager.SaveDataRun.m_aiPassedNodesIndexes; }
	}

	public MapNode CurrentNode {
		get { 
			if(Utils.isNullOrEmpty(m_aoNodes)) return null;
			if(DataManager.SaveDataRun == null || DataManager.SaveDataRun.m_iCurrentNodeIndex == -1) return null;

			int index = DataManager.SaveDataRun.m_iCurrentNodeIndex != -1 ? DataManager.SaveDataRun.m_iCurrentNodeIndex : 0; 
			if(index >= m_aoNodes.Count) return m_aoNodes[0];
			return m_aoNodes[index];
		}
	}

	public MapNode NextNode {
		get { return m_aoNodes[DataManager.SaveDataRun.m_iNextNodeIndex]; }
	}

	public MapNode LastNode {
		get { return m_oLastNode; }
	}

	public bool isFirstPart => DataManager.SaveDataRun.m_eMapPart == eMapPart.First;

	public bool isSecondPart => DataManager.SaveDataRun.m_eMapPart == eMapPart.Second;

	public bool isThirdPart => DataManager.SaveDataRun.m_eMapPart == eMapPart.Third;

	public MapInfoController MapInfoController {
		get { return m_oMapInfoController; }
	}

	public MapArcNodesController ArcNodesController {
		get { return m_oArcNodesController; }
	}

	public const int NUMBER_OF_MAPS = 3;

	public bool canGenerateFirstMap() {
		return !DataManager.SaveDataRun.m_bMapGenerated;
	}

	public bool canGenerateSecondMap() {
		return isLastNode() && isFirstPart;
	}

	public bool canGenerateThirdMap() {
		return isLastNode() && isSecondPart;
	}

	public void generateNextMap() {
		if(StateMachineSingleton<MapManager>.Instance.isFirstPart) {
			DataManager.SaveDataRun.m_eMapPart = eMapPart.Second;
		}
		else if(StateMachineSingleton<MapManager>.Instance.isSecondPart) {
			DataManager.SaveDataRun.m_eMapPart = eMapPart.Third;
		}
		generateMap(true);
	}

	public void generateMap(bool _bCreateNewMap) {
		if(_bCreateNewMap) { DataManager.SaveDataRun.m_dNodeToSpecialLoot.Clear(); }
		m_bCanRepeatNodes = false;
		if(_bCreateNewMap) {
			if(DataManager.SaveDataRun.m_eMapPart == eMapPart.First) {
				DataManager.SaveDataRun.m_asAssignedScenesMapNode.Clear();
			}
		}
		
		
		m_bIsGeneratingMap = true;

		destroyTempGameobjects();
		m_bNeedsRedraw = true;

		int mapSeed, sceneSeed;
		if(SceneSingleton<TutorialManager>.Instance.isTutorialInSaveData()) {
			RandomUtils.initializeSeed("MAP", m_iTutorialMapSeed);
		}
		else if(_bCreateNewMap){
			int iSeedRandom = RandomUtils.getInt("RUN", "[MapManager] Map seed");
			DataManager.SaveDataRun.m_iMapSeed = iSeedRandom;
			RandomUtils.initializeSeed("MAP", iSeedRandom);

			SceneSingleton<AnalyticsManager>.Instance.handleRiftEvent(new generate_map(iSeedRandom, DataManager.SaveDataRun.m_eMapPart));

		if(StateMachineSingleton<MapManager>.Instance.isFirstPart) {
            m_oMapInfoController.clearMapInfoDataLeftToShow();
        }
        else {
            clearAssignedScenesNotVisitedByThePlayer();
        }
		}
		else
			RandomUtils.initializeSeed("MAP", DataManager.SaveDataRun.m_iMapSeed);
		PassedNodes.Clear();
		if(_bCreateNewMap) 
			DataManager.SaveDataRun.m_asAssignedScenesMapNode.Add(new MapNodeIDAndSceneName(-1, "")); 

		sceneSeed = RandomUtils.getInt("MAP", "[MapManager] Scene seed");
		RandomUtils.initializeSeed("SCENE", sceneSeed);

		m_oMapInfoController.resetOnMapGeneration();
		
		Deb.log(string.Format($"Map Seed: {RandomUtils.getRandoms()["MAP"].m_iSeed}"), eLogFlags.MAP); 
		selectMap(DataManager.SaveDataRun.m_eMapPart);

		int loopBreaksafe = 0;
		do {
			loopBreaksafe++;
		}
		while(generateNodes() == false && loopBreaksafe < 10);

		if(_bCreateNewMap) {
			setCurrentNode(m_aoNodes[0], true);

			DataManager.SaveDataRun.m_aoVisitedMaps.Add(new SavedEndRunMap(m_oMap));
			DataManager.SaveDataRun.m_aoVisitedMapNodes.Add(new SavedEndRunMapNode(m_aoNodes[0]));    
		}

		

		initNodes();

		m_oLastNode = m_aoNodes[m_aoNodes.Count - 1];

		paintMap();
        updateNodeIndex();
        if(!isThirdPart) {
            deleteExcessNodes();
        }

        if(SceneSingleton<TutorialManager>.Instance.isTutorialInSaveData()) {
			applyTutorialNodeModifications();
		}
		else {
			applyNodeModifications();
		}

        paintMap();

        DataManager.SaveDataRun.m_bMapGenerated = true;

		foreach(MapNode node in m_aoNodes) {
			node.m_iSeed = RandomUtils.getInt("MAP", "[MapManager] Node seed");
		}


		RandomUtils.initializeSeed("NODE", m_aoNodes[0].m_iSeed);
        m_oArcNodesController.initialize();

        for(int i = 1; i < m_aoNodes.Count; i++) {
			m_aoNodes[i].m_iIndexInMap = i;
			setConnectionsTo(eConnectionsState.Passed, m_aoNodes[i]);
		}
		if(!m_bIsLoadingMapFromSave)
			setConnectionsTo(eConnectionsState.Current, m_aoNodes[0]);

		m_bIsGeneratingMap = false;
		if(_bCreateNewMap) SceneSingleton<DataManager>.Instance.saveGame(false, false, true);

		m_bCanRepeatNodes = true;

		for(int i = 0; i < m_aoNodes.Count; i++) {
			m_aoNodes[i].clearnodePrizesSpawned();
		}
    }

	private void deleteExcessNodes() {
	List<int> excessNodes = getNodesToDelete();
	while(m_aoNodes.Count > m_oGenerator.m_iMaxNumberOfNodes && excessNodes.Count > 0) {
		int nodeIndex = RandomUtils.getRandomElement(excessNodes, "MAP", "[MapManager] Delete excess node");

		MapNode node = m_aoNodes[nodeIndex];
		node.gameObject.SetActive(false);
		deleteNode(node);

		updateNodeIndex();
		excessNodes = getNodesToDelete();
	}
}

	private void updateNodeIndex() {
		for(int i = 0; i < m_aoNodes.Count; i++) {
			m_aoNodes[i].m_iIndexInMap = i;
		}
	}

	private List<int> getNodesToDelete() {
		List <int> indexList = new List<int>();
		for(int i = 1; i < m_aoNodes.Count - 1; i++) {
			MapNode node = m_aoNodes[i];
			if(isSecondPart && node.m_iColumn == 1) continue;

			bool canDelete = true;
			for(int j = 0; j < node.m_aoNodesConnectedVisually.Count; j++) {
				MapNode connectedNode = node.m_aoNodesConnectedVisually[j];

				int numberOfConnections = 0;
				if(connectedNode.m_iColumn < node.m_iColumn) {
					numberOfConnections = connectedNode.getNextConnections().Length;
				}
				else {
					numberOfConnections = connectedNode.getPreviousConnections().Length;
				}

				if(numberOfConnections <= 1) {
					canDelete = false;
					break;
				}
			}

			if(canDelete) {
				indexList.Add(node.m_iIndexInMap);
			}
		}

		return indexList;
	}

    private void clearAssignedScenesNotVisitedByThePlayer() {

		List<MapNodeIDAndSceneName> _aoAvailableMapNodes = new List<MapNodeIDAndSceneName>();

        for(int i = 0; i < DataManager.SaveDataRun.m_aiPassedNodesIndexes.Count; i++) {
			var _currentIndex = DataManager.SaveDataRun.m_aiPassedNodesIndexes[i];
			MapNode node = m_aoNodes[_currentIndex];
            MapNodeIDAndSceneName newMapNodeSceneInfo = new MapNodeIDAndSceneName(node.m_iIndexInMap, node.SceneName);
			_aoAvailableMapNodes.Add(newMapNodeSceneInfo);
        }

		DataManager.SaveDataRun.m_asAssignedScenesMapNode = _aoAvailableMapNodes;
	}

	private void selectMap(eMapPart _eMapPart) {
		SceneSingleton<TutorialManager>.Instance.isTutorialInSaveData();

		//iterate on conditions (if the condition is met, use that array)
		for(int i = 0; i < m_aoMapsToBeSelected.Length; i++) {
			MapSelectionConditionPair pair = m_aoMapsToBeSelected[i]; 
			if(pair.m_oCondition == null || pair.m_oCondition.isMet(null)) {
				int index = RandomUtils.getInt("MAP", 0, pair.m_aoMaps.Length, "[MapManager] Select map");
				m_oMap = pair.m_aoMaps[index];
				break;
			}
		}

		m_oMap.transform.parent.gameObject.SetActive(true);
		deactivateMaps(m_oMap.transform.parent);

		GameUtils.setActive(m_oMap.gameObject, true, true);
		GameUtils.setActive(m_oMap.transform.parent.gameObject, true, true);

		if(DataManager.SaveDataRun.m_eMapPart != eMapPart.First) {
			deactivateMaps(m_oMapsParent.GetChild(0));
		}

		if(DataManager.SaveDataRun.m_eMapPart != eMapPart.Second) {
			if(m_oMapsParent.childCount >= 2)
				deactivateMaps(m_oMapsParent.GetChild(1));
		}

		if(DataManager.SaveDataRun.m_eMapPart != eMapPart.Third) {
			if(m_oMapsParent.childCount >= 3)
				deactivateMaps(m_oMapsParent.GetChild(2));
		}

		m_oMap.init(DataManager.SaveDataProgression.m_eCurrentAct);
	}

	private void deactivateMaps(Transform _oParent) {
		if(_oParent == null) return;

		Map[] maps = _oParent.GetComponentsInChildren<Map>(true);
		for(int i = 0; i < maps.Length; i++) {
			maps[i].gameObject.SetActive(false);
			maps[i].transform.parent.gameObject.SetActive(false);
		}
	}

	public void paintMap() {
		Utils.copyDataFrom(m_oMapParty.transform, (CurrentNode ==  null ? m_aoNodes[0] : CurrentNode).transform);
		setVisuals();
		prepareCurrentMap();
	}

	private bool generateNodes() {
		StateMachineSingleton<MapManager>.Instance.deleteNodes();
		if(m_oGenerator.generateMap(m_oMap) == false) {
			Deb.log("Failed node generation");
			return false; 
		}
 
		setConnections();
		return true;
	}

	public void deleteNodes() {
		while(m_aoNodes.Count > 0) {
			deleteNode(m_aoNodes[0]);
		}

		m_oGenerator.clear();
	}

	private void deleteNode(MapNode oNodeToDelete) {
		foreach(MapNode node in m_aoNodes) {
			if(node.m_iColumn == oNodeToDelete.m_iColumn - 1) {
				node.m_aiNextColumnConnections.Remove(oNodeToDelete.m_iRow);
				node.m_aoNodesConnected.Remove(oNodeToDelete);
				node.m_aoNodesConnectedVisually.Remove(oNodeToDelete);
			}
		}
		oNodeToDelete.reset();
		m_aoNodes.Remove(oNodeToDelete);
	}

	private void deleteConnections() {
		foreach(MapNode node in m_aoNodes) {
			node.deleteAllConnnections();
		}
	}

	public void makeConnections(MapNode oNode, MapConnection _oPrefab, bool _bCheckForward) {

		foreach(MapNode node in oNode.m_aoNodesConnected) {
			bool isNodeForward = node.m_iColumn > oNode.m_iColumn;

			if(!_bCheckForward || isNodeForward)
				connectNodes(oNode, node, _oPrefab);
		}

	}

	private void connectNodes(MapNode _oNode, MapNode _oConnectedNode, MapConnection _oPrefab) {
		if(_oNode.isConnected(_oConnectedNode)) return;

		// build the visual connection
		_oConnectedNode.m_aoNodesConnectedVisually.addIfNotContains(_oNode);
		_oNode.m_aoNodesConnectedVisually.addIfNotContains(_oConnectedNode);

		MapConnection newConnection = null;
		for(int i = 0; i < _oNode.m_aoConnections.Count; i++) {
			if(!_oNode.m_aoConnections[i].gameObject.activeSelf) {
				_oNode.m_aoConnections[i].gameObject.SetActive(true);
				newConnection = _oNode.m_aoConnections[i];
				break;
			}
		}

		if(newConnection == null) {
			for(int i = 0, count = _oNode.m_oConnections.childCount; i < count; i++) {
				GameObject go = _oNode.m_oConnections.transform.GetChild(i).gameObject;

				if(!go.activeSelf) {
					go.SetActive(true);
					newConnection = go.GetComponent<MapConnection>();
					break;
				}
			}

			if(newConnection == null) {
				newConnection = Instantiate(_oPrefab, _oNode.m_oConnections);
			}
		}

		newConnection.init(_oNode, _oConnectedNode);
		_oNode.m_aoConnections.Add(newConnection);

		//update connections
		_oNode.isConnected(_oConnectedNode);
		int columnNode = _oNode.m_iColumn;
		int columnConnectedNode = _oConnectedNode.m_iColumn;

		
		newConnection.name = _oConnectedNode.m_iColumn + "," + _oConnectedNode.m_iRow;
		newConnection.Renderer.positionCount = 2;
		Vector3 offset = newConnection.transform.position;
		Vector3 myNodePosition = _oNode.transform.posXY().toVector3xy();
		Vector3 connectedNodePosition = _oConnectedNode.transform.posXY().toVector3xy();

		Vector3 myPosition = myNodePosition - offset;
		Vector3 connnectedPosition = connectedNodePosition - offset;
		newConnection.Renderer.SetPositions(new Vector3[] { myPosition, connnectedPosition });
	}

	public void setCurrentNode(MapNode _oNode, bool _bAddPassedNodes = true) {
	    DataManager.SaveDataRun.m_iCurrentNodeIndex = MapNodes.IndexOf(_oNode);

		CurrentNode.GetComponent<MenuButton>().GetComponentInParent<MenuModule>(true).setThisButtonAsFirstSelected(CurrentNode.GetComponent<MenuButton>()); 
		if(_bAddPassedNodes)
	        PassedNodes.addIfNotContains(_oNode.m_iIndexInMap);
	}

	public void setMapPartyStopped() {
		m_oMapParty.transform.position = Vector3.Lerp(CurrentNode.transform.position, NextNode.transform.position, .5f);
		m_oMapParty.m_fTime = .5f;
	}

	public void setConnectionsTo(eConnectionsState _eState) {
		setConnectionsTo(_eState, CurrentNode);
	}

	public void setConnectionsTo(eConnectionsState _eState, MapNode _oMapNode) {
		for(int i = 0; i < _oMapNode.m_aoConnections.Count; i++) {
			MapConnection connection = _oMapNode.m_aoConnections[i];
			if(_eState == eConnectionsState.Current) {
				if(m_oMapParty.NodeDestiny == null || m_oMapParty.NodeDestiny == connection.FinalMapNode) {
					connection.playOnOptionHOCEvents();
				}
				else {
					connection.playOnUnvisitHOCEvents();
				}
			}
			else {
				if(PassedNodes.Contains(connection.InitialMapNode.m_iIndexInMap) && PassedNodes.Contains(connection.FinalMapNode.m_iIndexInMap)) {
					connection.playOnVisitHOCEvents();
				}
				else {
					connection.playOnUnvisitHOCEvents();
				}
			}
		}

	}

	public void nodeClicked(MapNode _oNode) {
		if(m_oMapInfoController.isShortcutBetweenCurrentNodeAnd(_oNode)) { DataManager.SaveDataRun.m_iExtraAPs++; }
		m_bWaitingNodeClick = false;
		SceneSingleton<ManagementUI>.Instance.m_oActivateFirstLight = false;
		DataManager.SaveDataRun.m_iNextNodeIndex = MapNodes.IndexOf(_oNode);

		m_oMapParty.movePartyTo(_oNode);
		if(hasFirstNodeStarted() && !DataManager.SaveDataRun.m_bPartyStopped) {
			SceneSingleton<GameplayManager>.Instance.advanceTimeOfDay(false);
		}

		DataManager.SaveDataRun.m_bPartyStopped = false;
	}

	public bool isNodeWaitingForClick() {
		return m_bWaitingNodeClick || SceneSingleton<GameplayManager>.Instance.isCampingTime();
	}

	public bool checkNodeClickability(MapNode _oNode) {
		if(!m_bWaitingNodeClick) return false;
		if(m_oMapInfoController.isAnyMapInfoLeftToShow()) return false;

		if(m_oMapParty.NodeDestiny != null){
			return _oNode == m_oMapParty.NodeDestiny;
		}

		return _oNode.isConnected(CurrentNode) && isNodeForward(_oNode);
	}

	private bool isNodeForward(MapNode _oNode) {
		return CurrentNode.m_iColumn < _oNode.m_iColumn;
	}

	public void prepareCurrentMap() {
		bool isCamping = SceneSingleton<GameplayManager>.Instance.isCampingTime() && (CurrentNode != m_aoNodes[0] || DataManager.SaveDataRun.m_eMapPart != eMapPart.First);
		m_bWaitingNodeClick = !isCamping;

		if(!m_bNeedsRedraw) return;

		deleteConnections();
		drawCurrentMap(isCamping);
		m_bNeedsRedraw = false;
	}

	public void drawCurrentMap(bool _bCamping) {
		MapNode lastNode = PassedNodes.isNullOrEmpty() ? m_aoNodes[0] : getNode(PassedNodes.Last());
		for(int i = 0; i < PassedNodes.Count - 1; i++) {
			getNode(PassedNodes[i]).setVisited();
			getNode(PassedNodes[i + 1]).setVisited();
		}

		if(!_bCamping) {
			makeConnections(lastNode, m_aoAllConnectionsTemplate, true);
		}

		for(int i = 0; i < m_aoNodes.Count; i++) {
			m_aoNodes[i].showNode(true);
			makeConnections(m_aoNodes[i], m_aoAllConnectionsTemplate, true);
		}
	}

	public void drawConnections() {
		for(int i = 0; i < m_aoNodes.Count; i++) {
			if(PassedNodes.Contains(i)){
				var t = m_aoNodes[i].m_aoConnections.ToArray();
				for(int j = 0; j < t.Length; j++) {	
					MapConnection connection = t[j];
					int indexFinalNode = m_aoNodes.IndexOf(connection.FinalMapNode);
					if(PassedNodes.Contains(indexFinalNode)) {
						t[j].playOnVisitHOCEvents();
					}	
				}
			}
		}

		var connections = CurrentNode.m_aoConnections.ToArray();
		for(int i = 0; i < connections.Length; i++) {
			if(m_oMapParty.NodeDestiny == null || m_oMapParty.NodeDestiny == connections[i].FinalMapNode) {
				connections[i].playOnOptionHOCEvents();
			}
			else {
				connections[i].playOnUnvisitHOCEvents();
			}
		}

	}

	public string getScene(MapNode _oNode, bool _bRepeatScenes) {
		string sceneName = "";

		List<string> excludedScenes = new List<string>();
	 	excludedScenes.AddRange(getScenesInMap());
	 	excludedScenes.AddRange(getScenesUsed());

		int index = getNodeIndex(_oNode);
		excludedScenes.AddRange(getScenesInPaths(getPathsThatContainNode(getAllPaths(), index), index));

		sceneName = SceneSingleton<NodeInfoManager>.Instance.getScene((_oNode), excludedScenes.ToArray());
		if(!Utils.isNullOrEmpty(sceneName)) {
			return sceneName;
		}

		sceneName = getScenePathSpecificNode(getAllPaths(), _oNode, excludedScenes.ToArray());
		if(!Utils.isNullOrEmpty(sceneName)) {
			return sceneName;
		}

		if(!_bRepeatScenes) {
			return sceneName;
		}

		string[] leastUsedArray = getLeastUsedScenes(_oNode, excludedScenes.ToArray());

		sceneName = Utils.isNullOrEmpty(leastUsedArray) ? "" : RandomUtils.getRandomElement(leastUsedArray, "SCENE", "[MapManager] Select from least used scenes");

		if(Utils.isNullOrEmpty(sceneName) & _bRepeatScenes) {
			sceneName = SceneSingleton<NodeInfoManager>.Instance.getScene((_oNode), null);
		}

		return sceneName;
	}


	private string[] getLeastUsedScenes(MapNode _oNode, string[] _asUsedScenes){
		List<string> typeScenes = new List<string>();
		eMapNodeType nodeType = _oNode.MapNodeType == eMapNodeType.Anomalous ? eMapNodeType.Combat : _oNode.MapNodeType;
		for(int i = 0; i < _asUsedScenes.Length; i++) {
			string sceneName = _asUsedScenes[i];
			if(nodeType == SceneSingleton<NodeInfoManager>.Instance.getSceneType(sceneName) 
				&& _oNode.m_eBiome == SceneSingleton<NodeInfoManager>.Instance.getNodeInfo(sceneName).m_oBiome) {
				typeScenes.Add(sceneName);
			}
		}

		int lowestCount = int.MaxValue;
		for(int i = 0; i < typeScenes.Count; i++) {
			string sceneName = typeScenes[i];
			int count = getSceneUsedCount(sceneName);

			if(count < lowestCount) {
				lowestCount = count;
			}
		}

		for(int i = 0; i < typeScenes.Count; ) {
			string typeScene = typeScenes[i];
			int count = getSceneUsedCount(typeScene);
			if(count > lowestCount) {
				typeScenes.RemoveAt(i);
			}
			else {
				i++;
			}
		}

		return typeScenes.ToArray();
	}

	private int getSceneUsedCount(string _sSceneName) {
		int count = 0;
		for(int i = 0; i < DataManager.SaveDataRun.m_asAssignedScenesMapNode.Count; i++) {
			if(DataManager.SaveDataRun.m_asAssignedScenesMapNode[i].m_sSceneName == _sSceneName) {
				count++;
			}
		}
		return count;
	}

	private string[] getScenesUsed() {
		List<string> scenes = new List<string>();
		for(int i = 0; i < DataManager.SaveDataRun.m_asAssignedScenesMapNode.Count; i++) {
			string sceneName = DataManager.SaveDataRun.m_asAssignedScenesMapNode[i].m_sSceneName;
			if(!scenes.Contains(sceneName)) {
				scenes.Add(sceneName);
			}
		}

		return scenes.ToArray();
	}

	private string[] getScenesInMap() {
		List<string> scenes = new List<string>();
		for(int i = 0; i < m_aoNodes.Count; i++) {
			if(m_aoNodes[i].hasSceneNameAssigned()) {
				string sceneName = m_aoNodes[i].SceneName;
				if(!scenes.Contains(sceneName)) {
					scenes.Add(sceneName);
				}
			}
		}

		return scenes.ToArray();
	}

	private string getScenePathSpecificNode(List<List<int>> _aoPathList, MapNode _oNode, string[] _aoExcludeScenes) {
		bool canUseScene = false;
		string selectedScene = "";

		List<string> triedSceneNames = new List<string>();
		string[] leastUsedArray = getLeastUsedScenes(_oNode, _aoExcludeScenes);

		while(!canUseScene && triedSceneNames.Count < leastUsedArray.Length) {
			selectedScene = RandomUtils.getRandomWithoutRepeating(leastUsedArray, triedSceneNames.ToArray(), "SCENE", "[MapManager] Select from least used scenes");
			triedSceneNames.Add(selectedScene);
			canUseScene = canSceneBeUsed(_aoPathList, _oNode, selectedScene);
			if(!canUseScene) selectedScene = "";
		}

		return selectedScene;
	}

	private void initNodes() {
		m_aoNodes[0].MapNodeType = eMapNodeType.Start_Node;

		//iterate to generate biomes
		for(int i = 0; i < m_aoNodes.Count; i++) {
			MapNode node = m_aoNodes[i];
			node.resetHitPoints();
			node.setBiome();
			node.m_fProgression = (float) node.m_iColumn / (m_aoNodes[m_aoNodes.Count - 1].m_iColumn);
		}
	}

	private void applyTutorialNodeModifications() {
		m_aoNodes[0].MapNodeType = eMapNodeType.Start_Node;
		for(int i = 0; i < m_aoMapNodesModificationTutorial.Length; i++) {
			m_aoMapNodesModificationTutorial[i].apply();
		}
	}

	private void applyNodeModifications() {
		List<int> indexNodesWithoutPrizes = new List<int>();
		
		//Specific changes

		int count = -1;
		foreach(MapNodeModificationComponent modification in m_aoMapNodesModificationSpecific) {
			count++;

			if(!modification.IsConditionMet) continue;
			if(!modification.doesApplyInCurrentMap()) continue;

			int[] indexNodes = applyNodeModificationSpecific(modification);
			indexNodesWithoutPrizes.AddRange(indexNodes);
  
		}

		if(m_oMap.m_bOnlyConnectTutorialNodes) return;
  
		//Generic changes by time of day iteration
		for(int i = 0; i < 3; i++) {
			applyNodeModificationGenericByTime((eTimeOfDay) i);
		}
		eMapNodeType[] minimumCombatNodes = new eMapNodeType[]{ eMapNodeType.Combat, eMapNodeType.Combat_Mini_Boss, eMapNodeType.Combat_First_Boss, eMapNodeType.Final_Boss};
		applyMinimumCombatNodes(minimumCombatNodes, eMapNodeType.Combat, 3, indexNodesWithoutPrizes);

		setScenesToNoneAssignedNodes();
	}

	private void setScenesToNoneAssignedNodes() {
		foreach(MapNode node in m_aoNodes) {
			if(node.hasSceneNameAssigned() == false) {
				string scene = node.SceneName;
			}
		}
	}

	private int[] applyNodeModificationSpecific(MapNodeModificationComponent _oModification) {
		int numberOfNodes = RandomUtils.rangeInt(_oModification.NumberOfNodesRange, "MAP", "[MapManager] Amount of nodes for specific node modifications");
		List<List<int>> allPaths = getAllPaths();
		List<int> indexNodeModificationWithoutPrizes = new List<int>();
		for(int i = 0; i < numberOfNodes; i++) {


			(int nodeIndex, string sceneName) = getNodeSelectedIndex(_oModification, allPaths);
			if(nodeIndex != -1) {
				MapNode node = m_aoNodes[nodeIndex];
				node.MapNodeType = _oModification.NodeType;
				node.SceneName = sceneName;

				indexNodeModificationWithoutPrizes.Add(nodeIndex);
			}
		}

		return indexNodeModificationWithoutPrizes.ToArray();
	}
   
	private void applyNodeModificationGenericByTime(eTimeOfDay _eTime) {
		//get all paths
		List<List<int>> allPaths = getAllPaths();
		//modifications - loop
		int indexNode = 0;
		while(indexNode != -1) {

			//build probabilities list
			List<ProbabilityPair<MapNodeModificationComponent>> nodeProbabilities = new List<ProbabilityPair<MapNodeModificationComponent>>();
			for(int i = 0; i < m_aoMapNodesModificationGeneric.Length; i++) {
				MapNodeModificationComponent modification = m_aoMapNodesModificationGeneric[i];

				if(!modification.IsConditionMet) continue;
				if(!modification.TimeOfDay.HasFlag(_eTime) && modification.TimeOfDay != eTimeOfDay.All) continue;

				nodeProbabilities.Add(new ProbabilityPair<MapNodeModificationComponent>(modification, modification.Weight));
			}

			indexNode = -1;
			string sceneName = "";
			MapNodeModificationComponent modificationSelected = null;

			//while there are nodes to be used
			while(!nodeProbabilities.isNullOrEmpty() && indexNode == -1) {
				//select which change we are going to execute
				ProbabilityUtils.normalizeProbabilities(nodeProbabilities);
				ProbabilityPair<MapNodeModificationComponent> nodeSelected = RandomUtils.getRandomElement<ProbabilityPair<MapNodeModificationComponent>>(nodeProbabilities, "MAP", "[MapManager] Select node modification");

				modificationSelected = nodeSelected.value;
				(indexNode, sceneName) = getNodeSelectedIndex(modificationSelected, allPaths);

				if(indexNode == -1) {
					nodeProbabilities.Remove(nodeSelected);
					continue;
				}


				if(Utils.isNullOrEmpty(sceneName)) {
					nodeProbabilities.Remove(nodeSelected);
					continue;
				}
			}

			if(indexNode != -1) {
				m_aoNodes[indexNode].MapNodeType = modificationSelected.NodeType;
				m_aoNodes[indexNode].SceneName = sceneName;
			}
		}
	}

	private void applyMinimumCombatNodes(eMapNodeType[] _aoNodeTypesToCheckFor, eMapNodeType _eNodeTypeToAdd, uint _iMaxNumbersOfConsecutiveNodesWithoutCheckdNode, List<int> _aiExcludedIndex) {
		List<List<int>> allPaths = getAllPaths();

		for(int i = 0; i < allPaths.Count; i++) {
			int[] path = allPaths[i].ToArray();
			for(int j = 1; j < path.Length - (_iMaxNumbersOfConsecutiveNodesWithoutCheckdNode - 1); j++) {
				List<int> pathMax = new List<int>();
				for(int k = 0; k < _iMaxNumbersOfConsecutiveNodesWithoutCheckdNode; k++) {
					pathMax.Add(path[j + k]);
				}

				int[] nodesOfTheSelectedType = nodesInPath(pathMax.ToArray(), _aoNodeTypesToCheckFor);

				if(nodesOfTheSelectedType.Length > 0) continue;

				pathMax.remove(_aiExcludedIndex);
				if(pathMax.Count == 0) continue;

				int pointToAdd = RandomUtils.getRandomWithoutRepeating(pathMax, _aiExcludedIndex.copy(), "MAP", "[MapManager] Select node to change type");

				m_aoNodes[pointToAdd].MapNodeType = _eNodeTypeToAdd;
			}
		}
	}

	private (int, string) getNodeSelectedIndex(MapNodeModificationComponent _oModification, List<List<int>> _aoPaths) {
		List<int> indexList = new List<int>();

		//add every eligible node to the node list (biome matches and its a Normal node)
		for(int i = 0; i < m_aoNodes.Count; i++) {
			if(m_aoNodes[i].MapNodeType != eMapNodeType.None) continue;

			if(!_oModification.Biomes.isNullOrEmpty() && !_oModification.Biomes.Contains(m_aoNodes[i].m_eBiome)) continue;

			MapNode node = m_aoNodes[i];
			indexList.Add(i);
		}

		//remove every node that doesnt match the column range
		List<int> columns = new List<int>();
		(uint minColumn, uint maxColumn) = _oModification.getColumnIndexRange((uint) m_aoNodes[m_aoNodes.Count - 1].m_iColumn);
		for(int i = (int) minColumn; i < maxColumn + 1; i++) {
			columns.Add(i);
		}

		//if timeofday diff than none, remove every index which doesnt match that timeofday
		if(_oModification.TimeOfDay != eTimeOfDay.None) {
			for(int i = 0; i < columns.Count; ) {
				eTimeOfDay currentTime = (eTimeOfDay) (1 << ((columns[i] - 1) % 4));
				if(!_oModification.TimeOfDay.HasFlag(currentTime)){
					columns.RemoveAt(i);
					continue;
				}
				i++;
			}
		}


		//actually remove
		for(int i = 0; i < indexList.Count;) {
			int index = indexList[i];
			if(!columns.Contains(m_aoNodes[index].m_iColumn)) {
				indexList.RemoveAt(i);
			}
			else { i++; }
		}

		for(int i = 0; i < indexList.Count;) {
			int nodeIndex = indexList[i];

			if(_oModification.NodeType == eMapNodeType.Quest) {
				string sceneName = _oModification.NodeInfo.getSceneName();
				sceneName = sceneName.Replace("q1", "q2");
				NodeInfoSO nodeInfo = SceneSingleton<NodeInfoManager>.Instance.getNodeInfo(sceneName);
				List<List<int>> pathList = getPaths(m_aoNodes[nodeIndex]);
				bool correctNodeBiome = false;
				if(DataManager.SaveDataRun.m_eMapPart == eMapPart.First && (nodeInfo.m_oBiome == eBiome.Moor || nodeInfo.m_oBiome == eBiome.Forest) 
					|| DataManager.SaveDataRun.m_eMapPart == eMapPart.Second && (nodeInfo.m_oBiome == eBiome.Mountain || nodeInfo.m_oBiome == eBiome.Desert)) {
					foreach(var item in pathList) {
						foreach(int pathNodeIndex in item) {
							if(m_aoNodes[pathNodeIndex].m_eBiome == nodeInfo.m_oBiome) {
								correctNodeBiome = true;
								break;
							}
						}

						if(correctNodeBiome) break; 
					}
				}
				else {
					if(DataManager.SaveDataRun.m_eMapPart == eMapPart.Second) {
						if(nodeInfo.m_oBiome == eBiome.Moor || nodeInfo.m_oBiome == eBiome.Forest) {
							correctNodeBiome = false;
						}
						else {
							correctNodeBiome = true;
						}
					}
					else if(DataManager.SaveDataRun.m_eMapPart == eMapPart.Third) {
						if(nodeInfo.m_oBiome != eBiome.Corruption)
							correctNodeBiome = false;
						else
							correctNodeBiome = true;
					}
					else {
						correctNodeBiome = true;
					}
				}

				if(!correctNodeBiome) {  
					indexList.RemoveAt(i);
					continue; 
				}
				
			}

			i++;
		}

		if(_oModification.isSpecific() && _oModification.ApplySocialDistance) {
			//apply social distance
			for(int i = 0; i < indexList.Count;) {
				int indexNode = indexList[i];
				MapNode node = m_aoNodes[indexNode];
				bool socialDistanceOk = true;
				for(int j = 0; j < node.m_aoNodesConnected.Count && socialDistanceOk; j++) {
					if(node.m_aoNodesConnected[j].MapNodeType != eMapNodeType.None) {
						indexList.RemoveAt(i);
						socialDistanceOk = false;
					}
				}

				if(socialDistanceOk) {
					i++;
				}
			}
		}

		if(_oModification.ShareChoice == false) {
			for(int i = 0; i < indexList.Count;) {

				MapNode node = m_aoNodes[indexList[i]];

				//get all the nodes same column or smaller
				List<MapNode> potentialChildren = new List<MapNode>();
				bool canAdd = true;
				for(int j = 0; j < m_aoNodes.Count; j++) {
					if(m_aoNodes[j].m_iColumn < node.m_iColumn && m_aoNodes[j].m_aoNodesConnected.Contains(node)) {
						potentialChildren.Add(m_aoNodes[j]);
					}
				}

				//for every children, check every node connected that has a larger column to see if the MapNodeType matches
				for(int j = 0; j < potentialChildren.Count && canAdd; j++) {
					MapNode potentialChild = potentialChildren[j];
					for(int k = 0; k < potentialChild.m_aoNodesConnected.Count && canAdd; k++) {
						MapNode potentialNode = potentialChild.m_aoNodesConnected[k];
						if(potentialNode.m_iColumn >= node.m_iColumn && potentialNode != node) {
							if(potentialNode.MapNodeType == _oModification.NodeType) {
								indexList.RemoveAt(i);
								canAdd = false;
							}
						}
					}
				}

				if(canAdd) i++;
			}
		}

		if(_oModification.NumberOfNodesInbetween > 0) {
			for(int i = 0; i < indexList.Count;) {
				MapNode node = m_aoNodes[indexList[i]];

				if(isAnyNodeInXSteps(_oModification.NodeType, node, _oModification.NumberOfNodesInbetween, true) 
					|| isAnyNodeInXSteps(_oModification.NodeType, node, _oModification.NumberOfNodesInbetween, false)) {
					indexList.RemoveAt(i);
				}
				else {
					i++;
				}
			}
		}
		
		if(indexList.Count == 1 && _oModification.NodeType == eMapNodeType.Start_Node) return (indexList[0], "");

		bool isRandom = _oModification.NodeType == eMapNodeType.Store || _oModification.NodeType == eMapNodeType.Combat || _oModification.NodeType == eMapNodeType.Anomalous;
		for(int i = 0; i < indexList.Count; ) {
			int indexNode = indexList[i];
			MapNode mapNode = m_aoNodes[indexNode];

			if(_oModification.NodeType == eMapNodeType.Anomalous) {
				mapNode.MapNodeType = eMapNodeType.Combat;
			}
			else {
				mapNode.MapNodeType = _oModification.NodeType;
			}
			string sceneName = _oModification.NodeInfo == null ? getScene(mapNode, isRandom) : _oModification.NodeInfo.getSceneName();
			mapNode.MapNodeType = eMapNodeType.None;
			if(Utils.isNullOrEmpty(sceneName)) {
				indexList.RemoveAt(i);
			}
			else { i++; }
		}

		int indexToReturn = -1;
		if(indexList.isNullOrEmpty()) {
			return (-1, "");
		}


		//remove node at path max

		if(_oModification.LimitNodesPerPath) {
			indexToReturn = getPathExclusiveNode(_aoPaths, indexList, _oModification.NodeType, _oModification.MaxNumberOfNodesPerPath, _oModification.isSpecific());
		}

		if(indexList.Count == 0) {
			return (-1, "");
		}

		if(indexToReturn == -1) {
			indexToReturn = RandomUtils.getRandomElement(indexList, "MAP", "[MapManager] Select map node for node modification");
		}

		MapNode nodeSelected = m_aoNodes[indexToReturn];

		nodeSelected.MapNodeType = _oModification.NodeType;
		string scene = _oModification.NodeInfo != null ? _oModification.NodeInfo.getSceneName() : getScene(nodeSelected, isRandom);
		return (indexToReturn, scene);
    }

	private bool isAnyNodeInXSteps(eMapNodeType _eType, MapNode _oCurrentNode, uint _iSteps, bool _bIsForward) {
		if(_oCurrentNode.MapNodeType == _eType) return true;		
		if(_iSteps == 0) return _oCurrentNode.MapNodeType == _eType;

		List<MapNode> nodeNextToCurrentNode = new List<MapNode>();
		for(int i = 0; i < _oCurrentNode.m_aoNodesConnected.Count; i++) {
			MapNode node = _oCurrentNode.m_aoNodesConnected[i];
			if(_bIsForward && node.m_iColumn > _oCurrentNode.m_iColumn) {
				nodeNextToCurrentNode.Add(node);
			}
			else if(!_bIsForward && node.m_iColumn < _oCurrentNode.m_iColumn) {
				nodeNextToCurrentNode.Add(node);
			}
		}

		for(int i = 0; i < nodeNextToCurrentNode.Count; i++) {
			if(isAnyNodeInXSteps(_eType, nodeNextToCurrentNode[i], _iSteps - 1, _bIsForward))
				return true;
		}


		return false;
	}

	private List<List<int>> getAllPaths() {
		List<List<int>> result = getPaths(m_aoNodes[0]);
		for(int i = 0; i < result.Count; i++) {
			result[i].Reverse();
		}
		return result;
	}

	private List<List<int>> getPaths(MapNode _oNode) {
		if(_oNode == LastNode) return new List<List<int>>() { new List<int>(m_aoNodes.IndexOf(_oNode)) };

		List<List<int>> potentialPaths = new List<List<int>>();
		MapNode[] connectedNodes = _oNode.m_aoNodesConnected.ToArray();
		for(int i = 0; i < connectedNodes.Length; i++) {
			MapNode connectedNode = connectedNodes[i];

			if(connectedNode.m_iColumn > _oNode.m_iColumn) {
				int index = m_aoNodes.IndexOf(connectedNode);
				
				List<List<int>> result = getPaths(connectedNode);
				for(int j = 0; j < result.Count; j++) {
					result[j].Add(index);
					potentialPaths.Add(result[j]);
				}
			}
		}

		return potentialPaths;
	}

	private int getPathExclusiveNode(List<List<int>> _aoPathList, List<int> _aiAvailableNodes, eMapNodeType _eMapNodeType, uint _iMaxNumberOfNodes, bool _bIsSpecific) {
		bool validIndex = false;
		int iterationCount = 0;
		int maxIterations = 100;
		int result = -1;

		List<int> exceptions = new List<int>();

		while(!validIndex && iterationCount < maxIterations) {
			result = RandomUtils.getRandomWithoutRepeating<int>(_aiAvailableNodes, exceptions, "MAP", "[MapManager] Select node for path exclusive");
			exceptions.Add(result);
			eBiome nodeBiome = _bIsSpecific ? eBiome.None : m_aoNodes[result].m_eBiome;
			uint maxNumberOfNodes = _bIsSpecific ? _iMaxNumberOfNodes : (uint) Mathf.Min(_iMaxNumberOfNodes, SceneSingleton<NodeInfoManager>.Instance.getNumberOfNodes(_eMapNodeType, nodeBiome));
			validIndex = canNodeBeUsed(_aoPathList, result, _eMapNodeType, nodeBiome, _iMaxNumberOfNodes);

			iterationCount++;
		}

		if(iterationCount == maxIterations) {
			Deb.log("Path exclusive node: Max number of iteration achieved", eLogFlags.MAP);
		}

		return result;
	}

	private bool canNodeBeUsed(List<List<int>> _aoPathList, int _iNodeIndex, eMapNodeType _eMapNodeType, eBiome _eBiome, uint _iMaxNumberOfNodes) {
		List<List<int>> pathsThatContainNode = getPathsThatContainNode(_aoPathList, _iNodeIndex);
		foreach(List<int> path in pathsThatContainNode) {
			eBiome[] aoBiomes = _eBiome == eBiome.None ? new eBiome[0] : new eBiome[] { _eBiome };
			if(nodesInPath(path.ToArray(), new eMapNodeType[] { _eMapNodeType }, aoBiomes).Length >= _iMaxNumberOfNodes)
				return false;
		}
		return true;
	}

	private bool canSceneBeUsed(List<List<int>> _aoPathList, MapNode _oNode, string _sScene) {
		List<List<int>> pathsThatContainNode = getPathsThatContainNode(_aoPathList, getNodeIndex(_oNode));
		foreach(List<int> path in pathsThatContainNode) {
			if(scenesInPath(path.ToArray(), _sScene).Length >= 1)
				return false;
		}
		return true;
	}

	private List<List<int>> getPathsThatContainNode(List<List<int>> _aoPathList, int _iNodeIndex) {
		List<List<int>> pathsThatContainNode = new List<List<int>>();
		foreach(List<int> path in _aoPathList) {
			if(path.Contains(_iNodeIndex)) {
				pathsThatContainNode.Add(path);
			}
		}
		return pathsThatContainNode;
	}

	private string[] getScenesInPaths(List<List<int>> _aoPathList, int _iNodeIndex) {
		int nodeColumn = m_aoNodes[_iNodeIndex].m_iColumn;
		List<string> scenesInPaths = new List<string>();

		foreach(List<int> path in _aoPathList) {
			foreach(int j in path) {
				MapNode node = m_aoNodes[j];
				if(node.hasSceneNameAssigned()) {
					scenesInPaths.Add(node.SceneName);
				}
			}
		}
		return scenesInPaths.ToArray();
	}

	private int[] nodesInPath(int[] _aiPath, eMapNodeType[] _aeMapNodeType, eBiome[] _aeBiomes = null) {
		List<int> indexList = new List<int>();
		foreach(int i in _aiPath) {
			eMapNodeType type = m_aoNodes[i].MapNodeType;
			if(_aeMapNodeType.contains(type)) {
				if(!_aeBiomes.isNullOrEmpty()) {
					eBiome biome = m_aoNodes[i].m_eBiome;
					if(!_aeBiomes.contains(biome))
						continue;
				}

				indexList.Add(i);
			}
		}
		return indexList.ToArray();
	}

	private int[] scenesInPath(int[] _aiPath, string _sScene) {
		List<int> indexList = new List<int>();
		foreach(int i in _aiPath) {
			MapNode node = m_aoNodes[i];
			if(node.hasSceneNameAssigned() && node.SceneName == _sScene) {
				indexList.Add(i);
			}
		}
		return indexList.ToArray();
	}

	private int getUnvisitedNode(List<PathNodeVisit> _aoPathNodeVisit, int _iCurrentNode, int _iLastNodeIndex) {
		List<int> indexPotentialNodes = new List<int>();
		foreach(MapNode node in m_aoNodes[_iCurrentNode].m_aoNodesConnected) {
			if(node.m_iColumn > m_aoNodes[_iCurrentNode].m_iColumn) {
				indexPotentialNodes.Add(getNodeIndex(node));
			}
		}

		foreach(PathNodeVisit pathNodes in _aoPathNodeVisit) {
			if(pathNodes.PreviousNodeIndex == _iLastNodeIndex && indexPotentialNodes.Contains(pathNodes.NextNodeIndex)) {
				indexPotentialNodes.Remove(pathNodes.NextNodeIndex);
			}
		}

		return indexPotentialNodes.Count == 0 ? -1 : indexPotentialNodes[0];
	}

	#region Search Nodes

	public int getNodeIndex(MapNode _oMapNode) {
		for(int i = 0; i < m_aoNodes.Count; i++) {
			if(m_aoNodes[i] == _oMapNode)
				return i;
		}
		return -1;
	}

	#endregion
	
	private void setVisuals() {

		for(int i = 0; i < m_aoNodes.Count; i++) {

			if(m_aoNodes[i].m_oVisual != null) {
				eMapNodeType nodeType = m_aoNodes[i].MapNodeType;
				m_aoNodes[i].m_oVisual.sprite = getNodeIcon(m_aoNodes[i].m_bIsHiddenNode ? eMapNodeType.Hidden : m_aoNodes[i].MapNodeType);
			}
		}
	}

	private int checkPathType(eMapNodeType _eMapNodeType, MapNode _oNode) {
		int result = 0;
		for(int i = 0; i < _oNode.m_aoNodesConnected.Count; i++) {
			if(_oNode.m_aoNodesConnected[i].m_iColumn < _oNode.m_iColumn) {

				if(_oNode.MapNodeType == _eMapNodeType)
					result++;
				result += checkPathType(_eMapNodeType, _oNode.m_aoNodesConnected[i]);

			}
		}
		return result;
	}

	#endregion

	#region Generation Logic

	private void setConnections() {
		for(int i = 0; i < m_aoNodes.Count; i++) { //find paths to close the gaps
			for(int j = 0; j < m_aoNodes.Count; j++) {
				if(m_aoNodes[i].m_iColumn + 1 == m_aoNodes[j].m_iColumn && m_aoNodes[i].m_aiNextColumnConnections.Contains(m_aoNodes[j].m_iRow)) {
					m_aoNodes[i].connectNodes(m_aoNodes[j]);
					continue;
				}
			}
		}
	}

	public List<Vector2Int> getAvailablePositionsForNewNodes(MapNode[] _aoAvailableNodes, Dictionary<Vector2Int, MapNode> _aoMapNodesInUse, bool _bLimitToOnePosition = false, NodeInfoSO _oNodeToTryToSpawn = null) {
		bool activeHolder = m_oMapsContainer.activeSelf;
		if(!activeHolder) m_oMapsContainer.SetActive(true); 
		bool activeParent = m_oMapVisual.activeSelf;
		if(!activeParent) m_oMapVisual.SetActive(true);

		List<Vector2Int> positions = new List<Vector2Int>();

		Vector2Int[] candidateCoordinates = new Vector2Int[] { new Vector2Int(1, 0), new Vector2Int(1, -1), new Vector2Int(1, 1) };

		foreach(MapNode node in _aoAvailableNodes) {
			if(_aoMapNodesInUse.ContainsKey(new Vector2Int(node.m_iColumn, node.m_iRow)) || (node == LastNode) || node.m_bIsHiddenNode) {
				continue;
			}
			foreach(Vector2Int candidateCoordinate in candidateCoordinates) {
				Vector2Int posToCheck = new Vector2Int(node.m_iColumn, node.m_iRow) + candidateCoordinate;
				if(isAnSpawnedNodeIn(posToCheck) || posToCheck.x <= CurrentNode.m_iColumn || posToCheck.x > m_oGenerator.getColumns() - 1 || posToCheck.y < 0 || posToCheck.y > m_oGenerator.getRows() - 1) {
					continue;
				}
				if(_aoMapNodesInUse.ContainsKey(posToCheck)) continue;

				Collider2D[] hitColliders = Physics2D.OverlapCircleAll(m_oGenerator.getNodePosition(posToCheck.x, posToCheck.y), m_oGenerator.m_fNodeInitialRadius);
				bool noWater = true;
				bool hasBiome = _oNodeToTryToSpawn == null;

				for(int i = 0; i < hitColliders.Length; i++) {
					PhysicsMaterial2D material = hitColliders[i].sharedMaterial;
					if(material == m_oWater) {
						noWater = false;
						break;
					}
					else if(_oNodeToTryToSpawn != null && material == getMaterial(_oNodeToTryToSpawn.m_oBiome)) {
						hasBiome = true;
					}
				}

				if(noWater && hasBiome) {
					Vector2Int nodePosition = new Vector2Int(node.m_iColumn, node.m_iRow);
					if(nodePosition.y != posToCheck.y) { // to Top or Bottom
						Vector2Int direction = posToCheck - nodePosition;
						Vector2Int adjacentNode1Coord = nodePosition + (direction.y * Vector2Int.up);
						Vector2Int adjacentNode2Coord = posToCheck - (direction.y * Vector2Int.up);

						MapNode adjacentNode1 = _aoMapNodesInUse.ContainsKey(adjacentNode1Coord) ? _aoMapNodesInUse[adjacentNode1Coord] : null;
						MapNode adjacentNode2 = _aoMapNodesInUse.ContainsKey(adjacentNode2Coord) ? _aoMapNodesInUse[adjacentNode2Coord] : null;

						if(adjacentNode1 != null && adjacentNode2 != null && _aoMapNodesInUse.ContainsKey(adjacentNode1Coord) && _aoMapNodesInUse.ContainsKey(adjacentNode2Coord)
							&& adjacentNode1.m_aoNodesConnectedVisually.Contains(adjacentNode2)) {
							continue;
						}
					}

					foreach(Vector2Int candidateNodeConnection in candidateCoordinates) {
						Vector2Int nodeToBeConnected = posToCheck + candidateNodeConnection;
						if(isAnSpawnedNodeIn(nodeToBeConnected) && nodeToBeConnected.x > 0 && nodeToBeConnected.x <= m_oGenerator.getColumns() - 1 && nodeToBeConnected.y >= 0 && nodeToBeConnected.y <= m_oGenerator.getRows() - 1) {
							nodePosition = posToCheck;
							if(nodePosition.y != nodeToBeConnected.y) { // to Top or Bottom
								Vector2Int direction = nodeToBeConnected - nodePosition;
								Vector2Int adjacentNode1Coord = nodePosition + (direction.y * Vector2Int.up);
								Vector2Int adjacentNode2Coord = nodeToBeConnected - (direction.y * Vector2Int.up);

								MapNode adjacentNode1 = _aoMapNodesInUse.ContainsKey(adjacentNode1Coord) ? _aoMapNodesInUse[adjacentNode1Coord] : null;
								MapNode adjacentNode2 = _aoMapNodesInUse.ContainsKey(adjacentNode2Coord) ? _aoMapNodesInUse[adjacentNode2Coord] : null;

								if(adjacentNode1 != null && adjacentNode2 != null && _aoMapNodesInUse.ContainsKey(adjacentNode1Coord) && _aoMapNodesInUse.ContainsKey(adjacentNode2Coord)
									&& adjacentNode1.m_aoNodesConnectedVisually.Contains(adjacentNode2)) {
									continue;
								}
							}
							if(!positions.Contains(nodeToBeConnected)) {
								positions.Add(posToCheck);
								if(_bLimitToOnePosition) {
									m_oMapsContainer.SetActive(activeHolder);
									m_oMapVisual.SetActive(activeParent);
									return positions;
								}
							}
						}
					}
				}
			}
		}

		m_oMapsContainer.SetActive(activeHolder);
		m_oMapVisual.SetActive(activeParent);
		return positions;
	}

	private bool isAnSpawnedNodeIn(Vector2Int _vCoordinates) {
		foreach(MapNode node in m_aoNodes) {
			if(node.m_iColumn == _vCoordinates.x && node.m_iRow == _vCoordinates.y) {
				return true;
			}
		}
		return false;
	}

		
	public ArcNode checkFixedArcNodes() {
		ArcNode[] fixedArcNode = m_oArcNodesController.getArcNodesAvailable(eArcNodeType.Fixed);
		if(fixedArcNode.isNullOrEmpty()) return null;

		ArcNode selected = RandomUtils.getRandomElement(fixedArcNode, "NODE", "[MapManager] Select fixed arc");

		CurrentNode.SceneName = selected.getSceneNameMatchingNextBiomeNode();
		return selected;
	}

	#endregion

	#region Getters Setters

	public bool isLastNode() {
		return CurrentNode != null && CurrentNode == LastNode;
	}

	public bool isRunLastNode() {
		int mapNumbers = getRealNumberOfMaps();
		if(mapNumbers == 2 && DataManager.SaveDataRun.m_eMapPart != eMapPart.Second) {
			return false;
		}
		if(mapNumbers == 3 && DataManager.SaveDataRun.m_eMapPart != eMapPart.Third) {
			return false;
		}
		return CurrentNode != null && CurrentNode == LastNode;
	}

	public int getColumns() {
		return LastNode == null ? m_aoNodes.Last().m_iColumn : LastNode.m_iColumn;
	}

	public bool hasFirstNodeStarted() {
		return DataManager.SaveDataRun.m_eMapPart != eMapPart.First || !m_aoNodes.isNullOrEmpty() && CurrentNode != m_aoNodes[0];
	}

	public bool isInSecondNode() {
		return DataManager.SaveDataRun.m_eMapPart != eMapPart.First || CurrentNode.m_iColumn <= 1;
	}

	public void waitForClick() {
		m_bWaitingNodeClick = true;
	}

	public int getCurrentNodeTotalIndex() {
		int mapPart = getCurrentMapIndex();

		int potentialResult = 0;
		for(int i = 0; i < mapPart; i++) {
			potentialResult += m_oGenerator.getNumberOfColumns( i);
		}

		return potentialResult + (CurrentNode == null ? 0 : CurrentNode.m_iColumn); // index is calculated from 0
	}

	/// <summary>
	/// Returns the map index [0 - 1 - 2]
	/// </summary>
	public int getCurrentMapIndex() {
		return (int) Mathf.Log((int) DataManager.SaveDataRun.m_eMapPart, 2);
	}

	public int getRealNumberOfMaps() {
		if(SceneSingleton<TutorialManager>.Instance.isTutorialInSaveData()) return 1;
		return m_oMapsParent.childCount;
	}

	public int getNumberOfTotalColumns() {
		return m_oGenerator.getTotalNodes(); 
	}

	public PhysicsMaterial2D getMaterial(eBiome _eBiome) {
		if(_eBiome == eBiome.Water) return m_oWater;
		if(_eBiome == eBiome.Mountain) return m_oMountain;
		if(_eBiome == eBiome.Forest) return m_oForest;
		if(_eBiome == eBiome.Desert) return m_oDesert;
		if(_eBiome == eBiome.Corruption) return m_oCorruption;
		return null;
	}

	#endregion

	#region state machine

	public void toEndRunState() {
		m_oAbandonState.changeToMe(false);
		StateMachineSingleton<PauseManager>.Instance.disablePause();
	}

	public void toSaveAndExitState() {
		m_oSaveAndExitState.changeToMe(false);
	}
	#endregion
}
