using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CompendiumTests : GameTest
{
    private static T filled<T>(T _oObject, params (string, object)[] _aoFields)
    {
        foreach ((string l_sField, object l_oValue) in _aoFields)
        {
            HubScene.set(_oObject, l_sField, l_oValue);
        }
        return _oObject;
    }

    // One knowledge cell: its element's texts, icon and progress
    private static KnowledgeGridComponent knowledgeGrid(Component _oParent, out CompendiumKnowledgeElement _oElement)
    {
        KnowledgeGridComponent l_oGrid = HubScene.add<KnowledgeGridComponent>("knowledgeGrid", _oParent);
        KnowledgeGridCellComponent l_oCell = HubScene.add<KnowledgeGridCellComponent>("cell", l_oGrid);
        GameObject l_oCellObject = HubScene.child("cellObject", l_oCell, false);
        _oElement = HubScene.add<CompendiumKnowledgeElement>("element", l_oCellObject.transform);
        filled(_oElement, ("m_oConditionText", HubScene.add<TextMeshProUGUI>("condition", _oElement)), ("m_oRewardText", HubScene.add<TextMeshProUGUI>("reward", _oElement)),
            ("m_oIconImage", HubScene.add<Image>("icon", _oElement)), ("m_oProgressFill", HubScene.add<Image>("progress", _oElement)), ("m_oProgressText", HubScene.add<TextMeshProUGUI>("progressText", _oElement)));
        filled(l_oCell, ("m_oCellObject", l_oCellObject), ("m_oKnowledgeElement", _oElement));
        filled(l_oGrid, ("m_aoCells", new[] { l_oCell }));
        return l_oGrid;
    }

    [Fact]
    public void theCompendiumsCrystalPageShowsTheKnowledgeTheProgressionSaveHasReached()
    {
        HubScene.boot(() => HubScene.crystalPrefab());
        DataManager.SaveDataProgression.m_iRunsPlayed = 1;
        HubScene.add<Campfire>("campfire", null, false);
        CompendiumManager l_oCompendium = HubScene.add<CompendiumManager>("compendium", null, false);
        HubScene.set(l_oCompendium.MarkersManager, "m_aoMarkerPages", new CompendiumMarkersManager.MarkerPageNavigationPair[0]);
        l_oCompendium.gameObject.SetActive(true);
        // The crystal's first knowledge: reached once a run has been played
        GameObject l_oKnowledge = new GameObject("knowledge");
        EntityKnowledgeCombat l_oFirstRun = HubScene.add<EntityKnowledgeCombat>("apprentice", l_oKnowledge.transform);
        NumberOfRunComparisonCondition l_oCondition = new NumberOfRunComparisonCondition();
        HubScene.set(l_oCondition, "m_fValue", 1f);
        HubScene.set(l_oCondition, "m_eType", System.Enum.Parse(typeof(ValueComparison).GetNestedType("eComparison", System.Reflection.BindingFlags.NonPublic), "GreaterOrEqual"));
        filled(l_oFirstRun, ("m_sTitle", "Apprentice I"), ("m_sConditionDrescription", "Play a run"), ("m_oCondition", l_oCondition));
        HubScene.set(SceneSingleton<GameCommon>.Instance.EntityKnowledgeController, "m_oParent", l_oKnowledge);

        // The book: the crystal page, its knowledge tab (its On state fills the apprentice grid)
        StateMachine l_oBook = HubScene.add<StateMachine>("compendiumBook", null, false);
        State l_oPage = HubScene.add<State>("crystalPage", l_oBook);
        CompendiumCrystalPageUIComponent l_oUI = HubScene.add<CompendiumCrystalPageUIComponent>("crystalPageUI", l_oPage);
        StateMachine l_oTabStates = HubScene.add<StateMachine>("apprenticeTab", l_oUI);
        State l_oTabOff = HubScene.add<State>("off", l_oTabStates);
        State l_oTabOn = HubScene.add<State>("on", l_oTabStates);
        ButtonToggleComponent l_oTab = filled(HubScene.add<ButtonToggleComponent>("tab", l_oUI), ("m_oOnState", l_oTabOn), ("m_oOffState", l_oTabOff));
        FillKnowledgeGridEvent l_oFill = filled(l_oTabOn.gameObject.AddComponent<FillKnowledgeGridEvent>(), ("m_oKnowledgeGridComponent", knowledgeGrid(l_oUI, out CompendiumKnowledgeElement l_oElement)));
        CompendiumCrystalKnowledgeUI l_oKnowledgeUI = filled(new CompendiumCrystalKnowledgeUI(), ("m_oKnowledgeLevelField", HubScene.add<TextMeshProUGUI>("knowledgeLevel", l_oUI)),
            ("m_oKnowledgeTabs", filled(HubScene.add<ButtonToggleStripComponent>("tabs", l_oUI), ("m_aoButtons", new[] { l_oTab }))), ("m_oFillApprenticeKnowledgeGridEvent", l_oFill),
            ("m_oFillProficientKnowledgeGridEvent", HubScene.add<FillKnowledgeGridEvent>("proficient", l_oUI)), ("m_oFillExpertKnowledgeGridEvent", HubScene.add<FillKnowledgeGridEvent>("expert", l_oUI)),
            ("m_oFillMasterKnowledgeGridEvent", HubScene.add<FillKnowledgeGridEvent>("master", l_oUI)));
        filled(l_oUI, ("m_oDescriptionField", HubScene.add<TextMeshProUGUI>("description", l_oUI)), ("m_oAvatar", HubScene.add<CompendiumCrystalAvatar>("avatar", l_oUI)),
            ("m_oCrystalSkillsUI", filled(new CompendiumCrystalSkillsUI(), ("m_oSkillGridComponent", filled(HubScene.add<SkillGridComponent>("skills", l_oUI), ("m_aoCells", new SkillGridCellComponent[0]))))),
            ("m_oCrystalKnowledgeUI", l_oKnowledgeUI),
            ("m_oJewelsAndRunesUI", filled(new CompendiumCrystalJewelsAndRunesUI(), ("m_oCompendiumOpenJewelsScreenEvent", HubScene.add<CompendiumOpenJewelsScreenEvent>("jewels", l_oUI)),
                ("m_oCompendiumOpenRunesScreenEvent", HubScene.add<CompendiumOpenRunesScreenEvent>("runes", l_oUI)))));
        filled(l_oPage.gameObject.AddComponent<CompendiumCrystalPageComponent>(), ("m_oUI", l_oUI));
        l_oBook.gameObject.SetActive(true);
        EngineLoop.runFrames(4);

        Assert.Equal("1 (Apprentice)", ((TextMeshProUGUI)HubScene.get(l_oKnowledgeUI, "m_oKnowledgeLevelField")).text);
        Assert.True(l_oTabOn.enabled);
        Assert.True(l_oElement.gameObject.activeInHierarchy);
        Assert.Equal("Play a run", ((TextMeshProUGUI)HubScene.get(l_oElement, "m_oConditionText")).text);
        Assert.Equal("1/1", ((TextMeshProUGUI)HubScene.get(l_oElement, "m_oProgressText")).text);
        Assert.Empty(EngineLoop.exceptions);
    }
}
