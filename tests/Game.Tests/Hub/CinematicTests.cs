/*
 * These tests build cinematic scenes from state machines with HubScene helpers, switch on the root
 * machine, then run the engine loop frame by frame until a target state is enabled or a frame
 * budget runs out. They check what played, what was skipped, the fade overlay, the shown flags and
 * the consent flag. Each test ends by requiring that EngineLoop.exceptions is empty. The two intro
 * tests share introScene, which wires a CinematicManager with one single-play intro and an intro,
 * consent, main menu machine.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CinematicTests : GameTest
{
    [Fact]
    public void aHubCinematicPlaysOnceThenHandsOnToTheHubAfterItsFades()
    {
        HubScene.boot();
        FadeManager l_oFade = HubScene.fadeManager();
        // Marked as done before its cinematic exists, so the cinematics state must skip it: it
        // stays inactive and its m_bHasBeenShown stays false.
        DataManager.SaveDataProgression.m_asCinematicsInGameDone.Add("first_visit");
        // Built switched off; it is switched on only after every child state and the transition
        // target are wired.
        StateMachine l_oHub = HubScene.add<StateMachine>("hub", null, false);
        PlayInGameCinematicState l_oCinematics = HubScene.add<PlayInGameCinematicState>("cinematics", l_oHub);
        l_oCinematics.m_aoComponents = new List<Component>();
        // The order is seen, new, last: the seen one is skipped, the new one plays first, and the
        // last one plays after the fade.
        InGameCinematic l_oSeen = HubScene.cinematic("first_visit", l_oCinematics);
        InGameCinematic l_oNew = HubScene.cinematic("ayanur_arrives", l_oCinematics);
        InGameCinematic l_oLast = HubScene.cinematic("xander_speaks", l_oCinematics);
        HubScene.add<HubScreenState>("xanderTower", null, false);
        State l_oTower = HubScene.add<State>("towerIdle", l_oHub);
        set(l_oCinematics, "m_oTransitionTo", l_oTower);
        l_oHub.gameObject.SetActive(true);

        // Two frames are enough for the first unseen cinematic to be enabled.
        EngineLoop.runFrames(2);
        Assert.True(l_oNew.enabled);
        Assert.False(l_oSeen.gameObject.activeSelf);

        // To black, then back: only then the tower
        Assert.True(HubScene.runUntil(() => l_oFade.CurrentColor.a == 1f, 120));
        // At full black the overlay is shown and the tower is still off: the hand-off waits for
        // the fade back.
        Assert.True(l_oFade.m_oOverlayImage.gameObject.activeSelf);
        Assert.False(l_oTower.enabled);
        Assert.True(HubScene.runUntil(() => l_oLast.enabled, 120));
        Assert.False(l_oNew.enabled);
        Assert.False(l_oTower.enabled);

        // The last one played, the tower follows
        Assert.True(HubScene.runUntil(() => l_oTower.enabled, 200));
        // The tower is enabled only once the overlay is hidden again.
        Assert.False(l_oFade.m_oOverlayImage.gameObject.activeSelf);
        Assert.False(l_oLast.enabled);
        // Both played cinematics carry the shown flag; the one marked done beforehand never does.
        Assert.True((bool)HubScene.get(l_oNew, "m_bHasBeenShown") && (bool)HubScene.get(l_oLast, "m_bHasBeenShown"));
        Assert.False((bool)HubScene.get(l_oSeen, "m_bHasBeenShown"));
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void anInGameCinematicOutsideThePreGameScenesEndsAfterItsFadesAndHandsOn()
    {
        // The game's main scene, where the map and the nodes run
        new GameObject("SystemManager").AddComponent<SystemManager>();
        HubScene.fadeManager();
        // One frame runs before isInPreGameScenes is checked, so the new SystemManager has gone
        // through a frame first.
        EngineLoop.runFrame();
        Assert.False(GameUtils.isInPreGameScenes());
        StateMachine l_oMap = HubScene.add<StateMachine>("map", null, false);
        PlayInGameCinematicState l_oCinematics = HubScene.add<PlayInGameCinematicState>("cinematics", l_oMap);
        l_oCinematics.m_aoComponents = new List<Component>();
        InGameCinematic l_oCinematic = HubScene.cinematic("map_intro", l_oCinematics);
        State l_oMapIdle = HubScene.add<State>("mapIdle", l_oMap);
        set(l_oCinematics, "m_oTransitionTo", l_oMapIdle);
        l_oMap.gameObject.SetActive(true);

        // With no boot or hub screen, the budget is 200 frames, enough for both fades and the
        // hand-off.
        Assert.True(HubScene.runUntil(() => l_oMapIdle.enabled, 200));
        Assert.False(l_oCinematic.enabled);
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void aHubCinematicWhoseBranchesAreAllUnmetSkipsThemAndHandsOnToTheHub()
    {
        HubScene.boot();
        HubScene.fadeManager();
        StateMachine l_oHub = HubScene.add<StateMachine>("hub", null, false);
        PlayInGameCinematicState l_oCinematics = HubScene.add<PlayInGameCinematicState>("cinematics", l_oHub);
        l_oCinematics.m_aoComponents = new List<Component>();
        InGameCinematic l_oCinematic = HubScene.cinematic("ayanur_arrives", l_oCinematics);
        // After its fades, one of two branches by the party's size; neither is met by an empty party
        SelectSequencedState l_oSelect = l_oCinematic.gameObject.AddComponent<SelectSequencedState>();
        // SequencedStateOption is non-public, so its instances are made by reflection and stored
        // in an Array of that exact type rather than object[], to match the field's element type.
        System.Type l_oOptionType = typeof(SelectSequencedState).GetNestedType("SequencedStateOption", System.Reflection.BindingFlags.NonPublic);
        System.Array l_aoOptions = System.Array.CreateInstance(l_oOptionType, 2);
        SequencedState[] l_aoBranches = new SequencedState[2];
        for (int i = 0; i < 2; i++)
        {
            l_aoBranches[i] = HubScene.add<SequencedState>("branch" + i, l_oCinematic);
            object l_oOption = System.Activator.CreateInstance(l_oOptionType);
            set(l_oOption, "m_oSequencedState", l_aoBranches[i]);
            set(l_oOption, "m_oCondition", new PartySizeCondition { m_bMinSize = true, m_iMinSize = 2 + i });
            l_aoOptions.SetValue(l_oOption, i);
        }
        set(l_oSelect, "m_aoOptions", l_aoOptions);
        HubScene.add<HubScreenState>("xanderTower", null, false);
        State l_oTower = HubScene.add<State>("towerIdle", l_oHub);
        set(l_oCinematics, "m_oTransitionTo", l_oTower);
        l_oHub.gameObject.SetActive(true);

        // The budget is 300 frames; if no branch is picked, the tower must still take over after
        // the fades.
        Assert.True(HubScene.runUntil(() => l_oTower.enabled, 300));
        Assert.False(l_aoBranches[0].gameObject.activeSelf || l_aoBranches[1].gameObject.activeSelf);
        Assert.Empty(EngineLoop.exceptions);
    }

    // The intro scene: the intro (one fragment of the given length), the analytics consent, then the main menu
    private static (CinematicFragment, State) introScene(float _fDuration)
    {
        HubScene.boot();
        CinematicManager l_oManager = HubScene.add<CinematicManager>("cinematics", null, false);
        // The manager's "cinematics" child becomes its m_oParent, and the intro's holder is placed
        // under that child.
        Transform l_oCinematics = HubScene.child("cinematics", l_oManager).transform;
        set(l_oManager, "m_oParent", l_oCinematics);
        set(l_oManager, "m_aoDisableOnCinematic", new GameObject[0]);
        // With m_bOnlyPlayOnce set, canBeShown turns false once the intro has played, as the skip
        // test checks.
        SingleCinematic l_oIntro = HubScene.add<SingleCinematic>("intro", HubScene.child("intro", l_oCinematics).transform, false);
        set(l_oIntro, "m_bOnlyPlayOnce", true);
        set(l_oIntro, "m_eCinematicGroup", eCinematicGroup.Intro);
        set(l_oIntro, "m_eCinematicType", eCinematic.StartAct1);
        CinematicFragment l_oFragment = HubScene.add<CinematicFragment>("fragment", l_oIntro, false);
        set(l_oFragment, "m_fDuration", _fDuration);
        l_oManager.gameObject.SetActive(true);

        StateMachine l_oScene = HubScene.add<StateMachine>("introScene", null, false);
        UpdateIntroCinematic l_oIntroState = HubScene.add<UpdateIntroCinematic>("intro", l_oScene);
        State l_oConsent = HubScene.add<State>("consent", l_oScene);
        State l_oMainMenu = HubScene.add<State>("mainMenu", l_oScene);
        set(l_oIntroState, "m_oNextState", l_oConsent);
        set(l_oIntroState, "m_bEnabled", true);
        set(l_oIntroState, "m_fTimeToSkip", 0.5f);
        set(l_oIntroState, "m_oSkipGO", HubScene.child("skip", l_oIntroState, false));
        set(l_oIntroState, "m_oLoadImage", HubScene.add<Image>("load", l_oIntroState));
        // Consent hands on to the main menu; both intro tests expect m_bSendAnalyticsData to be
        // true once the menu is reached.
        UpdateAnalyticsConsent l_oAnalyticsConsent = l_oConsent.gameObject.AddComponent<UpdateAnalyticsConsent>();
        l_oAnalyticsConsent.m_oNextState = l_oMainMenu;
        HubScene.add<RiftAnalytics.AnalyticsManager>("analytics", null, false);
        l_oScene.gameObject.SetActive(true);
        return (l_oFragment, l_oMainMenu);
    }

    [Fact]
    public void theIntroCinematicPlaysOnceIsCountedAndHoldingAKeySkipsItToTheNextState()
    {
        (CinematicFragment l_oFragment, State l_oMainMenu) = introScene(30f);
        // After ten frames the manager has started the intro, which counts one play of StartAct1.
        EngineLoop.runFrames(10);
        Assert.True(l_oFragment.gameObject.activeSelf);
        Assert.Equal(1, SceneSingleton<CinematicManager>.Instance.getCinematicTypeTimesPlayed(eCinematic.StartAct1));
        Assert.False(l_oFragment.GetComponentInParent<SingleCinematic>().canBeShown());

        Assert.True(HubScene.runUntil(() =>
        {
            // Space is held inside the predicate, so the key stays down on every frame runUntil
            // checks.
            EngineLoop.hold("Space");
            return l_oMainMenu.enabled;
        }, 60));
        Assert.False(l_oFragment.gameObject.activeSelf);
        Assert.True(DataManager.SaveDataOptions.m_bSendAnalyticsData);
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void theIntroWatchedToItsEndHandsOnToTheConsentThenTheMainMenu()
    {
        (CinematicFragment l_oFragment, State l_oMainMenu) = introScene(0.5f);
        // Unlike the skip test, no key is pressed here; the fragment ends on its own and the flow
        // goes on through consent.
        Assert.True(HubScene.runUntil(() => l_oMainMenu.enabled, 300));
        Assert.False(l_oFragment.gameObject.activeSelf);
        Assert.True(DataManager.SaveDataOptions.m_bSendAnalyticsData);
        Assert.Empty(EngineLoop.exceptions);
    }
}
