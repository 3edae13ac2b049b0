/*
 * Runs the map scene built by MapScene through a new run and continued ones. A generated map must
 * load back identically, and a saved generic death ward must stay a single heroes ward across
 * reloads. A click must move the party only to a connected node and into its scene. A shortcut
 * reward must be shown on the way back and placed between its two nodes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MapRunTests : GameTest
{
    [Fact]
    public void theMapGeneratedForANewRunIsSavedAndLoadedBackTheSame()
    {
        MapScene oScene = new MapScene();
        RandomUtils.initializeSeed("RUN", 4242);
        oScene.startRun(false);
        Assert.Empty(EngineLoop.exceptions);
        Assert.True(oScene.m_oUpdateMap.enabled);
        List<string> asGenerated = MapScene.layout(oScene.m_oManager);
        // The map has more nodes than columns, and the party stands at node index 0.
        Assert.True(asGenerated.Count > MapScene.COLUMNS);
        Assert.Equal(0, DataManager.SaveDataRun.m_iCurrentNodeIndex);

        // The next session: the scene is built again and the saved run is loaded
        EngineLoop.reset();
        RandomUtils.initializeSeed("RUN", 1);
        oScene = new MapScene();
        oScene.startRun(true);
        Assert.Empty(EngineLoop.exceptions);
        Assert.True(oScene.m_oUpdateMap.enabled);
        Assert.Equal(asGenerated, MapScene.layout(oScene.m_oManager));
    }

    [Fact]
    public void aSavedGenericDeathWardStaysOneWardThroughContinuedRunsSavedAgain()
    {
        MapScene oScene = new MapScene();
        RandomUtils.initializeSeed("RUN", 4242);
        oScene.startRun(false);
        // One generic ward left, then saved. Each reload below must turn it into exactly one
        // Heroes ward, and saving again must not add another.
        DataManager.SaveDataRun.m_iGenericDeathWardLeft = 1;
        SceneSingleton<DataManager>.Instance.saveGame();

        for (int i = 0; i < 2; i++)
        {
            EngineLoop.reset();
            oScene = new MapScene();
            oScene.startRun(true);
            Assert.True(oScene.m_oUpdateMap.enabled);
            Assert.Equal(DeathWardsUses.eDeathWardType.Heroes, Assert.Single(DataManager.SaveDataRun.m_aoDeathWardsLeft).m_eDeathWardType);
            SceneSingleton<DataManager>.Instance.saveGame();
        }
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void aClickOnAConnectedNodeTakesThePartyThereAndIntoItsSceneAndOtherNodesAreRefused()
    {
        MapScene oScene = new MapScene();
        RandomUtils.initializeSeed("RUN", 4242);
        oScene.startRun(false);
        MapManager oManager = oScene.m_oManager;
        MapNode oStart = oManager.CurrentNode;
        MapNode oFar = oManager.MapNodes.First(_oNode => _oNode.m_iColumn == 2);

        // Column 2 is not connected to the start, so the click is refused and the party stays idle
        // on the map.
        MapScene.click(oFar);
        Assert.True(oScene.m_oUpdateMap.enabled);
        Assert.True(oManager.m_oMapParty.isIdle());

        MapNode oNext = oStart.getNextConnections()[0];
        string sScene = oNext.SceneName;
        MapScene.click(oNext);
        Assert.True(oScene.m_oTravel.enabled);
        Assert.Same(oNext, oManager.m_oMapParty.NodeDestiny);
        // 120 frames cover the travel to the node and the loading of its scene.
        EngineLoop.runFrames(120);
        Assert.Same(oNext, oManager.CurrentNode);
        Assert.Equal(oNext.transform.position, oManager.m_oMapParty.transform.position);
        Assert.True(oScene.m_oToNode.enabled);
        Assert.True(SceneManager.GetSceneByName(sScene).isLoaded);
        Assert.Equal(eGameLocation.Node, SceneSingleton<GameplayManager>.Instance.getGameLocation());
        // The node's scene is recorded in the run save against the node's index.
        Assert.Contains(DataManager.SaveDataRun.m_asAssignedScenesMapNode, _oScene => _oScene.m_iNodeID == oNext.m_iIndexInMap && _oScene.m_sSceneName == sScene);
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void aShortcutObtainedInANodeIsShownOnTheWayBackToTheMapAndPlacedBetweenItsNodes()
    {
        MapScene oScene = new MapScene();
        RandomUtils.initializeSeed("RUN", 4242);
        oScene.startRun(false);
        MapInfoController oInfos = oScene.m_oManager.MapInfoController;
        // The node's reward, then the node's way back to the map
        oInfos.createMapInfo();
        MapInfoData oShortcut = oInfos.getNextMapNodeInfo();
        Assert.Equal(eMapInfo.Shortcut, oShortcut.m_eMapInfo);
        // Starting again without loading enters the map-info state, which shows pending infos.
        oScene.startRun(false);
        Assert.True(oScene.m_oMapInfo.enabled);

        // Two submits step through the shown info before the map updates again.
        EngineLoop.hold("UISubmit");
        EngineLoop.runFrames(2);
        EngineLoop.hold("UISubmit");
        EngineLoop.runFrames(3);
        Assert.True(oScene.m_oUpdateMap.enabled);
        Assert.False(oInfos.isAnyMapInfoLeftToShow());
        Assert.Contains(oShortcut, oInfos.MapInfoDataSpawned);
        MapNode oFrom = oScene.m_oManager.getNode(oShortcut.m_iPreviousNodeID);
        MapNode oTo = oScene.m_oManager.getNode(oShortcut.m_iNodeID);
        // The icon sits under the destination node, records both node indexes, and is placed
        // halfway between the two connected nodes.
        BetweenNodesMapInfoEvent oIcon = oTo.GetComponentInChildren<BetweenNodesMapInfoEvent>();
        Assert.Equal((oFrom.m_iIndexInMap, oTo.m_iIndexInMap), (oIcon.From, oIcon.To));
        Assert.True(oFrom.isConnected(oTo));
        Assert.Equal((oFrom.transform.position + oTo.transform.position) * 0.5f, oIcon.transform.position);
        Assert.Empty(EngineLoop.exceptions);
    }
}
