/*
 * Tracks story arc nodes on the map and reads and writes how often each arc's events have fired.
 * Arc events count toward the current run's save data only while the player is in a special node,
 * and they are credited to the arc stored for that node. Lookups combine the permanent progression
 * totals with the per-run counts, and the per-run data is skipped when no run save exists.
 * getArcNodesAvailable filters the configured arc nodes by node type, by whether the arc already
 * fired this run, and by each node's own canBeAdded rules.
 */
using System.Collections.Generic;
using UnityEngine;


public class MapArcNodesController : MonoBehaviour
{
    [SerializeField] uint m_iNumberOfRandomArcNodes;
    [SerializeField] ArcNode[] m_aoArcNodes;
    [SerializeField] ArcNodeIcon[] m_aoArcNodesIcons;
    [SerializeField] GameObject m_oIconPrefab;

    public uint NumberOfRandomArcNodes => m_iNumberOfRandomArcNodes;

    void OnEnable()
    {
        // The listener is active only while this component is enabled, so events raised while it
        // is disabled are not counted.
        EventManager.StartListening<ArcSelectionEvent>(onArcEvent);
    }

    void OnDisable()
    {
        EventManager.StopListening<ArcSelectionEvent>(onArcEvent);
    }

    // The events of an arc's scene count for that arc
    private void onArcEvent(ArcSelectionEvent _oEvent)
    {
        // Outside a special node the event is ignored. The arc comes from the run save and not
        // from the event.
        if (DataManager.SaveDataRun.m_bInSpecialNode)
        {
            addArcToCount(DataManager.SaveDataRun.m_eSpecialNodeArc, _oEvent.m_eEvent);
        }
    }

    public void initialize()
    {
        for (int i = 0; i < m_aoArcNodes.Length; i++)
        {
            // Generate a col range so each arc node will be in its column
            m_aoArcNodes[i].init();
        }
    }

    /// <summary>
    /// Returns the first configured node of that arc, or null if none matches.
    /// </summary>
    public ArcNode getArcNode(eArc _eType)
    {
        foreach (ArcNode _node in m_aoArcNodes)
        {
            if (_node.Type == _eType)
            {
                return _node;
            }
        }
        return null;
    }

    public ArcNode[] getArcNodesAvailable(eArcNodeType _eType)
    {
        List<ArcNode> aux = new();
        foreach (ArcNode _node in m_aoArcNodes)
        {
            if (_node.NodeType != _eType)
                continue;

            // The run check uses the current act from progression data.
            if (hasArcBeenTriggeredThisRun(_node.Type))
                continue;

            // This check runs last, so any random roll inside canBeAdded only happens for nodes
            // that passed both filters.
            if (_node.canBeAdded())
            {
                aux.Add(_node);
            }
        }
        return aux.ToArray();
    }

    #region COUNTERS

    public void addArcToCount(eArc _eArcNode, eArcTriggerEvent _eEvent, int _iTimes = 1)
    {
        DataManager.SaveDataRun.m_aoArcTriggersThisRun.addArcTrigger(_eArcNode, _eEvent, _iTimes);

    }

    public bool hasArcBeenTriggeredThisRun(eArc _eArcNode)
    {
        return DataManager.SaveDataRun.m_aoArcTriggersThisRun.hasArcTriggered(_eArcNode, DataManager.SaveDataProgression.m_eCurrentAct);
    }

    public bool hasArcBeenTriggered(eArc _eArcNode)
    {
        // Lifetime totals are checked first. The run save is only read when they report no
        // trigger, and a missing run save then gives false.
        if (DataManager.SaveDataProgression.m_aoArcTriggersTotal.hasArcTriggered(_eArcNode, DataManager.SaveDataProgression.m_eCurrentAct))
        {
            return true;
        }

        if (DataManager.SaveDataRun == null)
        {
            return false;
        }

        return hasArcBeenTriggeredThisRun(_eArcNode);
    }

    /// <summary>
    /// Adds the lifetime count to this run's count. For example, 2 recorded in progression plus 1
    /// this run gives 3. When no run save exists, the run part is 0. The act defaults to First.
    /// </summary>
    public int getArcEventsTriggered(eArc _eArcNode, eArcTriggerEvent _eEvent = eArcTriggerEvent.onEnterNode, eActs _eActs = eActs.First)
    {
        int _iRes = DataManager.SaveDataProgression.m_aoArcTriggersTotal.getArcEventTriggeredTimes(_eArcNode, _eActs, _eEvent);
        int _iCounterLocal = DataManager.SaveDataRun != null ? getArcEventsTriggeredThisRun(_eArcNode, _eEvent, _eActs) : 0;

        return _iRes + _iCounterLocal;
    }

    /// <summary>
    /// Unlike getArcEventsTriggered, this reads the run save directly, so the caller must make sure
    /// a run save exists.
    /// </summary>
    public int getArcEventsTriggeredThisRun(eArc _eArcNode, eArcTriggerEvent _eEvent = eArcTriggerEvent.onEnterNode, eActs _eActs = eActs.First)
    {
        return DataManager.SaveDataRun.m_aoArcTriggersThisRun.getArcEventTriggeredTimes(_eArcNode, _eActs, _eEvent);
    }

    #endregion

    public GameObject instantiateIcon(eArc _eType, Vector3 _vPosition, Transform _oParent)
    {
        return Instantiate(m_oIconPrefab, _vPosition, Quaternion.identity, _oParent);
    }

    /// <summary>
    /// Matches only on column: any configured arc node whose chosen column equals the node's column
    /// counts, whatever its type or conditions.
    /// </summary>
    public bool isArcGonnaBeTriggeredIn(MapNode _oNode)
    {
        foreach (ArcNode arc in m_aoArcNodes)
        {
            if (arc.ColumnToAppear == _oNode.m_iColumn)
                return true;
        }

        return false;
    }
}
