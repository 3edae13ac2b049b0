using System.IO;
using UnityEngine;
using Xunit;

public class HubTests : GameTest
{
    [Fact]
    public void theStartButtonOfXanderTowerStartsANewRunSaveWithTheChosenParty()
    {
        HubScene.boot(() =>
        {
            HubScene.crystalPrefab();
            HubScene.heroPrefab("warrior", (eAdventurerClass)1);
        });
        SceneSingleton<ActManager>.Instance.m_aoActs[0].m_iInitialGold = 20;
        DataManager.SaveDataProgression.m_bTutorialActive = false;
        SceneSingleton<GameCommon>.Instance.m_oFormationRotation = new GameObject("formationRotation").transform;

        // The main menu: Xander Tower with its buttons, its formation and the run's first state
        StateMachine l_oMenu = HubScene.add<StateMachine>("mainMenu", null, false);
        HubScreenState l_oTower = HubScene.add<HubScreenState>("xanderTower", l_oMenu);
        State l_oStartRun = HubScene.add<State>("startRun", l_oMenu);
        State l_oIdle = HubScene.add<State>("towerIdle", l_oTower);
        HubScene.set(l_oTower.gameObject.AddComponent<MainMenuPrepareHubTimedEvent>(), "m_oHUBState", l_oTower);
        CursorTarget l_oStart = HubScene.add<CursorTarget>("startRunButton", l_oTower);
        HubScene.set(l_oTower, "m_oStartRunButton", l_oStart);
        foreach (string l_sButton in new[] { "m_oJewelButton", "m_oCrystalRunesButton", "m_oAyanurCraftsButton", "m_oBackToMainMenu" })
        {
            CursorTarget l_oButton = HubScene.add<CursorTarget>(l_sButton, l_oTower);
            if (l_sButton == "m_oBackToMainMenu")
            {
                HubScene.set(l_oIdle.gameObject.AddComponent<UpdateXanderTower>(), "m_oBackToMainMenuCursotTarget", l_oButton);
            }
            else
            {
                HubScene.set(l_oTower, l_sButton, l_oButton);
            }
        }
        foreach (string l_sIcon in new[] { "m_oNewJewelIcon", "m_oAvailableRuneIcon", "m_oAyanurCraftsAvailableToBuyIcon" })
        {
            HubScene.set(l_oTower, l_sIcon, HubScene.child(l_sIcon, l_oTower));
        }
        HubScene.set(l_oTower, "m_aoEntitiesToSpawn", new GameEntity[0]);
        HubScene.set(l_oTower, "m_oCinematicsParent", HubScene.child("cinematics", l_oTower).transform);
        HubScene.set(l_oTower, "m_oStartRunState", l_oStartRun);
        FormationComponent l_oFormation = l_oIdle.gameObject.AddComponent<FormationComponent>();
        HubScene.set(l_oFormation, "m_eGetCharactersFrom", FormationComponent.eOrigin.Progression);
        HubScene.set(l_oFormation, "m_bIsInUI", false);
        l_oFormation.m_oFormationRoot = HubScene.child("formationRoot", l_oTower).transform;
        HubScene.set(l_oFormation, "m_oFormationRing", HubScene.child("ring", l_oTower));
        HubScene.set(l_oTower, "m_oFormationComponent", l_oFormation);
        l_oMenu.gameObject.SetActive(true);
        EngineLoop.runFrames(3);
        Assert.Equal(2, l_oFormation.EntitiesInFormation.Length);

        HubScene.click(l_oStart);
        Assert.True(l_oStartRun.enabled);
        Assert.False(l_oTower.enabled);
        SaveDataRun l_oRun = JsonUtility.FromJson<SaveDataRun>(File.ReadAllText(DataManager.getSavePath(DataManager.RUN_FILE)));
        Assert.True(l_oRun.m_bRunStarted);
        Assert.Equal(new[] { "crystal", "warrior" }, l_oRun.m_aoCharacters.ConvertAll(c => c.ID));
        Assert.Equal(20, l_oRun.m_iGold);
        Assert.Equal(-1, l_oRun.m_iCurrentNodeIndex);
        Assert.Empty(EngineLoop.exceptions);
    }
}
