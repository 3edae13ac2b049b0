/*
 * Builds a small map scene by hand and checks the node generator on it. For several seeds, the
 * same seed must give the same layout twice. The map must start at column 0 and end in a single
 * node in the last column, with no node on the water cell. A breadth-first walk from the start
 * must reach every node along connections that step one column at a time.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MapGenerationTests : GameTest
{
    /// <summary>
    /// Column count of the first map; the right limit and the last-column checks follow it.
    /// </summary>
    private const int COLUMNS = 8;

    private static Transform point(float _fX, float _fY)
    {
        Transform l_oPoint = new GameObject("Limit").transform;
        l_oPoint.position = new Vector3(_fX, _fY, 0f);
        return l_oPoint;
    }

    // The map scene as the game holds it: manager (inactive, as before the map state), generator with its node pool, a map with limits
    private static (MapNodeGenerator, Map) buildMap()
    {
        new GameObject("SystemManager").AddComponent<SystemManager>();
        // Two frames let the system manager start before the other objects are added.
        EngineLoop.runFrames(2);
        DataManager.SaveDataProgression.m_bTutorialActive = false;
        new GameObject("Deb").AddComponent<Deb>();
        new GameObject("Tutorial").AddComponent<TutorialManager>();

        // Node template for the pool: inactive, with an Animator, a visual image and an OnReset
        // child.
        GameObject l_oNodePrefab = new GameObject("Node");
        l_oNodePrefab.SetActive(false);
        l_oNodePrefab.AddComponent<Animator>();
        MapNode l_oNode = l_oNodePrefab.AddComponent<MapNode>();
        l_oNode.m_oVisual = new GameObject("Visual").AddComponent<Image>();
        l_oNode.m_oVisual.transform.SetParent(l_oNodePrefab.transform);
        l_oNode.m_oOnReset = new GameObject("OnReset");
        l_oNode.m_oOnReset.transform.SetParent(l_oNodePrefab.transform);

        GameObject l_oManagerObject = new GameObject("MapManager");
        l_oManagerObject.SetActive(false);
        MapManager l_oManager = l_oManagerObject.AddComponent<MapManager>();
        l_oManager.m_oWater = new PhysicsMaterial2D();
        // The water material marks water colliders; the test's lake below uses this same instance.
        l_oManager.m_oNodesContainer = new GameObject("Nodes").transform;

        GameObject l_oGeneratorObject = new GameObject("Generator");
        Pool l_oPool = l_oGeneratorObject.AddComponent<Pool>();
        l_oPool.m_oObjectToPool = l_oNodePrefab;
        MapNodeGenerator l_oGenerator = l_oGeneratorObject.AddComponent<MapNodeGenerator>();
        set(l_oGenerator, "m_iFirstMapColumns", COLUMNS);
        set(l_oGenerator, "m_iFirstMapStraightNodes", 1);
        l_oGenerator.m_fBifurcationProb = 0.5f;
        l_oManager.m_oGenerator = l_oGenerator;

        Map l_oMap = new GameObject("Map").AddComponent<Map>();
        l_oMap.m_fDistanceBetweenRows = 1f;
        set(l_oMap, "m_vInitialNodesRange", new Vector2Int(2, 3));
        l_oMap.m_oLimitLeft = point(0f, 0f);
        l_oMap.m_oLimitRight = point(COLUMNS - 1, 0f);
        l_oMap.m_oLimitDown = point(0f, 0f);
        l_oMap.m_oLimitUp = point(0f, 5f);
        EngineLoop.runFrame();
        Assert.Empty(EngineLoop.exceptions);
        return (l_oGenerator, l_oMap);
    }

    /// <summary>
    /// Returns one string per node, made of column, row and sorted next rows, so two generations
    /// compare as plain lists. For example, a node at column 3, row 1 linking rows 2 and 0 reads
    /// "3,1&gt;0|2".
    /// </summary>
    private static List<string> generate(MapNodeGenerator _oGenerator, Map _oMap, int _iSeed)
    {
        // As MapManager.generateNodes: clear the last map, then generate
        RandomUtils.initializeSeed("MAP", _iSeed);
        StateMachineSingleton<MapManager>.Instance.deleteNodes();
        Assert.True(_oGenerator.generateMap(_oMap));
        return StateMachineSingleton<MapManager>.Instance.MapNodes
            .Select(_oNode => _oNode.m_iColumn + "," + _oNode.m_iRow + ">" + string.Join("|", _oNode.m_aiNextColumnConnections.OrderBy(_iRow => _iRow)))
            .ToList();
    }

    [Fact]
    public void seededMapRepeatsAndEveryNodeIsOnAPathFromStartToEndAvoidingWater()
    {
        (MapNodeGenerator l_oGenerator, Map l_oMap) = buildMap();
        // Water on the centre line (row 2 of 5, 1.25 apart) at column 4
        CircleCollider2D l_oWater = new GameObject("Lake").AddComponent<CircleCollider2D>();
        l_oWater.transform.position = new Vector3(4f, 2.5f, 0f);
        l_oWater.radius = 0.2f;
        l_oWater.sharedMaterial = StateMachineSingleton<MapManager>.Instance.m_oWater;
        // Adding the lake to Physics2D.standInHits makes 2D physics queries report it. The finally
        // block removes it again even when an assert fails.
        Physics2D.standInHits.Add(l_oWater);
        try
        {
            foreach (int l_iSeed in new[] { 11, 2024, 777 })
            {
                List<string> l_asFirst = generate(l_oGenerator, l_oMap, l_iSeed);
                // Same seed, same layout: the second call clears the map and rebuilds it from the
                // reseeded generator.
                Assert.Equal(l_asFirst, generate(l_oGenerator, l_oMap, l_iSeed));

                List<MapNode> l_aoNodes = StateMachineSingleton<MapManager>.Instance.MapNodes;
                MapNode l_oStart = l_aoNodes[0];
                Assert.Equal(0, l_oStart.m_iColumn);
                // Exactly one end node.
                Assert.Equal(1, l_aoNodes.Count(_oNode => _oNode.m_iColumn == COLUMNS - 1));
                Assert.DoesNotContain(l_aoNodes, _oNode => _oNode.m_iColumn == 4 && _oNode.m_iRow == 2);

                HashSet<MapNode> l_aoReached = new HashSet<MapNode> { l_oStart };
                Queue<MapNode> l_aoOpen = new Queue<MapNode>(l_aoReached);
                while (l_aoOpen.Count > 0)
                {
                    MapNode l_oNode = l_aoOpen.Dequeue();
                    // Last-column nodes end the map and have no next connections.
                    if (l_oNode.m_iColumn == COLUMNS - 1)
                    {
                        Assert.Empty(l_oNode.m_aiNextColumnConnections);
                        continue;
                    }
                    Assert.NotEmpty(l_oNode.m_aiNextColumnConnections);
                    foreach (int l_iRow in l_oNode.m_aiNextColumnConnections)
                    {
                        // Between columns 1 and 5 a step moves at most one row. The start's
                        // fan-out and the step into the end node may span more rows.
                        if (l_oNode.m_iColumn > 0 && l_oNode.m_iColumn < COLUMNS - 2)
                        {
                            Assert.InRange(l_iRow - l_oNode.m_iRow, -1, 1);
                        }
                        // Single also proves there is exactly one node at each target cell.
                        MapNode l_oNext = l_aoNodes.Single(_oNode => _oNode.m_iColumn == l_oNode.m_iColumn + 1 && _oNode.m_iRow == l_iRow);
                        if (l_aoReached.Add(l_oNext))
                        {
                            l_aoOpen.Enqueue(l_oNext);
                        }
                    }
                }
                // Every node was reached, so none is cut off from the start.
                Assert.Equal(l_aoNodes.Count, l_aoReached.Count);
            }
        }
        finally
        {
            Physics2D.standInHits.Remove(l_oWater);
        }
        Assert.Empty(EngineLoop.exceptions);
    }
}
