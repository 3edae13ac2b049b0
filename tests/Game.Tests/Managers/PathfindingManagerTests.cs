/*
 * Checks PathfindingManager's request cycle on two entities. A first request only starts the work
 * and reports false, and the answer arrives one frame later. A changed obstacle, a manager cancel
 * or a destroyed entity make the manager drop or forget what it was computing.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

public class PathfindingManagerTests : GameTest
{
    /// <summary>
    /// Builds the entity while its object is inactive, so nothing starts before the children are in
    /// place. The shape child, and the pathfinding child if asked, go under the Components
    /// container, and that container is written into GameEntity's private field by reflection.
    /// Activating last lets the entity start with all of it in place.
    /// </summary>
    private static GameEntity addEntity(string _sName, Vector3 _vPosition, bool _bPathfinding)
    {
        GameObject l_oObject = new GameObject(_sName);
        l_oObject.SetActive(false);
        l_oObject.transform.position = _vPosition;
        GameEntity l_oEntity = l_oObject.AddComponent<GameEntity>();
        Transform l_oContainer = new GameObject("Components").transform;
        l_oContainer.SetParent(l_oObject.transform, false);
        GameObject l_oShape = new GameObject("Shape");
        l_oShape.transform.SetParent(l_oContainer, false);
        l_oShape.AddComponent<EShape>().m_oShape = new ShapeRadius();
        if (_bPathfinding)
        {
            GameObject l_oPathfinding = new GameObject("Pathfinding");
            l_oPathfinding.transform.SetParent(l_oContainer, false);
            l_oPathfinding.AddComponent<EPathfinding>();
        }
        typeof(GameEntity).GetField("m_oComponentsContainer", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(l_oEntity, l_oContainer);
        l_oObject.SetActive(true);
        return l_oEntity;
    }

    [Fact]
    public void pathRequestIsAnsweredOnALaterFrameAndDroppedOnChangesOrCancel()
    {
        new GameObject("LoadingManager").AddComponent<LoadingManager>();
        CombatManager l_oCombat = new GameObject("CombatManager").AddComponent<CombatManager>();
        PathfindingManager l_oManager = new GameObject("PathfindingManager").AddComponent<PathfindingManager>();
        GameEntity l_oHero = addEntity("Hero", Vector3.zero, true);
        GameEntity l_oEnemy = addEntity("Enemy", new Vector3(5f, 0f, 0f), false);
        l_oCombat.setAllEntities(new List<GameEntity> { l_oHero, l_oEnemy });
        EPathfinding l_oPathfinding = l_oHero.m_oPathfinding;

        l_oManager.CurrentPathfinding = l_oPathfinding;
        // The first call only queues the work and returns false; the answer comes after the next
        // frame.
        Assert.False(l_oManager.tryRequestPathfinding(l_oHero));
        Assert.True(l_oManager.isAnyEntityCalculatingPaths());
        EngineLoop.runFrame();
        Assert.False(l_oManager.isAnyEntityCalculatingPaths());
        Assert.True(l_oManager.tryRequestPathfinding(l_oHero));
        Assert.True(l_oPathfinding.setPathTo(l_oEnemy));
        // With the hero at the origin and the enemy at x 5, the path ends at (4, 0), one unit
        // short of the enemy. The hero holds a path to the enemy only.
        Assert.Equal(new List<Vector2> { Vector2.zero, new Vector2(4f, 0f) }, l_oPathfinding.m_avPath);
        Assert.False(l_oPathfinding.hasPathTo(l_oHero));

        // A custom attack target point overrides that end: the recalculated path goes exactly to
        // (5, -1).
        l_oManager.CustomAttackDirection.m_vCustom_AttackDirection_TargetPoint = new Vector2(5f, -1f);
        l_oManager.calculatePath();
        Assert.Equal(new List<Vector2> { Vector2.zero, new Vector2(5f, -1f) }, l_oPathfinding.m_avPath);

        ECombat l_oObstacle = l_oHero.gameObject.AddComponent<ECombat>();
        // Disabling an obstacle leaves a pending change. After the frame the stored answer no
        // longer holds, and a new request returns false again.
        l_oManager.setNavMeshObstacleEnabled(l_oObstacle, false);
        Assert.True(l_oManager.getNavMeshObstaclesHavePendingChanges());
        EngineLoop.runFrame();
        Assert.False(l_oManager.tryRequestPathfinding(l_oHero));
        // Setting the same state a second time adds no pending change.
        l_oManager.setNavMeshObstacleEnabled(l_oObstacle, false);
        Assert.False(l_oManager.getNavMeshObstaclesHavePendingChanges());
        l_oEnemy.transform.position = new Vector3(0f, 0f, 3f);
        EngineLoop.runFrame();
        Assert.True(l_oManager.tryRequestPathfinding(l_oHero));
        // The enemy moved to world (0, 0, 3) gives a path end of (0, 2). The path uses x and z and
        // again stops one unit short.
        Assert.Equal(new Vector2(0f, 2f), l_oPathfinding.getPathTo(l_oEnemy)[1]);

        // Cancelling on the manager clears the path and forces a fresh request.
        l_oManager.cancel();
        Assert.False(l_oPathfinding.hasPathTo(l_oEnemy));
        Assert.False(l_oManager.tryRequestPathfinding(l_oHero));
        // Once the entity's own request is cancelled, the next frame brings no answer.
        l_oPathfinding.cancel();
        Assert.False(l_oManager.isAnyEntityCalculatingPaths());
        EngineLoop.runFrame();
        Assert.False(l_oPathfinding.hasPathTo(l_oEnemy));

        l_oManager.requestPathfindings(new List<GameEntity> { l_oHero, l_oEnemy });
        Assert.True(l_oManager.isAnyEntityCalculatingPaths());
        // Destroying an entity with a pending request leaves nothing calculating after the frame
        // and raises no exception.
        Object.Destroy(l_oHero.gameObject);
        EngineLoop.runFrame();
        Assert.False(l_oManager.isAnyEntityCalculatingPaths());
        Assert.Empty(EngineLoop.exceptions);
    }
}
