using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

// Entering a node and leaving it: the node's scene holds its info, its main sub-scene and its own machine
// (prepare, boss check, end of node), which takes the party back to the map.
public class NodeTests : GameTest
{
    private static void buildNodeScene(Scene _oScene, LoadSceneMode _eMode)
    {
        new GameObject("NodeInfo").AddComponent<NodeInfo>();
        SubScene l_oSubScene = new GameObject("SubScene").AddComponent<SubScene>();
        l_oSubScene.m_bMainSubScene = true;
        l_oSubScene.m_aoRandomWeather.Add(new ProbabilityPair<eWeather>(eWeather.Clear, 1f));
        foreach (string l_sField in new[] { "m_oHumanTeamSpawnPointGeneric", "m_oEnemiesTransform", "m_oPropsTransform", "m_oSceneEntitiesTransform", "m_oSceneZonesTransform", "m_oSceneAssetsTransform", "m_oAlliesInCombatTransform" })
        {
            MapScene.set(l_oSubScene, l_sField, MapScene.child<Transform>(l_oSubScene.transform, l_sField));
        }

        // Its lights, one per time of day
        LightConfigurator l_oLights = MapScene.child<LightConfigurator>(l_oSubScene.transform, "Lights");
        l_oLights.m_oWaterLakeMaterial = new Material(Shader.Find("Standard"));
        for (int i = 0; i < 4; i++)
        {
            l_oLights.m_aoLights.Add(new LightConfiguration { m_oGameObject = MapScene.child<Light>(l_oLights.transform, "Light" + i).gameObject });
        }
        l_oSubScene.m_oLightConfiguration = l_oLights;
        MapScene.child<SubSceneDifficulty>(l_oSubScene.transform, "Difficulty");

        GameObject l_oFlow = new GameObject("NodeFlow");
        l_oFlow.SetActive(false);
        l_oFlow.AddComponent<StateMachine>();
        State l_oPrepare = MapScene.child<State>(l_oFlow.transform, "Prepare");
        State l_oBoss = MapScene.child<State>(l_oFlow.transform, "CheckBoss");
        State l_oEnd = MapScene.child<TransitionToConditional>(l_oFlow.transform, "EndNode");
        State l_oToMap = MapScene.child<State>(l_oFlow.transform, "ToMap");
        l_oPrepare.gameObject.AddComponent<PrepareNode>().m_oNextState = l_oBoss;
        CheckIfBossNode l_oCheck = l_oBoss.gameObject.AddComponent<CheckIfBossNode>();
        MapScene.set(l_oCheck, "m_oTransitionToIfTrue", l_oEnd);
        MapScene.set(l_oCheck, "m_oTransitionToIfFalse", l_oEnd);
        MapScene.set(l_oEnd, "m_oTransitionToMap", l_oToMap);
        MapScene.set(l_oEnd, "m_oTransitionToEndRun", l_oToMap);
        l_oToMap.gameObject.AddComponent<ToMap>().m_fTime = 0.5f;
        l_oFlow.SetActive(true);
    }

    // Through the first next node of each node, into its scene and back to the map
    private static void travel(MapScene _oScene, int _iNodes)
    {
        SceneManager.sceneLoaded += buildNodeScene;
        try
        {
            for (int i = 0; i < _iNodes; i++)
            {
                Assert.False(SceneSingleton<ManagementUI>.Instance.m_oCampButton.gameObject.activeSelf);
                MapScene.click(_oScene.m_oManager.CurrentNode.getNextConnections()[0]);
                EngineLoop.runFrames(120);
                Assert.True(_oScene.m_oUpdateMap.enabled);
            }
        }
        finally
        {
            SceneManager.sceneLoaded -= buildNodeScene;
        }
    }

