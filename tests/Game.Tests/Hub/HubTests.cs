/*
 * End-to-end tests of Xander Tower: each builds the scene with HubScene, activates the main-menu
 * state machine, runs frames until the tower is reached, then presses the start button or drags a
 * hero. The checks read the progression and run saves from disk or memory and confirm EngineLoop
 * caught no exception. The order of setup matters: prefabs go in boot's callback, save flags are
 * changed after boot has loaded the empty save, and the menu is activated last.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class HubTests : GameTest
{
    // Xander Tower with the crystal and a warrior, the tutorial over, its formation behind the tower's in-game cinematics (first_visit)
    private static HubScreenState tower(out FormationComponent _oFormation, out PlayInGameCinematicState _oCinematics, out State _oStartRun)
    {
        HubScene.boot(() =>
        {
            HubScene.crystalPrefab();
            HubScene.heroPrefab("warrior", (eAdventurerClass)1);
        });
        // Set after boot, because boot loads the empty save, and before the menu is activated.
        DataManager.SaveDataProgression.m_bTutorialActive = false;
        HubScreenState l_oTower = HubScene.hub(out _oStartRun);
        _oFormation = (FormationComponent)HubScene.get(l_oTower, "m_oFormationComponent");
        _oCinematics = HubScene.towerCinematic(l_oTower, _oFormation.GetComponent<State>());
        return l_oTower;
    }

    [Fact]
    public void theStartButtonOfXanderTowerStartsANewRunSaveWithTheChosenParty()
    {
        HubScreenState l_oTower = tower(out FormationComponent l_oFormation, out _, out State l_oStartRun);
        // The act's 20 initial gold is what the new run save is expected to hold.
        SceneSingleton<ActManager>.Instance.m_aoActs[0].m_iInitialGold = 20;
        // Activating the tower's parent state machine starts the menu, and with it the cinematics
        // state placed first under the tower.
        l_oTower.transform.parent.gameObject.SetActive(true);
        Assert.True(HubScene.runUntil(() => l_oFormation.isEnabledAndRunning(), 200));
        // Two members: the crystal and the warrior.
        Assert.Equal(2, l_oFormation.EntitiesInFormation.Length);

        HubScene.click((CursorTarget)HubScene.get(l_oTower, "m_oStartRunButton"));
        // The click moves the menu from the tower to the startRun state.
        Assert.True(l_oStartRun.enabled);
        Assert.False(l_oTower.enabled);
        SaveDataRun l_oRun = JsonUtility.FromJson<SaveDataRun>(File.ReadAllText(DataManager.getSavePath(DataManager.RUN_FILE)));
        Assert.True(l_oRun.m_bRunStarted);
        Assert.Equal(new[] { "crystal", "warrior" }, l_oRun.m_aoCharacters.ConvertAll(c => c.ID));
        Assert.Equal(20, l_oRun.m_iGold);
        // -1 means no map node is current yet; the map test expects 0 once ToMap has generated the
        // map.
        Assert.Equal(-1, l_oRun.m_iCurrentNodeIndex);
        // The cinematic seen is counted as done in the progression save: it will not play again
        SaveDataProgression l_oProgression = JsonUtility.FromJson<SaveDataProgression>(File.ReadAllText(DataManager.getSavePath(DataManager.PROGRESSION_FILE)));
        // The list holds exactly one name, so the cinematic seen here is recorded once.
        Assert.Equal(new[] { "first_visit" }, l_oProgression.m_asCinematicsInGameDone);
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void aLaterVisitWithTheFirstVisitSeenReachesTheTowerAndItsStartButtonStartsARun()
    {
        HubScreenState l_oTower = tower(out FormationComponent l_oFormation, out _, out State l_oStartRun);
        // Marking first_visit seen before activation checks that the tower is still reached when
        // nothing new is left to play.
        DataManager.SaveDataProgression.m_asCinematicsInGameDone.Add("first_visit");
        l_oTower.transform.parent.gameObject.SetActive(true);
        Assert.True(HubScene.runUntil(() => l_oFormation.isEnabledAndRunning(), 200));

        HubScene.click((CursorTarget)HubScene.get(l_oTower, "m_oStartRunButton"));
        Assert.True(l_oStartRun.enabled);
        Assert.True(JsonUtility.FromJson<SaveDataRun>(File.ReadAllText(DataManager.getSavePath(DataManager.RUN_FILE))).m_bRunStarted);
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void theNewCinematicsOfAVisitPlayAndThenTheTowerIsReachedThoughTheLastOneWasSeen()
    {
        HubScreenState l_oTower = tower(out FormationComponent l_oFormation, out PlayInGameCinematicState l_oCinematics, out _);
        // xander_speaks is already seen; the expected order keeps it first, then appends
        // first_visit and ayanur_arrives in child order, with no duplicate of xander_speaks.
        DataManager.SaveDataProgression.m_asCinematicsInGameDone.Add("xander_speaks");
        HubScene.cinematic("ayanur_arrives", l_oCinematics);
        HubScene.cinematic("xander_speaks", l_oCinematics);
        l_oTower.transform.parent.gameObject.SetActive(true);
        // A larger bound than the other tests, since two cinematics play before the formation
        // runs.
        Assert.True(HubScene.runUntil(() => l_oFormation.isEnabledAndRunning(), 600));

        HubScene.click((CursorTarget)HubScene.get(l_oTower, "m_oStartRunButton"));
        Assert.Equal(new[] { "xander_speaks", "first_visit", "ayanur_arrives" }, DataManager.SaveDataProgression.m_asCinematicsInGameDone);
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void anArcQueuedByATowerCinematicForTheNextRunIsTriggeredInTheRunStarted()
    {
        HubScreenState l_oTower = tower(out FormationComponent l_oFormation, out PlayInGameCinematicState l_oCinematics, out _);
        // GetComponentInChildren with true also searches inactive children; at this point
        // first_visit is the only cinematic, so the arc is attached to it.
        TriggerCinematicAct l_oArc = l_oCinematics.GetComponentInChildren<InGameCinematic>(true).gameObject.AddComponent<TriggerCinematicAct>();
        set(l_oArc, "m_eArc", (eArc)2);
        set(l_oArc, "m_eArcTriggerEvent", eArcTriggerEvent.onWin);
        set(l_oArc, "m_eTrigger", TriggerCinematicAct.Trigger.OnStartNewRun);
        l_oTower.transform.parent.gameObject.SetActive(true);
        Assert.True(HubScene.runUntil(() => l_oFormation.isEnabledAndRunning(), 200));

        HubScene.click((CursorTarget)HubScene.get(l_oTower, "m_oStartRunButton"));
        SaveDataRun l_oRun = JsonUtility.FromJson<SaveDataRun>(File.ReadAllText(DataManager.getSavePath(DataManager.RUN_FILE)));
        // The arc is counted once for act First and onWin in the run save, and the GameplayManager
        // queue is empty after the new run starts.
        Assert.Equal(1, l_oRun.m_aoArcTriggersThisRun.getArcEventTriggeredTimes((eArc)2, eActs.First, eArcTriggerEvent.onWin));
        Assert.Empty(SceneSingleton<GameplayManager>.Instance.m_aoArcsToTriggerOnStartNewRun);
        Assert.Empty(EngineLoop.exceptions);
    }

    // A hero of the tower's spot: where it stands when not in the party
    private static AdventurerHUBPositionComponent towerSpot(HubScreenState _oTower, GameEntity _oPrefab, float _fX)
    {
        // The spot is a child of the tower at x = _fX, and its instantiate data ties the prefab to
        // the spot's own transform.
        AdventurerHUBPositionComponent l_oSpot = HubScene.add<AdventurerHUBPositionComponent>(_oPrefab.ID + "Spot", _oTower);
        l_oSpot.transform.position = new Vector3(_fX, 0f, 0f);
        set(l_oSpot.InstantiatePositionData, "m_oEntity", _oPrefab);
        set(l_oSpot.InstantiatePositionData, "m_oPosition", l_oSpot.transform);
        return l_oSpot;
    }

    private static void pointAt(GameEntity _oEntity)
    {
        // Places the entity's cursor target under the pointer like click does, but presses nothing
        // and leaves the hit in place, so the hover lasts over the following frames.
        Ray l_oRay = SceneSingleton<GameplayManager>.Instance.m_oManagementCamera.ScreenPointToRay(Input.mousePosition);
        CursorTarget l_oTarget = _oEntity.m_oSelectable.m_oCursorTarget;
        l_oTarget.gameObject.layer = Layers.ms_iLayerSelectable;
        l_oTarget.transform.position = l_oRay.origin + l_oRay.direction * 5f;
        Physics.standInHits.Clear();
        Physics.standInHits.Add(l_oTarget.GetComponent<BoxCollider>() ?? l_oTarget.gameObject.AddComponent<BoxCollider>());
    }

    [Fact]
    public void draggingAHeroFromTheTowerOntoOneOfThePartyChoosesItForTheRun()
    {
        // Filled in by the boot callback, then read by the test.
        GameEntity l_oWarrior = null, l_oRogue = null;
        HubScene.boot(() =>
        {
            HubScene.crystalPrefab();
            l_oWarrior = HubScene.heroPrefab("warrior", (eAdventurerClass)1);
            l_oRogue = HubScene.heroPrefab("rogue", (eAdventurerClass)2);
            // The rogue stays an adventurer but leaves the initial party; unlocking its class
            // below lets the tower show it.
            SceneSingleton<ContentManager>.Instance.m_aoInitialParty.Remove(l_oRogue);
        });
        DataManager.SaveDataProgression.m_bTutorialActive = false;
        DataManager.SaveDataProgression.m_aeClassesUnlocked.Add((eAdventurerClass)2);
        HubScreenState l_oTower = HubScene.hub(out State l_oStartRun);
        set(l_oTower, "m_aoEntitiesToSpawn", new[] { l_oWarrior, l_oRogue });
        set(l_oTower, "m_aoAdventurerPositionPair", new[] { towerSpot(l_oTower, l_oWarrior, 10f), towerSpot(l_oTower, l_oRogue, 12f) });
        set(l_oTower, "m_oEntitiesParent", l_oTower.transform);
        FormationComponent l_oFormation = (FormationComponent)HubScene.get(l_oTower, "m_oFormationComponent");
        set(l_oFormation, "m_bAddedDisableUnlockedHeroes", true);
        // New idle and drag states go under towerIdle; idle passes to drag, and drag returns to
        // idle both by its transition and on a successful drop.
        State l_oTowerState = l_oFormation.GetComponent<State>();
        State l_oIdle = HubScene.add<State>("idle", l_oTowerState);
        UpdateXanderTowerIdle l_oIdleUpdate = l_oIdle.gameObject.AddComponent<UpdateXanderTowerIdle>();
        State l_oDrag = HubScene.add<State>("drag", l_oTowerState);
        UpdateXanderTowerDrag l_oDragUpdate = l_oDrag.gameObject.AddComponent<UpdateXanderTowerDrag>();
        set(l_oIdleUpdate, "m_oTransitionTo", l_oDrag);
        set(l_oIdleUpdate, "m_oFormation", l_oFormation);
        set(l_oIdleUpdate, "m_oHubScreenState", l_oTower);
        set(l_oDragUpdate, "m_oTransitionTo", l_oIdle);
        set(l_oDragUpdate, "m_oOnEndDragSuccesful", l_oIdle);
        set(l_oDragUpdate, "m_oFormation", l_oFormation);
        set(l_oDragUpdate, "m_oHubScreen", l_oTower);
        // The pop-up is built on an inactive root object; the test later finds a copy of it under
        // the tower.
        XanderTowerCharacterInfoPopUp l_oPopUp = HubScene.add<XanderTowerCharacterInfoPopUp>("heroPopUp", null, false);
        foreach (string l_sText in new[] { "m_oNameText", "m_oClassText", "m_oLifeText" })
        {
            set(l_oPopUp, l_sText, HubScene.add<TMPro.TextMeshProUGUI>(l_sText, l_oPopUp));
        }
        set(l_oPopUp, "m_oSkillsParent", HubScene.child("skills", l_oPopUp).transform);
        set(l_oPopUp, "m_oCampfireSkillsParent", HubScene.child("campfireSkills", l_oPopUp).transform);
        set(l_oPopUp, "m_oCanvasAnimation", l_oPopUp.gameObject.AddComponent<CanvasAnimationComponent>());
        set(l_oPopUp, "m_oCollider", l_oPopUp.gameObject.AddComponent<PolygonCollider2D>());
        // The tower's update is given the pop-up and the tower as the parent for pop-ups it shows.
        UpdateXanderTower l_oTowerUpdate = l_oTowerState.GetComponent<UpdateXanderTower>();
        set(l_oTowerUpdate, "m_oHeroPopUp", l_oPopUp);
        set(l_oTowerUpdate, "m_oPopUpsParent", l_oTower.transform);
        // The cinematics lead into towerIdle, whose child idle state is awaited next.
        HubScene.towerCinematic(l_oTower, l_oTowerState);
        l_oTower.transform.parent.gameObject.SetActive(true);
        Assert.True(HubScene.runUntil(() => l_oIdle.enabled, 200));
        GameEntity l_oRogueInTower = System.Array.Find(l_oTower.CurrentEntitiesShowed, e => e.ID == "rogue");
        GameEntity l_oWarriorInParty = System.Array.Find(l_oFormation.EntitiesInFormation, e => e.ID == "warrior");
        // Checks that the rogue, left out of the party, is shown in the tower.
        Assert.True(l_oRogueInTower.gameObject.activeInHierarchy);

        // A second over the rogue shows its pop-up; then pick it up and let it go over the warrior of the party
        pointAt(l_oRogueInTower);
        // The hover time to activate is 1, set in hub(), so the pop-up only appears after some
        // frames of pointing.
        Assert.True(HubScene.runUntil(() => l_oTower.GetComponentInChildren<XanderTowerCharacterInfoPopUp>() != null, 90));
        XanderTowerCharacterInfoPopUp l_oShown = l_oTower.GetComponentInChildren<XanderTowerCharacterInfoPopUp>();
        Assert.Equal("UI/mainName_rogue", ((TMPro.TextMeshProUGUI)HubScene.get(l_oShown, "m_oNameText")).text);
        // Life "10" comes from the base life set in entityPrefab.
        Assert.Equal("10", ((TMPro.TextMeshProUGUI)HubScene.get(l_oShown, "m_oLifeText")).text);
        // Holding accept for one frame over the rogue picks it up; pointing at the warrior and
        // running three frames drops it there.
        EngineLoop.hold("UISubmit");
        EngineLoop.runFrame();
        pointAt(l_oWarriorInParty);
        EngineLoop.runFrames(3);
        // Cleared so the warrior is no longer under the pointer.
        Physics.standInHits.Clear();
        Assert.True(l_oIdle.enabled);
        // The rogue took the warrior's place in the chosen party, after the crystal.
        Assert.Equal(new[] { "crystal", "rogue" }, DataManager.SaveDataProgression.m_aoInitialCharactersChosen.ConvertAll(c => c.ID));

        HubScene.click((CursorTarget)HubScene.get(l_oTower, "m_oStartRunButton"));
        // The run started from the new choice carries the same two characters.
        Assert.Equal(new[] { "crystal", "rogue" }, DataManager.SaveDataRun.m_aoCharacters.ConvertAll(c => c.ID));
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void theStartButtonTakesTheNewRunToTheFirstStateOfItsGeneratedMap()
    {
        HubScene.boot(() =>
        {
            HubScene.crystalPrefab();
            HubScene.heroPrefab("warrior", (eAdventurerClass)1);
        });
        DataManager.SaveDataProgression.m_bTutorialActive = false;
        HubScreenState l_oTower = HubScene.hub(out State l_oStartRun);
        // The run's first state goes to the map of the same game scene (ToMap), which generates the new run's map
        l_oStartRun.gameObject.AddComponent<ToMap>();
        // The managers object is found by name; MapScene builds the map states and manager from it
        // and ManagementUI.
        GameObject l_oManagers = GameObject.Find("managers");
        l_oManagers.AddComponent<Deb>();
        MapScene l_oMap = new MapScene(l_oManagers, SceneSingleton<ManagementUI>.Instance);
        l_oTower.transform.parent.gameObject.SetActive(true);
        // No towerCinematic here, so the tower's cinematics parent is the empty child from hub()
        // and a few frames are enough before clicking.
        EngineLoop.runFrames(3);

        HubScene.click((CursorTarget)HubScene.get(l_oTower, "m_oStartRunButton"));
        Assert.True(HubScene.runUntil(() => l_oMap.m_oUpdateMap.enabled, 30));
        // The generated map has more nodes than MapScene.COLUMNS, and its first node is current.
        Assert.True(l_oMap.m_oManager.MapNodes.Count > MapScene.COLUMNS);
        Assert.Same(l_oMap.m_oManager.MapNodes[0], l_oMap.m_oManager.CurrentNode);
        Assert.Equal(eGameLocation.Map, SceneSingleton<GameplayManager>.Instance.getGameLocation());
        // The saved node index is 0 here, against -1 when the run has not reached the map.
        Assert.Equal(0, JsonUtility.FromJson<SaveDataRun>(File.ReadAllText(DataManager.getSavePath(DataManager.RUN_FILE))).m_iCurrentNodeIndex);
        Assert.Empty(EngineLoop.exceptions);
    }
}
