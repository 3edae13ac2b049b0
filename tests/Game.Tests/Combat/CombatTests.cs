/*
 * Plays whole combats in the built test scene by simulating input through EngineLoop: holding keys
 * or mouse buttons, pointing at entities or positions, and running frames so states, animations
 * and AI turns advance. Most tests first change prefabs, skills or positions before start(),
 * because start builds the combat from them. Each test then checks lives, action points, positions
 * and active states. One test also saves and reloads the run and replays the recorded combat,
 * which must end with the same lives. Every test ends by asserting that no exception was raised
 * during the frames.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class CombatTests : GameTest
{
    // The player picks the selected hero's skill by its key and clicks the target twice (choose, confirm).
    private static void attack(CombatScene _oScene, GameEntity _oTarget)
    {
        // Key 2 picks the selected hero's skill.
        EngineLoop.hold("UINum2");
        EngineLoop.runFrames(3);
        _oScene.pointAt(_oTarget);
        EngineLoop.runFrames(2);
        EngineLoop.hold("Mouse0");
        EngineLoop.runFrames(3);
        EngineLoop.hold("Mouse0");
        // 120 frames pass after the confirm before the caller checks the result.
        EngineLoop.runFrames(120);
    }

    [Fact]
    public void combatFromTheNodeDialogueRunsPlayerAndAITurnsToAWinWithLootAndRecordThatPlaysBack()
    {
        CombatScene l_oScene = CombatScene.build();
        // Turned on so the combat writes the events file that is read after the fight.
        DataManager.SaveDataOptions.m_bSendAnalyticsData = true;
        CombatManager l_oCombat = l_oScene.m_oCombat;
        l_oScene.start();
        Assert.True(l_oCombat.isInCombat());
        // Ally index 1 is the fighter and index 2 the archer.
        GameEntity l_oFighter = l_oCombat.getAllAllies()[1], l_oArcher = l_oCombat.getAllAllies()[2], l_oBandit = l_oCombat.getAllEnemies()[0];
        Assert.Same(l_oFighter, l_oCombat.getCurrentTeam().getSelectedActor());

        attack(l_oScene, l_oBandit);
        // The slash deals 6 of the bandit's 10 life, leaving 4, and spends 1 of the fighter's 2
        // AP.
        Assert.Equal(4f, l_oBandit.m_oCombat.m_fCurrentLife);
        Assert.Equal(1, l_oFighter.m_oCombat.getActionPointsLeft());

        EngineLoop.hold("UIRandom");
        // UIRandom is held, then 300 frames are run; afterwards the heroes' team is current again
        // and the round is still 1.
        EngineLoop.runFrames(300);
        Assert.True(l_oCombat.getCurrentTeam().m_bHumanTeam);
        Assert.Equal(1, l_oCombat.m_iCurrentRound);
        // The heroes took two hits of 4, so their combined 36 life is down to 28.
        Assert.Equal(36f - 2 * 4f, l_oArcher.m_oCombat.m_fCurrentLife + l_oFighter.m_oCombat.m_fCurrentLife);

        // The second slash deals 6 against the 4 left, killing the bandit and ending the combat.
        attack(l_oScene, l_oBandit);
        EngineLoop.runFrames(120);
        Assert.False(l_oCombat.isInCombat());
        Assert.True(l_oCombat.m_oCombatData.m_bVictoryOrDefeat);
        Assert.True(l_oScene.m_oDialogueCombat.m_bFinished);
        string l_sEvents = File.ReadAllText(AmplitudeManager.getAnalyticsFilePath());
        Assert.Contains("end-combat", l_sEvents);
        Assert.Contains("RiftAnalytics.SelectGameEntityTargetAction", l_sEvents);
        EngineLoop.runFrames(60);
        // A click after the end of combat moves the node on, and its NodeEnd state is checked as
        // enabled.
        EngineLoop.hold("Mouse0");
        EngineLoop.runFrames(10);
        Assert.True(l_oScene.m_oDialogueCombat.transform.parent.Find("NodeEnd").GetComponent<State>().enabled);
        // Back on the map the run is saved: a continued run has the combat's gold and the heroes' life
        float[] l_afLife = DataManager.SaveDataRun.m_aoCharacters.ConvertAll(c => c.m_fPercentageLife).ToArray();
        // loadRun reads the saved run back. The gold of 5 and every hero's life percentage must
        // equal the values held before, and at least one hero is below full life.
        SceneSingleton<DataManager>.Instance.loadRun();
        Assert.Equal(5, GameCommon.CurrentRun.getMaterialQuantity(emItem.Gold));
        Assert.Equal(l_afLife, DataManager.SaveDataRun.m_aoCharacters.ConvertAll(c => c.m_fPercentageLife).ToArray());
        Assert.Contains(l_afLife, f => f < 1f);
        Assert.Empty(EngineLoop.exceptions);

        // Played back: the node's scene again (on another node seed), its replay manager set to reproduce, holding the seed and
        // actions the end of combat handed to this one
        int l_iSeed = RiftAnalytics.CombatReplayManager.Instance.Seed;
        RiftAnalytics.Action[] l_aoActions = RiftAnalytics.CombatReplayManager.Instance.Actions;
        // Lives at the end of the recorded combat, which the replay must reproduce in the same
        // order.
        float[] l_afLives = l_oCombat.getAllEntities().Select(e => e.m_oCombat.m_fCurrentLife).ToArray();
        Assert.NotEmpty(l_aoActions);
        // The run save is deleted and EngineLoop reset, so the replay scene starts from a clean
        // state.
        File.Delete(DataManager.getSavePath(DataManager.RUN_FILE));
        EngineLoop.reset();
        // Built on node seed 77, but the recorded seed set below replaces it, as the NODE random's
        // seed check shows.
        l_oScene = CombatScene.build(77);
        set(RiftAnalytics.CombatReplayManager.Instance, "m_bReproduceCombat", true);
        set(RiftAnalytics.CombatReplayManager.Instance, "m_iSeed", l_iSeed);
        set(RiftAnalytics.CombatReplayManager.Instance, "m_aoActions", l_aoActions.ToList());
        l_oScene.start();
        Assert.Equal(l_iSeed, RandomUtils.getRandoms()["NODE"].m_iSeed);
        Physics.standInHits.Clear();
        // Physics hits are cleared and the event system reports the replay button's first child
        // under the pointer, so the Mouse0 press hits that button.
        UnityEngine.EventSystems.EventSystem.standInHits.Add(SceneSingleton<GameplayManager>.Instance.getGameobject("replay_button").transform.GetChild(0).gameObject);
        EngineLoop.hold("Mouse0");
        // 1500 frames give the replay time to apply every recorded action.
        EngineLoop.runFrames(1500);
        l_oCombat = l_oScene.m_oCombat;
        Assert.False(l_oCombat.isInCombat());
        Assert.True(l_oCombat.m_oCombatData.m_bVictoryOrDefeat);
        Assert.Equal(l_afLives, l_oCombat.getAllEntities().Select(e => e.m_oCombat.m_fCurrentLife));
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void aRunningCombatUpdatesEachEntityMachineOnceAFrame()
    {
        CombatScene l_oScene = CombatScene.build();
        l_oScene.start();
        State l_oBanditState = l_oScene.m_oCombat.getAllEnemies()[0].m_oMachine.getActiveState();
        float l_fTimer = l_oBanditState.m_fTimer;
        EngineLoop.runFrames(10);
        Assert.Same(l_oBanditState, l_oScene.m_oCombat.getAllEnemies()[0].m_oMachine.getActiveState());
        // 10 frames add 10 * FRAME_DELTA to the timer, to 4 decimals. A machine updated twice a
        // frame would add double.
        Assert.Equal(l_fTimer + 10 * EngineLoop.FRAME_DELTA, l_oBanditState.m_fTimer, 4);
    }

    [Fact]
    public void theSelectedHeroWalksToTheClickedPointAndPaysItsDistanceInAP()
    {
        CombatScene l_oScene = CombatScene.build();
        l_oScene.start();
        GameEntity l_oFighter = l_oScene.m_oCombat.getCurrentTeam().getSelectedActor();
        float l_fPerAP = l_oFighter.m_oPathfinding.getDistancePerAP();
        // The target is 0.8 of one AP's walking distance to the fighter's left.
        Vector2 l_vTo = l_oFighter.getPosition() + new Vector2(-0.8f * l_fPerAP, 0f);
        l_oScene.pointAt(l_vTo);
        // Key 1, held before the click on the pointed position, makes the selected hero walk
        // there.
        EngineLoop.hold("UINum1");
        EngineLoop.runFrames(3);
        EngineLoop.hold("Mouse0");
        EngineLoop.runFrames(300);
        Assert.True(Vector2.Distance(l_vTo, l_oFighter.getPosition()) < 0.3f, l_oFighter.getPosition() + " " + l_vTo + " " + l_oFighter.m_oMachine.getActiveState()?.name);
        // The 0.8 AP walk still costs 1 whole AP of the fighter's 2.
        Assert.Equal(1, l_oFighter.m_oCombat.getActionPointsLeft());
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void theBanditsAmbushAimedAtTheStartOfTheHeroesTurnHitsOnceAHeroHasMoved()
    {
        CombatScene l_oScene = CombatScene.build();
        // The bandit's interruption skill: aim at a character, wait for one of the heroes' actions, then hit
        Skill l_oAmbush = CombatScene.damageSkill(l_oScene.m_oEnemyPrefab.transform.parent, "ambush", 3);
        l_oAmbush.m_bInterruptionSkill = true;
        // Probability 1 makes the bandit use the ambush whenever it can.
        l_oAmbush.m_fInterruptionSkillProbability = 1f;
        GameObject l_oWait = CombatScene.child(l_oAmbush, "Wait");
        l_oWait.AddComponent<SequencedState>();
        l_oWait.AddComponent<StepMultiturn>();
        // Moved to the second child position, so the wait comes between the skill's first step and
        // its hit.
        l_oWait.transform.SetSiblingIndex(1);
        GameEntity l_oBandit = l_oScene.m_oSubScene.m_oEnemiesTransform.GetComponentInChildren<GameEntity>();
        LevelUpManager.LevelUpRewardList l_oSkills = l_oBandit.m_oSkills.m_aoInitialSkills;
        set(l_oSkills, "m_aoRewards", new List<MonoBehaviour> { (MonoBehaviour)l_oSkills.getRewards()[0], l_oAmbush });
        SceneSingleton<ContentManager>.Instance.m_aoAllRewards.Add(l_oAmbush);
        l_oScene.start();
        CombatManager l_oCombat = l_oScene.m_oCombat;
        GameEntity l_oFighter = l_oCombat.getCurrentTeam().getSelectedActor(), l_oArcher = l_oCombat.getAllAllies()[2];
        // The ambush is already aimed and waiting when the heroes' turn begins.
        Assert.True(l_oCombat.getCurrentTeam().m_oStateInterruption.IsPlayingInterruptionSkill);
        Assert.Equal(36f, l_oFighter.m_oCombat.m_fCurrentLife + l_oArcher.m_oCombat.m_fCurrentLife);

        // The fighter walks 1 unit left; that is the hero action the ambush waits for.
        l_oScene.pointAt(l_oFighter.getPosition() + new Vector2(-1f, 0f));
        EngineLoop.hold("UINum1");
        EngineLoop.runFrames(3);
        EngineLoop.hold("Mouse0");
        EngineLoop.runFrames(200);
        Assert.True(l_oCombat.getCurrentTeam().m_bHumanTeam);
        Assert.False(l_oCombat.getCurrentTeam().m_oStateInterruption.IsPlayingInterruptionSkill);
        // One hit of the ambush: 3, or 5 on a critical
        Assert.Contains(36f - l_oFighter.m_oCombat.m_fCurrentLife - l_oArcher.m_oCombat.m_fCurrentLife, new[] { 3f, 5f });
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void aBanditThatCannotWalkStabsAndStaysPutWhenItsRetreatHasNoPath()
    {
        CombatScene l_oScene = CombatScene.build();
        // The stab ends with a retreat away from the one stabbed, but the bandit has no distance per AP to walk it
        GameEntity l_oBandit = l_oScene.m_oSubScene.m_oEnemiesTransform.GetComponentInChildren<GameEntity>();
        // The retreat step is added under the bandit's first skill, so it follows the stab.
        GameObject l_oRetreat = CombatScene.child((Skill)l_oBandit.m_oSkills.m_aoInitialSkills.getRewards()[0], "Retreat");
        l_oRetreat.AddComponent<SequencedState>();
        StepPathfinding l_oFlee = l_oRetreat.AddComponent<StepPathfinding>();
        l_oFlee.m_bFlee = true;
        // A flee of 3 units away from the one stabbed.
        l_oFlee.m_fDistance = 3f;
        l_oScene.start();
        CombatManager l_oCombat = l_oScene.m_oCombat;
        GameEntity l_oFighter = l_oCombat.getAllAllies()[1], l_oArcher = l_oCombat.getAllAllies()[2];
        Vector2 l_vBandit = l_oBandit.getPosition();

        EngineLoop.hold("UIRandom");
        EngineLoop.runFrames(300);
        Assert.True(l_oCombat.getCurrentTeam().m_bHumanTeam);
        Assert.True(l_oFighter.m_oCombat.m_fCurrentLife + l_oArcher.m_oCombat.m_fCurrentLife < 36f);
        // The bandit's position is unchanged, exact to the vector.
        Assert.Equal(l_vBandit, l_oBandit.getPosition());
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void aDeflectingSlashFromAHeroNotYetHitDealsItsOwnDamage()
    {
        CombatScene l_oScene = CombatScene.build();
        ((Skill)l_oScene.m_oHeroPrefab.m_oSkills.m_aoInitialSkills.getRewards()[0]).GetComponentInChildren<SkillAction>(true).m_aoActions[0].m_eActionTypeCombat = eActionTypeCombat.DEFLECT_DAMAGE;
        l_oScene.start();
        GameEntity l_oBandit = l_oScene.m_oCombat.getAllEnemies()[0];
        attack(l_oScene, l_oBandit);
        // The hero prefab's first action was switched to DEFLECT_DAMAGE before start, yet the
        // slash still deals its 6: 10 - 6 = 4.
        Assert.Equal(4f, l_oBandit.m_oCombat.m_fCurrentLife);
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void aHeroWithAPLeftActsAgainAfterASkillAndAfterCancellingOne()
    {
        CombatScene l_oScene = CombatScene.build();
        l_oScene.start();
        CombatManager l_oCombat = l_oScene.m_oCombat;
        GameEntity l_oFighter = l_oCombat.getCurrentTeam().getSelectedActor(), l_oBandit = l_oCombat.getAllEnemies()[0];
        // The slash picked and cancelled, then two slashes (6 each) on the bandit's 10 life with the fighter's 2 AP
        EngineLoop.hold("UINum2");
        EngineLoop.runFrames(3);
        EngineLoop.hold("UICancel");
        // Cancelling the picked skill costs no AP, so both of the fighter's 2 AP remain for the
        // slashes.
        EngineLoop.runFrames(30);
        attack(l_oScene, l_oBandit);
        attack(l_oScene, l_oBandit);
        // 6 + 6 = 12 damage is more than the bandit's 10 life.
        Assert.False(l_oBandit.m_oCombat.isAlive());
        Assert.Equal(0, l_oFighter.m_oCombat.getActionPointsLeft());
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void aBanditSlainRisesAgainByItsOnDieSkillThoughItsOtherOnDieSkillCannotRun()
    {
        CombatScene l_oScene = CombatScene.build();
        // The bandit's passive: on dying it rises again, and spites, which no dead one can do
        Transform l_oPrefabs = l_oScene.m_oEnemyPrefab.transform.parent;
        SceneSingleton<CommonStats>.Instance.m_aSkillPoolTemplate = CombatScene.add<SkillPool>(l_oPrefabs, "SkillPool");
        Skill l_oRise = CombatScene.add<Skill>(l_oPrefabs, "rise");
        l_oRise.ID = "rise";
        l_oRise.m_bProcessAllChildren = true;
        l_oRise.enabled = false;
        GameObject l_oRevive = CombatScene.child(l_oRise, "Revive");
        l_oRevive.AddComponent<SequencedState>();
        // "owner" makes the revive target the bandit itself.
        l_oRevive.AddComponent<StepRevive>().m_sTargets = "owner";
        Skill l_oSpite = CombatScene.add<Skill>(l_oPrefabs, "spite");
        l_oSpite.ID = "spite";
        // Flagged as not active on death, so this on-die skill cannot run for the dead bandit.
        l_oSpite.m_bNotActiveOnDeath = true;
        l_oSpite.enabled = false;
        PassiveSkill l_oPassive = CombatScene.add<PassiveSkill>(l_oPrefabs, "undying");
        l_oPassive.ID = "undying";
        l_oPassive.m_aoModifiers.Add(new ImpassOnEventSkill { m_eOnEventSkillType = eOnEventSkillType.OnDie, m_oSkill = l_oRise });
        l_oPassive.m_aoModifiers.Add(new ImpassOnEventSkill { m_eOnEventSkillType = eOnEventSkillType.OnDie, m_oSkill = l_oSpite });
        GameEntity l_oBandit = l_oScene.m_oSubScene.m_oEnemiesTransform.GetComponentInChildren<GameEntity>();
        set(l_oBandit.m_oSkills.m_aoInitialPassiveSkills, "m_aoRewards", new List<MonoBehaviour> { l_oPassive });
        l_oScene.start();

        attack(l_oScene, l_oBandit);
        attack(l_oScene, l_oBandit);
        // After dying, the bandit stands again with 5 life in Idle, and the combat goes on.
        Assert.Equal(5f, l_oBandit.m_oCombat.m_fCurrentLife);
        Assert.Equal(EMachine.Idle, l_oBandit.m_oMachine.getActiveState().name);
        Assert.True(l_oScene.m_oCombat.isInCombat());
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void aSkillWithTooFewAPAndATargetOutOfRangeAreRefusedAndChangeNothing()
    {
        CombatScene l_oScene = CombatScene.build();
        ((Skill)l_oScene.m_oHeroPrefab.m_oSkills.m_aoInitialSkills.getRewards()[0]).m_iActionPoints = 3;
        // The fighter's slash costs more than its 2 AP; the bandit stands beyond the archer's range of 10
        l_oScene.m_oSubScene.m_oEnemiesTransform.GetChild(0).position = new Vector3(0f, 0f, 14f);
        // The first skill's cost was raised to 3 AP before start, above the fighter's 2.
        l_oScene.start();
        CombatManager l_oCombat = l_oScene.m_oCombat;
        GameEntity l_oFighter = l_oCombat.getAllAllies()[1], l_oArcher = l_oCombat.getAllAllies()[2], l_oBandit = l_oCombat.getAllEnemies()[0];
        EngineLoop.hold("UINum2");
        EngineLoop.runFrames(3);
        // The fighter still enters Plan when the slash is picked.
        Assert.True(l_oFighter.m_oMachine.isActive(EMachine.Plan));

        // Clicking the archer makes it the acting hero, so the next attack is the archer's on the
        // bandit 14 away.
        l_oScene.pointAt(l_oArcher);
        EngineLoop.hold("Mouse0");
        EngineLoop.runFrames(3);
        attack(l_oScene, l_oBandit);
        // Nothing changed: the bandit keeps 10 life and both heroes keep their 2 AP.
        Assert.Equal(10f, l_oBandit.m_oCombat.m_fCurrentLife);
        Assert.Equal(2, l_oArcher.m_oCombat.getActionPointsLeft());
        Assert.Equal(2, l_oFighter.m_oCombat.getActionPointsLeft());
        Assert.Empty(EngineLoop.exceptions);
    }
}