    // The game scene with what every node needs from it: the dialogue box, the combat side, the run's act
    private static MapScene mainScene()
    {
        MapScene l_oScene = new MapScene();
        // The main scene's dialogue box with its nine anchors
        GameObject l_oDialogue = new GameObject("DialogueManager");
        l_oDialogue.SetActive(false);
        DialoguePositioner l_oPositioner = MapScene.child<DialoguePositioner>(l_oDialogue.transform, "Positioner");
        l_oPositioner.m_aoPositions = Enumerable.Range(0, 9).Select(_i => MapScene.child<Transform>(l_oPositioner.transform, "Anchor" + _i)).ToArray();
        l_oPositioner.m_oDialoguePopup = MapScene.child<Transform>(l_oDialogue.transform, "Popup");
        l_oDialogue.AddComponent<DialogueManager>();
        l_oDialogue.SetActive(true);
        // The combat side of the main scene, which prepares every node's sub-scene
        GameObject l_oTeam = new GameObject("Team");
        l_oTeam.SetActive(false);
        l_oTeam.AddComponent<Team>().m_oEntitiesParent = MapScene.child<Transform>(l_oTeam.transform, "Entities");
        StateMachineSingleton<CombatManager>.Instance.m_oTeamPrefab = l_oTeam.GetComponent<Team>();
        MapScene.placed<BarkManager>();
        MapScene.placed<ZoneManager>();
        MapScene.placed<PathfindingManager>();
        MapScene.placed<SoundManager>();
        CommonStats l_oStats = MapScene.placed<CommonStats>();
        foreach (string l_sPool in new[] { "m_aoShockPool", "m_aoStumblePool", "m_aoDeathWardPool", "m_aoQuickStepPool" })
        {
            GameObject l_oSkill = new GameObject(l_sPool);
            l_oSkill.SetActive(false);
            l_oSkill.AddComponent<Skill>();
            Pool l_oPool = MapScene.child<Pool>(l_oStats.transform, l_sPool);
            l_oPool.m_oObjectToPool = l_oSkill;
            MapScene.set(l_oStats, l_sPool, l_oPool);
        }
        // The run's act, as the run's start sets it (nothing in the code calls setCurrentAct)
        ActManager l_oActs = MapScene.placed<ActManager>();
        l_oActs.m_aoActs.Add(new ActManager.ActClass { m_eAct = eActs.First, m_avDifficulty = new[] { new Vector2(1f, 3f) }, m_aoDifficultyCurve = new[] { AnimationCurve.Linear(0f, 0f, 1f, 1f) } });
        l_oActs.setCurrentAct(eActs.First);
        return l_oScene;
    }

    [Fact]
    public void aNodeIsPreparedFromItsSceneAndLeftBackToTheMap()
    {
        MapScene l_oScene = mainScene();
        RandomUtils.initializeSeed("RUN", 4242);
        l_oScene.startRun(false);
        MapManager l_oManager = l_oScene.m_oManager;
        MapNode l_oNext = l_oManager.CurrentNode.getNextConnections()[0];
        string l_sScene = l_oNext.SceneName;
        SceneManager.sceneLoaded += buildNodeScene;
        try
        {
            MapScene.click(l_oNext);
            for (int i = 0; i < 200 && NodeInfo.NodeInfoMap == null; i++)
            {
                EngineLoop.runFrame();
            }
            Assert.Equal(l_sScene, NodeInfo.NodeInfoMap.getSceneName());
            Assert.True(SceneSingleton<GameplayManager>.Instance.m_bInNodeScene);
            Assert.Same(Object.FindObjectOfType<SubScene>(), SubScene.m_oCurrent);
            EngineLoop.runFrames(40);
        }
        finally
        {
            SceneManager.sceneLoaded -= buildNodeScene;
        }
        Assert.Empty(EngineLoop.exceptions);
        Assert.Null(NodeInfo.NodeInfoMap);
        Assert.True(l_oScene.m_oUpdateMap.enabled);
        Assert.Equal(eGameLocation.Map, SceneSingleton<GameplayManager>.Instance.getGameLocation());
        Assert.False(SceneManager.GetSceneByName(l_sScene).isLoaded);
        Assert.Contains(l_oNext.m_iIndexInMap, l_oManager.PassedNodes);
    }

