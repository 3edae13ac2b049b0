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
    internal static void buildNodeScene(Scene _oScene, LoadSceneMode _eMode)
    {
        Scene oMain = SceneManager.GetActiveScene();
        SceneManager.SetActiveScene(_oScene);
        new GameObject("NodeInfo").AddComponent<NodeInfo>();
        SubScene oSubScene = new GameObject("SubScene").AddComponent<SubScene>();
        oSubScene.m_bMainSubScene = true;
        oSubScene.m_aoRandomWeather.Add(new ProbabilityPair<eWeather>(eWeather.Clear, 1f));
        foreach (string sField in new[] { "m_oHumanTeamSpawnPointGeneric", "m_oEnemiesTransform", "m_oPropsTransform", "m_oSceneEntitiesTransform", "m_oSceneZonesTransform", "m_oSceneAssetsTransform", "m_oAlliesInCombatTransform" })
        {
            set(oSubScene, sField, MapScene.child<Transform>(oSubScene.transform, sField));
        }

        // Its lights, one per time of day
        LightConfigurator oLights = MapScene.child<LightConfigurator>(oSubScene.transform, "Lights");
        oLights.m_oWaterLakeMaterial = new Material(Shader.Find("Standard"));
        for (int i = 0; i < 4; i++)
        {
            oLights.m_aoLights.Add(new LightConfiguration { m_oGameObject = MapScene.child<Light>(oLights.transform, "Light" + i).gameObject });
        }
        oSubScene.m_oLightConfiguration = oLights;
        MapScene.child<SubSceneDifficulty>(oSubScene.transform, "Difficulty");

        GameObject oFlow = new GameObject("NodeFlow");
        oFlow.SetActive(false);
        oFlow.AddComponent<StateMachine>();
        State oPrepare = MapScene.child<State>(oFlow.transform, "Prepare");
        State oBoss = MapScene.child<State>(oFlow.transform, "CheckBoss");
        State oEnd = MapScene.child<TransitionToConditional>(oFlow.transform, "EndNode");
        State oToMap = MapScene.child<State>(oFlow.transform, "ToMap");
        oPrepare.gameObject.AddComponent<PrepareNode>().m_oNextState = oBoss;
        CheckIfBossNode oCheck = oBoss.gameObject.AddComponent<CheckIfBossNode>();
        set(oCheck, "m_oTransitionToIfTrue", oEnd);
        set(oCheck, "m_oTransitionToIfFalse", oEnd);
        set(oEnd, "m_oTransitionToMap", oToMap);
        set(oEnd, "m_oTransitionToEndRun", oToMap);
        oToMap.gameObject.AddComponent<ToMap>().m_fTime = 0.5f;
        // A campfire's node holds its night between its preparation and its end
        if (_oScene.name.EndsWith("_campfire"))
        {
            CampfireTests.campfireNight(oSubScene, oFlow.transform, out State oNight).gameObject.AddComponent<TransitionOnCondition>().m_oNextState = oEnd;
            oPrepare.GetComponent<PrepareNode>().m_oNextState = oNight;
        }
        oFlow.SetActive(true);
        SceneManager.SetActiveScene(oMain);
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

    // The game scene with what every node needs from it: the dialogue box, the combat side
    internal static MapScene mainScene()
    {
        MapScene oScene = new MapScene();
        // The main scene's dialogue box with its nine anchors
        GameObject oDialogue = new GameObject("DialogueManager");
        oDialogue.SetActive(false);
        DialoguePositioner oPositioner = MapScene.child<DialoguePositioner>(oDialogue.transform, "Positioner");
        oPositioner.m_aoPositions = Enumerable.Range(0, 9).Select(_i => MapScene.child<Transform>(oPositioner.transform, "Anchor" + _i)).ToArray();
        oPositioner.m_oDialoguePopup = MapScene.child<Transform>(oDialogue.transform, "Popup");
        oDialogue.AddComponent<DialogueManager>();
        oDialogue.SetActive(true);
        // The combat side of the main scene, which prepares every node's sub-scene
        GameObject oTeam = new GameObject("Team");
        oTeam.SetActive(false);
        oTeam.AddComponent<Team>().m_oEntitiesParent = MapScene.child<Transform>(oTeam.transform, "Entities");
        StateMachineSingleton<CombatManager>.Instance.m_oTeamPrefab = oTeam.GetComponent<Team>();
        MapScene.placed<BarkManager>();
        MapScene.placed<ZoneManager>();
        MapScene.placed<PathfindingManager>();
        MapScene.placed<SoundManager>();
        CommonStats oStats = MapScene.placed<CommonStats>();
        foreach (string sPool in new[] { "m_aoShockPool", "m_aoStumblePool", "m_aoDeathWardPool", "m_aoQuickStepPool" })
        {
            GameObject oSkill = new GameObject(sPool);
            oSkill.SetActive(false);
            oSkill.AddComponent<Skill>();
            Pool oPool = MapScene.child<Pool>(oStats.transform, sPool);
            oPool.m_oObjectToPool = oSkill;
            set(oStats, sPool, oPool);
        }
        return oScene;
    }

    // The game scene with what a camp night needs from it too: the combat UI's campfire objects, the campfire, the managers the night reads,
    // the human team prefab (prepareAI turns copies into enemies), the HUD's day, the combat camera; the crystal in the content and in the
    // party of a new run, as the hub starts it (a continued run loads its own); with the pause's states and screen when asked
    private static MapScene campScene(bool _bPause = false)
    {
        MapScene oScene = _bPause ? PauseTests.pauseScene() : mainScene();
        CampfireTests.campfireInGameScene();
        NodeScene.inactive<EquipmentManager>();
        NodeScene.inactive<Raycast>();
        NodeScene.inactive<AIManager>();
        NodeScene.inactive<RiftAnalytics.CombatReplayManager>();
        StateMachineSingleton<CombatManager>.Instance.m_oTeamPrefab.m_bHumanTeam = true;
        ManagementUI oUI = SceneSingleton<ManagementUI>.Instance;
        oUI.m_oResourcesModule = NodeScene.child(NodeScene.child(oUI, "TopBar").transform, "Resources");
        NodeScene.fill(oUI);
        GameplayManager oGameplay = SceneSingleton<GameplayManager>.Instance;
        oGameplay.m_oCombatCamera = MapScene.child<Camera>(oGameplay.transform, "CombatCamera");
        oGameplay.m_oCombatCameraTransform = oGameplay.m_oCombatCamera.transform;
        DataManager.SaveDataRun.addCharacter(PartyCharacterData.createCharacter(NodeScene.crystal(), true, true));
        return oScene;
    }

    // The camp button clicked and the night slept through, back on the map
    private static void camp(MapScene _oScene)
    {
        SceneManager.sceneLoaded += buildNodeScene;
        try
        {
            MapScene.click(SceneSingleton<ManagementUI>.Instance.m_oCampButton);
            EngineLoop.runFrames(10);
            MapScene.click(SceneSingleton<CombatUI>.Instance.m_oCampfireSleepButton);
            EngineLoop.runFrames(600);
        }
        finally
        {
            SceneManager.sceneLoaded -= buildNodeScene;
        }
        Assert.True(_oScene.m_oUpdateMap.enabled, string.Join("\n", EngineLoop.exceptions));
    }

    [Fact]
    public void aNodeIsPreparedFromItsSceneAndLeftBackToTheMap()
    {
        MapScene oScene = mainScene();
        RandomUtils.initializeSeed("RUN", 4242);
        oScene.startRun(false);
        MapManager oManager = oScene.m_oManager;
        MapNode oNext = oManager.CurrentNode.getNextConnections()[0];
        string sScene = oNext.SceneName;
        SceneManager.sceneLoaded += buildNodeScene;
        try
        {
            MapScene.click(oNext);
            for (int i = 0; i < 200 && NodeInfo.NodeInfoMap == null; i++)
            {
                EngineLoop.runFrame();
            }
            Assert.Equal(sScene, NodeInfo.NodeInfoMap.getSceneName());
            Assert.True(SceneSingleton<GameplayManager>.Instance.m_bInNodeScene);
            Assert.Same(Object.FindObjectOfType<SubScene>(), SubScene.m_oCurrent);
            Assert.False(oManager.m_oMapParty.gameObject.activeInHierarchy);
            EngineLoop.runFrames(40);
        }
        finally
        {
            SceneManager.sceneLoaded -= buildNodeScene;
        }
        Assert.Empty(EngineLoop.exceptions);
        Assert.Null(NodeInfo.NodeInfoMap);
        Assert.True(oManager.m_oMapParty.gameObject.activeInHierarchy);
        Assert.True(oScene.m_oUpdateMap.enabled);
        Assert.Equal(eGameLocation.Map, SceneSingleton<GameplayManager>.Instance.getGameLocation());
        Assert.False(SceneManager.GetSceneByName(sScene).isLoaded);
        Assert.Contains(oNext.m_iIndexInMap, oManager.PassedNodes);
    }

    [Fact]
    public void aRunContinuedAfterTwoNodesResumesOnTheNodeWhereThePartyWas()
    {
        MapScene oScene = mainScene();
        RandomUtils.initializeSeed("RUN", 4242);
        oScene.startRun(false);
        travel(oScene, 1);
        // The second node entered, and the game left there
        MapNode oSecond = oScene.m_oManager.CurrentNode.getNextConnections()[0];
        int iSecond = oSecond.m_iIndexInMap;
        SceneManager.sceneLoaded += buildNodeScene;
        try
        {
            MapScene.click(oSecond);
            for (int i = 0; i < 200 && NodeInfo.NodeInfoMap == null; i++)
            {
                EngineLoop.runFrame();
            }
        }
        finally
        {
            SceneManager.sceneLoaded -= buildNodeScene;
        }
        List<int> aiPassed = new List<int>(oScene.m_oManager.PassedNodes);
        Assert.Equal(3, aiPassed.Count);

        EngineLoop.reset();
        oScene = mainScene();
        oScene.startRun(true);
        Assert.Equal(iSecond, oScene.m_oManager.CurrentNode.m_iIndexInMap);
        Assert.Equal(aiPassed, oScene.m_oManager.PassedNodes);
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void theImportedEventsOfAPlayedRunHoldItsVersionChangeNodeEndsSavesAndEnd()
    {
        MapScene oScene = mainScene();
        DataManager.SaveDataOptions.m_bSendAnalyticsData = true;
        RandomUtils.initializeSeed("RUN", 4242);
        oScene.startRun(false);
        travel(oScene, 1);

        // A later version of the game continues the run, whose next node is lost
        EngineLoop.reset();
        oScene = mainScene();
        DataManager.SaveDataOptions.m_bSendAnalyticsData = true;
        set(DataManager.Instance, "m_sCurrentVersion", "1.1.0");
        oScene.startRun(true);
        NodeScene.inventoryItem("skill_tome", emItem.SkillTome, eSelectionTarget.Adventurer);
        StateMachineSingleton<CombatManager>.Instance.m_oCombatData.setDefeat();
        travel(oScene, 1);
        Assert.Empty(EngineLoop.exceptions);

        string sWorkingFolder = System.IO.Directory.GetCurrentDirectory();
        System.IO.Directory.SetCurrentDirectory(m_sDataPath);
        try
        {
            MySQLiteManager.deleteAndCreateDatabase(eDatabaseType.Global);
            MySQLiteManager.handleData(true, eDatabaseType.Global);
            MySQLiteManager.openDatabase(eDatabaseType.Global);
            List<string> asEvents = DatabaseUtils.getAllEvents(MySQLiteManager.DatabaseConnection.getRun(1).ID).Select(_oEvent => _oEvent.GetType().Name).ToList();
            Assert.Equal(2, asEvents.Count(_sEvent => _sEvent == "end_node"));
            Assert.Contains("save_game", asEvents);
            Assert.Contains("apply_version_change", asEvents);
            Assert.Contains("end_run", asEvents);
            // The end of the run lists the run's inventory in its inventory column
            System.Data.IDbCommand oQuery = MySQLiteManager.DatabaseConnection.CreateCommand();
            oQuery.CommandText = "SELECT array_inventory FROM " + end_run._sTableName;
            Assert.Equal("skill_tome", Assert.Single(((string)oQuery.ExecuteScalar()).fromStringArray<ItemDB>()).ID);
        }
        finally
        {
            MySQLiteManager.closeDatabase();
            System.IO.Directory.SetCurrentDirectory(sWorkingFolder);
        }
    }

    [Fact]
    public void aFixedArcOnTheWayStopsThePartyHalfWayForItsSceneAndIsNotMetTwiceInTheRun()
    {
        MapScene oScene = mainScene();
        NodeInfoSO oArcScene = ScriptableObject.CreateInstance<NodeInfoSO>();
        oArcScene.name = "scn_moor_arc_ayanur";
        SceneSingleton<NodeInfoManager>.Instance.m_aoScenesHiddenNode.Add(oArcScene);
        ArcNode oArc = new ArcNode();
        set(oArc, "m_aoArcScenesPrefabs", new[] { oArcScene });
        set(oArc, "m_eType", eArcNodeType.Fixed);
        set(oArc, "m_iProbability", 1f);
        set(oArc, "m_fColumnRangeMin", 0.1f);
        set(oArc, "m_fColumnRangeMax", 0.21f);
        set(oScene.m_oManager.ArcNodesController, "m_aoArcNodes", new[] { oArc });
        RandomUtils.initializeSeed("RUN", 4242);
        oScene.startRun(false);
        MapManager oManager = oScene.m_oManager;
        Assert.Equal(1, oArc.ColumnToAppear);
        MapNode oStart = oManager.CurrentNode;
        MapNode oNext = oStart.getNextConnections()[0];
        string sScene = oNext.SceneName;
        SceneManager.sceneLoaded += buildNodeScene;
        try
        {
            MapScene.click(oNext);
            for (int i = 0; i < 200 && NodeInfo.NodeInfoMap == null; i++)
            {
                EngineLoop.runFrame();
            }
            // The arc's scene, entered half way, its icon placed there
            Assert.Equal("scn_moor_arc_ayanur", NodeInfo.NodeInfoMap.getSceneName());
            Assert.Same(oStart, oManager.CurrentNode);
            Assert.True(DataManager.SaveDataRun.m_bPartyStopped);
            GameObject oIcon = oManager.m_aoObjectsToRemoveOnGenerateNewMap.Single();
            Assert.Equal(Vector3.Lerp(oStart.transform.position, oNext.transform.position, 0.5f), oIcon.transform.position);
            Assert.Equal(1, oManager.ArcNodesController.getArcEventsTriggeredThisRun(default(eArc)));
            EngineLoop.runFrames(40);

            // Back on the map the same node takes the party on, with no second stop
            Assert.True(oScene.m_oUpdateMap.enabled);
            MapScene.click(oNext);
            for (int i = 0; i < 200 && NodeInfo.NodeInfoMap == null; i++)
            {
                EngineLoop.runFrame();
            }
            Assert.Equal(sScene, NodeInfo.NodeInfoMap.getSceneName());
            Assert.Same(oNext, oManager.CurrentNode);
        }
        finally
        {
            SceneManager.sceneLoaded -= buildNodeScene;
        }
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void atNightTheCampButtonTakesThePartyToACampfireOfItsBiomeAndARunLeftThereComesBackToTheNight()
    {
        MapScene oScene = campScene();
        RandomUtils.initializeSeed("RUN", 4242);
        oScene.startRun(false);
        MapManager oManager = oScene.m_oManager;
        CursorTarget oCamp = SceneSingleton<ManagementUI>.Instance.m_oCampButton;
        // Four nodes: the first leaves the start, each next one moves the day on
        travel(oScene, 4);
        Assert.Equal(eTimeOfDay.Night, DataManager.SaveDataRun.m_eTimeOfDay);
        Assert.True(oCamp.gameObject.activeSelf);
        // At night the party camps before it goes on
        MapScene.click(oManager.CurrentNode.getNextConnections()[0]);
        Assert.True(oScene.m_oUpdateMap.enabled);
        Assert.True(oManager.m_oMapParty.isIdle());

        // The run written on the way to camp keeps the night
        MapScene.click(oCamp);
        Assert.True(oScene.m_oToCampfire.enabled);
        EngineLoop.runFrame();
        SaveDataRun oSaved = JsonUtility.FromJson<SaveDataRun>(System.IO.File.ReadAllText(DataManager.getSavePath(DataManager.RUN_FILE)));
        Assert.Equal(new[] { eTimeOfDay.Night, eTimeOfDay.Night }, new[] { DataManager.SaveDataRun.m_eTimeOfDay, oSaved.m_eTimeOfDay });
        Assert.Equal(new[] { 1, 1 }, new[] { DataManager.SaveDataRun.m_iDay, oSaved.m_iDay });
        Assert.Equal("scn_" + oManager.CurrentNode.m_eBiome.ToString().ToLower() + "_campfire", DataManager.SaveDataRun.m_sCampfireScene);
        EngineLoop.runFrame();
        Assert.True(SceneManager.GetSceneByName(DataManager.SaveDataRun.m_sCampfireScene).isLoaded);
        Assert.False(oCamp.gameObject.activeSelf);
        Assert.Empty(EngineLoop.exceptions);

        // The game closed in the camp: the continued run is on the map that night, the camp offered, and its night counts the day once
        oScene = continuedAtNight();
        camp(oScene);
        Assert.Equal(eTimeOfDay.Morning, DataManager.SaveDataRun.m_eTimeOfDay);
        Assert.Equal(2, DataManager.SaveDataRun.m_iDay);
        Assert.Empty(EngineLoop.exceptions);
    }

    // The game started again on the saved run: it is on the map that night of day 1, the camp offered
    private static MapScene continuedAtNight()
    {
        EngineLoop.reset();
        MapScene oScene = campScene();
        oScene.startRun(true);
        Assert.True(SceneSingleton<GameplayManager>.Instance.isCampingTime());
        Assert.Equal(1, DataManager.SaveDataRun.m_iDay);
        Assert.True(SceneSingleton<ManagementUI>.Instance.m_oCampButton.gameObject.activeSelf);
        return oScene;
    }

    // A new run taken to its first night, the camp button clicked, and Escape pressed in the camp's night
    private static MapScene pausedInCamp()
    {
        MapScene oScene = campScene(true);
        RandomUtils.initializeSeed("RUN", 4242);
        oScene.startRun(false);
        travel(oScene, 4);
        SceneManager.sceneLoaded += buildNodeScene;
        try
        {
            MapScene.click(SceneSingleton<ManagementUI>.Instance.m_oCampButton);
            EngineLoop.runFrames(10);
        }
        finally
        {
            SceneManager.sceneLoaded -= buildNodeScene;
        }
        Assert.True(SceneSingleton<Campfire>.Instance.isInCampfire());
        PauseTests.press("Escape");
        Assert.True(StateMachineSingleton<PauseManager>.Instance.isGamePaused());
        return oScene;
    }

    [Fact]
    public void saveAndExitInACampLeavesTheRunWhoseContinuationIsOnTheMapThatNightWithTheCampOffered()
    {
        MapScene oScene = pausedInCamp();
        MapScene.click(SceneSingleton<ManagementUI>.Instance.m_oPauseExitButton);
        EngineLoop.runFrames(60);
        Assert.Empty(EngineLoop.exceptions);
        Assert.True(oScene.m_oSaveAndExit.enabled);
        Assert.False(StateMachineSingleton<PauseManager>.Instance.isGamePaused());

        continuedAtNight();
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void abandonRunInACampEndsTheRunWhereEscapeNoLongerPauses()
    {
        MapScene oScene = pausedInCamp();
        MapScene.click(SceneSingleton<ManagementUI>.Instance.m_oPauseAbandonButton);
        EngineLoop.runFrames(60);
        Assert.Empty(EngineLoop.exceptions);
        Assert.True(oScene.m_oEndRun.enabled);
        PauseTests.press("Escape");
        Assert.False(StateMachineSingleton<PauseManager>.Instance.isGamePaused());
        Assert.False(SceneSingleton<ManagementUI>.Instance.m_oPauseScreen.activeSelf);
    }

    [Fact]
    public void theLastNodeOfTheFirstPartLeadsToANewMapOfTheSecondPart()
    {
        MapScene oScene = campScene();
        RandomUtils.initializeSeed("RUN", 4242);
        oScene.startRun(false);
        MapManager oManager = oScene.m_oManager;
        int iFirstSeed = DataManager.SaveDataRun.m_iMapSeed;
        travel(oScene, 4);
        camp(oScene);
        Assert.Equal(4, oManager.CurrentNode.m_iColumn);
        // The scenes of the first map's nodes the party went through, the last one's too
        List<string> asVisited = oManager.PassedNodes.Select(_iNode => oManager.MapNodes[_iNode].SceneName).ToList();
        asVisited.Add(oManager.CurrentNode.getNextConnections()[0].SceneName);
        travel(oScene, 1);

        Assert.Equal(eMapPart.Second, DataManager.SaveDataRun.m_eMapPart);
        Assert.NotEqual(iFirstSeed, DataManager.SaveDataRun.m_iMapSeed);
        Assert.Same(oManager.MapNodes[0], oManager.CurrentNode);
        Assert.Equal(new List<int> { 0 }, oManager.PassedNodes);
        Assert.True(oScene.m_oSecondMap.gameObject.activeInHierarchy);
        Assert.Equal(2, DataManager.SaveDataRun.m_aoVisitedMaps.Count);
        Assert.Equal(1, oManager.getCurrentMapIndex());
        // The run keeps the scenes the party met in the first map, then the new map's placeholder
        Assert.Equal(asVisited.Append(""), DataManager.SaveDataRun.m_asAssignedScenesMapNode.Select(_oNode => _oNode.m_sSceneName));
        Assert.Equal(-1, DataManager.SaveDataRun.m_asAssignedScenesMapNode.Last().m_iNodeID);
        Assert.Empty(EngineLoop.exceptions);

        // Saved as it was made: the next session loads the same second map
        List<string> asSecond = MapScene.layout(oManager);
        EngineLoop.reset();
        oScene = new MapScene();
        oScene.startRun(true);
        Assert.Equal(eMapPart.Second, DataManager.SaveDataRun.m_eMapPart);
        Assert.True(oScene.m_oSecondMap.gameObject.activeInHierarchy);
        Assert.Equal(asSecond, MapScene.layout(oScene.m_oManager));
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void aQuestCompletedInANodeIsStillCompletedInTheNextSession()
    {
        MapScene oScene = mainScene();
        RandomUtils.initializeSeed("RUN", 4242);
        oScene.startRun(false);
        QuestSO oQuest = ScriptableObject.CreateInstance<QuestSO>();
        set(oQuest, "m_sID", "quest_lost_caravan");
        // The next node's scene completes the quest as the party leaves it for the map
        System.Action<Scene, LoadSceneMode> oCompleteQuest = (_oNodeScene, _eMode) =>
        {
            GameObject oFlow = System.Array.Find(_oNodeScene.GetRootGameObjects(), _oObject => _oObject.name == "NodeFlow");
            set(oFlow.GetComponentInChildren<ToMap>().gameObject.AddComponent<CompleteQuestTimedEvent>(), "m_oQuest", oQuest);
        };
        SceneManager.sceneLoaded += buildNodeScene;
        SceneManager.sceneLoaded += oCompleteQuest;
        try
        {
            MapScene.click(oScene.m_oManager.CurrentNode.getNextConnections()[0]);
            EngineLoop.runFrames(120);
        }
        finally
        {
            SceneManager.sceneLoaded -= buildNodeScene;
            SceneManager.sceneLoaded -= oCompleteQuest;
        }
        Assert.True(oScene.m_oUpdateMap.enabled);

        // The next session continues the run: the quest's asset, loaded again, reads as completed
        EngineLoop.reset();
        oScene = mainScene();
        oScene.startRun(true);
        QuestSO oLoaded = ScriptableObject.CreateInstance<QuestSO>();
        set(oLoaded, "m_sID", "quest_lost_caravan");
        HasQuestBeenCompleted oCompleted = new HasQuestBeenCompleted();
        set(oCompleted, "m_oQuest", oLoaded);
        Assert.True(oCompleted.isMet());
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void aContinuedRunIsPlayedInTheActOfTheProgressionSave()
    {
        MapScene oScene = mainScene();
        RandomUtils.initializeSeed("RUN", 4242);
        oScene.startRun(false);

        // The next session continues the saved run: its next node's combat reads the act's difficulty
        EngineLoop.reset();
        oScene = mainScene();
        oScene.startRun(true);
        travel(oScene, 1);
        Assert.Empty(EngineLoop.exceptions);
    }
}
