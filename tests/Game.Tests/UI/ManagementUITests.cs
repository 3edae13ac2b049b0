/*
 * Checks that the management HUD's resource texts show the current run's holdings during a run,
 * and show the first act's starting resources and the progression strands after a scene load to
 * the main menu. The test builds the managers by hand and wires each ResourcesPopUp to its own
 * TextMeshPro text through makeResource. It then calls updateTexts directly in each location.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ManagementUITests : GameTest
{
    private static ResourcesPopUp makeResource(Transform _oParent)
    {
        GameObject l_oObject = new GameObject("resource");
        l_oObject.transform.SetParent(_oParent);
        ResourcesPopUp l_oResource = l_oObject.AddComponent<ResourcesPopUp>();
        l_oResource.m_oText = l_oObject.AddComponent<TextMeshProUGUI>();
        return l_oResource;
    }

    [Fact]
    public void resourceModuleShowsTheRunHoldingsAndInTheMenuTheActStartingResources()
    {
        GameObject l_oManagers = new GameObject("managers");
        l_oManagers.AddComponent<DataManager>().createEmptySaveData();
        l_oManagers.AddComponent<GameCommon>();
        GameplayManager l_oGameplay = l_oManagers.AddComponent<GameplayManager>();
        ActManager l_oActs = l_oManagers.AddComponent<ActManager>();
        l_oActs.m_aoActs.Add(new ActManager.ActClass { m_eAct = eActs.First, m_iInitialGold = 20, m_iInitialScrap = 9 });
        // The HUD object stays inactive as the scene keeps it until shown: its Awake wants the whole HUD
        GameObject l_oHud = new GameObject("managementUI");
        l_oHud.SetActive(false);
        ManagementUI l_oUI = l_oHud.AddComponent<ManagementUI>();
        l_oUI.m_oGold = makeResource(l_oHud.transform);
        l_oUI.m_oFood = makeResource(l_oHud.transform);
        l_oUI.m_oBooze = makeResource(l_oHud.transform);
        l_oUI.m_oWood = makeResource(l_oHud.transform);
        l_oUI.m_oHerbs = makeResource(l_oHud.transform);
        l_oUI.m_oScrap = makeResource(l_oHud.transform);
        l_oUI.m_oEarthglassPieces = makeResource(l_oHud.transform);
        l_oUI.m_oStrandsOfTime = makeResource(l_oHud.transform);

        GameCommon.CurrentRun.addMaterials(emItem.Gold, 12);
        GameCommon.CurrentRun.consumeMaterials(emItem.Gold, 5);
        // Food starts empty, and after consuming 3 it is still shown as 0 rather than a negative
        // number.
        GameCommon.CurrentRun.consumeMaterials(emItem.Food, 3);
        GameCommon.CurrentRun.addMaterials(emItem.StrandsOfTime, 3);
        DataManager.SaveDataProgression.m_iStrandsOfTime = 4;
        l_oUI.updateTexts();
        Assert.Equal("7", l_oUI.m_oGold.m_oText.text);
        Assert.Equal("0", l_oUI.m_oFood.m_oText.text);
        // During a run, strands show 7, which is the 3 held by the run plus the 4 in progression.
        Assert.Equal("7", l_oUI.m_oStrandsOfTime.m_oText.text);

        // Both objects are kept across the scene load, so the same managers and HUD still exist
        // afterwards.
        Object.DontDestroyOnLoad(l_oManagers);
        Object.DontDestroyOnLoad(l_oHud);
        SceneManager.LoadScene("intro_scene");
        EngineLoop.runFrame();
        // In the main menu, gold and scrap come from the first act's 20 and 9, earthglass shows 0,
        // and strands come from progression alone, 4.
        l_oGameplay.setGameLocation(eGameLocation.MainMenu);
        l_oUI.updateTexts();
        Assert.Equal("20", l_oUI.m_oGold.m_oText.text);
        Assert.Equal("9", l_oUI.m_oScrap.m_oText.text);
        Assert.Equal("0", l_oUI.m_oEarthglassPieces.m_oText.text);
        Assert.Equal("4", l_oUI.m_oStrandsOfTime.m_oText.text);
        Assert.Empty(EngineLoop.exceptions);
    }
}
