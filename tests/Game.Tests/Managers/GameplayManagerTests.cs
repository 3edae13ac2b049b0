/*
 * Walks GameplayManager's location through one run. It goes from loading to the map via the ToMap
 * state, into a node scene, into the inventory and back, into a campfire scene, and back to the
 * map through the map button. After each step it checks which scenes are loaded, the run counter,
 * the save's in-map flag and how often the loading manager reports leaving a scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class GameplayManagerTests : GameTest
{
    [Fact]
    public void gameLocationFollowsLoadNodeAndToMap()
    {
        // A fresh run save exists before any manager starts; the map and node steps below set and
        // clear m_bInMapOrNode in it.
        DataManager.SaveDataRun = new SaveDataRun();
        new GameObject("DataManager").AddComponent<DataManager>().gameObject.AddComponent<RiftAnalytics.AnalyticsManager>();
        LoadingManager l_oLoading = new GameObject("LoadingManager").AddComponent<LoadingManager>();
        GameplayManager l_oGameplay = new GameObject("GameplayManager").AddComponent<GameplayManager>();
        int l_iExited = 0;
        // Counts exit notifications; only the swap from the combat scene to the campfire scene is
        // expected to raise one.
        l_oLoading.subscribeOnExitedScene(() => l_iExited++);
        Assert.Equal(eGameLocation.Loading, l_oGameplay.getGameLocation());
        Assert.False(l_oGameplay.isInventoryButtonAvailable());

        new GameObject("ToMapState").AddComponent<StateMachine>().gameObject.AddComponent<ToMap>();
        // Two frames let the new state machine start and run ToMap, which moves the location to
        // Map and counts the first run.
        EngineLoop.runFrames(2);
        Assert.Equal(eGameLocation.Map, l_oGameplay.getGameLocation());
        Assert.Equal(1, l_oGameplay.m_iRunsPlayedInThisSession);
        Assert.True(DataManager.SaveDataRun.m_bInMapOrNode);

        l_oGameplay.loadNode("Combat_Fields_01");
        EngineLoop.runFrame();
        Assert.Equal(eGameLocation.Node, l_oGameplay.getGameLocation());
        Assert.True(SceneManager.GetSceneByName("Combat_Fields_01").isLoaded);
        Assert.False(DataManager.SaveDataRun.m_bInMapOrNode);
        l_oGameplay.toInventory();
        Assert.Equal(eGameLocation.Inventory, l_oGameplay.getGameLocation());
        Assert.False(l_oGameplay.isInventoryButtonAvailable());
        l_oGameplay.toBack();
        Assert.Equal(eGameLocation.Node, l_oGameplay.getGameLocation());

        l_oGameplay.loadNode("Campfire_Fields");
        // Both calls come before the frame, so after it the location is Campfire rather than Node.
        l_oGameplay.startCampfire();
        EngineLoop.runFrame();
        Assert.Equal(eGameLocation.Campfire, l_oGameplay.getGameLocation());
        Assert.True(l_oGameplay.isCamping());
        Assert.False(SceneManager.GetSceneByName("Combat_Fields_01").isLoaded);
        Assert.True(SceneManager.GetSceneByName("Campfire_Fields").isLoaded);
        Assert.Equal(1, l_iExited);

        // Set by hand so the map button sees the party inside a node scene. Returning to the map
        // clears it again and leaves only the starting scene loaded.
        l_oGameplay.m_bInNodeScene = true;
        new GameObject("MapButton").AddComponent<MapButton>().mouseClick();
        EngineLoop.runFrame();
        Assert.Equal(eGameLocation.Map, l_oGameplay.getGameLocation());
        Assert.False(l_oGameplay.m_bInNodeScene);
        Assert.False(l_oGameplay.isCamping());
        Assert.False(SceneManager.GetSceneByName("Campfire_Fields").isLoaded);
        Assert.Equal(1, SceneManager.sceneCount);
        // Going back to the map from a node does not count a new run.
        Assert.Equal(1, l_oGameplay.m_iRunsPlayedInThisSession);
        Assert.True(DataManager.SaveDataRun.m_bInMapOrNode);
        Assert.Empty(EngineLoop.exceptions);
    }
}
