/*
 * Spreads navmesh path calculation for combat entities across frames. Entities wait in m_aoQueue;
 * each Update takes up to m_iEntitiesPerFrame from the front, computes paths from the entity to a
 * contact point beside every other combat entity, and moves it into m_aoReady. Obstacle changes
 * only set a pending flag; the next Update rebuilds every NavMeshSurface and empties m_aoReady, so
 * entities must be requested again. calculatePath separately builds one path for
 * CurrentPathfinding through optional intermediate waypoints.
 */
using System;
using System.Collections.Generic;
using Unity.AI.Navigation;
using UnityEngine;
using UnityEngine.AI;

public class PathfindingManager : SceneSingleton<PathfindingManager>
{
    /// <summary>
    /// Number of queued entities processed per Update; zero stops queued processing.
    /// </summary>
    public int m_iEntitiesPerFrame = 1;
    [NonSerialized] public EPathfinding CurrentPathfinding;

    private readonly IntermediatePoint m_oIntermediatePoint = new IntermediatePoint();
    private readonly CustomAttackDirection m_oCustomAttackDirection = new CustomAttackDirection();
    /// <summary>
    /// Front of the list is processed first; an entity is never both queued and ready once
    /// calculatePaths has run for it.
    /// </summary>
    private readonly List<GameEntity> m_aoQueue = new List<GameEntity>();
    private readonly HashSet<GameEntity> m_aoReady = new HashSet<GameEntity>();
    /// <summary>
    /// Last requested obstacle state per combat component; only a change from the recorded value
    /// marks the navmesh for rebuilding.
    /// </summary>
    private readonly Dictionary<ECombat, bool> m_dObstacles = new Dictionary<ECombat, bool>();
    /// <summary>
    /// One agent per distinct radius, created on demand by getAgent.
    /// </summary>
    private readonly List<NavMeshAgent> m_aoAgents = new List<NavMeshAgent>();
    private NavMeshAgent m_oCurrentAgent;
    private bool m_bObstaclesPendingChanges;

    public IntermediatePoint IntermediatePoint
    {
        get { return m_oIntermediatePoint; }
    }

    public CustomAttackDirection CustomAttackDirection
    {
        get { return m_oCustomAttackDirection; }
    }

    /// <summary>
    /// Returns true when there is nothing to wait for: a null entity, no pathfinding component, or
    /// results already ready. Otherwise the entity moves to the front of the queue, without
    /// duplicating it, and false tells the caller to ask again later.
    /// </summary>
    public bool tryRequestPathfinding(GameEntity _oEntity)
    {
        if (_oEntity == null || _oEntity.m_oPathfinding == null || m_aoReady.Contains(_oEntity))
        {
            return true;
        }
        m_aoQueue.Remove(_oEntity);
        m_aoQueue.Insert(0, _oEntity);
        return false;
    }

    /// <summary>
    /// Appends to the back, skipping nulls, entities without pathfinding, and any already ready or
    /// queued, so repeated calls do not reorder the queue.
    /// </summary>
    public void requestPathfindings(List<GameEntity> _aoEntities)
    {
        if (_aoEntities == null)
        {
            return;
        }
        for (int i = 0; i < _aoEntities.Count; ++i)
        {
            GameEntity l_oEntity = _aoEntities[i];
            if (l_oEntity != null && l_oEntity.m_oPathfinding != null && !m_aoReady.Contains(l_oEntity) && !m_aoQueue.Contains(l_oEntity))
            {
                m_aoQueue.Add(l_oEntity);
            }
        }
    }

    public bool isAnyEntityCalculatingPaths()
    {
        // Destroyed entities compare equal to null in Unity and are pruned first, which Update
        // relies on when it reads m_aoQueue[0].
        m_aoQueue.RemoveAll(l_oEntity => l_oEntity == null);
        return m_aoQueue.Count > 0;
    }

    public bool isCalculatingPathsToTargets(GameEntity _oEntity)
    {
        return _oEntity != null && m_aoQueue.Contains(_oEntity);
    }

    /// <summary>
    /// Cancels the entity of the current pathfinding, if any.
    /// </summary>
    public void cancel()
    {
        if (CurrentPathfinding != null)
        {
            cancel(CurrentPathfinding.GameEntity);
        }
    }

