using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class MapRunTests : GameTest
{
    private static List<string> layout(MapManager _oManager)
    {
        return _oManager.MapNodes.Select(_oNode => _oNode.m_iColumn + "," + _oNode.m_iRow + ":" + _oNode.MapNodeType + ":" + _oNode.SceneName + ">"
            + string.Join("|", _oNode.getNextConnections().Select(_oNext => _oNext.m_iIndexInMap))).ToList();
    }

    [Fact]
    public void theMapGeneratedForANewRunIsSavedAndLoadedBackTheSame()
    {
        MapScene l_oScene = new MapScene();
        RandomUtils.initializeSeed("RUN", 4242);
        new GameObject("ToMap").AddComponent<StateMachine>().gameObject.AddComponent<ToMap>();
        EngineLoop.runFrames(3);
        Assert.Empty(EngineLoop.exceptions);
        Assert.True(l_oScene.m_oUpdateMap.enabled);
        List<string> l_asGenerated = layout(l_oScene.m_oManager);
        Assert.True(l_asGenerated.Count > MapScene.COLUMNS);
        Assert.Equal(0, DataManager.SaveDataRun.m_iCurrentNodeIndex);

        // The next session: the scene is built again and the saved run is loaded
        EngineLoop.reset();
        RandomUtils.initializeSeed("RUN", 1);
        l_oScene = new MapScene();
        new GameObject("ToMap").AddComponent<StateMachine>().gameObject.AddComponent<ToMap>();
        EngineLoop.runFrames(3);
        Assert.Empty(EngineLoop.exceptions);
        Assert.True(l_oScene.m_oUpdateMap.enabled);
        Assert.Equal(l_asGenerated, layout(l_oScene.m_oManager));
    }
}
