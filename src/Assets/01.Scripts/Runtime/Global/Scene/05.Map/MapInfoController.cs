/*
 * Tracks the map-info entries of a run (node info, hidden nodes, quests, shortcuts and treasure
 * maps) and applies them to the map. Entries are created from per-type MapInfo templates against
 * nodes reachable from the current node, then wrapped in MapInfoData. They are queued in the
 * left-to-show list, or started at once when already obtained. initiateMapNodeInfo applies an
 * entry's effect and animation, onClick adds between-node icons, and onExitMapInfo marks the entry
 * obtained and moves it to the spawned list. All node lookups, the current node and the
 * loading-from-save flag come from the MapManager singleton. Hidden nodes whose neighbour does not
 * exist yet are connected later by fixUnconnectedNodes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MapInfoController : MonoBehaviour
{
    /// <summary>
    /// Prefab instantiated between two nodes for Shortcut entries.
    /// </summary>
    [SerializeField]
    private GameObject m_oShortcutIcon;
    /// <summary>
    /// Prefab instantiated between two nodes for every between-node entry that is not a Shortcut.
    /// </summary>
    [SerializeField]
    private GameObject m_oTreasureChest;
    /// <summary>
    /// Quest assets searched by ID in getQuestSO.
    /// </summary>
    [SerializeField]
    private QuestSO[] m_aoQuestSO;
    /// <summary>
    /// Pool that createMapInfo() draws a MapInfo from; the drawn item must be a MapInfo.
    /// </summary>
    [SerializeField]
    private ItemPool m_oMapInfoPool;

    #region Map info times

    /// <summary>
    /// Delay copied into NodeInfo entries by addMapInfoData(MapInfo, ...); TreasureMap and ItemHint
    /// entries get 0.
    /// </summary>
    [SerializeField]
    private float m_fMapInfoAnimationDelay = 0.5f;

    /// <summary>
    /// Delay copied into HiddenNode and Quest entries.
    /// </summary>
    [SerializeField]
    private float m_fHiddenNodeAnimationDelay = 0.5f;

    /// <summary>
    /// Delay copied into Shortcut entries.
    /// </summary>
    [SerializeField]
    private float m_fShortcutAnimationDelay = 0.5f;

    #endregion

    /// <summary>
    /// (nodeID, previousNodeID) pairs of queued Shortcut, TreasureMap and HiddenNode entries.
    /// getReachableMapNodeConnected skips a pair found here in either order.
    /// </summary>
    [SerializeField]
    private List<(int, int)> m_aiMapInfoNodesIDPair = new List<(int, int)>();
    /// <summary>
    /// Indices of nodes already picked for node info, so getRandomNodeToGiveNodeInfo never picks
    /// the same node twice until resetOnMapGeneration clears this list.
    /// </summary>
    private List<int> m_aiNodeInfoID = new List<int>();

    /// <summary>
    /// Between-node icons currently in the scene, matched by their From/To node IDs.
    /// </summary>
    private List<BetweenNodesMapInfoEvent> m_aoMapInfoInstantiated = new List<BetweenNodesMapInfoEvent>();

    /// <summary>
    /// Entries waiting to be shown; invalid ones stay here until handleNullMapInfos replaces them.
    /// </summary>
    [SerializeField]
    private List<MapInfoData> m_aoMapInfoDataLeftToShow = new List<MapInfoData>();
    /// <summary>
    /// Entries already shown, read by the shortcut and treasure queries and by loseAllMapInfo.
    /// </summary>
    [SerializeField]
    private List<MapInfoData> m_aoMapInfoDataSpawned = new List<MapInfoData>();
    /// <summary>
    /// Every unobtained entry added, pruned of obtained ones by clearMapInfos and
    /// clearCompletedMapInfos and of invalid ones by handleNullMapInfos.
    /// </summary>
    [SerializeField]
    private List<MapInfoData> m_aoMapInfos = new List<MapInfoData>();

    /// <summary>
    /// One MapInfo template per type; getMapInfo returns the first instance whose Type matches.
    /// </summary>
    [SerializeField]
    private MapInfoInstance[] m_aoMapInfoInstances = new MapInfoInstance[6];

    /// <summary>
    /// Hidden node plus the grid cell it should connect to, for a cell that had no node when the
    /// hidden node spawned.
    /// </summary>
    private List<(MapNode, Vector2Int)> m_aoConnectionsLeftToMake = new List<(MapNode, Vector2Int)>();

    #region Manage map info events

    /// <summary>
    /// Places the icon halfway between the previous node and the target node, parented to the
    /// target node. For example, nodes at (0,0,0) and (4,2,0) give (2,1,0). Both IDs in _oInfo must
    /// resolve to nodes. The icon is registered so that loseAllMapInfo and clearShortcuts destroy
    /// it and getBetweenNodesMapInfoEvent can find it.
    /// </summary>
    public void addBetweenNodesMapInfo(MapInfoData _oInfo)
    {

        MapNode l_oNodeToShow = this.getNode(_oInfo.m_iNodeID);
        MapNode l_oPreviosNode = this.getNode(_oInfo.m_iPreviousNodeID);

        Vector3 l_oNewPos = l_oPreviosNode.transform.position + (l_oNodeToShow.transform.position - l_oPreviosNode.transform.position) * 0.5f;

        GameObject l_oInstantiatedIcon;
        if (_oInfo.m_eMapInfo == eMapInfo.Shortcut) l_oInstantiatedIcon = m_oShortcutIcon;
        else l_oInstantiatedIcon = m_oTreasureChest;

        BetweenNodesMapInfoEvent l_oMapInfoEvent = Instantiate(l_oInstantiatedIcon, l_oNewPos, Quaternion.identity, l_oNodeToShow.transform).GetComponent<BetweenNodesMapInfoEvent>();
        this.m_aoMapInfoInstantiated.Add(l_oMapInfoEvent);

        l_oMapInfoEvent.init(_oInfo);
    }

    /// <summary>
    /// Candidates are the reachable nodes minus the last node. Any node already given node info, or
    /// whose type has no special loot, is dropped. The chosen index is recorded before it is
    /// returned. Returns null when no candidate is left.
    /// </summary>
    public MapNode getRandomNodeToGiveNodeInfo()
    {
        List<MapNode> l_aoPossibleMapNodes = this.getReachableMapNodes();
        l_aoPossibleMapNodes.Remove(StateMachineSingleton<MapManager>.Instance.LastNode);

        if (Utils.isNullOrEmpty(l_aoPossibleMapNodes))
            return null;

        // i only advances when nothing is removed, because RemoveAt shifts the next node into slot
        // i.
        for (int i = 0; i < l_aoPossibleMapNodes.Count;)
        {
            MapNode l_oCurrentNode = l_aoPossibleMapNodes[i];
            // Don't show reachable nodes with this info and remove nodes without unique loot
            if (this.m_aiNodeInfoID.Contains(l_oCurrentNode.m_iIndexInMap) || !SceneSingleton<LootManager>.Instance.hasSpecialLoot(l_oCurrentNode.MapNodeType))
                l_aoPossibleMapNodes.RemoveAt(i);

            else
                i++;
        }

        if (Utils.isNullOrEmpty(l_aoPossibleMapNodes))
            return null;

        MapNode l_oSelectedNode = RandomUtils.getRandomElement(l_aoPossibleMapNodes, "MAP", "[MapInfoController] Select a node to give area info.");
        this.m_aiNodeInfoID.Add(l_oSelectedNode.m_iIndexInMap);

        return l_oSelectedNode;
    }

    /// <summary>
    /// Destroys all between-node icons and resets the visuals of spawned NodeInfo nodes. It then
    /// removes from MapNodes every node listed after LastNode and clears the queued, spawned and
    /// saved map info. m_aoMapInfos, the node pairs and m_aiNodeInfoID are left as they are.
    /// </summary>
    public void loseAllMapInfo()
    {
        // Destroy shortcut-like prefabs
        for (int i = 0; i < this.m_aoMapInfoInstantiated.Count; i++)
        {
            Destroy(this.m_aoMapInfoInstantiated[i].gameObject);
        }
        this.m_aoMapInfoInstantiated.Clear();

        // Lose node info animations
        for (int i = 0; i < m_aoMapInfoDataSpawned.Count; i++)
        {
            MapInfoData l_oData = m_aoMapInfoDataSpawned[i];

            if (l_oData.m_eMapInfo == eMapInfo.NodeInfo)
            {
                MapNode l_oNode = this.getNode(l_oData.m_iNodeID);

                l_oNode.IsMapInfoVisible = false;

                // Restores the look the node had without the info: visited if the party passed it,
                // unvisited otherwise.
                if (StateMachineSingleton<MapManager>.Instance.PassedNodes.Contains(l_oNode.m_iIndexInMap))
                    l_oNode.setVisited();

                else
                    l_oNode.setUnvisited();

                // Lose node info events
                HOCUtils.playHOCEvents(l_oNode.m_oOnResetNodeInfo);

            }
        }

        // The flag turns true once LastNode is found, so LastNode and every node before it are
        // kept. For MapNodes [A,B,C,D] with LastNode B, C and D are disconnected, returned to the
        // generator and removed.
        bool l_bIsPreviousToCurrentNode = false;
        for (int i = 0; i < StateMachineSingleton<MapManager>.Instance.MapNodes.Count;)
        {
            //El nodo actual no se borra
            MapNode l_oNode = StateMachineSingleton<MapManager>.Instance.MapNodes[i];
            if (l_oNode == StateMachineSingleton<MapManager>.Instance.LastNode)
            {
                l_bIsPreviousToCurrentNode = true;
                i++;
                continue;
            }

            if (!l_bIsPreviousToCurrentNode)
            {
                i++;
                continue;
            }

            //Desconectar todos los nodos
            if (l_bIsPreviousToCurrentNode)
                l_oNode.disconnectAllNodes();

            //Resetear el nodo
            StateMachineSingleton<MapManager>.Instance.m_oGenerator.returnNode(l_oNode);
            // No i++ after RemoveAt: the following node shifts into index i and is handled in the
            // next pass.
            StateMachineSingleton<MapManager>.Instance.MapNodes.RemoveAt(i);

            l_oNode.resetHitPoints();
        }

        //Reset map info shortcuts and hiddenNodes
        //Limpiar todos los mapinfo
        this.m_aoMapInfoDataLeftToShow.Clear();
        this.m_aoMapInfoDataSpawned.Clear();
        DataManager.SaveDataRun.m_aoSavedMapInfo.Clear();
    }

    /// <summary>
    /// Drops obtained entries from the all-entries list and the queue; the result is the same as
    /// clearCompletedMapInfos.
    /// </summary>
    public void clearMapInfos()
    {
        for (int i = 0; i < this.m_aoMapInfos.Count;)
        {
            if (this.m_aoMapInfos[i].m_bAlreadyObtained)
                this.m_aoMapInfos.RemoveAt(i);
            else
                i++;
        }

        for (int i = 0; i < this.m_aoMapInfoDataLeftToShow.Count;)
        {
            if (this.m_aoMapInfoDataLeftToShow[i].m_bAlreadyObtained)
                this.m_aoMapInfoDataLeftToShow.RemoveAt(i);
            else
                i++;
        }
    }

    private void clearShortcuts()
    {
        // Destroy shortcut-like prefabs
        for (int i = 0; i < this.m_aoMapInfoInstantiated.Count; i++)
        {
            Destroy(this.m_aoMapInfoInstantiated[i].gameObject);
        }
        this.m_aoMapInfoInstantiated.Clear();
    }

    /// <summary>
    /// Clears spawned entries, node pairs, picked node IDs, the all-entries list and the icons for
    /// a new map. The left-to-show queue is not cleared here.
    /// </summary>
    public void resetOnMapGeneration()
    {
        this.m_aoMapInfoDataSpawned.Clear();
        this.m_aiMapInfoNodesIDPair.Clear();
        this.m_aiNodeInfoID.Clear();
        this.m_aoMapInfos.Clear();
        this.clearShortcuts();

        if (StateMachineSingleton<MapManager>.Instance.isFirstPart)
            this.m_aoMapInfoDataSpawned.Clear();
    }

    /// <summary>
    /// _iIndex counts only valid queued entries, as in getMapInfoData, and must be below that
    /// count. The returned GameObject is always null; the float is the entry's duration.
    /// </summary>
    public (GameObject o, float f) initiateMapNodeInfo(int _iIndex)
    {
        return this.initiateMapNodeInfo(this.getMapInfoData(_iIndex));
    }

    /// <summary>
    /// Applies an entry by type, then plays its animation on the target node. Events are skipped
    /// while loading from save, so a restored entry only rebuilds its state.
    /// </summary>
    private (GameObject, float) initiateMapNodeInfo(MapInfoData _oData)
    {
        if (_oData.m_eMapInfo == eMapInfo.NodeInfo)
        {
            this.addNodeInfo(_oData);
            // Node info events play only on live play, not while the map is rebuilt from a save.
            if (!StateMachineSingleton<MapManager>.Instance.m_bIsLoadingMapFromSave)
                HOCUtils.playHOCEvents(StateMachineSingleton<MapManager>.Instance.getNode(_oData.m_iNodeID).m_oOnEnterMapInfo);
        }

        else if (_oData.m_eMapInfo == eMapInfo.HiddenNode)
        {
            QuestSO l_oQuestSO = StateMachineSingleton<MapManager>.Instance.MapInfoController.getQuestSO(_oData.m_sQuestID);

            // Select available position/connection for new hidden node

            Vector2Int l_vCreatedNodePos;

            // (-1,-1) or (0,0) means no position was chosen yet, so a random free slot from
            // getAvailablePositionsForNewNodes is picked.
            if (_oData.m_vNodePosition == new Vector2Int(-1, -1) || _oData.m_vNodePosition == new Vector2Int(0, 0))
            {
                float fMinRange = _oData.m_eMapInfo == eMapInfo.Quest ? l_oQuestSO.SpawnRange.x : 0f;
                float fMaxRange = _oData.m_eMapInfo == eMapInfo.Quest ? l_oQuestSO.SpawnRange.y : 1f;

                l_vCreatedNodePos = RandomUtils.getRandomElement(this.getAvailablePositionsForNewNodes(fMinRange, fMaxRange, false, l_oQuestSO != null ? l_oQuestSO.DestinyNodeSO : null), "MAP", "[HiddenNode] Select available position (init)");

                // Stored in the data so later calls with the same entry reuse this cell instead of
                // picking again.
                _oData.m_vNodePosition = l_vCreatedNodePos;
            }
            else
                l_vCreatedNodePos = _oData.m_vNodePosition;
            
            this.addNewSpawnedNode(_oData, l_vCreatedNodePos);

            // Create new hidden node
            List<MapNode> l_aoNodes = StateMachineSingleton<MapManager>.Instance.MapNodes;
            // addNewSpawnedNode appends the new node, so the hidden node is the last element of
            // MapNodes.
            MapNode l_oHiddenNode = l_aoNodes[l_aoNodes.Count - 1];

            if (_oData.m_eMapInfo == eMapInfo.Quest)
            {
                l_oHiddenNode.SceneName = l_oQuestSO.DestinyNodeSO.getSceneName();
            }

            if (!StateMachineSingleton<MapManager>.Instance.m_bIsLoadingMapFromSave)
            {
                // Events
                HOCUtils.playHOCEvents(l_oHiddenNode.m_oOnForceDeactivateNode);

                HOCUtils.playHOCEvents(l_oHiddenNode.m_oOnEnterMapInfo);

                // The connection from the hidden node's first previous node to it, used for the
                // incoming-path events.
                MapConnection l_oConnection = l_oHiddenNode.getPreviousConnections()[0].getConnectionTo(l_oHiddenNode);
                l_oConnection.playOnEnterMapInfoHOCEvents();
                l_oConnection.playOnEmptyHOCEvents();

                l_oHiddenNode.m_aoConnections[0].playOnEmptyHOCEvents();
                l_oHiddenNode.m_aoConnections[0].playOnEnterMapInfoHOCEvents();

                // The IDs are rewritten from the actual connection, so onExitMapInfo and onClick
                // address the spawned node and its predecessor.
                _oData.m_iPreviousNodeID = l_oConnection.InitialMapNode.m_iIndexInMap;
                _oData.m_iNodeID = l_oHiddenNode.m_iIndexInMap;

                HOCUtils.playHOCEvents(StateMachineSingleton<MapManager>.Instance.getNode(_oData.m_iPreviousNodeID).m_oOnEnterMapInfo);
            }
        }
        else if (_oData.m_eMapInfo == eMapInfo.Quest)
        {
            this.changeNodeTo(_oData);
        }
        else if (_oData.m_eMapInfo == eMapInfo.Shortcut || _oData.m_eMapInfo == eMapInfo.TreasureMap)
        {
            // On load the icon is placed at once; in live play only the previous node's enter
            // events run, and onClick places the icon.
            if (StateMachineSingleton<MapManager>.Instance.m_bIsLoadingMapFromSave)
            {
                this.addBetweenNodesMapInfo(_oData);
            }
            else
            {
                HOCUtils.playHOCEvents(StateMachineSingleton<MapManager>.Instance.getNode(_oData.m_iPreviousNodeID).m_oOnEnterMapInfo);
            }
        }

        // The animation name comes from addMapInfoData; getNode(m_iNodeID) must resolve for this
        // call.
        this.getNode(_oData.m_iNodeID).m_oAnimator.Play(_oData.m_sAnimation);
        return (null, _oData.m_fDuration);
    }

    /// <summary>
    /// Counterpart of initiateMapNodeInfo: marks the entry obtained, moves it from the queue to the
    /// spawned list and plays the exit events for its type.
    /// </summary>
    public void onExitMapInfo(MapInfoData _oData)
    {
        _oData.m_bAlreadyObtained = true;

        m_aoMapInfoDataLeftToShow.Remove(_oData);
        m_aoMapInfoDataSpawned.Add(_oData);

        if (_oData.m_eMapInfo == eMapInfo.NodeInfo || _oData.m_eMapInfo == eMapInfo.Quest)
        {
            HOCUtils.playHOCEvents(StateMachineSingleton<MapManager>.Instance.getNode(_oData.m_iNodeID).m_oOnExitMapInfo);
        }
        else if (_oData.m_eMapInfo == eMapInfo.HiddenNode)
        {
            MapNode l_oHiddenNode = StateMachineSingleton<MapManager>.Instance.getNode(_oData.m_iNodeID);

            HOCUtils.playHOCEvents(l_oHiddenNode.m_oOnExitMapInfo);
            MapConnection l_oConnection = l_oHiddenNode.getPreviousConnections()[0].getConnectionTo(l_oHiddenNode);

            l_oConnection.playOnExitMapInfoHOCEvents();

            l_oHiddenNode.m_aoConnections[0].playOnExitMapInfoHOCEvents();

            HOCUtils.playHOCEvents(StateMachineSingleton<MapManager>.Instance.getNode(_oData.m_iPreviousNodeID).m_oOnExitMapInfo);

        }
        else if (_oData.m_eMapInfo == eMapInfo.TreasureMap || _oData.m_eMapInfo == eMapInfo.Shortcut)
        {
            // Expects the icon placed by onClick or by a load to exist for this entry's From/To
            // pair.
            HOCUtils.playHOCEvents(this.getBetweenNodesMapInfoEvent(_oData).m_oOnExitMapInfo);
            HOCUtils.playHOCEvents(StateMachineSingleton<MapManager>.Instance.getNode(_oData.m_iPreviousNodeID).m_oOnExitMapInfo);
        }
    }

    /// <summary>
    /// Returns the first icon whose From and To equal the entry's previous and target node IDs, or
    /// null.
    /// </summary>
    private BetweenNodesMapInfoEvent getBetweenNodesMapInfoEvent(MapInfoData _oData)
    {
        foreach (BetweenNodesMapInfoEvent item in this.m_aoMapInfoInstantiated)
        {
            if (item.From == _oData.m_iPreviousNodeID && item.To == _oData.m_iNodeID)
                return item;
        }

        return null;
    }

    /// <summary>
    /// Quest and HiddenNode are tested separately, so a Quest entry plays only its transform
    /// events. HiddenNode plays the appear events on its incoming connection, and Shortcut or
    /// TreasureMap instantiates the icon.
    /// </summary>
    public void onClick(MapInfoData _oData)
    {
        if (_oData.m_eMapInfo == eMapInfo.Quest)
        {
            HOCUtils.playHOCEvents(
                StateMachineSingleton<MapManager>.Instance.getNode(_oData.m_iNodeID).m_oOnTransformToQuestObjective
            );
        }

        if (_oData.m_eMapInfo == eMapInfo.HiddenNode)
        {
            MapNode l_oHiddenNode = StateMachineSingleton<MapManager>.Instance.getNode(_oData.m_iNodeID);

            MapConnection l_oConnection = l_oHiddenNode.getPreviousConnections()[0].getConnectionTo(l_oHiddenNode);
            l_oConnection.playOnAppearHOCEvents(true);
        }
        else if (_oData.m_eMapInfo == eMapInfo.TreasureMap || _oData.m_eMapInfo == eMapInfo.Shortcut)
        {
            this.addBetweenNodesMapInfo(_oData);
        }
    }

    /// <summary>
    /// Returns true for any input.
    /// </summary>
    public bool showNodeRewards(MapInfoData _oData)
    {
        return true;
    }

    public bool isAnyMapInfoLeftToShow()
    {
        return this.numberOfMapInfosLeft() > 0;
    }

    /// <summary>
    /// Counts queued entries that are both unobtained and valid.
    /// </summary>
    public int numberOfMapInfosLeft()
    {
        int l_iRes = 0;
        for (int i = 0; i < this.m_aoMapInfoDataLeftToShow.Count; i++)
        {
            MapInfoData l_oInfoData = this.m_aoMapInfoDataLeftToShow[i];
            if (!l_oInfoData.m_bAlreadyObtained && l_oInfoData.isValid())
                l_iRes++;
        }

        return l_iRes;
    }

    /// <summary>
    /// Removes obtained entries, first from the queue and then from the all-entries list.
    /// </summary>
    public void clearCompletedMapInfos()
    {
        for (int i = 0; i < this.m_aoMapInfoDataLeftToShow.Count;)
        {
            if (this.m_aoMapInfoDataLeftToShow[i].m_bAlreadyObtained)
                this.m_aoMapInfoDataLeftToShow.RemoveAt(i);
            else
                i++;
        }
        
        for (int i = 0; i < this.m_aoMapInfos.Count;)
        {
            if (this.m_aoMapInfos[i].m_bAlreadyObtained)
                this.m_aoMapInfos.RemoveAt(i);
            else
                i++;
        }
    }

    /// <summary>
    /// Invalid entries are dropped from the all-entries list. Each invalid queued entry is replaced
    /// by a newly created entry of the same type, which is appended to both lists and may itself be
    /// invalid if no target is found.
    /// </summary>
    public void handleNullMapInfos()
    {
        for (int i = 0; i < this.m_aoMapInfos.Count;)
        {
            if (!this.m_aoMapInfos[i].isValid())
                this.m_aoMapInfos.RemoveAt(i);
            else
                i++;
        }

        // Iterating over a ToArray snapshot lets the loop remove entries and append replacements
        // without disturbing the iteration; replacements are not revisited in this pass.
        foreach (MapInfoData _data in this.m_aoMapInfoDataLeftToShow.ToArray())
        {
            //Si el MapInfo es no valida
            if (!_data.isValid())
            {
                this.m_aoMapInfoDataLeftToShow.Remove(_data);
                //Se crea otro info
                switch (_data.m_eMapInfo)
                {
                    case eMapInfo.NodeInfo:
                        this.createNodeInfo(true);
                        break;
                    case eMapInfo.Shortcut:
                        this.createShortcut(true);
                        break;
                    case eMapInfo.HiddenNode:
                        this.createHiddenNodeInfo(true);
                        break;
                    case eMapInfo.TreasureMap:
                        this.createTresureChest(true);
                        break;
                    // A Quest entry is replaced only when its quest ID still resolves to an asset.
                    case eMapInfo.Quest:
                        QuestSO l_oQuestSO = StateMachineSingleton<MapManager>.Instance.MapInfoController.getQuestSO(_data.m_sQuestID);
                        if (l_oQuestSO != null)
                            this.createQuestNodeInfo(l_oQuestSO, true);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Sets the animation name from the entry's type; types not listed here, such as TreasureMap,
    /// get an empty name. An obtained entry is started immediately and not queued. Unlike the
    /// MapInfo overload, this one records no node pair.
    /// </summary>
    public void addMapInfoData(MapInfoData _oData)
    {
        string l_sAnimation = "";
        switch (_oData.m_eMapInfo)
        {
            case eMapInfo.HiddenNode:
            case eMapInfo.Quest:
                l_sAnimation = "hiddenNode";
                break;
            case eMapInfo.NodeInfo:
                l_sAnimation = "nodeInfo";
                break;
            case eMapInfo.Shortcut:
                l_sAnimation = "shortcut";
                break;
        }

        _oData.m_sAnimation = l_sAnimation;

        if (_oData.m_bAlreadyObtained)
        {
            this.initiateMapNodeInfo(_oData);
        }
        else
        {
            this.m_aoMapInfoDataLeftToShow.Add(_oData);
            this.m_aoMapInfos.Add(_oData);
        }
    }

    /// <summary>
    /// Moves an entry from the queue to the spawned list without touching m_bAlreadyObtained.
    /// </summary>
    public void setMapInfoAsSpawned(MapInfoData _oMapInfo)
    {
        this.m_aoMapInfoDataSpawned.Add(_oMapInfo);
        this.m_aoMapInfoDataLeftToShow.Remove(_oMapInfo);
    }

    public void addMapInfoLeftToShow(MapInfoData _oMapInfoData)
    {
        this.m_aoMapInfoDataLeftToShow.Add(_oMapInfoData);
    }
    
    public void addMapInfoSpawned(MapInfoData _oMapInfoData)
    {
        this.m_aoMapInfoDataSpawned.Add(_oMapInfoData);
    }

    /// <summary>
    /// Builds a MapInfoData from the template with the type's animation name and delay. An obtained
    /// entry is started at once; otherwise the node IDs are copied, the entry is queued, and
    /// between-node and hidden entries record their node pair.
    /// </summary>
    public void addMapInfoData(MapInfo _oMapInfo, bool _bAlreadyObtained, bool _bIsValid)
    {
        string l_sAnimation = "";
        float l_fDelay = 0f;
        switch (_oMapInfo.m_eType)
        {
            case eMapInfo.HiddenNode:
            case eMapInfo.Quest:
                l_sAnimation = "hiddenNode";
                l_fDelay = this.m_fHiddenNodeAnimationDelay;
                break;
            case eMapInfo.NodeInfo:
                l_sAnimation = "nodeInfo";
                l_fDelay = this.m_fMapInfoAnimationDelay;
                break;
            case eMapInfo.Shortcut:
                l_sAnimation = "shortcut";
                l_fDelay = this.m_fShortcutAnimationDelay;
                break;
        }

        MapInfoData l_oData = new MapInfoData(_oMapInfo, _bAlreadyObtained, _bIsValid, l_fDelay);
        l_oData.m_sAnimation = l_sAnimation;

        if (_bAlreadyObtained)
        {
            this.initiateMapNodeInfo(l_oData);
        }
        else
        {
            l_oData.m_iNodeID = _oMapInfo.m_iNodeID;
            l_oData.m_iPreviousNodeID = _oMapInfo.m_iPreviousNodeID;
            this.m_aoMapInfoDataLeftToShow.Add(l_oData);
            if (_oMapInfo.m_eType == eMapInfo.Shortcut ||
                _oMapInfo.m_eType == eMapInfo.TreasureMap ||
                _oMapInfo.m_eType == eMapInfo.HiddenNode)
                this.m_aiMapInfoNodesIDPair.Add((_oMapInfo.m_iNodeID, _oMapInfo.m_iPreviousNodeID));
            this.m_aoMapInfos.Add(l_oData);
        }
    }

    /// <summary>
    /// Get all reachable mapnodes for the player
    /// </summary>
    /// <returns></returns>
    private List<MapNode> getReachableMapNodes()
    {
        MapNode l_oCurrentNode = StateMachineSingleton<MapManager>.Instance.CurrentNode;
        List<MapNode> l_aoMapNodes = new List<MapNode>();
        if (l_oCurrentNode)
        {
            this.getReachableMapNodes(l_oCurrentNode, ref l_aoMapNodes);
            l_aoMapNodes.Remove(l_oCurrentNode);
        }

        for (int i = 0; i < this.m_aoMapInfoDataLeftToShow.Count; i++)
        {
            MapInfoData l_oInfoData = this.m_aoMapInfoDataLeftToShow[i];
            MapNode l_oNode = StateMachineSingleton<MapManager>.Instance.getNode(l_oInfoData.m_iNodeID);
            // Targets of queued entries are removed so that two pending entries never aim at the
            // same node.
            if (l_oNode != null && l_aoMapNodes.Contains(l_oNode))
                l_aoMapNodes.Remove(l_oNode);
        }

        return l_aoMapNodes;
    }

    /// <summary>
    /// Recursive function to pick all reachable mapnodes
    /// </summary>
    /// <param name="_node">Initial node</param>
    /// <param name="_nodeList">Node List</param>
    private void getReachableMapNodes(MapNode _node, ref List<MapNode> _nodeList)
    {
        if (!_nodeList.Contains(_node))
            _nodeList.Add(_node);

        for (int i = 0; i < _node.m_aoNodesConnectedVisually.Count; i++)
        {
            MapNode l_node = _node.m_aoNodesConnectedVisually[i];
            if (!_nodeList.Contains(l_node) && l_node.m_iColumn > _node.m_iColumn)
                this.getReachableMapNodes(l_node, ref _nodeList);
        }
    }

    public MapNode getRandomReachableNode()
    {
        List<MapNode> l_oReachableNodes = this.getReachableMapNodes();
        if (Utils.isNullOrEmpty(l_oReachableNodes))
            return null;

        return RandomUtils.getRandomElement(l_oReachableNodes, "MAP", "[MapInfoController] Select reachable node");
    }

    /// <summary>
    /// Returns the first valid queued entry, including obtained ones still in the queue, or null.
    /// </summary>
    public MapInfoData getNextMapNodeInfo()
    {
        for (int i = 0; i < this.m_aoMapInfoDataLeftToShow.Count; i++)
        {
            MapInfoData l_oInfoData = this.m_aoMapInfoDataLeftToShow[i];
            if (l_oInfoData.isValid())
                return l_oInfoData;
        }

        return null;
    }

    public MapNode getNextInfoMapNode()
    {
        for (int i = 0; i < this.m_aoMapInfoDataLeftToShow.Count; i++)
        {
            MapInfoData l_oInfoData = this.m_aoMapInfoDataLeftToShow[i];
            if (l_oInfoData.isValid())
                return this.getNode(l_oInfoData.m_iNodeID);
        }

        return null;
    }

    /// <summary>
    /// _iIndex must hit a valid queued entry; getMapInfoData returns null otherwise and m_iNodeID
    /// is then read from it.
    /// </summary>
    public MapNode getMapNodeInfo(int _iIndex)
    {
        MapInfoData l_oMapInfoData = this.getMapInfoData(_iIndex);

        return this.getNode(l_oMapInfoData.m_iNodeID);
    }

    /// <summary>
    /// Skips invalid entries when counting. For the queue [valid A, invalid B, valid C], index 1
    /// returns C and index 2 returns null.
    /// </summary>
    public MapInfoData getMapInfoData(int _iIndex)
    {
        int l_iCurrentIndex = 0;
        for (int i = 0; i < this.m_aoMapInfoDataLeftToShow.Count; i++)
        {
            MapInfoData l_oInfoData = this.m_aoMapInfoDataLeftToShow[i];
            if (!l_oInfoData.isValid())
                continue;

            if (l_iCurrentIndex == _iIndex)
                return l_oInfoData;
            else
                l_iCurrentIndex++;
        }

        return null;
    }

    public MapNode getNode(int _iID)
    {
        return StateMachineSingleton<MapManager>.Instance.getNode(_iID);
    }

    /// <summary>
    /// Builds every (node, left neighbour) pair among reachable nodes and picks one at random.
    /// Item1 is the later-column node and Item2 the earlier one, which the create methods store as
    /// node and previous node. Because the current node is not reachable here, pairs never start
    /// from it.
    /// </summary>
    public (MapNode, MapNode) getReachableMapNodeConnected(bool _bIsShortcut)
    {
        List<MapNode> l_aoMapNodes = this.getReachableMapNodes();
        if (Utils.isNullOrEmpty(l_aoMapNodes))
            return (null, null);

        List<(MapNode, MapNode)> l_aoMapNodesConnected = new List<(MapNode, MapNode)>();
        for (int i = 0; i < l_aoMapNodes.Count; i++)
        {
            MapNode l_oNode = l_aoMapNodes[i];
            for (int j = 0; j < l_oNode.m_aoNodesConnectedVisually.Count; j++)
            {
                MapNode l_oNodeConnected = l_oNode.m_aoNodesConnectedVisually[j];
                if (l_aoMapNodes.Contains(l_oNodeConnected) && l_oNodeConnected.m_iColumn < l_oNode.m_iColumn)
                {
                    // Skips neighbours already used as a queued entry's anchor node.
                    if (isContainedInMapInfoDataLeftToShow(l_oNodeConnected))
                        continue;

                    if (StateMachineSingleton<MapManager>.Instance.ArcNodesController.isArcGonnaBeTriggeredIn(l_oNode))
                        continue;

                    // Outside the first part, skips neighbours at a column offset with no
                    // campfires left. For example, current column 3 and neighbour column 5 query
                    // getCampfiresLeft(2).
                    if (!StateMachineSingleton<MapManager>.Instance.isFirstPart && SceneSingleton<GameplayManager>.Instance.getCampfiresLeft(l_oNodeConnected.m_iColumn - StateMachineSingleton<MapManager>.Instance.CurrentNode.m_iColumn) == 0)
                        continue;

                    //Que no exista ya ahi
                    if (this.m_aiMapInfoNodesIDPair.Contains((l_oNode.m_iIndexInMap, l_oNodeConnected.m_iIndexInMap)) ||
                        this.m_aiMapInfoNodesIDPair.Contains((l_oNodeConnected.m_iIndexInMap, l_oNode.m_iIndexInMap)))
                        continue;

                    l_aoMapNodesConnected.Add((l_oNode, l_oNodeConnected));
                }
            }
        }

        if (Utils.isNullOrEmpty(l_aoMapNodesConnected))
            return (null, null);

        return RandomUtils.getRandomElement(l_aoMapNodesConnected, "MAP", "[MapInfoController] Select reachable connection");
    }

    /// <summary>
    /// An entry is anchored on its previous node when one is set (not -1), otherwise on its target
    /// node.
    /// </summary>
    public bool isContainedInMapInfoDataLeftToShow(MapNode _oNode)
    {
        for (int i = 0; i < this.m_aoMapInfoDataLeftToShow.Count; i++)
        {
            MapInfoData l_data = this.m_aoMapInfoDataLeftToShow[i];
            int l_iIDNode = l_data.m_iPreviousNodeID == -1 ? l_data.m_iNodeID : l_data.m_iPreviousNodeID;
            if (_oNode.m_iIndexInMap == l_iIDNode)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the sprite of the first template of that type, or null when none exists.
    /// </summary>
    public Sprite getSprite(eMapInfo _eMapInfo)
    {
        MapInfo l_oInfo = this.getMapInfo(_eMapInfo);
        if (!Utils.isNull(l_oInfo))
            return l_oInfo.m_oSprite;

        return null;
    }

    public MapInfo getMapInfo(eMapInfo _eType)
    {
        for (int i = 0; i < this.m_aoMapInfoInstances.Length; i++)
        {
            MapInfoInstance l_oInstance = this.m_aoMapInfoInstances[i];
            if (l_oInstance.Type == _eType)
                return l_oInstance.MapInfo;
        }

        return null;
    }

    /// <summary>
    /// Linear search by ID; returns null when no asset matches.
    /// </summary>
    public QuestSO getQuestSO(string _sID)
    {
        foreach (var item in this.m_aoQuestSO)
        {
            if (item.ID == _sID)
            {
                return item;
            }
        }
        return null;
    }

    /// <summary>
    /// A new array on each read; it holds the same entry objects, so changing an entry changes the
    /// stored one.
    /// </summary>
    public MapInfoData[] MapInfoDataSpawned
    {
        get { return this.m_aoMapInfoDataSpawned.ToArray(); }
    }

    public MapInfoData[] MapInfoDataLeftToShow
    {
        get { return this.m_aoMapInfoDataLeftToShow.ToArray(); }
    }

    #region Create random MapInfo

    /// <summary>
    /// Dispatches on the template type, always with assignment on. ItemHint is created the same way
    /// as TreasureMap, and Quest uses the template's quest info.
    /// </summary>
    public void createMapInfo(MapInfo _oMapInfo)
    {
        eMapInfo l_eType = _oMapInfo.m_eType;
        if (l_eType == eMapInfo.NodeInfo)
            this.createNodeInfo(true);
        else if (l_eType == eMapInfo.HiddenNode)
            this.createHiddenNodeInfo(true);
        else if (l_eType == eMapInfo.Shortcut)
            this.createShortcut(true);
        else if (l_eType == eMapInfo.TreasureMap)
            this.createTresureChest(true);
        else if (l_eType == eMapInfo.ItemHint)
            this.createTresureChest(true);
        else if (l_eType == eMapInfo.Quest)
            this.createQuestNodeInfo(_oMapInfo.m_oQuestInfo, true);
    }

    public void createMapInfo()
    {
        MapInfo l_oMapInfo = this.m_oMapInfoPool.getItem() as MapInfo;
        this.createMapInfo(l_oMapInfo);
    }

    /// <summary>
    /// Uses a random reachable connection. If none is found, both IDs become -1 and the entry is
    /// still added as invalid, for handleNullMapInfos to replace later.
    /// </summary>
    private void createTresureChest(bool _bAssign)
    {
        MapInfo l_oMapInfo = this.getMapInfo(eMapInfo.TreasureMap);

        (MapNode, MapNode) l_oMapNodes = _bAssign ? this.getReachableMapNodeConnected(true) : (null, null);
        MapNode l_oNodeA = l_oMapNodes.Item1;
        MapNode l_oNodeB = l_oMapNodes.Item2;
        bool l_bAddMapInfo = false;
        if (l_oNodeA != null && l_oNodeB != null)
        {
            l_bAddMapInfo = true;
            l_oMapInfo.m_iNodeID = l_oNodeA.m_iIndexInMap;
            l_oMapInfo.m_iPreviousNodeID = l_oNodeB.m_iIndexInMap;
        }
        else
        {
            l_oMapInfo.m_iNodeID = -1;
            l_oMapInfo.m_iPreviousNodeID = -1;
        }

        this.addMapInfoData(l_oMapInfo, false, l_bAddMapInfo);
    }

    /// <summary>
    /// Same as the treasure chest. If no connection is found, the template's IDs are left as they
    /// were and the entry is added as invalid.
    /// </summary>
    private void createShortcut(bool _bAssign)
    {
        MapInfo l_oMapInfo = this.getMapInfo(eMapInfo.Shortcut);

        (MapNode, MapNode) l_oMapNodes = _bAssign ? this.getReachableMapNodeConnected(true) : (null, null);
        MapNode l_oNodeA = l_oMapNodes.Item1;
        MapNode l_oNodeB = l_oMapNodes.Item2;
        bool l_bAddMapInfo = false;
        if (l_oNodeA != null && l_oNodeB != null)
        {
            l_bAddMapInfo = true;
            l_oMapInfo.m_iNodeID = l_oNodeA.m_iIndexInMap;
            l_oMapInfo.m_iPreviousNodeID = l_oNodeB.m_iIndexInMap;
        }

        this.addMapInfoData(l_oMapInfo, false, l_bAddMapInfo);
    }

    /// <summary>
    /// A previous node of -1 marks a single-node entry, which isContainedInMapInfoDataLeftToShow
    /// then anchors on m_iNodeID.
    /// </summary>
    private void createNodeInfo(bool _bAssign)
    {
        // If assign is false we do deterministic stuff.
        MapInfo l_oMapInfo = this.getMapInfo(eMapInfo.NodeInfo);
        // We save it here as if we add it right away it would be detected as a node to spawn, which isn't valid data yet.
        MapNode l_oNodeToShow = _bAssign ? this.getRandomNodeToGiveNodeInfo() : null;
        bool l_bAddMapInfo = false;
        if (l_oNodeToShow != null)
        {
            l_bAddMapInfo = true;
            l_oMapInfo.m_iNodeID = l_oNodeToShow.m_iIndexInMap;
            l_oMapInfo.m_iPreviousNodeID = -1;
            l_oMapInfo.m_sSceneName = l_oNodeToShow.SceneName;
        }
        else
        {
            l_oMapInfo.m_iNodeID = -1;
            l_oMapInfo.m_iPreviousNodeID = -1;
            l_oMapInfo.m_sSceneName = "";
        }

        this.addMapInfoData(l_oMapInfo, false, l_bAddMapInfo);
    }

    /// <summary>
    /// First checks for at least one free slot in the full 0-1 progress range, asking for one
    /// position only, and then picks randomly from the complete list. The node ID is set to the
    /// current last node of MapNodes, because the hidden node itself is created later by
    /// initiateMapNodeInfo.
    /// </summary>
    public void createHiddenNodeInfo(bool _bAssign)
    {
        // If assign is false we do deterministic stuff.
        bool l_bIsAnyAvailableSlot = _bAssign && !Utils.isNullOrEmpty(StateMachineSingleton<MapManager>.Instance.MapNodes)
            ? isAnyAvailablePositionForNewNodes(0f, 1f)
            : false;

        MapInfo l_oMapInfo = this.getMapInfo(eMapInfo.HiddenNode);
        // We save it here as if we add it right away it would be detected as a node to spawn, which isn't valid data yet.
        Vector2Int l_vCreatedNodePos = l_bIsAnyAvailableSlot
            ? RandomUtils.getRandomElement(getAvailablePositionsForNewNodes(0f, 1f), "MAP", "[HiddenNode] Select available position (create)")
            : new Vector2Int(-1, -1);

        if (l_bIsAnyAvailableSlot)
        {
            l_oMapInfo.m_iNodeID = StateMachineSingleton<MapManager>.Instance.MapNodes[StateMachineSingleton<MapManager>.Instance.MapNodes.Count - 1].m_iIndexInMap;
            l_oMapInfo.m_vPosition = l_vCreatedNodePos;
        }
        else
        {
            l_oMapInfo.m_iNodeID = -1;
            l_oMapInfo.m_iPreviousNodeID = -1;
            l_oMapInfo.m_sSceneName = "";
            // -Vector2Int.one is (-1,-1), the same "no position" value that initiateMapNodeInfo
            // checks.
            l_oMapInfo.m_vPosition = -Vector2Int.one;
        }

        this.addMapInfoData(l_oMapInfo, false, l_bIsAnyAvailableSlot);
    }

    /// <summary>
    /// Keeps reachable nodes in the quest destination's biome whose progress (column / total
    /// columns) lies inside SpawnRange. For example, column 3 of 10 gives 0.3, which passes a range
    /// of (0.2, 0.5). The node is then picked at random.
    /// </summary>
    private MapNode getRandomReachableMapNodeForQuest(QuestSO _oQuest)
    {
        float l_fMin = _oQuest.SpawnRange.x;
        float l_fMax = _oQuest.SpawnRange.y;
        MapInfo l_oMapInfo = this.getMapInfo(eMapInfo.Quest);
        l_oMapInfo.m_oQuestInfo = _oQuest;
        List<MapNode> l_aoMapNodes = this.getReachableMapNodes();
        int l_iColumns = StateMachineSingleton<MapManager>.Instance.getColumns();
        for (int i = 0; i < l_aoMapNodes.Count;)
        {
            MapNode node = l_aoMapNodes[i];
            if (node.m_eBiome != _oQuest.DestinyNodeSO.m_oBiome)
                l_aoMapNodes.RemoveAt(i);
            else
            {
                float progress = (float)node.m_iColumn / l_iColumns;
                if (progress < l_fMin || progress > l_fMax)
                {
                    l_aoMapNodes.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }
        if (!Utils.isNullOrEmpty(l_aoMapNodes))
            return RandomUtils.getRandomElement(l_aoMapNodes, (string)null, "[MapInfoController] Select node for quest");

        return null;
    }

    /// <summary>
    /// The quest info is set on the template whether or not a node was found; the entry is valid
    /// only with a node.
    /// </summary>
    private void createQuestNodeInfo(QuestSO _oQuest, bool _bAssign)
    {
        // If assign is false we do deterministic stuff.
        MapInfo l_oMapInfo = this.getMapInfo(eMapInfo.Quest);
        // We save it here as if we add it right away it would be detected as a node to spawn, which isn't valid data yet.
        MapNode l_oNodeToShow = _bAssign ? this.getRandomReachableMapNodeForQuest(_oQuest) : null;
        l_oMapInfo.m_oQuestInfo = _oQuest;
        bool l_bAddMapInfo = l_oNodeToShow != null;
        if (l_bAddMapInfo)
        {
            l_oMapInfo.m_iNodeID = l_oNodeToShow.m_iIndexInMap;
        }

        this.addMapInfoData(l_oMapInfo, false, l_bAddMapInfo);
    }

    public void createItemHint()
    {
    }

    #endregion

    #region Manage onEvents with new Nodes

    /// <summary>
    /// Turns an existing node into the quest destination by giving it that destination's scene; the
    /// quest ID must resolve.
    /// </summary>
    private void changeNodeTo(MapInfoData _oNodeInfo)
    {
        MapNode l_oNodeToChange = StateMachineSingleton<MapManager>.Instance.getNode(_oNodeInfo.m_iNodeID);
        NodeInfoSO l_oData = StateMachineSingleton<MapManager>.Instance.MapInfoController.getQuestSO(_oNodeInfo.m_sQuestID).DestinyNodeSO;

        l_oNodeToChange.SceneName = l_oData.getSceneName();
    }

    /// <summary>
    /// Asks the generator for a node at the given cell, takes it as the last element of MapNodes
    /// and sets it up as a hidden node. It then connects the node to one neighbour on each side.
    /// Dictionary.Add throws on repeated keys, so no two nodes may share a (column,row).
    /// </summary>
    public void addNewSpawnedNode(MapInfoData oData, Vector2Int _vNodePosition)
    {
        // Create new hidden node (And pick new connection for it)
        StateMachineSingleton<MapManager>.Instance.m_oGenerator.addNodeNew(_vNodePosition.x, _vNodePosition.y);

        List<MapNode> l_aoNodes = StateMachineSingleton<MapManager>.Instance.MapNodes;
        MapNode l_oHiddenNode = l_aoNodes[l_aoNodes.Count - 1];
        l_oHiddenNode.resetHitPoints();

        l_oHiddenNode.MapNodeType = eMapNodeType.Hidden;
        l_oHiddenNode.m_bIsHiddenNode = true;

        oData.m_iNodeID = l_oHiddenNode.m_iIndexInMap;
        l_oHiddenNode.setBiome();

        if (!oData.m_bAlreadyObtained) _ = l_oHiddenNode.SceneName;
        l_oHiddenNode.m_oVisual.sprite = StateMachineSingleton<MapManager>.Instance.getNodeIcon(eMapNodeType.Hidden);

        StateMachineSingleton<MapManager>.Instance.m_oGenerator.moveNodeRandomly(l_oHiddenNode.m_iColumn, l_oHiddenNode.m_iRow);

        // Connect new hidden node with its neighbouring nodes
        Dictionary<Vector2Int, MapNode> l_oNodesMapping = new Dictionary<Vector2Int, MapNode>();
        foreach (MapNode item in StateMachineSingleton<MapManager>.Instance.MapNodes)
        {
            l_oNodesMapping.Add(new Vector2Int(item.m_iColumn, item.m_iRow), item);
        }

        int l_iCustomCount = -1;

        // Runs twice: l_iLeftFlag -1 with l_iCustomCount 0 for a left-side neighbour, then 1 with
        // count 1 for a right-side neighbour.
        for (int l_iLeftFlag = -1; l_iLeftFlag <= 1; l_iLeftFlag+=2)
        {
            l_iCustomCount++;
            Vector2Int l_vConnectionNode;
            // An obtained entry reuses the neighbour cells saved in the data, so a reload
            // reproduces the same connections.
            if (oData.m_bAlreadyObtained)
            {
                l_vConnectionNode = (l_iCustomCount == 0) ? oData.m_vNodePosition_1 : oData.m_vNodePosition_2;
            }
            else
            {
                l_vConnectionNode = RandomUtils.getRandomElement(
                this.iterateThroughPossibleConnections(
                    l_iLeftFlag == -1,
                    l_oNodesMapping,
                    new Vector2Int(l_oHiddenNode.m_iColumn, l_oHiddenNode.m_iRow)
                ), "MAP", "[MapInfoController] Select connection (spawn node)");
                
                // The random choice is saved into the data so it can be restored later.
                if (l_iCustomCount == 0)
                    oData.m_vNodePosition_1 = l_vConnectionNode;
                else
                    oData.m_vNodePosition_2 = l_vConnectionNode;
            }

            MapNode l_oConnectionNode = l_oNodesMapping.ContainsKey(l_vConnectionNode) ? l_oNodesMapping[l_vConnectionNode] : null;

            if (l_oConnectionNode != null)
            {
                l_oHiddenNode.connectNodes(l_oConnectionNode);
            }
            else
            {
                // No node at that cell yet, so the link is deferred to fixUnconnectedNodes.
                m_aoConnectionsLeftToMake.Add((l_oHiddenNode, l_vConnectionNode));
            }
            // Draw with the camp option only at camping time and when the current node is not the
            // first map node.
            bool l_bDrawComeCamp = SceneSingleton<GameplayManager>.Instance.isCampingTime() &&
                                 StateMachineSingleton<MapManager>.Instance.CurrentNode != StateMachineSingleton<MapManager>.Instance.MapNodes[0];


            if (!StateMachineSingleton<MapManager>.Instance.m_bIsLoadingMapFromSave)
                StateMachineSingleton<MapManager>.Instance.drawCurrentMap(l_bDrawComeCamp);
            else
            {
                // While loading, the full map is not redrawn; only the connection visuals of the
                // hidden node and its partner are rebuilt.
                StateMachineSingleton<MapManager>.Instance.makeConnections(
                    l_oHiddenNode,
                    StateMachineSingleton<MapManager>.Instance.m_aoAllConnectionsTemplate,
                    true
                );
                // We also remake nodes that have their positions randomized since they might be overlapping with previous map data (MapConnectionVisual)
                if (l_oConnectionNode != null)
                {
                    StateMachineSingleton<MapManager>.Instance.makeConnections(
                        l_oConnectionNode,
                        StateMachineSingleton<MapManager>.Instance.m_aoAllConnectionsTemplate,
                        true
                    );
                }
            }

            oData.m_iPreviousNodeID = l_oHiddenNode.getPreviousConnections()[0].m_iIndexInMap;
        }
    }

    /// <summary>
    /// Resolves each deferred cell to a node, connects it and rebuilds both nodes' connection
    /// visuals. The list is not emptied here; clearConnectionsLeft does that.
    /// </summary>
    public void fixUnconnectedNodes()
    {
        for (int i = 0; i < this.m_aoConnectionsLeftToMake.Count; i++)
        {
            MapNode l_oNode = this.m_aoConnectionsLeftToMake[i].Item1;
            Vector2Int l_vConnectionNode = this.m_aoConnectionsLeftToMake[i].Item2;
            MapNode l_oConnectionNode = StateMachineSingleton<MapManager>.Instance.getNode(l_vConnectionNode);

            l_oNode.connectNodes(l_oConnectionNode);

            StateMachineSingleton<MapManager>.Instance.makeConnections(
                l_oNode,
                StateMachineSingleton<MapManager>.Instance.m_aoAllConnectionsTemplate,
                true
            );
            StateMachineSingleton<MapManager>.Instance.makeConnections(
                l_oConnectionNode,
                StateMachineSingleton<MapManager>.Instance.m_aoAllConnectionsTemplate,
                true
            );
        }
    }

    public void clearConnectionsLeft()
    {
        this.m_aoConnectionsLeftToMake.Clear();
    }

    /// <summary>
    /// Asks for at most one position, so the search can stop at the first free one.
    /// </summary>
    public bool isAnyAvailablePositionForNewNodes(float _fMinRange, float _fMaxRange, NodeInfoSO _oNodeToTryToSpawn = null)
    {
        return this.getAvailablePositionsForNewNodes(_fMinRange, _fMaxRange, true, _oNodeToTryToSpawn).Count > 0;
    }

    /// <summary>
    /// Candidates are reachable nodes whose progress (column / columns) is in range and, when a
    /// node asset is given, whose biome matches it. The occupied map holds cells reserved by queued
    /// entries. MapManager computes the free cells from both.
    /// </summary>
    private List<Vector2Int> getAvailablePositionsForNewNodes(float _fMinRange, float _fMaxRange, bool _bLimitToOnePosition = false,NodeInfoSO _oNodeToTryToSpawn = null)
    {
        // Get map node data in a dictionary
        Dictionary<Vector2Int, MapNode> l_oNodesMapping = new Dictionary<Vector2Int, MapNode>();

        // Collect reachable nodes within the range
        List<MapNode> l_aoMapNodes = new List<MapNode>();
        int l_iColumns = StateMachineSingleton<MapManager>.Instance.getColumns();
        foreach (var e in this.getReachableMapNodes())
        {
            //Si el Mapinfo que se va a añadir es una mision, solo añadimos los nodos del mismo bioma
            float progress = (float)e.m_iColumn / l_iColumns;

            if (progress < _fMinRange || progress > _fMaxRange)
                continue;

            if (_oNodeToTryToSpawn == null || (_oNodeToTryToSpawn != null && _oNodeToTryToSpawn.m_oBiome == e.m_eBiome))
                l_aoMapNodes.Add(e);
        }

        // Remove nodes with map info, and with map info connections (as a result we are avoiding false available connections)
        foreach (MapInfoData _mapInfo in this.m_aoMapInfoDataLeftToShow)
        {
            if (_mapInfo.m_eMapInfo == eMapInfo.HiddenNode || _mapInfo.m_eMapInfo == eMapInfo.Quest)
            {
                // Pending hidden and quest cells are reserved with a null node, because nothing
                // exists there yet but the cell must not be offered again.
                if (_mapInfo.isValid() && !l_oNodesMapping.ContainsKey(_mapInfo.m_vNodePosition))
                    l_oNodesMapping.Add(_mapInfo.m_vNodePosition, null);
            }
        }

        // Get connected map nodes to map nodes of map info data, if the node represented with map info is only holding a connection
        for (int i = 0; i < this.m_aoMapInfoDataLeftToShow.Count; i++)
        {
            MapInfoData l_oInfoData = this.m_aoMapInfoDataLeftToShow[i];
            MapNode l_oNode = StateMachineSingleton<MapManager>.Instance.getNode(l_oInfoData.m_iPreviousNodeID == -1 ? l_oInfoData.m_iNodeID : l_oInfoData.m_iPreviousNodeID);
            if (l_oNode != null)
            {
                Vector2Int l_oVectorKey = new Vector2Int(l_oNode.m_iColumn, l_oNode.m_iRow);
                if (!l_oNodesMapping.ContainsKey(l_oVectorKey))
                    l_oNodesMapping.Add(l_oVectorKey, l_oNode);
            }
        }

        return StateMachineSingleton<MapManager>.Instance.getAvailablePositionsForNewNodes(l_aoMapNodes.ToArray(), l_oNodesMapping, _bLimitToOnePosition, null);
    }

    /// <summary>
    /// Return potential spawn connections with hidden node
    /// </summary>
    /// <param name="_isFromTheLeft">From the Left is the preferential way</param>
    /// <param name="_mapNodesInUse">Already Map Nodes in the map</param>
    /// <param name="_mapNodePos">Initial hidden node position</param>
    /// <returns>List of available nodes to connect</returns>
    private List<Vector2Int> iterateThroughPossibleConnections(bool _isFromTheLeft, Dictionary<Vector2Int, MapNode> _mapNodesInUse, Vector2Int _mapNodePos)
    {
        // Checks the three neighbour offsets (1,0), (1,-1) and (1,1), mirrored to the left when
        // _isFromTheLeft. A cell is kept if it is inside the grid and holds a node. A diagonal is
        // rejected if the two nodes of the crossing diagonal are already connected.
        List<Vector2Int> connectableNodes = new List<Vector2Int>();
        int flag = _isFromTheLeft ? -1 : 1;
        Vector2Int[] relativePositions = new Vector2Int[] { new Vector2Int(1, 0), new Vector2Int(1, -1), new Vector2Int(1, 1) };
        for (int i = 0; i < relativePositions.Length; i++)
        {
            Vector2Int connectionPosition = new Vector2Int(_mapNodePos.x, _mapNodePos.y) + (flag * relativePositions[i]);

            if (connectionPosition.x >= 0 &&
                connectionPosition.x <= StateMachineSingleton<MapManager>.Instance.m_oGenerator.getColumns() - 1 &&
                connectionPosition.y >= 0 &&
                connectionPosition.y <= StateMachineSingleton<MapManager>.Instance.m_oGenerator.getRows() &&
                _mapNodesInUse.ContainsKey(connectionPosition))
            {
                Vector2Int p1 = new Vector2Int(_mapNodePos.x, _mapNodePos.y);

                if (p1.y != connectionPosition.y)
                {
                    // For a hidden node at (4,2) and a left candidate at (3,3): diff is (-1,1), p2
                    // is (3,2) and p3 is (4,3). If (3,2) is linked to (4,3), the new link would
                    // cross that one.
                    Vector2Int diff = flag * (p1 - connectionPosition);
                    Vector2Int p2 = connectionPosition + (flag * diff.y * Vector2Int.up);
                    Vector2Int p3 = p1 - (flag * diff.y * Vector2Int.up);
                    if (_mapNodesInUse.ContainsKey(p2) && _mapNodesInUse.ContainsKey(p3) && _mapNodesInUse[p2].m_aoNodesConnectedVisually.Contains(_mapNodesInUse[p3]))
                    {
                        continue;
                    }
                }
                connectableNodes.Add(connectionPosition);
            }
        }

        return connectableNodes;
    }

    #endregion

    /// <summary>
    /// Stores the node's scene name in the entry only for unobtained entries; obtained ones keep
    /// their saved name.
    /// </summary>
    public void addNodeInfo(MapInfoData _oData)
    {
        MapNode l_oNode = this.getNode(_oData.m_iNodeID);
        if (!_oData.m_bAlreadyObtained)
            _oData.m_sSceneName = l_oNode.SceneName;
    }

    /// <summary>
    /// Makes every map node's info visible and adds an extra prize to each node.
    /// </summary>
    public void unlockAllMapInfo()
    {
        foreach (MapNode _node in StateMachineSingleton<MapManager>.Instance.MapNodes)
        {
            _node.IsMapInfoVisible = true;
            SceneSingleton<LootManager>.Instance.addExtraNodePrize(_node);
        }
    }

    /// <summary>
    /// True only for a shown Shortcut entry from the current node to _oNode.
    /// </summary>
    public bool isShortcutBetweenCurrentNodeAnd(MapNode _oNode)
    {
        foreach (MapInfoData item in this.m_aoMapInfoDataSpawned)
        {
            if (item.m_eMapInfo == eMapInfo.Shortcut &&
                item.m_iNodeID == _oNode.m_iIndexInMap &&
                item.m_iPreviousNodeID == StateMachineSingleton<MapManager>.Instance.CurrentNode.m_iIndexInMap)
                return true;
        }

        return false;
    }

    /// <summary>
    /// True for a shown TreasureMap entry from the current node to _oNode. An entry is ignored when
    /// the party's destination is that entry's target; a null destination counts as no destination.
    /// </summary>
    public bool isAnyTreasure(MapNode _oNode)
    {
        foreach (MapInfoData item in this.m_aoMapInfoDataSpawned)
        {
            if (item.m_eMapInfo == eMapInfo.TreasureMap)
            {
                if (Utils.isNull(StateMachineSingleton<MapManager>.Instance.m_oMapParty.NodeDestiny)
                   || StateMachineSingleton<MapManager>.Instance.m_oMapParty.NodeDestiny.m_iIndexInMap != item.m_iNodeID)
                {
                    if (item.m_iPreviousNodeID == StateMachineSingleton<MapManager>.Instance.CurrentNode.m_iIndexInMap &&
                        item.m_iNodeID == _oNode.m_iIndexInMap)
                        return true;
                }
            }
        }

        return false;
    }

    public void clearMapInfoDataLeftToShow()
    {
        this.m_aoMapInfoDataLeftToShow.Clear();
    }

    /// <summary>
    /// Marks a node as already given node info, for example when restoring state.
    /// </summary>
    public void setMapInfoNodeAsActive(int _iNodeiD)
    {
        this.m_aiNodeInfoID.Add(_iNodeiD);
    }

    /// <returns>
    /// Between Nodes map info event if the current node has a connection with a between nodes map info event
    /// </returns>
    public BetweenNodesMapInfoEvent getCurrentBetweenMapNodesEvent()
    {
        // Returns the icon that runs from the current node to the party's destination node, or
        // null when there is no current node or no match.
        if (StateMachineSingleton<MapManager>.Instance.CurrentNode == null)
            return null;

        foreach (BetweenNodesMapInfoEvent _BetweenNodeMapInfo in this.m_aoMapInfoInstantiated)
        {
            if (_BetweenNodeMapInfo.From == StateMachineSingleton<MapManager>.Instance.CurrentNode.m_iIndexInMap
                && _BetweenNodeMapInfo.To == StateMachineSingleton<MapManager>.Instance.m_oMapParty.NodeDestiny.m_iIndexInMap)
                return _BetweenNodeMapInfo;
        }

        return null;
    }

    /// <summary>
    /// Reads the queue through MapManager's controller rather than this instance and keeps only
    /// valid entries, including obtained ones still queued.
    /// </summary>
    public MapInfoData[] getMapInfosToShow()
    {
        // Return map infos that are valid
        MapInfoData[] l_oMapInfosToShow = StateMachineSingleton<MapManager>.Instance.MapInfoController.MapInfoDataLeftToShow;
        List<MapInfoData> l_oMapInfoData = new List<MapInfoData>();
        for (int i = 0; i < l_oMapInfosToShow.Length; i++)
        {
            if (l_oMapInfosToShow[i].isValid())
                l_oMapInfoData.Add(l_oMapInfosToShow[i]);
        }

        return l_oMapInfoData.ToArray();
    }

    #endregion
}
