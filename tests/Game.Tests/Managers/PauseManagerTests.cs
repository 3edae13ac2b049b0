using UnityEngine;
using Xunit;

public class PauseManagerTests : GameTest
{
    public PauseManagerTests()
    {
        Utils.unpause();
    }

    private static State addState(Transform _oParent, string _sName)
    {
        GameObject l_oObject = new GameObject(_sName);
        l_oObject.transform.SetParent(_oParent, false);
        return l_oObject.AddComponent<State>();
    }

    [Fact]
    public void pauseStatePausesTimeEscapeResumesItAndOptionsKeepItPaused()
    {
        TimerManager l_oTimers = new GameObject("TimerManager").AddComponent<TimerManager>();
        new GameObject("GameStateManager").AddComponent<GameStateManager>();
        // UI singletons the pause path only reads: found while asleep, as their Awake needs the whole UI.
        GameObject l_oUIRoot = new GameObject("UI");
        l_oUIRoot.SetActive(false);
        l_oUIRoot.AddComponent<CursorManager>();
        l_oUIRoot.AddComponent<PopUpManager>();
        ManagementUI l_oUI = l_oUIRoot.AddComponent<ManagementUI>();
        l_oUI.m_oPauseCombatControls = new GameObject("PauseCombatControls");
        l_oUI.m_oPauseContinueButton = new GameObject("ContinueButton").AddComponent<CursorTarget>();
        l_oUI.m_oPauseOptionsButton = new GameObject("OptionsButton").AddComponent<CursorTarget>();
        l_oUI.m_oPauseAbandonButton = new GameObject("AbandonButton").AddComponent<CursorTarget>();
        l_oUI.m_oPauseExitButton = new GameObject("ExitButton").AddComponent<CursorTarget>();

        GameObject l_oRoot = new GameObject("PauseManager");
        l_oRoot.SetActive(false);
        PauseManager l_oPause = l_oRoot.AddComponent<PauseManager>();
        State l_oRunning = addState(l_oRoot.transform, "Running");
        l_oRunning.gameObject.AddComponent<PauseGame>().m_bPauseOrUnpause = false;
        State l_oPaused = addState(l_oRoot.transform, "Paused");
        l_oPaused.gameObject.AddComponent<PauseGame>().m_bPauseOrUnpause = true;
        State l_oOptions = addState(l_oRoot.transform, "Options");
        UpdatePause l_oUpdatePause = l_oPaused.gameObject.AddComponent<UpdatePause>();
        l_oUpdatePause.m_oNextState = l_oRunning;
        typeof(UpdatePause).GetField("m_oOptionsState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(l_oUpdatePause, l_oOptions);
        l_oRoot.SetActive(true);
        EngineLoop.runFrames(2);
        Assert.True(l_oRunning.enabled);
        Assert.False(l_oPause.isGamePaused());

        Timer l_oTimer = new Timer(1f, eType.StopWhenPaused);
        l_oTimer.start();
        EngineLoop.runFrames(6);
        l_oPaused.changeToMe();
        EngineLoop.runFrame();
        Assert.True(l_oPause.isGamePaused());
        Assert.Equal(0f, Time.timeScale);
        Assert.True(StateMachineSingleton<GameStateManager>.Instance.isPaused);
        Assert.False(l_oUI.m_oPauseCombatControls.activeSelf);
        EngineLoop.runFrames(60);
        Assert.Equal(7f / 60f, l_oTimer.getTime(), 3);

        EngineLoop.hold("Escape");
        EngineLoop.runFrame();
        Assert.True(l_oRunning.enabled);
        Assert.False(l_oPaused.enabled);
        EngineLoop.runFrame();
        Assert.False(l_oPause.isGamePaused());
        Assert.Equal(1f, Time.timeScale);
        Assert.True(StateMachineSingleton<GameStateManager>.Instance.isPlaying);
        EngineLoop.runFrame();
        Assert.Equal(8f / 60f, l_oTimer.getTime(), 3);

        l_oPaused.changeToMe();
        EngineLoop.runFrame();
        CursorManager.TargetClicked = l_oUI.m_oPauseOptionsButton;
        EngineLoop.runFrame();
        Assert.True(l_oOptions.enabled);
        Assert.True(l_oPause.isGamePaused());
        Assert.Equal(0f, Time.timeScale);
        Assert.Empty(EngineLoop.exceptions);
    }
}
