/*
 * Tests pausing during a node. pauseScene builds the game scene with Playing, Paused and Options
 * pause states and a HUD pause screen. The constructor then starts a seeded run and travels to the
 * first node, with sceneLoaded hooks that build the node scene and its dialogues. Each test holds
 * inputs through EngineLoop, runs frames and checks several things: pause state, Time.timeScale, a
 * pause-aware timer, the options and run files on disk, gamepad menu navigation and the end of an
 * abandoned run.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The pause during a node: the pause button enters the game's paused state (PauseManager's states), whose screen
// and menu continue, open the options, abandon the run or save and exit it, by mouse or by gamepad.
public class PauseTests : GameTest
{
    /// <summary>
    /// Built once per test instance; the tests read its manager, its save-and-exit, update-map and
    /// end-run states, and its startRun.
    /// </summary>
    private readonly MapScene m_oScene;
    private readonly ManagementUI m_oUI;

    /// <summary>
    /// Resolves a named child through MapScene.child using the component's transform, so callers
    /// can pass any component rather than its Transform.
    /// </summary>
    private static T child<T>(Component _oParent, string _sName) where T : Component
    {
        return MapScene.child<T>(_oParent.transform, _sName);
    }

    // The game scene (map, node managers) with its menus, timers, pause states and the HUD's pause screen
    internal static MapScene pauseScene()
    {
        // Starts from the node tests' main scene and adds the managers and dialogue pieces that
        // the pause path and the node's entry dialogue read.
        MapScene oScene = NodeTests.mainScene();
        new GameObject("MenuManager").AddComponent<MenuManager>();
        new GameObject("TimerManager").AddComponent<TimerManager>();
        new GameObject("GameOptionsManager").AddComponent<GameOptionsManager>();
        SceneSingleton<SoundManager>.Instance.m_oLootWindowAppearSound = ScriptableObject.CreateInstance<SoundUnit>();
        DialogueManager oDialogues = SceneSingleton<DialogueManager>.Instance;
        set(oDialogues, "m_oDialogueCanvas", oDialogues.gameObject.AddComponent<Canvas>());
        set(oDialogues, "m_oVisual", new GameObject("DialogueVisual"));
        oDialogues.m_oDialogueTitle = child<TMPro.TextMeshProUGUI>(oDialogues, "Title");

        PauseManager oPause = StateMachineSingleton<PauseManager>.Instance;
        State oPlaying = child<State>(oPause, "Playing");
        // Playing's PauseGame gets false and Paused's keeps the field's default. The tests then
        // expect Time.timeScale 0 while paused and 1 after leaving the pause.
        oPlaying.gameObject.AddComponent<PauseGame>().m_bPauseOrUnpause = false;
        State oPaused = child<State>(oPause, "Paused");
        oPaused.gameObject.AddComponent<PauseGame>();
        State oOptions = child<State>(oPause, "Options");
        // Paused leaves to Playing, or to Options through the options button. Options goes back to
        // Paused through its previous state, which is why the game is still paused after the
        // options screen's Back button.
        UpdatePause oUpdate = oPaused.gameObject.AddComponent<UpdatePause>();
        oUpdate.m_oNextState = oPlaying;
        set(oUpdate, "m_oOptionsState", oOptions);
        set(oOptions.gameObject.AddComponent<UpdatePauseOptions>(), "m_oPreviousState", oPaused);
        GameStateManager oGameState = new GameObject("GameStateManager").AddComponent<GameStateManager>();
        oGameState.m_oPlayingState = oPlaying;
        oGameState.m_oPausedState = oPaused;

        // The pause screen: a menu of four buttons, then the options screen
        ManagementUI oUI = SceneSingleton<ManagementUI>.Instance;
        oUI.m_oPauseScreen = new GameObject("PauseScreen");
        oUI.m_oPauseScreen.AddComponent<Menu>();
        // Button order Continue, Options, Abandon, Exit. The gamepad test starts on Continue and
        // presses down twice to reach Abandon, so reordering these breaks it.
        MenuModule oButtons = child<MenuModule>(oUI.m_oPauseScreen.transform, "Buttons");
        oUI.m_oPauseContinueButton = button(oButtons, "Continue");
        oUI.m_oPauseOptionsButton = button(oButtons, "Options");
        oUI.m_oPauseAbandonButton = button(oButtons, "Abandon");
        oUI.m_oPauseExitButton = button(oButtons, "Exit");
        oUI.m_oPauseCombatControls = child<Transform>(oUI.m_oPauseScreen.transform, "CombatControls").gameObject;
        // Starts hidden; the tests expect Escape to show it and a second Escape or Continue to
        // hide it.
        oUI.m_oPauseScreen.SetActive(false);
        oUI.m_oPauseOptionsScreen = new GameObject("PauseOptionsScreen");
        oUI.m_oPauseOptionsMusicSlider = child<Slider>(oUI.m_oPauseOptionsScreen.transform, "Music");
        oUI.m_oPauseOptionsSFXSlider = child<Slider>(oUI.m_oPauseOptionsScreen.transform, "SFX");
        // With a maximum of 10, the first test sets the music slider to 3 and expects 0.3 in the
        // saved options file.
        oUI.m_oPauseOptionsMusicSlider.maxValue = oUI.m_oPauseOptionsSFXSlider.maxValue = 10f;
        oUI.m_oPauseOptionsBackButton = child<CursorTarget>(oUI.m_oPauseOptionsScreen.transform, "Back");
        GameObject oTeamScreen = new GameObject("TeamScreen");
        oTeamScreen.SetActive(false);
        oUI.m_oTeamScreen = oTeamScreen.AddComponent<TeamScreenNS>();
        return oScene;
    }

    public PauseTests()
    {
        m_oScene = pauseScene();
        m_oUI = SceneSingleton<ManagementUI>.Instance;
        // Into the first node of a new run, its entry dialogue waiting for the player
        RandomUtils.initializeSeed("RUN", 4242);
        m_oScene.startRun(false);
        // The hooks build the node scene and its dialogues as the node scene loads. They are
        // removed in finally, even when travel throws, so later scene loads are not rebuilt by
        // them.
        SceneManager.sceneLoaded += NodeTests.buildNodeScene;
        SceneManager.sceneLoaded += dialogue;
        try
        {
            MapScene.click(m_oScene.m_oManager.CurrentNode.getNextConnections()[0]);
            // Waits at most 200 frames for NodeInfoMap to be set and stops as soon as it is. If it
            // never is set, the constructor goes on without failing. The five extra frames let the
            // node reach its entry dialogue.
            for (int i = 0; i < 200 && NodeInfo.NodeInfoMap == null; i++)
            {
                EngineLoop.runFrame();
            }
            EngineLoop.runFrames(5);
        }
        finally
        {
            SceneManager.sceneLoaded -= NodeTests.buildNodeScene;
            SceneManager.sceneLoaded -= dialogue;
        }
    }

    /// <summary>
    /// Adds a MenuButton to the named child so MenuManager can select it with a gamepad and submit
    /// it.
    /// </summary>
    private static CursorTarget button(MenuModule _oModule, string _sName)
    {
        CursorTarget oButton = child<CursorTarget>(_oModule, _sName);
        oButton.gameObject.AddComponent<MenuButton>();
        return oButton;
    }

    // The node's dialogues between its preparation and its end: the entry dialogue shows its options
    private static void dialogue(Scene _oScene, LoadSceneMode _eMode)
    {
        // The container stays inactive while its dialogues and UpdateDialogue are wired, so Unity
        // wakes them only at SetActive(true) with their fields already set. Prepare then leads
        // into the dialogues, and the dialogues finish into CheckBoss.
        Transform oFlow = GameObject.Find("NodeFlow").transform;
        GameObject oDialogues = new GameObject("Dialogues");
        oDialogues.SetActive(false);
        oDialogues.transform.SetParent(oFlow);
        child<Dialogue>(oDialogues.transform, "onDefeatAdventurersOutOfCombat");
        child<Dialogue>(oDialogues.transform, "onenterdialogue").gameObject.AddComponent<DialogueShowOptions>();
        UpdateDialogue oUpdate = oDialogues.AddComponent<UpdateDialogue>();
        set(oUpdate, "m_oFinishEndNodeState", oFlow.Find("CheckBoss").GetComponent<State>());
        oFlow.Find("Prepare").GetComponent<PrepareNode>().m_oNextState = oUpdate;
        oDialogues.SetActive(true);
    }

    /// <summary>
    /// Holds the named inputs and advances two frames before returning, so the caller can assert
    /// the result right away.
    /// </summary>
    internal static void press(params string[] _asNames)
    {
        EngineLoop.hold(_asNames);
        EngineLoop.runFrames(2);
    }

    [Fact]
    public void escapeInANodeStopsTimeAndTimersUntilEscapeOrContinueAndTheOptionsSaveTheVolumes()
    {
        PauseManager oPause = StateMachineSingleton<PauseManager>.Instance;
        // A one-second timer of a type that stops while paused; its time must stay fixed over the
        // 60 paused frames.
        Timer oTimer = new Timer(1f, eType.StopWhenPaused);
        oTimer.start();
        press("Escape");
        Assert.True(oPause.isGamePaused());
        Assert.True(m_oUI.m_oPauseScreen.activeSelf);
        // Read only after pausing, so any change during the next 60 frames would mean the timer
        // ran while paused.
        float fTime = oTimer.getTime();
        EngineLoop.runFrames(60);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(fTime, oTimer.getTime());
        Assert.True(SceneSingleton<GameplayManager>.Instance.m_bInNodeScene);

        press("Escape");
        Assert.False(oPause.isGamePaused());
        Assert.Equal(1f, Time.timeScale);
        Assert.False(m_oUI.m_oPauseScreen.activeSelf);
        // One unpaused frame is enough for the timer to move past its paused value.
        EngineLoop.runFrame();
        Assert.True(oTimer.getTime() > fTime);

        press("Escape");
        MapScene.click(m_oUI.m_oPauseOptionsButton);
        m_oUI.m_oPauseOptionsMusicSlider.value = 3f;
        MapScene.click(m_oUI.m_oPauseOptionsBackButton);
        // The Back button writes the options file while still paused. The slider's 3 of 10 is read
        // back as 0.3, compared to three decimals.
        Assert.Equal(0.3f, JsonUtility.FromJson<SaveDataOptions>(File.ReadAllText(DataManager.getSavePath(DataManager.OPTIONS_FILE))).m_fMusicVolume, 3);
        Assert.True(oPause.isGamePaused());
        MapScene.click(m_oUI.m_oPauseContinueButton);
        // Continue closes the menu, and the extra frame lets the unpause take effect before the
        // check.
        EngineLoop.runFrame();
        Assert.False(oPause.isGamePaused());
        Assert.True(SceneSingleton<GameplayManager>.Instance.m_bInNodeScene);
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void saveAndExitWritesTheRunLeavesItAndTheNextStartContinuesOnThatNode()
    {
        int iNode = m_oScene.m_oManager.CurrentNode.m_iIndexInMap;
        press("Escape");
        MapScene.click(m_oUI.m_oPauseExitButton);
        // After Exit, the run is saved, the map update is off and NodeInfoMap is cleared; the run
        // file keeps the node the player was on.
        EngineLoop.runFrames(60);
        Assert.True(m_oScene.m_oSaveAndExit.enabled);
        Assert.False(m_oScene.m_oUpdateMap.enabled);
        Assert.Null(NodeInfo.NodeInfoMap);
        Assert.Equal(iNode, JsonUtility.FromJson<SaveDataRun>(File.ReadAllText(DataManager.getSavePath(DataManager.RUN_FILE))).m_iCurrentNodeIndex);
        Assert.Empty(EngineLoop.exceptions);

        // A fresh EngineLoop and scene. startRun(true) loads the saved run, unlike the
        // constructor's startRun(false), so the current node is the saved one.
        EngineLoop.reset();
        MapScene oScene = new MapScene();
        oScene.startRun(true);
        Assert.Equal(iNode, oScene.m_oManager.CurrentNode.m_iIndexInMap);
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void withAJoystickThePauseMenuIsMovedThroughAndAbandonRunEndsTheRunWhereEscapeNoLongerPauses()
    {
        // Turned on so that abandoning writes an AbandonRun event to the analytics file checked
        // below.
        DataManager.SaveDataOptions.m_bSendAnalyticsData = true;
        try
        {
            // The joystick's pause input switches the game to gamepad mode and opens the menu with
            // the cursor on Continue.
            press("JoystickButton7", "Pause");
            EngineLoop.runFrames(2);
            Assert.True(RewiredManager.USING_GAMEPAD);
            Assert.Same(m_oUI.m_oPauseContinueButton, SceneSingleton<MenuManager>.Instance.getCurrentButton().getCursorTarget());
            press("UIDown");
            press("UIDown");
            Assert.Same(m_oUI.m_oPauseAbandonButton, SceneSingleton<MenuManager>.Instance.getCurrentButton().getCursorTarget());
            press("UISubmit");
            EngineLoop.runFrames(60);
        }
        finally
        {
            // Runs one frame holding Space, even when a step above throws, before the end-of-run
            // checks.
            EngineLoop.hold("Space");
            EngineLoop.runFrame();
        }
        Assert.True(m_oScene.m_oEndRun.enabled);
        Assert.True(SceneSingleton<GameplayManager>.Instance.m_bAbandonRun);
        Assert.Contains("AbandonRun", File.ReadAllText(AmplitudeManager.getAnalyticsFilePath()));
        Assert.Equal(1f, Time.timeScale);
        // With the run ended and time back at 1, Escape no longer opens the pause.
        press("Escape");
        Assert.False(StateMachineSingleton<PauseManager>.Instance.isGamePaused());
        Assert.False(m_oUI.m_oPauseScreen.activeSelf);
        Assert.Empty(EngineLoop.exceptions);
    }
}
