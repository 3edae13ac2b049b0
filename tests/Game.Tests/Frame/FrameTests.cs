/*
 * Checks the order in which EngineLoop runs each frame's work. A click on a cursor target is read
 * and acted on within the same frame. Cursor visuals set by a coroutine after the cursor's update
 * are the ones shown for that frame. The first test builds the managers, a screen state machine
 * and a selectable button in front of the management camera by hand. The second boots the hub
 * scene and drives the cursor from a coroutine.
 */
using System.Collections;
using System.Reflection;
using UnityEngine;
using Xunit;

// What drives the frame: the scene singletons run after the states, once a frame.
public class FrameTests : GameTest
{
    [Fact]
    public void clickOnTargetUnderPointerRegistersInTheSameFrame()
    {
        GameObject oManagers = new GameObject("Managers");
        oManagers.AddComponent<RewiredManager>();
        GameplayManager oGameplay = oManagers.AddComponent<GameplayManager>();
        oGameplay.m_oManagementCamera = new GameObject("ManagementCamera").AddComponent<Camera>();
        CursorManager oCursor = oManagers.AddComponent<CursorManager>();
        oCursor.m_oGamepadCursorDefault = new GameObject("Default");
        oCursor.m_oGamepadCursorWarning = new GameObject("Warning");
        oCursor.m_oGamepadCursorForbid = new GameObject("Forbid");
        oCursor.m_oGamepadCursorShadow = new GameObject("Shadow");
        oCursor.m_oGamepadCursorHeight = new GameObject("Height");

        StateMachine oScreens = new GameObject("Screens").AddComponent<StateMachine>();
        State oIdle = new GameObject("Idle").AddComponent<State>();
        oIdle.transform.SetParent(oScreens.transform);
        State oReplay = new GameObject("Replay").AddComponent<State>();
        oReplay.transform.SetParent(oScreens.transform);

        Ray oRay = oGameplay.m_oManagementCamera.ScreenPointToRay(Input.mousePosition);
        GameObject oButton = new GameObject("ReplayButton");
        oButton.layer = Layers.ms_iLayerSelectable;
        // The button sits 5 units along the camera ray through the mouse position, and its
        // collider is registered as a physics hit, so the cursor finds it under the pointer.
        oButton.transform.position = oRay.origin + oRay.direction * 5f;
        Physics.standInHits.Add(oButton.AddComponent<BoxCollider>());
        GameObject oOnClick = new GameObject("OnClick");
        oOnClick.transform.SetParent(oButton.transform);
        ShowCombatReplay oShow = oOnClick.AddComponent<ShowCombatReplay>();
        // The private transition target is set by reflection to the Replay state.
        typeof(ShowCombatReplay).GetField("m_oTransitionTo", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(oShow, oReplay);
        CursorTarget oTarget = oButton.AddComponent<CursorTarget>();
        oTarget.m_oOnCursorClick = oOnClick;

        EngineLoop.runFrames(2);
        // After two frames the button is the current target but not clicked, and Idle is still the
        // enabled state.
        Assert.Same(oTarget, CursorManager.TargetCurrent);
        Assert.Null(CursorManager.TargetClicked);
        Assert.True(oIdle.enabled);

        EngineLoop.hold("UISubmit");
        EngineLoop.runFrame();
        // The submit press is read as a click in the same frame, and ShowCombatReplay has already
        // switched the screens to Replay.
        Assert.Same(oTarget, CursorManager.TargetClicked);
        Assert.True(oReplay.enabled);
        Assert.False(oIdle.enabled);

        EngineLoop.runFrame();
        // TargetClicked holds only for the frame of the click.
        Assert.Null(CursorManager.TargetClicked);

        // A UI panel without a target of its own over the button: the button stays the target with the overlay preferred
        oManagers.AddComponent<UnityEngine.EventSystems.EventSystem>();
        UnityEngine.EventSystems.EventSystem.standInHits.Add(new GameObject("Panel"));
        oCursor.PreferOverlay = true;
        EngineLoop.runFrame();
        Assert.Same(oTarget, CursorManager.TargetCurrent);
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void aCursorForbiddenShowsTheForbidVisualAndAWarnedOneTheWarningVisual()
    {
        HubScene.boot();
        CursorManager oCursor = CursorManager.Instance;
        // As a skill step's preview does, after the cursor's own update of the frame
        IEnumerator preview()
        {
            // The first yield moves the call to the next frame, after the cursor's own update of
            // that frame.
            yield return null;
            oCursor.setCursorForbid();
            yield return null;
            oCursor.setCursorWarning();
        }
        oCursor.StartCoroutine(preview());
        EngineLoop.runFrame();
        // Forbid is shown and warning hidden; one frame later it is the reverse, so only one of
        // the two visuals is active at a time.
        Assert.True(oCursor.m_oGamepadCursorForbid.activeSelf);
        Assert.False(oCursor.m_oGamepadCursorWarning.activeSelf);
        EngineLoop.runFrame();
        Assert.True(oCursor.m_oGamepadCursorWarning.activeSelf);
        Assert.False(oCursor.m_oGamepadCursorForbid.activeSelf);
        Assert.Empty(EngineLoop.exceptions);
    }
}
