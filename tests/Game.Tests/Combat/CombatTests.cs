using System.IO;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class CombatTests : GameTest
{
    private readonly ITestOutputHelper m_oOutput;

    public CombatTests(ITestOutputHelper _oOutput)
    {
        m_oOutput = _oOutput;
    }

    // The player picks the selected hero's skill by its key and clicks the target twice (choose, confirm).
    private static void attack(CombatScene _oScene, GameEntity _oTarget)
    {
        EngineLoop.hold("UINum2");
        EngineLoop.runFrames(3);
        _oScene.pointAt(_oTarget);
        EngineLoop.runFrames(2);
        EngineLoop.hold("Mouse0");
        EngineLoop.runFrames(3);
        EngineLoop.hold("Mouse0");
        EngineLoop.runFrames(120);
    }

    [Fact]
    public void combatFromTheNodeDialogueRunsAPlayerTurnAnAITurnAndEndsInAWinWithLootAndRecord()
    {
        CombatScene l_oScene = CombatScene.build();
        DataManager.SaveDataOptions.m_bSendAnalyticsData = true;
        CombatManager l_oCombat = l_oScene.m_oCombat;
        l_oScene.m_oDialogueCombat.transform.parent.gameObject.SetActive(true);
        EngineLoop.runFrames(30);
        Assert.True(l_oCombat.isInCombat());
        GameEntity l_oFighter = l_oCombat.getAllAllies()[1], l_oArcher = l_oCombat.getAllAllies()[2], l_oBandit = l_oCombat.getAllEnemies()[0];
        Assert.Same(l_oFighter, l_oCombat.getCurrentTeam().getSelectedActor());

        attack(l_oScene, l_oBandit);
        Assert.Equal(4f, l_oBandit.m_oCombat.m_fCurrentLife);
        Assert.Equal(1, l_oFighter.m_oCombat.getActionPointsLeft());

        EngineLoop.hold("UIRandom");
        EngineLoop.runFrames(300);
        Assert.True(l_oCombat.getCurrentTeam().m_bHumanTeam);
        Assert.Equal(1, l_oCombat.m_iCurrentRound);
        Assert.Equal(36f - 2 * 4f, l_oArcher.m_oCombat.m_fCurrentLife + l_oFighter.m_oCombat.m_fCurrentLife);

        attack(l_oScene, l_oBandit);
        EngineLoop.runFrames(120);
        Assert.False(l_oCombat.isInCombat());
        Assert.True(l_oCombat.m_oCombatData.m_bVictoryOrDefeat);
        Assert.True(l_oScene.m_oDialogueCombat.m_bFinished);
        EngineLoop.runFrames(60);
        EngineLoop.hold("Mouse0");
        EngineLoop.runFrames(10);
        Assert.Equal(5, GameCommon.CurrentRun.getMaterialQuantity(emItem.Gold));
        Assert.True(l_oScene.m_oDialogueCombat.transform.parent.Find("NodeEnd").GetComponent<State>().enabled);
        string l_sEvents = File.ReadAllText(AmplitudeManager.getAnalyticsFilePath());
        m_oOutput.WriteLine(l_sEvents);
        Assert.Empty(EngineLoop.exceptions);
    }
}