    [Fact]
    public void aFixedArcOnTheWayStopsThePartyHalfWayForItsSceneAndIsNotMetTwiceInTheRun()
    {
        MapScene l_oScene = mainScene();
        NodeInfoSO l_oArcScene = ScriptableObject.CreateInstance<NodeInfoSO>();
        l_oArcScene.name = "scn_moor_arc_ayanur";
        SceneSingleton<NodeInfoManager>.Instance.m_aoScenesHiddenNode.Add(l_oArcScene);
        ArcNode l_oArc = new ArcNode();
        MapScene.set(l_oArc, "m_aoArcScenesPrefabs", new[] { l_oArcScene });
        MapScene.set(l_oArc, "m_eType", eArcNodeType.Fixed);
        MapScene.set(l_oArc, "m_iProbability", 1f);
        MapScene.set(l_oArc, "m_fColumnRangeMin", 0.1f);
        MapScene.set(l_oArc, "m_fColumnRangeMax", 0.21f);
        MapScene.set(l_oScene.m_oManager.ArcNodesController, "m_aoArcNodes", new[] { l_oArc });
        RandomUtils.initializeSeed("RUN", 4242);
        l_oScene.startRun(false);
        MapManager l_oManager = l_oScene.m_oManager;
        Assert.Equal(1, l_oArc.ColumnToAppear);
        MapNode l_oStart = l_oManager.CurrentNode;
        MapNode l_oNext = l_oStart.getNextConnections()[0];
        string l_sScene = l_oNext.SceneName;
        SceneManager.sceneLoaded += buildNodeScene;
        try
        {
            MapScene.click(l_oNext);
            for (int i = 0; i < 200 && NodeInfo.NodeInfoMap == null; i++)
            {
                EngineLoop.runFrame();
            }
            // The arc's scene, entered half way, its icon placed there
            Assert.Equal("scn_moor_arc_ayanur", NodeInfo.NodeInfoMap.getSceneName());
            Assert.Same(l_oStart, l_oManager.CurrentNode);
            Assert.True(DataManager.SaveDataRun.m_bPartyStopped);
            GameObject l_oIcon = l_oManager.m_aoObjectsToRemoveOnGenerateNewMap.Single();
            Assert.Equal(Vector3.Lerp(l_oStart.transform.position, l_oNext.transform.position, 0.5f), l_oIcon.transform.position);
            Assert.Equal(1, l_oManager.ArcNodesController.getArcEventsTriggeredThisRun(default(eArc)));
            EngineLoop.runFrames(40);

            // Back on the map the same node takes the party on, with no second stop
            Assert.True(l_oScene.m_oUpdateMap.enabled);
            MapScene.click(l_oNext);
            for (int i = 0; i < 200 && NodeInfo.NodeInfoMap == null; i++)
            {
                EngineLoop.runFrame();
            }
            Assert.Equal(l_sScene, NodeInfo.NodeInfoMap.getSceneName());
            Assert.Same(l_oNext, l_oManager.CurrentNode);
        }
        finally
        {
            SceneManager.sceneLoaded -= buildNodeScene;
        }
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void atNightTheCampButtonTakesThePartyToACampfireOfItsBiomeAndTheNextMorning()
    {
        MapScene l_oScene = mainScene();
        RandomUtils.initializeSeed("RUN", 4242);
        l_oScene.startRun(false);
        MapManager l_oManager = l_oScene.m_oManager;
        CursorTarget l_oCamp = SceneSingleton<ManagementUI>.Instance.m_oCampButton;
        // Four nodes: the first leaves the start, each next one moves the day on
        travel(l_oScene, 4);
        Assert.Equal(eTimeOfDay.Night, DataManager.SaveDataRun.m_eTimeOfDay);
        Assert.True(l_oCamp.gameObject.activeSelf);

        MapScene.click(l_oCamp);
        Assert.True(l_oScene.m_oToCampfire.enabled);
        EngineLoop.runFrame();
        Assert.Equal(eTimeOfDay.Morning, DataManager.SaveDataRun.m_eTimeOfDay);
        Assert.Equal(2, DataManager.SaveDataRun.m_iDay);
        Assert.Equal("scn_" + l_oManager.CurrentNode.m_eBiome.ToString().ToLower() + "_campfire", DataManager.SaveDataRun.m_sCampfireScene);
        EngineLoop.runFrame();
        Assert.True(SceneManager.GetSceneByName(DataManager.SaveDataRun.m_sCampfireScene).isLoaded);
        Assert.False(l_oCamp.gameObject.activeSelf);
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void theLastNodeOfTheFirstPartLeadsToANewMapOfTheSecondPart()
    {
        MapScene l_oScene = mainScene();
        RandomUtils.initializeSeed("RUN", 4242);
        l_oScene.startRun(false);
        MapManager l_oManager = l_oScene.m_oManager;
        int l_iFirstSeed = DataManager.SaveDataRun.m_iMapSeed;
        travel(l_oScene, 4);
        MapScene.click(SceneSingleton<ManagementUI>.Instance.m_oCampButton);
        SceneManager.sceneLoaded += buildNodeScene;
        EngineLoop.runFrames(60);
        SceneManager.sceneLoaded -= buildNodeScene;
        Assert.Equal(4, l_oManager.CurrentNode.m_iColumn);
        travel(l_oScene, 1);

        Assert.Equal(eMapPart.Second, DataManager.SaveDataRun.m_eMapPart);
        Assert.NotEqual(l_iFirstSeed, DataManager.SaveDataRun.m_iMapSeed);
        Assert.Same(l_oManager.MapNodes[0], l_oManager.CurrentNode);
        Assert.Equal(new List<int> { 0 }, l_oManager.PassedNodes);
        Assert.True(l_oScene.m_oSecondMap.gameObject.activeInHierarchy);
        Assert.Equal(2, DataManager.SaveDataRun.m_aoVisitedMaps.Count);
        Assert.Equal(1, l_oManager.getCurrentMapIndex());
        Assert.Empty(EngineLoop.exceptions);

        // Saved as it was made: the next session loads the same second map
        List<string> l_asSecond = MapScene.layout(l_oManager);
        EngineLoop.reset();
        l_oScene = new MapScene();
        l_oScene.startRun(true);
        Assert.Equal(eMapPart.Second, DataManager.SaveDataRun.m_eMapPart);
        Assert.True(l_oScene.m_oSecondMap.gameObject.activeInHierarchy);
        Assert.Equal(l_asSecond, MapScene.layout(l_oScene.m_oManager));
        Assert.Empty(EngineLoop.exceptions);
    }
}
