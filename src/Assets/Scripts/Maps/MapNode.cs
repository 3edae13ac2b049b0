/*
 * A map node keeps two-way logical links in m_aoNodesConnected and visual links in
 * m_aoNodesConnectedVisually, where each visual link is drawn by a MapConnection object. It plays
 * the GameObjects in its fields through HOCUtils.playHOCEvents on cursor, visit and info changes.
 * SceneName gets its scene from MapManager the first time it is read and shows a shortened form in
 * the label. When IsMapInfoVisible first turns true, prize icons are spawned by cloning a template
 * child. reset and resetHitPoints return the node to a blank state so it can be reused.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Linq;

public class MapNode : MonoBehaviour, SelectableTarget {
   
    /// <summary>
    /// Each GameObject in this block is passed to HOCUtils.playHOCEvents. Only the three cursor
    /// fields are null-checked before playing.
    /// </summary>
    public GameObject m_oOnCursorEnter;
    public GameObject m_oOnCursorExit;
    public GameObject m_oOnCursorClick;
    public GameObject m_oOnAppear;
    public GameObject m_oOnDisappear;
    public GameObject m_oOnReset;
    public GameObject m_oOnForceDeactivateNode;
    public GameObject m_oOnTransformToQuestObjective;
    public GameObject m_oOnNodePrizeNormalNode;
    public GameObject m_oOnNodePrizeBigNode;



    [Header("Node Properties")]
    public Transform m_oConnections;
    /// <summary>
    /// MapConnection objects are matched to a target node by FinalMapNode. deleteConnections only
    /// deactivates them, so their entries stay in this list.
    /// </summary>
    public List<MapConnection> m_aoConnections = new List<MapConnection>();
    /// <summary>
    /// connectNodes and disconnectNodes update both ends together, so this list stays symmetric
    /// with each neighbour's.
    /// </summary>
    public List<MapNode> m_aoNodesConnected = new List<MapNode>();
    /// <summary>
    /// A visual link may be recorded on only one of the two nodes. isConnected therefore checks
    /// both sides.
    /// </summary>
    public List<MapNode> m_aoNodesConnectedVisually = new List<MapNode>();
    /// <summary>
    /// -1 means no index has been assigned. reset sets it back to -1.
    /// </summary>
    public int m_iIndexInMap = -1;
    public Image m_oVisual;
    public Image m_oVisualVisited;

    public GameObject m_oOnVisited;

    public TextMeshPro m_oNodeName;
    /// <summary>
    /// getTimeOfDay uses the column. getPreviousConnections and getNextConnections compare columns
    /// to tell backward links from forward ones.
    /// </summary>
    public int m_iColumn;
    public int m_iRow;
    /// <summary>
    /// An empty value means no scene has been chosen yet. The SceneName getter fills it when it is
    /// read.
    /// </summary>
    private string m_sScene;
    public eBiome m_eBiome;
    public float m_fProgression = 0;
    [SerializeField] private eMapNodeType m_eMapNodeType;
    public int m_iSeed = -1;
    public List<int> m_aiNextColumnConnections = new List<int>();
    public bool m_bIsHiddenNode;
    public bool m_bIsSceneFixed;
    private bool m_bIsMapInfoVisible;
    public GameObject m_oOnAddNodeInfo;
    public GameObject m_oOnResetNodeInfo;
    public GameObject m_onNodeInfoVisitted;
    public GameObject m_oOnEnterMapInfo;
    public GameObject m_oOnExitMapInfo;
    [SerializeField] private CursorTarget m_oTarget;
    public Animator m_oAnimator;
    [SerializeField] private Transform m_oSpecialRewardParent;
    /// <summary>
    /// addSpecialLootInMap adds its clones here. clearnodePrizesSpawned destroys them.
    /// </summary>
    private List<GameObject> m_aoSpecialRewardsSpawned = new List<GameObject>();

    /// <summary>
    /// Replays the visited look if MapManager's PassedNodes contains this node's index. Quest
    /// objective nodes also replay their transform event.
    /// </summary>
    private void OnEnable() {
        if (StateMachineSingleton<MapManager>.Instance.PassedNodes.Contains(m_iIndexInMap)) {
            HOCUtils.playHOCEvents(this.m_oOnVisited);
        }

        if (this.MapNodeType == eMapNodeType.Quest_Objective) {
            HOCUtils.playHOCEvents(this.m_oOnTransformToQuestObjective);
            return;
        }       
    }

    /// <summary>
    /// addIfNotContains on both sides means repeated calls add no duplicates. The visual link list
    /// is not changed here.
    /// </summary>
    public void connectNodes(MapNode _oNode) {
        Utils.addIfNotContains(this.m_aoNodesConnected, _oNode);
        Utils.addIfNotContains(_oNode.m_aoNodesConnected, this);
    }

    /// <summary>
    /// Removes the logical link in both directions, then hides the drawn line.
    /// </summary>
    private void disconnectNodes(MapNode _oNode) {
        m_aoNodesConnected.Remove(_oNode);
        _oNode.m_aoNodesConnected.Remove(this);
        deleteConnections(_oNode);
    }

    /// <summary>
    /// Deactivates any MapConnection on either node that points at the other, so the line
    /// disappears whichever end owns it. The logical link is left in place.
    /// </summary>
    private void deleteConnections(MapNode _oNode) {
        this.m_aoNodesConnectedVisually.Remove(_oNode);
        _oNode.m_aoNodesConnectedVisually.Remove(this);
        for (int i = 0; i < this.m_aoConnections.Count; i++) {
            MapConnection oConnection = this.m_aoConnections[i];
            if (oConnection.FinalMapNode == _oNode) {
                oConnection.gameObject.SetActive(false);
            }
        }
        for (int i = 0; i < _oNode.m_aoConnections.Count; i++) {
            MapConnection oConnection = _oNode.m_aoConnections[i];
            if (oConnection.FinalMapNode == this) {
                oConnection.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Hides the lines to every logical neighbour but keeps m_aoNodesConnected. The loop can walk
    /// that list directly because deleteConnections never changes it.
    /// </summary>
    public void deleteAllConnnections() {
        for (int i = 0; i < this.m_aoNodesConnected.Count; i++) {
            MapNode oNode = this.m_aoNodesConnected[i];
            deleteConnections(oNode);
        }
    }

    public void disconnectAllNodes() {
        // The copy is needed because disconnectNodes removes from m_aoNodesConnected. Looping over
        // the live list would skip entries as indices shift.
        List<MapNode> aoNodes = new List<MapNode>(this.m_aoNodesConnected);
        for (int i = 0; i < aoNodes.Count; i++) {
            MapNode oNode = aoNodes[i];
            disconnectNodes(oNode);
        }
    }

    /// <summary>
    /// If MapManager.isLastNode() returns true, the node stays active even when false is passed.
    /// </summary>
    public void showNode(bool _bValue) {
        this.gameObject.SetActive(_bValue || StateMachineSingleton<MapManager>.Instance.isLastNode());
    }

    /// <summary>
    /// Swaps to the visited image at half scale and disables the Animator, so animation stops
    /// driving the visuals. An Animator must be on this GameObject.
    /// </summary>
    public void setVisited() {       
        if(this.m_oVisualVisited != null) {
            this.m_oVisualVisited.transform.localScale = 0.5f * Vector3.one;
            this.m_oVisualVisited.gameObject.SetActive(true);
        }
        this.m_oVisual.gameObject.SetActive(false);
        this.GetComponent<Animator>().enabled = false;
    }

    public void setUnvisited() {
        if (this.m_oVisualVisited != null) {
            this.m_oVisualVisited.gameObject.SetActive(false);
        }
        this.m_oVisual.gameObject.SetActive(true);
        this.GetComponent<Animator>().enabled = true;
    }

    /// <summary>
    /// Samples 2D colliders within 0.3 units of the node. Outside the first and second parts it
    /// returns Corruption without sampling. A corruption material returns at once. Otherwise the
    /// first mountain or forest match is kept. With nothing found, the part's default biome is
    /// used. Example: colliders [Forest, Mountain] give Forest, and [Forest, Corruption] give
    /// Corruption.
    /// </summary>
    private eBiome getBiome() {
        Collider2D[] aoColliders = Physics2D.OverlapCircleAll(
            Utils.posXY(this.transform),
            0.3f);

        eBiome eMinBiome;
        if (StateMachineSingleton<MapManager>.Instance.isFirstPart) {
            eMinBiome = global::eBiome.Moor;
        } else if (StateMachineSingleton<MapManager>.Instance.isSecondPart) {
            eMinBiome = global::eBiome.Desert;
        } else {
            return global::eBiome.Corruption;
        }
            eBiome eBiome = eBiome.None;
        for (int i = 0; i < aoColliders.Length; i++) {

            if (aoColliders[i].sharedMaterial == StateMachineSingleton<MapManager>.Instance.m_oCorruption) { return eBiome.Corruption; }
            if (eBiome == eBiome.None) {
                if (aoColliders[i].sharedMaterial == StateMachineSingleton<MapManager>.Instance.m_oMountain) {
                    eBiome = eBiome.Mountain;
                }
                if (aoColliders[i].sharedMaterial == StateMachineSingleton<MapManager>.Instance.m_oForest) {
                    eBiome = eBiome.Forest;
                }
            }
        }

        if (eBiome == eBiome.None) {
            eBiome = eMinBiome;
        }

        return eBiome;
    }

    public void setBiome() {
        this.m_eBiome = this.getBiome();
    }

    /// <summary>
    /// Only this node's own connections are searched. A line owned by the other node returns null.
    /// </summary>
    public MapConnection getConnectionTo(MapNode _oNode) {
        for (int i = 0; i < this.m_aoConnections.Count; i++) {
            MapConnection oConnection = this.m_aoConnections[i];
            if (oConnection.FinalMapNode == _oNode) {
                return oConnection;
            }
        }
        return null;
    }

    public bool isConnected(MapNode _oNode) {
        return this.m_aoNodesConnectedVisually.Contains(_oNode) || _oNode.m_aoNodesConnectedVisually.Contains(this);
    }

    /// <summary>
    /// Without a label it returns and nothing is shown. The known prefixes are shortened; for
    /// example "scn_desert_03" becomes "Ds_03". Any other name is shown unchanged.
    /// </summary>
    private void setScene(string _sSceneName) {
        if (this.m_oNodeName == null) {
            return;
        }
        this.m_oNodeName.text = _sSceneName;
        
        if (_sSceneName.StartsWith("scn_moor_")) {
            this.m_oNodeName.text = _sSceneName.Replace("scn_moor_", "M_");
        }else if (_sSceneName.StartsWith("scn_forest_")) {
            this.m_oNodeName.text = _sSceneName.Replace("scn_forest_", "F_");
        }else if (_sSceneName.StartsWith("scn_mountain_")) {
            this.m_oNodeName.text = _sSceneName.Replace("scn_mountain_", "Mt_");
        }else if (_sSceneName.StartsWith("scn_desert_")) {
            this.m_oNodeName.text = _sSceneName.Replace("scn_desert_", "Ds_");
        } else if (_sSceneName.StartsWith("scn_corruption_")) {
            this.m_oNodeName.text = _sSceneName.Replace("scn_corruption_", "Cr_");
        }
    }

    public void addToNextColumnConnection(int _iIndex) {
        Utils.addIfNotContains(this.m_aiNextColumnConnections, _iIndex);
    }

    public void addToNextColumnConnection(List<int> _aiIndex) {
        Utils.addRangeIfNotContains(this.m_aiNextColumnConnections, _aiIndex);
    }

    /// <summary>
    /// IsMapInfoVisible is set false first, so the setter spawns no prizes. Setting SceneName to ""
    /// means the next read fetches a new scene.
    /// </summary>
    public void resetHitPoints() {
        this.IsMapInfoVisible = false;
        HOCUtils.playHOCEvents(this.m_oOnResetNodeInfo);
        this.m_bIsHiddenNode = false;
        this.m_eMapNodeType = eMapNodeType.None;
        this.SceneName = "";
    }
    
    /// <summary>
    /// deleteAllConnnections must run before m_aoNodesConnected is cleared, because it walks that
    /// list to find the lines to hide. Only this node's lists are cleared here.
    /// </summary>
    public void reset() {
        this.deleteAllConnnections();
        m_aoNodesConnected.Clear();
        m_aiNextColumnConnections.Clear();
        m_aoNodesConnectedVisually.Clear();
        this.resetName();
        this.m_fProgression = 0;
        this.m_bIsMapInfoVisible = false;
        this.m_bIsHiddenNode = false;
        this.m_bIsSceneFixed = false;
        this.m_iSeed = -1;
        this.m_eMapNodeType = eMapNodeType.None;
        this.m_iIndexInMap = - 1;
    }
    

    public void resetName() {
        m_sScene = "";
        this.setScene(m_sScene);
    }

    /// <summary>
    /// Asks MapManager.getScene only while m_sScene is empty, and caches the result. Random
    /// selection is requested for Store and Combat nodes, or when m_bCanRepeatNodes is set. The
    /// label is refreshed on every read.
    /// </summary>
    public string SceneName {
        get {
            if (m_sScene.isNullOrEmpty()) {
                bool bRandom = this.m_eMapNodeType == eMapNodeType.Store
                    || this.m_eMapNodeType == eMapNodeType.Combat
                    || StateMachineSingleton<MapManager>.Instance.m_bCanRepeatNodes;
                m_sScene = StateMachineSingleton<MapManager>.Instance.getScene(this, bRandom);
            }
            setScene(m_sScene);
            return m_sScene;
        }
        set {
            m_sScene = value;
            setScene(m_sScene);
        }
    }

    /// <summary>
    /// Reads the field directly, so it never causes a scene to be chosen.
    /// </summary>
    public bool hasSceneNameAssigned() {
        return !m_sScene.isNullOrEmpty();
    }

    /// <summary>
    /// Gives a one-bit flag that cycles every three columns. Column 1 gives 1, column 2 gives 2,
    /// column 3 gives 4, and column 4 gives 1 again.
    /// </summary>
    public eTimeOfDay getTimeOfDay() {
        return (eTimeOfDay)(1 << ((this.m_iColumn - 1) % 3));
    }

    public bool IsMapInfoVisible {
        get {
            return m_bIsMapInfoVisible;
        }

        set {
            // Side effects happen only on a false-to-true change. Other assignments just store the
            // value. When not loading from a save, reading SceneName forces the scene to be chosen
            // now.
            if (value && !m_bIsMapInfoVisible) {
                if (!StateMachineSingleton<MapManager>.Instance.m_bIsLoadingMapFromSave) {
                    string sScene = this.SceneName;
                }
                HOCUtils.playHOCEvents(this.m_oOnAddNodeInfo);
                // Combat_Mini_Boss nodes play the big-prize event. Every other type plays the
                // normal one.
                if(this.m_eMapNodeType == eMapNodeType.Combat_Mini_Boss) {
                    HOCUtils.playHOCEvents(this.m_oOnNodePrizeBigNode);
                } else {
                    HOCUtils.playHOCEvents(this.m_oOnNodePrizeNormalNode);
                }
                // Prize types are always fetched and old icons destroyed. New icons are added only
                // when hasSpecialLoot accepts this node type.
                eNodePrize[] aoNodePrizes = SceneSingleton<LootManager>.Instance.getExtraNodePrizeType(this);
                this.clearnodePrizesSpawned();
                if (SceneSingleton<LootManager>.Instance.hasSpecialLoot(this.m_eMapNodeType)) {
                    for (int i = 0; i < aoNodePrizes.Length; i++) {
                        this.addSpecialLootInMap(aoNodePrizes[i]);
                    }
                }
            }
            m_bIsMapInfoVisible = value;
        }
    }

    public void clearnodePrizesSpawned() {
        for (int i = 0; i < this.m_aoSpecialRewardsSpawned.Count; i++) {
            Utils.destroy(this.m_aoSpecialRewardsSpawned[i]);
        }
    }


    /// <summary>
    /// The click event plays only if MapManager.checkNodeClickability approves. ReferenceEquals
    /// tests for a real null reference, skipping UnityEngine.Object's overloaded == check.
    /// </summary>
    public void mouseClick() {
        if (StateMachineSingleton<MapManager>.Instance.checkNodeClickability(this)) {
            if (!ReferenceEquals(this.m_oOnCursorClick, null)) {
                HOCUtils.playHOCEvents(this.m_oOnCursorClick);
            }
        }
        
    }

    /// <summary>
    /// If the map info is already visible, the info-visited event also plays.
    /// </summary>
    public void mouseEnter() {
        if (!ReferenceEquals(this.m_oOnCursorEnter, null)) {
            HOCUtils.playHOCEvents(this.m_oOnCursorEnter);
        }
        if (this.IsMapInfoVisible) {            
            HOCUtils.playHOCEvents(this.m_onNodeInfoVisitted);
        }
    }

    public void mouseExit() {
        if (!ReferenceEquals(this.m_oOnCursorExit, null)) {
            HOCUtils.playHOCEvents(this.m_oOnCursorExit);
        }
    }

    void OnDrawGizmos() {
    }

    public CursorTarget Target {
        get {
            return this.m_oTarget;
        }
    }

    /// <summary>
    /// Returns visual neighbours in lower columns, without duplicates. Only this node's visual list
    /// is read, so links recorded only on the neighbour are not included.
    /// </summary>
    public MapNode[] getPreviousConnections() {
        List<MapNode> aoNodes = new List<MapNode>();
        foreach (MapNode oNode in this.m_aoNodesConnectedVisually) {
            if (oNode.m_iColumn < this.m_iColumn) {
                Utils.addIfNotContains(aoNodes, oNode);
            }
        }
        return aoNodes.ToArray();
    }

    public MapNode[] getNextConnections() {
        List<MapNode> aoNodes = new List<MapNode>();
        foreach (MapNode oNode in this.m_aoNodesConnectedVisually) {
            if (oNode.m_iColumn > this.m_iColumn) {
                Utils.addIfNotContains(aoNodes, oNode);
            }
        }
        return aoNodes.ToArray();
    }

    public eMapNodeType MapNodeType {
        get {
            return this.m_eMapNodeType;
        }
        set {
            this.m_eMapNodeType = value;
        }
    }

    /// <summary>
    /// The parent's first child is cloned as a template, so it must have a child with
    /// SpecialLootInMap. The clone gets the small icon, is named after the prize and is tracked for
    /// clearnodePrizesSpawned.
    /// </summary>
    public void addSpecialLootInMap(eNodePrize _eSpecialLootType) {
        SpecialLootInMap oNewReward = GameObject.Instantiate(this.m_oSpecialRewardParent.GetChild(0).GetComponent<SpecialLootInMap>(), this.m_oSpecialRewardParent);
        Sprite oSprite = SceneSingleton<LootManager>.Instance.getNodePrizeIcon(_eSpecialLootType, eSize.Small);
        oNewReward.setUp(oSprite, _eSpecialLootType);
        GameUtils.setActive(oNewReward.gameObject, true, true, false);

        oNewReward.name = _eSpecialLootType.ToString();
        this.m_aoSpecialRewardsSpawned.Add(oNewReward.gameObject);
    }
   
}
