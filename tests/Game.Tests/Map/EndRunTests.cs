using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// The end of a run: the node ends in defeat, the end-run screen counts the map, turns the earthglass pieces
// into crystal experience and opens what the run unlocked.
public class EndRunTests : GameTest
{
    private static T child<T>(Transform _oParent, string _sName) where T : Component
    {
        return MapScene.child<T>(_oParent, _sName);
    }

    private static GameObject prefab<T>(string _sName) where T : Component
    {
        GameObject l_oPrefab = new GameObject(_sName);
        l_oPrefab.SetActive(false);
        l_oPrefab.AddComponent<T>();
        return l_oPrefab;
    }

    [Fact]
    public void aRunEndedInDefeatTurnsItsPiecesIntoCrystalLevelsAndSavesWhatItUnlocked()
    {
        MapScene l_oScene = new MapScene();
        RandomUtils.initializeSeed("RUN", 4242);
        l_oScene.startRun(false);

        CrystalData l_oCrystalData = new GameObject("CrystalData").AddComponent<CrystalData>();
        MapScene.set(l_oCrystalData, "m_aoExperienceNeeded", new[] { 10, 20, 30 });
        MapScene.set(l_oCrystalData, "m_iMaxLevel", 3);
        Unlockable l_oUnlock = child<Unlockable>(SceneSingleton<ContentManager>.Instance.transform, "UnlockHero");
        l_oUnlock.ID = "unlock_hero";
        l_oUnlock.m_eUnlock = eUnlock.HERO;
        l_oUnlock.m_aoRequirements = new[] { new Unlockable.UnlockRequirement { m_eUnlockNeed = eUnlockableNeed.CRYSTAL_LEVEL, m_iCost = 1 } };
        SceneSingleton<ContentManager>.Instance.m_aoAllUnlocks.Add(l_oUnlock);
        new GameObject("EndRunManager").AddComponent<EndRunManager>().enabled = false;
        SceneSingleton<PopUpManager>.Instance.m_oPopupContainerTemplate = prefab<PopupContainers>("PopupContainer").GetComponent<PopupContainers>();

        ManagementUI l_oUI = SceneSingleton<ManagementUI>.Instance;
        Transform l_oScreen = new GameObject("EndRunScreen").transform;
        l_oUI.m_oEndRunContinueButton = child<CursorTarget>(l_oScreen, "Continue");
        l_oUI.m_oEndRunContinueText = child<TMPro.TextMeshProUGUI>(l_oScreen, "ContinueText");
        l_oUI.m_oEndRunCrystalLevelText = child<TMPro.TextMeshProUGUI>(l_oScreen, "CrystalLevel");
        l_oUI.m_oEndRunCrystalExperienceText = child<TMPro.TextMeshProUGUI>(l_oScreen, "CrystalExperience");
        l_oUI.m_oEndRunEarthglassPiecesLeftText = child<TMPro.TextMeshProUGUI>(l_oScreen, "PiecesLeft");
        l_oUI.m_oEndRunCrystalExpBarFill = child<Plugins.Animate_UI_Materials.GraphicPropertyOverrideFloat>(l_oScreen, "ExpBar");
        l_oUI.m_oCrystalJewelUnlock = child<Transform>(l_oScreen, "JewelUnlock").gameObject;
        l_oUI.m_oEndRunInfo = child<Transform>(l_oScreen, "EndRunInfo").gameObject;
        l_oUI.m_oEndRunUnlocksRoot = child<Transform>(l_oScreen, "Unlocks");
        GameObject l_oUnlockTemplate = prefab<EndRunUnlock>("EndRunUnlock");
        l_oUnlockTemplate.GetComponent<EndRunUnlock>().m_oImage = child<Image>(l_oUnlockTemplate.transform, "Icon");
        MapScene.set(l_oUnlockTemplate.GetComponent<EndRunUnlock>(), "m_aoOnCreateEvents", new GameObject[5]);
        l_oUI.m_oEndRunUnlockTemplate = l_oUnlockTemplate;

        // The end-run screen: stats (the map travelled), crystal level-up, unlocks, then back to the hub
        StateMachine l_oEndRun = new GameObject("EndRun").AddComponent<StateMachine>();
        l_oEndRun.enabled = false;
        State l_oStats = child<State>(l_oEndRun.transform, "Stats");
        State l_oCrystal = child<State>(l_oEndRun.transform, "Crystal");
        State l_oUnlocks = child<State>(l_oEndRun.transform, "Unlocks");
        State l_oHub = child<State>(l_oEndRun.transform, "Hub");
        EndRunMapModule l_oMapModule = child<EndRunMapModule>(l_oStats.transform, "MapModule");
        foreach (string l_sField in new[] { "m_oInitialNodePrefab", "m_oDefaultNodePrefab", "m_oFirstBossNodePrefab", "m_oSecondBossNodePrefab", "m_oThirdBossNodePrefab", "m_oNodeConnectionPrefab" })
        {
            GameObject l_oItem = prefab<EndRunMapItem>(l_sField);
            MapScene.set(l_oItem.GetComponent<EndRunMapItem>(), "m_oIcon", child<Image>(l_oItem.transform, "Icon"));
            MapScene.set(l_oMapModule, l_sField, l_oItem);
        }
        foreach (string l_sField in new[] { "m_oTopLimit", "m_oBottomLimit", "m_oLeftLimit", "m_oRightLimit", "m_oParent" })
        {
            MapScene.set(l_oMapModule, l_sField, child<Transform>(l_oStats.transform, l_sField));
        }
        EndRunShowStats l_oShowStats = l_oStats.gameObject.AddComponent<EndRunShowStats>();
        MapScene.set(l_oShowStats, "m_oMapModule", l_oMapModule);
        MapScene.set(l_oShowStats, "m_oNextState", l_oCrystal);
        MapScene.set(l_oShowStats, "m_fDuration", 0.5f);
        l_oCrystal.gameObject.AddComponent<EndRunCrystalLevelup>().m_oNextState = l_oUnlocks;
        EndRunUnlocks l_oOpen = l_oUnlocks.gameObject.AddComponent<EndRunUnlocks>();
        l_oOpen.m_oNextState = l_oHub;
        MapScene.set(l_oOpen, "m_fDelta", 0.1f);

        // The node's end, lost: the node's machine starts at its last state and the run ends
        DataManager.SaveDataRun.m_iEarthglassPieces = 25;
        StateMachineSingleton<CombatManager>.Instance.m_oCombatData = new CombatData();
        StateMachineSingleton<CombatManager>.Instance.m_oCombatData.setDefeat();
        GameObject l_oNodeEnd = new GameObject("NodeEnd");
        l_oNodeEnd.SetActive(false);
        State l_oEndNode = l_oNodeEnd.AddComponent<StateMachine>();
        TransitionToConditional l_oConditional = child<TransitionToConditional>(l_oEndNode.transform, "TransitionToConditional");
        MapScene.set(l_oConditional, "m_oTransitionToMap", l_oScene.m_oUpdateMap);
        MapScene.set(l_oConditional, "m_oTransitionToEndRun", l_oStats);
        l_oNodeEnd.SetActive(true);

        EngineLoop.runFrames(200);
        Assert.True(l_oUnlocks.enabled);
        Assert.NotEqual(0, l_oStats.transform.Find("m_oParent").childCount);
        Assert.Equal(1, DataManager.SaveDataProgression.m_iCrystalLevel);
        Assert.Equal(15, DataManager.SaveDataProgression.m_iCrystalExp);
        Assert.Equal(0, DataManager.SaveDataRun.m_iEarthglassPieces);
        Assert.Contains("unlock_hero", DataManager.SaveDataProgression.m_asUnlocks);
        Assert.True(l_oUI.m_oEndRunUnlocksRoot.GetChild(0).GetComponent<EndRunUnlock>().isOpened());

        EventSystem.standInHits.Add(l_oUI.m_oEndRunContinueButton.gameObject);
        EngineLoop.runFrame();
        EngineLoop.hold("UISubmit");
        EngineLoop.runFrames(2);
        Assert.True(l_oHub.enabled);
        Assert.Empty(EngineLoop.exceptions);
    }
}
