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

    [Fact]
    public void probe()
    {
        CombatScene l_oScene = null;
        try
        {
            l_oScene = CombatScene.build();
            l_oScene.m_oDialogueCombat.transform.parent.gameObject.SetActive(true);
            EngineLoop.runFrames(30);
            GameEntity l_oBandit = l_oScene.m_oCombat.getAllEnemies()[0];
            EngineLoop.hold("UINum2");
            EngineLoop.runFrames(3);
            m_oOutput.WriteLine(">> active skill " + l_oScene.m_oCombat.getCurrentTeam().getSelectedActor()?.m_oSkills.m_oActiveSkill?.name + " state " + l_oScene.m_oCombat.getCurrentTeam().getSelectedActor()?.m_oMachine.getActiveState()?.name);
            l_oScene.pointAt(l_oBandit);
            EngineLoop.runFrames(2);
            Ray r = l_oScene.m_oCamera.ScreenPointToRay(Input.mousePosition);
            m_oOutput.WriteLine(">> ray " + r + " hits " + Physics.SphereCastAll(r, 0.1f, float.MaxValue, Layers.ms_maskSelectable).Length + " all " + Physics.SphereCastAll(r, 0.1f).Length + " n " + Physics.standInHits.Count + " b " + Physics.standInHits[0].bounds + " ct " + CursorManager.Instance.checkTarget(l_oScene.m_oCamera)?.name + " en " + l_oBandit.m_oSelectable.m_oCursorTarget.isEnabled() + " gp " + RewiredManager.USING_GAMEPAD);
            m_oOutput.WriteLine(">> hovered " + CursorManager.getCurrentHoveredGameEntity()?.name + " mouse " + Input.mousePosition);
            EngineLoop.hold("Mouse0");
            EngineLoop.runFrame();
            m_oOutput.WriteLine(">> locked " + RewiredManager.Instance.AreInputsLocked + " clicked " + CursorManager.TargetClicked?.name + " ent " + CursorManager.getClickedGameEntity()?.name);
            EngineLoop.runFrames(2);
            { Skill ak = l_oScene.m_oCombat.getCurrentTeam().getSelectedActor().m_oSkills.m_oActiveSkill; var d = (System.Collections.Generic.Dictionary<string, Target>)typeof(Skill).GetField("m_aoTargets", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(ak); foreach (var kv in d) m_oOutput.WriteLine(">> key " + kv.Key + " " + string.Join(",", kv.Value.m_aoTargets.ConvertAll(x => x.name))); }
            EngineLoop.hold("Mouse0");
            EngineLoop.runFrames(120);
            Team t = l_oScene.m_oCombat.getCurrentTeam();
            foreach (State st in t.GetComponentsInChildren<State>()) m_oOutput.WriteLine(">> team state " + st.name + " " + st.enabled);
            m_oOutput.WriteLine(">> selected " + t.getSelectedActor()?.name + " active " + t.getSelectedActor()?.m_oMachine.getActiveState()?.name);
            foreach (GameEntity e in l_oScene.m_oCombat.getAllEntities()) m_oOutput.WriteLine(">> entity " + e.name + " life " + e.m_oCombat.m_fCurrentLife + " ap " + e.m_oCombat.getActionPointsLeft() + " skills " + e.m_oSkills.m_aoAllSkills.Count + " state " + e.m_oMachine.getActiveState()?.name);
            m_oOutput.WriteLine(">> acting finished " + l_oScene.m_oCombat.isActingFinished() + " calc paths " + PathfindingManager.Instance.isAnyEntityCalculatingPaths() + " planning " + l_oScene.m_oCombat.isAnyEntityPlanning() + " newsel " + t.isNewSelectionNeeded() + " ended " + t.hasPressedEndTurn());
            foreach (GameEntity e in t.getMembers()) m_oOutput.WriteLine(">> member " + e.name + " selectable " + e.isSelectable(false) + " acts " + e.hasActionsAvailable(true, true));
            foreach (GameEntity e in t.getMembers()) foreach (Skill k in e.m_oSkills.getSkills()) { m_oOutput.WriteLine(">> skill " + e.name + " " + k.name + " enabled " + k.enabled + " steps " + k.m_aoAllSteps.Count + " avail " + k.isAvailable() + " aps " + k.isAvailableWithAps(2)); foreach (Step st in k.m_aoAllSteps) m_oOutput.WriteLine(">>   step " + st.name + " any " + st.anyTargetAvailable()); }
            foreach (GameEntity e in l_oScene.m_oCombat.getAllEntities()) m_oOutput.WriteLine(">> pos " + e.name + " " + e.getPosition() + " char " + e.isCharacter() + " shape " + e.m_oShapeC.m_oShape.getGameEntity()?.name);
            GameEntity h = t.getMembers()[1]; Skill sk = h.m_oSkills.getSkills()[0]; StepTarget stt = sk.GetComponentInChildren<StepTarget>();
            m_oOutput.WriteLine(">> filter " + GameUtils.filterTargets(l_oScene.m_oCombat.getAllEntities(), h, h, stt.m_oTarget.m_aoFilters, sk).Count + " perf " + GameUtils.parseEntity(stt.m_sPerformer, sk, stt.m_oHolder, stt.m_oOwner)?.name + " holder " + stt.m_oHolder?.name);
            { Skill ak = h.m_oSkills.m_oActiveSkill ?? sk; StepTarget st2 = ak.GetComponentInChildren<StepTarget>(); m_oOutput.WriteLine(">> sk " + ak.name + " en " + ak.enabled + " cur " + ak.m_oCurrentBehavior + " ev " + ak.m_oCurrentEvent + " fin " + ak.hasFinishedSequence() + " stepstate " + st2.GetComponent<SequencedState>().enabled + " run " + st2.m_bRunning + " fin " + st2.m_bFinished + " clicked " + st2.m_bHasClicked + " dostep " + st2.m_bDoStepDone + " seqcur " + st2.GetComponent<SequencedState>().m_oCurrentBehavior + " skillstate " + h.m_oMachine.getActiveState()?.name + " skillupd " + (h.m_oSkills.m_oActiveSkill != null) + " ind " + st2.m_aoIndividualTargets.Length + " avail " + (st2.m_aoIndividualTargets.Length > 0 ? string.Join(",", st2.m_aoIndividualTargets[0].m_aoTargetsAvailable.ConvertAll(x => x.name)) + " tg " + string.Join(",", st2.m_aoIndividualTargets[0].m_aoTargets.ConvertAll(x => x.name)) : "")); }
            m_oOutput.WriteLine(">> dbg " + CombatScene.ms_sDebug);
            m_oOutput.WriteLine(">> in combat " + l_oScene.m_oCombat.isInCombat() + " team " + l_oScene.m_oCombat.getCurrentTeam()?.name);
        }
        finally
        {
            foreach (string e in System.Linq.Enumerable.Distinct(System.Linq.Enumerable.Select(EngineLoop.exceptions, e => string.Join("\n", e.ToString().Split('\n'), 0, System.Math.Min(12, e.ToString().Split('\n').Length))))) m_oOutput.WriteLine(e);
        }
        Assert.Empty(EngineLoop.exceptions);
    }
}
