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
        HubScreenState l_oTower = HubScene.hub(out State l_oStartRun);
        FormationComponent l_oFormation = (FormationComponent)HubScene.get(l_oTower, "m_oFormationComponent");
        l_oTower.transform.parent.gameObject.SetActive(true);
        EngineLoop.runFrames(3);
        Assert.Equal(2, l_oFormation.EntitiesInFormation.Length);

        HubScene.click((CursorTarget)HubScene.get(l_oTower, "m_oStartRunButton"));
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