    /// <summary>
    /// Drops the entity from both queue and ready set and clears its paths, so a later request
    /// computes them fresh.
    /// </summary>
    public void cancel(GameEntity _oEntity)
    {
        if (_oEntity == null)
        {
            return;
        }
        m_aoQueue.Remove(_oEntity);
        m_aoReady.Remove(_oEntity);
        if (_oEntity.m_oPathfinding != null)
        {
            _oEntity.m_oPathfinding.clearPaths();
        }
    }

    public void resetPaths()
    {
        foreach (GameEntity l_oEntity in m_aoReady)
        {
            if (l_oEntity != null && l_oEntity.m_oPathfinding != null)
            {
                l_oEntity.m_oPathfinding.clearPaths();
            }
        }
        m_aoReady.Clear();
    }

    /// <summary>
    /// Ready paths are discarded after the rebuild because they were computed against the old
    /// navmesh.
    /// </summary>
    public void buildNavMesh()
    {
        foreach (NavMeshSurface l_oSurface in FindObjectsOfType<NavMeshSurface>())
        {
            l_oSurface.BuildNavMesh();
        }
        m_bObstaclesPendingChanges = false;
        resetPaths();
    }

    public void setNavMeshObstaclesHavePendingChanges()
    {
        m_bObstaclesPendingChanges = true;
    }

    public bool getNavMeshObstaclesHavePendingChanges()
    {
        return m_bObstaclesPendingChanges;
    }

    /// <summary>
    /// The first call for a given combat component always marks pending changes; repeating the same
    /// value does not.
    /// </summary>
    public void setNavMeshObstacleEnabled(ECombat _oCombat, bool _bEnabled)
    {
        if (_oCombat == null)
        {
            return;
        }
        bool l_bPrevious;
        if (!m_dObstacles.TryGetValue(_oCombat, out l_bPrevious) || l_bPrevious != _bEnabled)
        {
            m_dObstacles[_oCombat] = _bEnabled;
            m_bObstaclesPendingChanges = true;
        }
    }

    public void enableNavMeshObstacle(GameEntity _oEntity, bool _bEnabled)
    {
        if (_oEntity != null && _oEntity.m_oCombat != null)
        {
            _oEntity.m_oCombat.enableNavMeshObstacle(_bEnabled);
        }
    }

    public NavMeshAgent getAgent(GameEntity _oEntity, bool _bSetCurrent = false)
    {
        return _oEntity == null ? null : getAgent(_oEntity.getRadius(false), _bSetCurrent);
    }

    /// <summary>
    /// Reuses an agent whose radius approximately equals the requested one. New agents are children
    /// of this object, left disabled, and get agentTypeID equal to the list count at creation, so
    /// the first is 0 and the second 1.
    /// </summary>
    public NavMeshAgent getAgent(float _fRadius, bool _bSetCurrent = false)
    {
        NavMeshAgent l_oAgent = null;
        for (int i = 0; i < m_aoAgents.Count; ++i)
        {
            if (m_aoAgents[i] != null && Mathf.Approximately(m_aoAgents[i].radius, _fRadius))
            {
                l_oAgent = m_aoAgents[i];
                break;
            }
        }
        if (l_oAgent == null)
        {
            GameObject l_oObject = new GameObject("NavMeshAgent_" + _fRadius);
            l_oObject.transform.SetParent(transform, false);
            l_oAgent = l_oObject.AddComponent<NavMeshAgent>();
            l_oAgent.radius = _fRadius;
            l_oAgent.agentTypeID = m_aoAgents.Count;
            l_oAgent.enabled = false;
            m_aoAgents.Add(l_oAgent);
        }
        if (_bSetCurrent)
        {
            m_oCurrentAgent = l_oAgent;
        }
        return l_oAgent;
    }

    /// <summary>
    /// Lifts the 2D points onto the XZ plane, and flattens the resulting corners back. A failed or
    /// invalid calculation gives an empty list; partial paths are still returned.
    /// </summary>
    private static List<Vector2> calculate(Vector2 _vFrom, Vector2 _vTo, NavMeshPath _oPath)
    {
        List<Vector2> l_avPath = new List<Vector2>();
        if (NavMesh.CalculatePath(_vFrom.toVector3xz(), _vTo.toVector3xz(), NavMesh.AllAreas, _oPath) && _oPath.status != NavMeshPathStatus.PathInvalid)
        {
            Vector3[] l_avCorners = _oPath.corners;
            for (int i = 0; i < l_avCorners.Length; ++i)
            {
                l_avPath.Add(l_avCorners[i].xz());
            }
        }
        return l_avPath;
    }

