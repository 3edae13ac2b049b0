using UnityEngine;
using Xunit;

public class BarkTests : GameTest
{
    [Fact]
    public void aCinematicBarkShowsItsTextAboveTheBarkerUntilItsTimeIsOver()
    {
        HubScene.add<BarkManager>("BarkManager");
        GameEntity l_oXander = HubScene.entity("xander");
        l_oXander.gameObject.SetActive(true);
        StateMachine l_oScene = HubScene.add<StateMachine>("scene", null, false);
        State l_oCinematic = HubScene.add<State>("cinematic", l_oScene);
        State l_oAfter = HubScene.add<State>("after", l_oScene);
        BarkCinematicEvent l_oBark = l_oCinematic.gameObject.AddComponent<BarkCinematicEvent>();
        l_oBark.m_bDebug = true;
        l_oBark.m_sDebugText = "Hold the line!";
        l_oBark.m_oEntityReference = new GameEntityReference(l_oXander);
        set(l_oBark, "m_bWaitForBarkGone", true);
        set(l_oBark, "m_oTransitionTo", l_oAfter);
        l_oScene.gameObject.SetActive(true);

        EngineLoop.runFrames(2);
        GameObject l_oPopUp = l_oXander.m_oElementUI.m_oBarksPopUp.gameObject;
        Assert.True(l_oPopUp.activeSelf);
        Assert.Equal("Hold the line!", l_oPopUp.GetComponentInChildren<TMPro.TMP_Text>().text);
        Assert.False(l_oAfter.enabled);

        // 2 s and 0.05 s a character later the bark is gone and the cinematic goes on
        EngineLoop.runFrames(170);
        Assert.False(l_oPopUp.activeSelf);
        Assert.True(l_oAfter.enabled);
        Assert.False(l_oCinematic.enabled);
        Assert.Empty(EngineLoop.exceptions);
    }
}
