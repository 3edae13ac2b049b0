/*
 * Sets up a map node scene when its state activates. activate fires the enter_node event and makes
 * sure a SCENE random seed exists. It then runs prepareNode to configure subscenes, weather,
 * spawners, combat and music, followed by startNode to report analytics. update switches straight
 * to m_oNextState.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class PrepareNode : Behavior
{
    public State m_oNextState;
    public override void activate()
    {
        base.activate();
        Singleton<EventManager>.Instance.TriggerEvent("enter_node");

        // The seed is created only once, so later activations reuse it.
        if (!RandomUtils.getRandoms().ContainsKey("SCENE"))
        {
            RandomUtils.initializeSeed("SCENE");
        }

        prepareNode();
        startNode();
    }

    public override void update()
    {
        base.update();
        m_oNextState.changeToMe(false);
    }

    public void prepareNode()
    {
        SceneSingleton<GameplayManager>.Instance.m_bInNodeScene = true;
        StateMachineSingleton<PauseManager>.Instance.enablePause();
        SceneSingleton<DialogueManager>.Instance.prepareDialogue();

        // Inactive subscenes are included. The scene needs one subscene flagged main, since its
        // weather list is read directly; if several are flagged, the last one found wins, and all
        // non-main ones are disabled.
        SubScene[] aoSubScenes = FindObjectsByType<SubScene>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        SubScene oMainSubScene = null;
        foreach (SubScene oSubScene in aoSubScenes)
        {
            if (oSubScene.m_bMainSubScene)
            {
                oMainSubScene = oSubScene;
            }
            else
            {
                oSubScene.gameObject.SetActive(false);
            }
        }
        // The weights are normalized before a weather is picked from the NODE random stream.
        ProbabilityUtils.normalizeProbabilities(oMainSubScene.m_aoRandomWeather);
        eWeather eWeather = ProbabilityUtils.getRandom(oMainSubScene.m_aoRandomWeather, "NODE", "[PrepareNode] Select weather");
        foreach (SubScene oSubScene in aoSubScenes)
        {
            // Spawners run in every subscene, including the ones just disabled, because inactive
            // children are included.
            AssetsOnBuildCreator[] aoAssetsOnBuildCreators = oSubScene.gameObject.GetComponentsInChildren<AssetsOnBuildCreator>(true);
            foreach (var oAssetsOnBuildCreator in aoAssetsOnBuildCreators)
            {
                oAssetsOnBuildCreator.spawn();
            }
        }
        EventManager.TriggerEventsWithArgs(new ArcSelectionEvent(eArcTriggerEvent.onEnterNode));

        SceneSingleton<WeatherManager>.Instance.setNodeWeather(eWeather, NodeInfo.NodeInfoMap.m_oBiome);
        StateMachineSingleton<CombatManager>.Instance.prepareSubscene(oMainSubScene);
        SceneSingleton<SoundManager>.Instance.playSceneMusic();
    }

    public void startNode()
    {
        // Without a current map node, the type comes from NodeInfo and the check uses
        // isCampingTime; otherwise it uses the current node and requires not camping. In both
        // cases store and combat nodes send no start_node event.
        if (StateMachineSingleton<MapManager>.Instance.CurrentNode == null)
        {
            bool bIsStore = NodeInfo.NodeInfoMap.m_eMapNodeType == eMapNodeType.Store;
            bool bIsCombat = NodeInfo.NodeInfoMap.m_eMapNodeType == eMapNodeType.Combat;
            if (!bIsStore && !bIsCombat && SceneSingleton<GameplayManager>.Instance.isCampingTime())
            {
                SceneSingleton<RiftAnalytics.AnalyticsManager>.Instance.handleRiftEvent(new RiftAnalytics.Events.start_node(true));
            }
        }
        else
        {
            eMapNodeType eNodeType = StateMachineSingleton<MapManager>.Instance.CurrentNode.MapNodeType;
            if (eNodeType != eMapNodeType.Store && eNodeType != eMapNodeType.Combat && !SceneSingleton<GameplayManager>.Instance.isCamping())
            {
                SceneSingleton<RiftAnalytics.AnalyticsManager>.Instance.handleRiftEvent(new RiftAnalytics.Events.start_node(true));
            }
        }
    }
}
