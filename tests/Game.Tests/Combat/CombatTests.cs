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