    public void calculatePaths(GameEntity _oEntity)
    {
        // Removal comes first so even a null or unusable entity leaves the queue and Update cannot
        // stall on it.
        m_aoQueue.Remove(_oEntity);
        if (_oEntity == null || _oEntity.m_oPathfinding == null)
        {
            return;
        }
        EPathfinding l_oPathfinding = _oEntity.m_oPathfinding;
        if (l_oPathfinding.m_oPath == null)
        {
            l_oPathfinding.m_oPath = new NavMeshPath();
        }
        l_oPathfinding.clearPaths();
        CombatManager l_oCombat = StateMachineSingleton<CombatManager>.Instance;
        if (l_oCombat != null)
        {
            Vector2 l_vFrom = _oEntity.getPosition(true);
            List<GameEntity> l_aoTargets = l_oCombat.getAllEntities();
            for (int i = 0; i < l_aoTargets.Count; ++i)
            {
                GameEntity l_oTarget = l_aoTargets[i];
                if (l_oTarget == null || l_oTarget == _oEntity)
                {
                    continue;
                }
                Vector2 l_vTarget = l_oTarget.getPosition(true);
                Vector2 l_vDirection = l_vFrom - l_vTarget;
                // The contact point sits on the line from target to mover, at the sum of both
                // radii from the target: from (10,0) to a target at (0,0) with radii 1 and 0.5
                // gives (1.5,0). When both positions coincide the target position itself is used.
                Vector2 l_vContact = l_vDirection.sqrMagnitude > 0f ? l_vTarget + l_vDirection.normalized * (_oEntity.getRadius(false) + l_oTarget.getRadius(false)) : l_vTarget;
                List<Vector2> l_avPath = calculate(l_vFrom, l_vContact, l_oPathfinding.m_oPath);
                // Targets that cannot be reached get no path entry at all.
                if (l_avPath.Count > 0)
                {
                    l_oPathfinding.addPath(l_oTarget, l_avPath.ToArray());
                }
            }
        }
        // The entity is marked ready even when no combat manager exists and it has no paths.
        m_aoReady.Add(_oEntity);
    }

    public void calculatePath()
    {
        EPathfinding l_oPathfinding = CurrentPathfinding;
        if (l_oPathfinding == null || l_oPathfinding.GameEntity == null)
        {
            return;
        }
        if (l_oPathfinding.m_oPath == null)
        {
            l_oPathfinding.m_oPath = new NavMeshPath();
        }
        List<Vector2> l_avWaypoints = new List<Vector2>();
        // A custom path is used only when it supplies at least two points; otherwise the path runs
        // from the entity to the custom attack target point.
        if (m_oIntermediatePoint.useCustomPath())
        {
            l_avWaypoints.AddRange(m_oIntermediatePoint.getCustomPath());
        }
        if (l_avWaypoints.Count < 2)
        {
            l_avWaypoints.Clear();
            l_avWaypoints.Add(l_oPathfinding.GameEntity.getPosition(true));
            l_avWaypoints.Add(m_oCustomAttackDirection.m_vCustom_AttackDirection_TargetPoint);
        }
        List<Vector2> l_avPath = new List<Vector2>();
        for (int i = 0; i < l_avWaypoints.Count - 1; ++i)
        {
            List<Vector2> l_avSegment = calculate(l_avWaypoints[i], l_avWaypoints[i + 1], l_oPathfinding.m_oPath);
            // One unreachable leg empties the whole path, so a partial route through the waypoints
            // is never kept.
            if (l_avSegment.Count == 0)
            {
                l_avPath.Clear();
                break;
            }
            for (int j = 0; j < l_avSegment.Count; ++j)
            {
                // Where legs join, the last point of one leg equals the first of the next and is
                // skipped, so consecutive duplicates are dropped.
                if (l_avPath.Count == 0 || l_avPath[l_avPath.Count - 1] != l_avSegment[j])
                {
                    l_avPath.Add(l_avSegment[j]);
                }
            }
        }
        l_oPathfinding.m_avPath = l_avPath;
    }

    private void Update()
    {
        // The rebuild runs before queued calculations so they use the updated navmesh.
        if (m_bObstaclesPendingChanges)
        {
            buildNavMesh();
        }
        for (int i = 0; i < m_iEntitiesPerFrame && isAnyEntityCalculatingPaths(); ++i)
        {
            calculatePaths(m_aoQueue[0]);
        }
    }
}
