/*
 * Builds a run through MapScene and hand-wires the content, UI fields and states the end-run flow
 * reads. It then ends a node lost and lets the frames carry the whole flow. Crystal data sets
 * level thresholds of 10, 20 and 30, and a hero unlock needs crystal level 1, so the run's
 * earthglass pieces must raise the crystal and open that unlock. The results are checked both in
 * memory and in the saved progression file. Finally the continue button is submitted to reach the
 * hub state.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// The end of a run: the node ends in defeat, the end-run screen counts the map, turns the earthglass pieces
// into crystal experience and opens what the run unlocked.
public class EndRunTests : GameTest
{
    /// <summary>
    /// Shortcut to MapScene.child, used for every named child below.
    /// </summary>
    private static T child<T>(Transform _oParent, string _sName) where T : Component
    {
        return MapScene.child<T>(_oParent, _sName);
    }

    /// <summary>
    /// Templates stay inactive so their components do not start as scene objects.
    /// </summary>
    private static GameObject prefab<T>(string _sName) where T : Component
    {
        GameObject oPrefab = new GameObject(_sName);
        oPrefab.SetActive(false);
        oPrefab.AddComponent<T>();
        return oPrefab;
    }

    [Fact]
    public void aRunEndedInDefeatTurnsItsPiecesIntoCrystalLevelsAndSavesWhatItUnlocked()
    {
        MapScene oScene = new MapScene();
        RandomUtils.initializeSeed("RUN", 4242);
        oScene.startRun(false);

        CrystalData oCrystalData = new GameObject("CrystalData").AddComponent<CrystalData>();
        set(oCrystalData, "m_aoExperienceNeeded", new[] { 10, 20, 30 });
        set(oCrystalData, "m_iMaxLevel", 3);
        Unlockable oUnlock = child<Unlockable>(SceneSingleton<ContentManager>.Instance.transform, "UnlockHero");
        oUnlock.ID = "unlock_hero";
        oUnlock.m_eUnlock = eUnlock.HERO;
        // A single requirement: crystal level 1.
        oUnlock.m_aoRequirements = new[] { new Unlockable.UnlockRequirement { m_eUnlockNeed = eUnlockableNeed.CRYSTAL_LEVEL, m_iCost = 1 } };
        SceneSingleton<ContentManager>.Instance.m_aoAllUnlocks.Add(oUnlock);
        new GameObject("EndRunManager").AddComponent<EndRunManager>().enabled = false;
        SceneSingleton<PopUpManager>.Instance.m_oPopupContainerTemplate = prefab<PopupContainers>("PopupContainer").GetComponent<PopupContainers>();

        ManagementUI oUI = SceneSingleton<ManagementUI>.Instance;
        Transform oScreen = new GameObject("EndRunScreen").transform;
        oUI.m_oEndRunContinueButton = child<CursorTarget>(oScreen, "Continue");
        oUI.m_oEndRunContinueText = child<TMPro.TextMeshProUGUI>(oScreen, "ContinueText");
        oUI.m_oEndRunCrystalLevelText = child<TMPro.TextMeshProUGUI>(oScreen, "CrystalLevel");
        oUI.m_oEndRunCrystalExperienceText = child<TMPro.TextMeshProUGUI>(oScreen, "CrystalExperience");
        oUI.m_oEndRunEarthglassPiecesLeftText = child<TMPro.TextMeshProUGUI>(oScreen, "PiecesLeft");
        oUI.m_oEndRunCrystalExpBarFill = child<Plugins.Animate_UI_Materials.GraphicPropertyOverrideFloat>(oScreen, "ExpBar");
        oUI.m_oCrystalJewelUnlock = child<Transform>(oScreen, "JewelUnlock").gameObject;
        oUI.m_oEndRunInfo = child<Transform>(oScreen, "EndRunInfo").gameObject;
        oUI.m_oEndRunUnlocksRoot = child<Transform>(oScreen, "Unlocks");
        GameObject oUnlockTemplate = prefab<EndRunUnlock>("EndRunUnlock");
        oUnlockTemplate.GetComponent<EndRunUnlock>().m_oImage = child<Image>(oUnlockTemplate.transform, "Icon");
        set(oUnlockTemplate.GetComponent<EndRunUnlock>(), "m_aoOnCreateEvents", new GameObject[5]);
        oUI.m_oEndRunUnlockTemplate = oUnlockTemplate;

        // The end-run screen: stats (the map travelled), crystal level-up, unlocks, then back to the hub
        StateMachine oEndRun = new GameObject("EndRun").AddComponent<StateMachine>();
        // The end-run machine starts disabled; the flow enters it at Stats through the node's
        // conditional transition.
        oEndRun.enabled = false;
        State oStats = child<State>(oEndRun.transform, "Stats");
        State oCrystal = child<State>(oEndRun.transform, "Crystal");
        State oUnlocks = child<State>(oEndRun.transform, "Unlocks");
        State oHub = child<State>(oEndRun.transform, "Hub");
        EndRunMapModule oMapModule = child<EndRunMapModule>(oStats.transform, "MapModule");
        // Each node-kind prefab field and the connection field get their own template with an Icon
        // image, so the map module can draw any node of the run.
        foreach (string sField in new[] { "m_oInitialNodePrefab", "m_oDefaultNodePrefab", "m_oFirstBossNodePrefab", "m_oSecondBossNodePrefab", "m_oThirdBossNodePrefab", "m_oNodeConnectionPrefab" })
        {
            GameObject oItem = prefab<EndRunMapItem>(sField);
            set(oItem.GetComponent<EndRunMapItem>(), "m_oIcon", child<Image>(oItem.transform, "Icon"));
            set(oMapModule, sField, oItem);
        }
        // The map module draws inside these limits and places its items under the m_oParent child,
        // which the test later counts.
        foreach (string sField in new[] { "m_oTopLimit", "m_oBottomLimit", "m_oLeftLimit", "m_oRightLimit", "m_oParent" })
        {
            set(oMapModule, sField, child<Transform>(oStats.transform, sField));
        }
        // Stats shows for 0.5 s, then Crystal turns pieces into levels, then Unlocks opens entries
        // every 0.1 s and leads on to Hub.
        EndRunShowStats oShowStats = oStats.gameObject.AddComponent<EndRunShowStats>();
        set(oShowStats, "m_oMapModule", oMapModule);
        set(oShowStats, "m_oNextState", oCrystal);
        set(oShowStats, "m_fDuration", 0.5f);
        oCrystal.gameObject.AddComponent<EndRunCrystalLevelup>().m_oNextState = oUnlocks;
        EndRunUnlocks oOpen = oUnlocks.gameObject.AddComponent<EndRunUnlocks>();
        oOpen.m_oNextState = oHub;
        set(oOpen, "m_fDelta", 0.1f);

        // The node's end, lost: the node's machine starts at its last state and the run ends
        DataManager.SaveDataRun.m_iEarthglassPieces = 25;
        // The defeat recorded here is what the node's conditional transition reads to choose the
        // end-run path over the map.
        StateMachineSingleton<CombatManager>.Instance.m_oCombatData = new CombatData();
        StateMachineSingleton<CombatManager>.Instance.m_oCombatData.setDefeat();
        GameObject oNodeEnd = new GameObject("NodeEnd");
        oNodeEnd.SetActive(false);
        State oEndNode = oNodeEnd.AddComponent<StateMachine>();
        TransitionToConditional oConditional = child<TransitionToConditional>(oEndNode.transform, "TransitionToConditional");
        set(oConditional, "m_oTransitionToMap", oScene.m_oUpdateMap);
        set(oConditional, "m_oTransitionToEndRun", oStats);
        // Activating the node object only after both targets are set starts its machine with the
        // transition fully wired.
        oNodeEnd.SetActive(true);

        // 200 frames carry the flow through Stats and Crystal into Unlocks.
        EngineLoop.runFrames(200);
        Assert.True(oUnlocks.enabled);
        // Escape on the unlock screen must not pause the game.
        EngineLoop.hold("Escape");
        EngineLoop.runFrame();
        Assert.False(StateMachineSingleton<PauseManager>.Instance.isGamePaused());
        // Stats drew the travelled map, so at least one item sits under m_oParent.
        Assert.NotEqual(0, oStats.transform.Find("m_oParent").childCount);
        Assert.Equal(1, DataManager.SaveDataProgression.m_iCrystalLevel);
        Assert.Equal(15, DataManager.SaveDataProgression.m_iCrystalExp);
        Assert.Equal(0, DataManager.SaveDataRun.m_iEarthglassPieces);
        Assert.Contains("unlock_hero", DataManager.SaveDataProgression.m_asUnlocks);
        // The file is read back from disk to show the level, experience and unlock were saved, not
        // only held in memory.
        SaveDataProgression oSaved = JsonUtility.FromJson<SaveDataProgression>(System.IO.File.ReadAllText(DataManager.getSavePath(DataManager.PROGRESSION_FILE)));
        Assert.Contains("unlock_hero", oSaved.m_asUnlocks);
        Assert.Equal((1, 15), (oSaved.m_iCrystalLevel, oSaved.m_iCrystalExp));
        Assert.True(oUI.m_oEndRunUnlocksRoot.GetChild(0).GetComponent<EndRunUnlock>().isOpened());

        // Adds the continue button to EventSystem.standInHits as what the UI pointer hits, so it
        // is the target before UISubmit is held.
        EventSystem.standInHits.Add(oUI.m_oEndRunContinueButton.gameObject);
        EngineLoop.runFrame();
        EngineLoop.hold("UISubmit");
        // Two frames let the submit reach the button and the machine move on to Hub.
        EngineLoop.runFrames(2);
        Assert.True(oHub.enabled);
        Assert.Empty(EngineLoop.exceptions);
    }
}
