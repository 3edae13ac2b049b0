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
        MapScene l_oScene = new MapScene();
        RandomUtils.initializeSeed("RUN", 4242);
        l_oScene.startRun(false);
        Assert.Empty(EngineLoop.exceptions);
        Assert.True(l_oScene.m_oUpdateMap.enabled);
        List<string> l_asGenerated = MapScene.layout(l_oScene.m_oManager);
        Assert.True(l_asGenerated.Count > MapScene.COLUMNS);
        Assert.Equal(0, DataManager.SaveDataRun.m_iCurrentNodeIndex);

        // The next session: the scene is built again and the saved run is loaded
        EngineLoop.reset();
        RandomUtils.initializeSeed("RUN", 1);
        l_oScene = new MapScene();
        l_oScene.startRun(true);
        Assert.Empty(EngineLoop.exceptions);
        Assert.True(l_oScene.m_oUpdateMap.enabled);
        Assert.Equal(l_asGenerated, MapScene.layout(l_oScene.m_oManager));
    }

    [Fact]
    public void aClickOnAConnectedNodeTakesThePartyThereAndIntoItsSceneAndOtherNodesAreRefused()
    {
        MapScene l_oScene = new MapScene();
        RandomUtils.initializeSeed("RUN", 4242);
        l_oScene.startRun(false);
        MapManager l_oManager = l_oScene.m_oManager;
        MapNode l_oStart = l_oManager.CurrentNode;
        MapNode l_oFar = l_oManager.MapNodes.First(_oNode => _oNode.m_iColumn == 2);

        MapScene.click(l_oFar);
        Assert.True(l_oScene.m_oUpdateMap.enabled);
        Assert.True(l_oManager.m_oMapParty.isIdle());

        MapNode l_oNext = l_oStart.getNextConnections()[0];
        string l_sScene = l_oNext.SceneName;
        MapScene.click(l_oNext);
        Assert.True(l_oScene.m_oTravel.enabled);
        Assert.Same(l_oNext, l_oManager.m_oMapParty.NodeDestiny);
        EngineLoop.runFrames(120);
        Assert.Same(l_oNext, l_oManager.CurrentNode);
        Assert.Equal(l_oNext.transform.position, l_oManager.m_oMapParty.transform.position);
        Assert.True(l_oScene.m_oToNode.enabled);
        Assert.True(SceneManager.GetSceneByName(l_sScene).isLoaded);
        Assert.Equal(eGameLocation.Node, SceneSingleton<GameplayManager>.Instance.getGameLocation());
        Assert.Contains(DataManager.SaveDataRun.m_asAssignedScenesMapNode, _oScene => _oScene.m_iNodeID == l_oNext.m_iIndexInMap && _oScene.m_sSceneName == l_sScene);
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void aShortcutObtainedInANodeIsShownOnTheWayBackToTheMapAndPlacedBetweenItsNodes()
    {
        MapScene l_oScene = new MapScene();
        RandomUtils.initializeSeed("RUN", 4242);
        l_oScene.startRun(false);
        MapInfoController l_oInfos = l_oScene.m_oManager.MapInfoController;
        // The node's reward, then the node's way back to the map
        l_oInfos.createMapInfo();
        MapInfoData l_oShortcut = l_oInfos.getNextMapNodeInfo();
        Assert.Equal(eMapInfo.Shortcut, l_oShortcut.m_eMapInfo);
        l_oScene.startRun(false);
        Assert.True(l_oScene.m_oMapInfo.enabled);

        EngineLoop.hold("UISubmit");
        EngineLoop.runFrames(2);
        EngineLoop.hold("UISubmit");
        EngineLoop.runFrames(3);
        Assert.True(l_oScene.m_oUpdateMap.enabled);
        Assert.False(l_oInfos.isAnyMapInfoLeftToShow());
        Assert.Contains(l_oShortcut, l_oInfos.MapInfoDataSpawned);
        MapNode l_oFrom = l_oScene.m_oManager.getNode(l_oShortcut.m_iPreviousNodeID);
        MapNode l_oTo = l_oScene.m_oManager.getNode(l_oShortcut.m_iNodeID);
        BetweenNodesMapInfoEvent l_oIcon = l_oTo.GetComponentInChildren<BetweenNodesMapInfoEvent>();
        Assert.Equal((l_oFrom.m_iIndexInMap, l_oTo.m_iIndexInMap), (l_oIcon.From, l_oIcon.To));
        Assert.True(l_oFrom.isConnected(l_oTo));
        Assert.Equal((l_oFrom.transform.position + l_oTo.transform.position) * 0.5f, l_oIcon.transform.position);
        Assert.Empty(EngineLoop.exceptions);
    }
}
