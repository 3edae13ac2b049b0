using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CompendiumTests : GameTest
{
    /// <summary>
    /// Sets each named field through set, in order, so a name given twice keeps its last value. It
    /// returns the object itself so fills can nest inside other fills.
    /// </summary>
    private static T filled<T>(T _oObject, params (string, object)[] _aoFields)
    {
        foreach ((string l_sField, object l_oValue) in _aoFields)
        {
            set(_oObject, l_sField, l_oValue);
        }
        return _oObject;
    }

    // A knowledge grid of cells, each cell's element with its texts, icon, progress, and its start and unlock events (the icon shows once unlocked)
    private static KnowledgeGridComponent knowledgeGrid(Component _oParent, int _iCells, out CompendiumKnowledgeElement[] _aoElements)
    {
        KnowledgeGridComponent l_oGrid = HubScene.add<KnowledgeGridComponent>("knowledgeGrid", _oParent);
        KnowledgeGridCellComponent[] l_aoCells = new KnowledgeGridCellComponent[_iCells];
        _aoElements = new CompendiumKnowledgeElement[_iCells];
        for (int i = 0; i < _iCells; i++)
        {
            l_aoCells[i] = HubScene.add<KnowledgeGridCellComponent>("cell", l_oGrid);
            // The cell object starts inactive, so a cell shows only once the fill gives it
            // knowledge. With three cells and two entries, the third stays hidden.
            GameObject l_oCellObject = HubScene.child("cellObject", l_aoCells[i], false);
            CompendiumKnowledgeElement l_oElement = _aoElements[i] = HubScene.add<CompendiumKnowledgeElement>("element", l_oCellObject.transform);
            // One icon is shared by both events: the start event switches it off and the unlock
            // event switches it on, so only reached knowledge shows its icon.
            Image l_oIcon = HubScene.add<Image>("icon", l_oElement);
            filled(l_oElement, ("m_oConditionText", HubScene.add<TextMeshProUGUI>("condition", l_oElement)), ("m_oRewardText", HubScene.add<TextMeshProUGUI>("reward", l_oElement)),
                ("m_oIconImage", l_oIcon), ("m_oProgressFill", HubScene.add<Image>("progress", l_oElement)), ("m_oProgressText", HubScene.add<TextMeshProUGUI>("progressText", l_oElement)),
                ("m_oOnStartEvent", filled(HubScene.add<ActivateImageEvent>("onStart", l_oElement), ("m_oImage", l_oIcon), ("m_bActivate", false)).gameObject),
                ("m_oOnUnlockEvent", filled(HubScene.add<ActivateImageEvent>("onUnlock", l_oElement), ("m_oImage", l_oIcon), ("m_bActivate", true)).gameObject));
            filled(l_aoCells[i], ("m_oCellObject", l_oCellObject), ("m_oKnowledgeElement", l_oElement));
        }
        filled(l_oGrid, ("m_aoCells", l_aoCells));
        return l_oGrid;
    }

    // The crystal's knowledge as the game holds it: one entry per title and condition
    private static void crystalKnowledge(params (string, Condition)[] _aoKnowledge)
    {
        GameObject l_oKnowledge = new GameObject("knowledge");
        foreach ((string l_sTitle, Condition l_oCondition) in _aoKnowledge)
        {
            // The condition text is the title with "?" appended, which the first test reads back
            // as "Apprentice I?". Field names are looked up by reflection and must match the
            // declared spelling exactly.
            filled(HubScene.add<EntityKnowledgeCombat>(l_sTitle, l_oKnowledge.transform), ("m_sTitle", l_sTitle), ("m_sConditionDrescription", l_sTitle + "?"), ("m_oCondition", l_oCondition));
        }
        set(SceneSingleton<GameCommon>.Instance.EntityKnowledgeController, "m_oParent", l_oKnowledge);
    }

    // The crystal page's UI under its page state: description, avatar, skills, knowledge with its tabs (the first tab's On state fills the apprentice grid), jewels and runes
    private static CompendiumCrystalKnowledgeUI crystalPage(State _oPage, int _iCells, out CompendiumKnowledgeElement[] _aoElements)
    {
        CompendiumCrystalPageUIComponent l_oUI = HubScene.add<CompendiumCrystalPageUIComponent>("crystalPageUI", _oPage);
        StateMachine l_oTabStates = HubScene.add<StateMachine>("apprenticeTab", l_oUI);
        State l_oTabOff = HubScene.add<State>("off", l_oTabStates);
        State l_oTabOn = HubScene.add<State>("on", l_oTabStates);
        ButtonToggleComponent l_oTab = filled(HubScene.add<ButtonToggleComponent>("tab", l_oUI), ("m_oOnState", l_oTabOn), ("m_oOffState", l_oTabOff));
        // The grid hangs on the tab's On state, so it is filled only once that tab turns on.
        FillKnowledgeGridEvent l_oFill = filled(l_oTabOn.gameObject.AddComponent<FillKnowledgeGridEvent>(), ("m_oKnowledgeGridComponent", knowledgeGrid(l_oUI, _iCells, out _aoElements)));
        // Only the apprentice event has a grid; the proficient, expert and master events are bare,
        // so these tests reach the apprentice tier alone.
        CompendiumCrystalKnowledgeUI l_oKnowledgeUI = filled(new CompendiumCrystalKnowledgeUI(), ("m_oKnowledgeLevelField", HubScene.add<TextMeshProUGUI>("knowledgeLevel", l_oUI)),
            ("m_oKnowledgeTabs", filled(HubScene.add<ButtonToggleStripComponent>("tabs", l_oUI), ("m_aoButtons", new[] { l_oTab }))), ("m_oFillApprenticeKnowledgeGridEvent", l_oFill),
            ("m_oFillProficientKnowledgeGridEvent", HubScene.add<FillKnowledgeGridEvent>("proficient", l_oUI)), ("m_oFillExpertKnowledgeGridEvent", HubScene.add<FillKnowledgeGridEvent>("expert", l_oUI)),
            ("m_oFillMasterKnowledgeGridEvent", HubScene.add<FillKnowledgeGridEvent>("master", l_oUI)));
        // The skill grid gets an empty cell array, so the skills UI has no cells to fill.
        filled(l_oUI, ("m_oDescriptionField", HubScene.add<TextMeshProUGUI>("description", l_oUI)), ("m_oAvatar", HubScene.add<CompendiumCrystalAvatar>("avatar", l_oUI)),
            ("m_oCrystalSkillsUI", filled(new CompendiumCrystalSkillsUI(), ("m_oSkillGridComponent", filled(HubScene.add<SkillGridComponent>("skills", l_oUI), ("m_aoCells", new SkillGridCellComponent[0]))))),
            ("m_oCrystalKnowledgeUI", l_oKnowledgeUI),
            ("m_oJewelsAndRunesUI", filled(new CompendiumCrystalJewelsAndRunesUI(), ("m_oCompendiumOpenJewelsScreenEvent", HubScene.add<CompendiumOpenJewelsScreenEvent>("jewels", l_oUI)),
                ("m_oCompendiumOpenRunesScreenEvent", HubScene.add<CompendiumOpenRunesScreenEvent>("runes", l_oUI)))));
        // The page component comes last, once its UI is complete. Callers keep the book inactive
        // here, so it wakes only when the book is activated.
        filled(_oPage.gameObject.AddComponent<CompendiumCrystalPageComponent>(), ("m_oUI", l_oUI));
        return l_oKnowledgeUI;
    }

    private static string text(object _oObject, string _sField)
    {
        // Throws if the field is missing or does not hold a TextMeshProUGUI.
        return ((TextMeshProUGUI)HubScene.get(_oObject, _sField)).text;
    }

    [Fact]
    public void theCompendiumsCrystalPageShowsTheKnowledgeTheProgressionSaveHasReached()
    {
        HubScene.boot(() => HubScene.crystalPrefab());
        // One run played meets the condition below, which asks for at least one run (comparison
        // value 1).
        DataManager.SaveDataProgression.m_iRunsPlayed = 1;
        HubScene.add<Campfire>("campfire", null, false);
        // Added inactive so its marker pages are set before it wakes. The empty page list gives it
        // no markers to navigate.
        CompendiumManager l_oCompendium = HubScene.add<CompendiumManager>("compendium", null, false);
        set(l_oCompendium.MarkersManager, "m_aoMarkerPages", new CompendiumMarkersManager.MarkerPageNavigationPair[0]);
        l_oCompendium.gameObject.SetActive(true);
        // The crystal's first knowledge: reached once a run has been played
        NumberOfRunComparisonCondition l_oCondition = new NumberOfRunComparisonCondition();
        set(l_oCondition, "m_fValue", 1f);
        set(l_oCondition, "m_eType", System.Enum.Parse(typeof(ValueComparison).GetNestedType("eComparison", System.Reflection.BindingFlags.NonPublic), "GreaterOrEqual"));
        crystalKnowledge(("Apprentice I", l_oCondition));

        // The book: the crystal page, its knowledge tab (its On state fills the apprentice grid)
        StateMachine l_oBook = HubScene.add<StateMachine>("compendiumBook", null, false);
        State l_oPage = HubScene.add<State>("crystalPage", l_oBook);
        CompendiumCrystalKnowledgeUI l_oKnowledgeUI = crystalPage(l_oPage, 1, out CompendiumKnowledgeElement[] l_aoElements);
        CompendiumKnowledgeElement l_oElement = l_aoElements[0];
        l_oBook.gameObject.SetActive(true);
        // Several frames pass so the book's states settle and the tab's On state runs its fill
        // before the texts are read.
        EngineLoop.runFrames(4);

        // One reached entry gives knowledge level 1, shown with its tier name.
        Assert.Equal("1 (Apprentice)", text(l_oKnowledgeUI, "m_oKnowledgeLevelField"));
        Assert.True(l_oElement.gameObject.activeInHierarchy);
        Assert.Equal("Apprentice I?", text(l_oElement, "m_oConditionText"));
        // Progress reads reached over required: one run played against a value of 1.
        Assert.Equal("1/1", text(l_oElement, "m_oProgressText"));
        Assert.Empty(EngineLoop.exceptions);
    }

    // A component shown through states of its own machine (markers, arrows): one state per field
    private static T switched<T>(string _sName, Component _oParent, params string[] _asStates) where T : Component
    {
        T l_oComponent = HubScene.add<T>(_sName, _oParent);
        // Each state is named after the field it fills. isIn reads a state's enabled flag to tell
        // which one the machine is in.
        StateMachine l_oStates = HubScene.add<StateMachine>("states", l_oComponent);
        foreach (string l_sState in _asStates)
        {
            set(l_oComponent, l_sState, HubScene.add<State>(l_sState, l_oStates));
        }
        return l_oComponent;
    }

    // One page of the book's marker strip: a marker per page, crystal first
    private static CompendiumMarkerComponent[] markerStrip(CompendiumMarkerDoubleStripComponent _oStrips, string _sField, bool _bLeft)
    {
        CompendiumMarkerStripComponent l_oStrip = HubScene.add<CompendiumMarkerStripComponent>(_sField, _oStrips);
        // Two markers per side, with IDs 0 and 1, matching the crystal page and the second page in
        // the marker-page pairs.
        CompendiumMarkerComponent[] l_aoMarkers = new CompendiumMarkerComponent[2];
        for (int i = 0; i < l_aoMarkers.Length; i++)
        {
            l_aoMarkers[i] = filled(switched<CompendiumMarkerComponent>("marker" + i, l_oStrip, "m_oInvisibleState", "m_oCurrentState", "m_oOtherState"), ("m_eMarkerID", (CompendiumMarkerEnum)i));
        }
        filled(l_oStrip, ("m_aoMarkers", l_aoMarkers), ("m_bIsLeftPage", _bLeft));
        set(_oStrips, _sField, l_oStrip);
        return l_aoMarkers;
    }

    // A page of the book: its state with its navigation (its marker)
    private static CompendiumPageNavigationComponent page(StateMachine _oBook, string _sName, int _iMarker)
    {
        State l_oPage = HubScene.add<State>(_sName, _oBook);
        // The navigation sits on the page's own state object, so the test reaches the page's State
        // through GetComponent.
        return filled(l_oPage.gameObject.AddComponent<CompendiumPageNavigationComponent>(), ("m_eMarker", (CompendiumMarkerEnum)_iMarker));
    }

    // What the pointer clicks: a cursor target on a selectable target, or one playing its click events
    private static CursorTarget button(Component _oSelectable, GameObject _oOnClick = null)
    {
        // Added inactive and activated once its target and click events are set, so it wakes with
        // both.
        CursorTarget l_oButton = HubScene.add<CursorTarget>("button", null, false);
        // With no selectable target, the click is left to the click events alone.
        l_oButton.m_goSelectableTarget = _oSelectable != null ? _oSelectable.gameObject : null;
        l_oButton.m_oOnCursorClick = _oOnClick;
        l_oButton.gameObject.SetActive(true);
        return l_oButton;
    }

    private static bool isIn(Component _oSwitched, string _sState)
    {
        // The enabled state is taken as the one its machine is in.
        return ((State)HubScene.get(_oSwitched, _sState)).enabled;
    }

    [Fact]
    public void theCompendiumOpensAtItsMarkerPagesOnAndBackAndShowsTheEnemiesTheProgressionSaveHasSeen()
    {
        HubScene.boot(() => HubScene.crystalPrefab());
        HubScene.add<Campfire>("campfire", null, false);
        // Both entities stay inactive; they serve only as the entities the conditions compare.
        GameEntity l_oGoblin = HubScene.entity("goblin"), l_oTroll = HubScene.entity("troll");
        l_oGoblin.ID = "goblin";
        l_oTroll.ID = "troll";
        DataManager.SaveDataProgression.m_dEntitySeen["goblin"] = true;
        crystalKnowledge(("Apprentice I", filled(new EnemySeenComparison(), ("m_oEntity", l_oGoblin))), ("Apprentice II", filled(new EnemySeenComparison(), ("m_oEntity", l_oTroll))));

        // The book (closed, its exit state, first), its crystal and second pages, the markers of both page sides, the arrows
        StateMachine l_oBook = HubScene.add<StateMachine>("compendiumBook", null, false);
        State l_oClosed = HubScene.add<State>("closed", l_oBook);
        CompendiumPageNavigationComponent l_oCrystalPage = page(l_oBook, "crystalPage", 0), l_oSecondPage = page(l_oBook, "secondPage", 1);
        // Three cells for two entries, so the third must stay hidden.
        CompendiumCrystalKnowledgeUI l_oKnowledgeUI = crystalPage(l_oCrystalPage.GetComponent<State>(), 3, out CompendiumKnowledgeElement[] l_aoElements);
        // Inactive until both strips are set, so it wakes with them.
        CompendiumMarkerDoubleStripComponent l_oStrips = HubScene.add<CompendiumMarkerDoubleStripComponent>("markers", null, false);
        CompendiumMarkerComponent[] l_aoLeft = markerStrip(l_oStrips, "m_oLeftPageStrip", true), l_aoRight = markerStrip(l_oStrips, "m_oRightPageStrip", false);
        l_oStrips.gameObject.SetActive(true);
        CompendiumNavigationArrowComponent l_oPrev = switched<CompendiumNavigationArrowComponent>("prev", null, "m_oEnabledState", "m_oDisabledState");
        CompendiumNavigationArrowComponent l_oNext = switched<CompendiumNavigationArrowComponent>("next", null, "m_oEnabledState", "m_oDisabledState");
        CompendiumManager l_oCompendium = HubScene.add<CompendiumManager>("compendium", null, false);
        // Each marker ID is paired with the page it opens, and these IDs match the markers' own.
        filled(l_oCompendium.MarkersManager, ("m_oMarkersStrip", l_oStrips), ("m_aoMarkerPages", new[]
        {
            new CompendiumMarkersManager.MarkerPageNavigationPair { m_eMarker = (CompendiumMarkerEnum)0, m_oPageNavigationComponent = l_oCrystalPage },
            new CompendiumMarkersManager.MarkerPageNavigationPair { m_eMarker = (CompendiumMarkerEnum)1, m_oPageNavigationComponent = l_oSecondPage },
        }));
        filled(l_oCompendium.NavigationButtonsManager, ("m_oExitState", l_oClosed), ("m_oPrevPageArrow", l_oPrev), ("m_oNextPageArrow", l_oNext));
        l_oCompendium.gameObject.SetActive(true);
        l_oBook.gameObject.SetActive(true);
        EngineLoop.runFrame();

        // Opened at the crystal's marker: the crystal page, its marker current, the next one on the other side, only the next arrow
        HubScene.click(button(l_aoLeft[0]));
        EngineLoop.runFrame();
        Assert.True(l_oCrystalPage.GetComponent<State>().enabled);
        // On the crystal page its marker is current on the left. Later pages' markers show as
        // other on the right, and each marker is invisible on the side it does not use.
        Assert.True(isIn(l_aoLeft[0], "m_oCurrentState") && isIn(l_aoLeft[1], "m_oInvisibleState") && isIn(l_aoRight[0], "m_oInvisibleState") && isIn(l_aoRight[1], "m_oOtherState"));
        // The first page has no previous page, so only the next arrow is enabled.
        Assert.True(isIn(l_oPrev, "m_oDisabledState") && isIn(l_oNext, "m_oEnabledState"));
        Assert.Equal("1 (Apprentice)", text(l_oKnowledgeUI, "m_oKnowledgeLevelField"));
        // The unreached entry shows an empty progress text and no icon.
        Assert.Equal(new[] { "1/1", "" }, new[] { text(l_aoElements[0], "m_oProgressText"), text(l_aoElements[1], "m_oProgressText") });
        Assert.True(((Image)HubScene.get(l_aoElements[0], "m_oIconImage")).enabled);
        Assert.False(((Image)HubScene.get(l_aoElements[1], "m_oIconImage")).enabled);
        Assert.False(l_aoElements[2].gameObject.activeInHierarchy);

        // The next arrow turns to the second page, the previous arrow back; the crystal's avatar is taken from the cache
        HubScene.click(button(null, filled(HubScene.add<CompendiumNavigationPageEvent>("toNext"), ("m_eNavigationDirection", System.Enum.ToObject(typeof(CompendiumNavigationPageEvent).GetNestedType("NavigationDiretion", System.Reflection.BindingFlags.NonPublic), 1))).gameObject));
        EngineLoop.runFrame();
        Assert.True(l_oSecondPage.GetComponent<State>().enabled && !l_oCrystalPage.GetComponent<State>().enabled);
        // On the second page, the crystal's marker moves to other on the left.
        Assert.True(isIn(l_aoLeft[0], "m_oOtherState") && isIn(l_aoLeft[1], "m_oCurrentState") && isIn(l_aoRight[1], "m_oInvisibleState"));
        Assert.True(isIn(l_oPrev, "m_oEnabledState") && isIn(l_oNext, "m_oDisabledState"));
        HubScene.click(button(null, HubScene.add<CompendiumNavigationPageEvent>("toPrevious").gameObject));
        EngineLoop.runFrame();
        Assert.True(l_oCrystalPage.GetComponent<State>().enabled);
        // Coming back to the crystal page leaves a single crystal body under the avatar, not one
        // per visit.
        Assert.Single(Object.FindObjectOfType<CompendiumCrystalAvatar>().GetComponentsInChildren<CrystalBody>(true));

        // The exit button closes the book
        HubScene.click(button(HubScene.add<CompendiumExitButton>("exit")));
        // No extra frame here: the click's own two frames already close the book.
        Assert.True(l_oClosed.enabled && !l_oCrystalPage.GetComponent<State>().enabled);
        Assert.Empty(EngineLoop.exceptions);
    }
}
