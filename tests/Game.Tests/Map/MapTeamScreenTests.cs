using System.IO;
using UnityEngine;
using Xunit;

// The team screen on the map: opened by the team button, closed by the gamepad's cancel, and left by the pause's save and exit.
public class MapTeamScreenTests : GameTest
{
    private readonly MapScene m_oScene;
    private readonly ManagementUI m_oUI;
    private readonly TeamScreenNS m_oTeam;

    // A new run on the map, a fighter with a stick and a sword in the inventory, the team screen opened by the team button
    public MapTeamScreenTests()
    {
        m_oScene = PauseTests.pauseScene();
        m_oUI = SceneSingleton<ManagementUI>.Instance;
        m_oTeam = NodeScene.teamScreen(m_oUI);
        TeamScreenTests.stickAndSword();
        RandomUtils.initializeSeed("RUN", 4242);
        m_oScene.startRun(false);
        MapScene.click(m_oUI.m_oTeamButton);
    }

    [Fact]
    public void aSwordEquippedOnTheMapIsWrittenBySaveAndExitAndTheContinuedRunHasIt()
    {
        NodeScene.click(NodeScene.inventoryButton("sword"), 3);
        NodeScene.click(m_oTeam.m_oWeapon.m_oCursorTarget, 3);
        PauseTests.press("Escape");
        MapScene.click(m_oUI.m_oPauseExitButton);
        EngineLoop.runFrames(60);
        Assert.True(m_oScene.m_oSaveAndExit.enabled);
        Assert.Equal("sword", JsonUtility.FromJson<SaveDataRun>(File.ReadAllText(DataManager.getSavePath(DataManager.RUN_FILE))).m_aoCharacters[0].m_oWeapon.ID);
        Assert.Empty(EngineLoop.exceptions);

        EngineLoop.reset();
        new MapScene().startRun(true);
        Assert.Equal("sword", DataManager.SaveDataRun.m_aoCharacters[0].m_oWeapon.ID);
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void closedByTheGamepadsCancelTheTeamScreenLeavesTheMapWhoseTeamButtonOpensItAgain()
    {
        Assert.True(m_oTeam.isActiveAndEnabled);
        try
        {
            PauseTests.press("JoystickButton0");  // the gamepad becomes the last active controller
            PauseTests.press("JoystickButton1", "UICancel");
            Assert.False(m_oTeam.isActiveAndEnabled);
            Assert.True(m_oScene.m_oUpdateMap.enabled);
            Assert.Equal(eGameLocation.Map, SceneSingleton<GameplayManager>.Instance.getGameLocation());
            PauseTests.press("JoystickButton3", "UIRandom");
            Assert.True(m_oTeam.isActiveAndEnabled);
        }
        finally
        {
            EngineLoop.hold("Space");
            EngineLoop.runFrame();
        }
        Assert.Empty(EngineLoop.exceptions);
    }
}
