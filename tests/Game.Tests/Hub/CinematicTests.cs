using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CinematicTests : GameTest
{
    // An in-game cinematic of the hub: a fade to black and back, each waiting for the fade manager
    private static InGameCinematic cinematic(string _sID, Component _oParent)
    {
        InGameCinematic l_oCinematic = HubScene.add<InGameCinematic>(_sID, _oParent);
        l_oCinematic.m_aoComponents = new List<Component>();
        HubScene.set(l_oCinematic, "m_oIdentifier", new Identifier(_sID));
        foreach (CinematicFade.eFade l_eFade in new[] { CinematicFade.eFade.HideScreen, CinematicFade.eFade.ShowScreen })
        {
            CinematicFade l_oFade = l_oCinematic.gameObject.AddComponent<CinematicFade>();
            HubScene.set(l_oFade, "m_eFade", l_eFade);
            HubScene.set(l_oFade, "m_fDuration", 0.5f);
            HubScene.set(l_oFade, "m_oColor", Color.black);
        }
        return l_oCinematic;
    }

    [Fact]
    public void aHubCinematicPlaysOnceThenHandsOnToTheHubAfterItsFades()
    {
        HubScene.boot();
        FadeManager l_oFade = HubScene.add<FadeManager>("fade", null, false);
        l_oFade.m_oOverlayImage = HubScene.add<Image>("overlay", l_oFade);
        l_oFade.gameObject.SetActive(true);
        DataManager.SaveDataProgression.m_asCinematicsInGameDone.Add("first_visit");
        StateMachine l_oHub = HubScene.add<StateMachine>("hub", null, false);
        PlayInGameCinematicState l_oCinematics = HubScene.add<PlayInGameCinematicState>("cinematics", l_oHub);
        l_oCinematics.m_aoComponents = new List<Component>();
        InGameCinematic l_oSeen = cinematic("first_visit", l_oCinematics);
        InGameCinematic l_oNew = cinematic("ayanur_arrives", l_oCinematics);
        HubScene.add<HubScreenState>("xanderTower", null, false);
        State l_oTower = HubScene.add<State>("towerIdle", l_oHub);
        HubScene.set(l_oCinematics, "m_oTransitionTo", l_oTower);
        l_oHub.gameObject.SetActive(true);

        EngineLoop.runFrames(2);
        Assert.True(l_oNew.enabled);
        Assert.False(l_oSeen.gameObject.activeSelf);

        // To black, then back: only then the tower
        Assert.True(HubScene.runUntil(() => l_oFade.CurrentColor.a == 1f, 120));
        Assert.True(l_oFade.m_oOverlayImage.gameObject.activeSelf);
        Assert.False(l_oTower.enabled);
        Assert.True(HubScene.runUntil(() => l_oTower.enabled, 120));
        Assert.False(l_oFade.m_oOverlayImage.gameObject.activeSelf);
        Assert.False(l_oNew.enabled);
        Assert.Empty(EngineLoop.exceptions);
    }
}
