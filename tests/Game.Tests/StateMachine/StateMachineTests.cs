/*
 * Exercises the state machine components: the timed events and sequential behavior of a sequenced
 * state, branch switching with changeToMe, transitions driven by save conditions, and the
 * singleton lookup. RecordEvent and RecordBehavior append to the shared static list ms_asLog.
 * Events are logged with the frame they played on, and behaviors with their activate, update and
 * deactivate calls, so each test can compare the exact order. The constructor clears the log
 * because xUnit creates a new test class instance for each test, while the static list outlives
 * every instance.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class StateMachineTests : GameTest
{
    private static List<string> ms_asLog = new List<string>();

    private class RecordEvent : TimedEvent
    {
        public string m_sName;

        public override void play()
        {
            ms_asLog.Add(m_sName + "@" + Time.frameCount);
        }
    }

    private class RecordBehavior : SequentialBehavior
    {
        public string m_sName;
        /// <summary>
        /// The default of 1000 keeps a behavior from finishing within these short tests unless a
        /// test lowers it, as two tests set it to 2.
        /// </summary>
        public int m_iUpdatesToFinish = 1000;
        public int m_iUpdates;

        public override void activate()
        {
            base.activate();
            ms_asLog.Add(m_sName + ".activate");
        }

        public override void update()
        {
            m_iUpdates++;
            ms_asLog.Add(m_sName + ".update");
            // Equality means the behavior finishes on exactly that update; the first test shows
            // toNextState followed by deactivate and then the next state starting.
            if (m_iUpdates == m_iUpdatesToFinish)
            {
                toNextState();
            }
        }

        public override void deactivate()
        {
            base.deactivate();
            ms_asLog.Add(m_sName + ".deactivate");
        }
    }

    public StateMachineTests()
    {
        ms_asLog.Clear();
    }

    private static T child<T>(Component _oParent, string _sName) where T : Component
    {
        GameObject l_oObject = new GameObject(_sName);
        // Parenting puts the new state under its parent in the hierarchy, which the branch checks
        // in the changeToMe test depend on.
        l_oObject.transform.SetParent(_oParent.transform);
        return l_oObject.AddComponent<T>();
    }

    private static RecordEvent addEvent(Component _oOn, string _sName, float _fTime)
    {
        RecordEvent l_oEvent = _oOn.gameObject.AddComponent<RecordEvent>();
        l_oEvent.m_sName = _sName;
        l_oEvent.m_fTime = _fTime;
        return l_oEvent;
    }

    [Fact]
    public void sequencedStatePlaysItsEventsAndBehaviorInOrderThenChangesToTheNextState()
    {
        StateMachine l_oMachine = new GameObject("Machine").AddComponent<StateMachine>();
        SequencedState l_oSequence = child<SequencedState>(l_oMachine, "Sequence");
        // The later event is added first; the expected log lists late before soon, so here the
        // order of adding decides the play order, not m_fTime.
        addEvent(l_oSequence, "late", 0.09f);
        addEvent(l_oSequence, "soon", 0f);
        RecordBehavior l_oBehavior = l_oSequence.gameObject.AddComponent<RecordBehavior>();
        l_oBehavior.m_sName = "behavior";
        l_oBehavior.m_iUpdatesToFinish = 2;
        State l_oNext = child<State>(l_oMachine, "Next");
        addEvent(l_oNext, "next", 0f);
        l_oBehavior.m_oNextState = l_oNext;

        EngineLoop.runFrames(3);
        // For three frames nothing is logged, yet the sequence is already the enabled state and
        // the next state is off.
        Assert.Empty(ms_asLog);
        Assert.True(l_oSequence.enabled);
        Assert.False(l_oNext.enabled);

        EngineLoop.runFrames(10);
        // The behavior activates only after both events have played, updates twice, deactivates,
        // and only then does the next state's event play, on frame 9.
        Assert.Equal(new[] { "late@6", "soon@7", "behavior.activate", "behavior.update", "behavior.update", "behavior.deactivate", "next@9" }, ms_asLog);
        Assert.True(l_oNext.enabled);
        Assert.False(l_oSequence.enabled);
        Assert.Empty(EngineLoop.exceptions);
    }

    [Fact]
    public void changeToMeActivatesTheParentBranchAndStopsThePreviousOne()
    {
        StateMachine l_oMachine = new GameObject("Machine").AddComponent<StateMachine>();
        State l_oA = child<State>(l_oMachine, "A");
        RecordBehavior l_oOld = l_oA.gameObject.AddComponent<RecordBehavior>();
        l_oOld.m_sName = "old";
        State l_oA1 = child<State>(l_oA, "A1");
        State l_oB = child<State>(l_oMachine, "B");
        State l_oB1 = child<State>(l_oB, "B1");
        l_oB1.gameObject.AddComponent<RecordBehavior>().m_sName = "sibling";
        State l_oB2 = child<State>(l_oB, "B2");
        RecordBehavior l_oNew = l_oB2.gameObject.AddComponent<RecordBehavior>();
        l_oNew.m_sName = "new";
        l_oNew.m_iUpdatesToFinish = 2;

        EngineLoop.runFrames(2);
        Assert.True(l_oA.enabled && l_oA1.enabled);
        Assert.False(l_oB.enabled || l_oB1.enabled || l_oB2.enabled);
        // Branch A and its first child A1 start enabled, and old has updated once in each of the
        // two frames.
        Assert.Equal(2, l_oOld.m_iUpdates);

        // changeToMe enables B2 together with its parent B, leaves the sibling B1 off, and stops
        // branch A within the call, so old is deactivated at once.
        l_oB2.changeToMe();
        Assert.True(l_oB.enabled && l_oB2.enabled);
        Assert.False(l_oB1.enabled || l_oA.enabled || l_oA1.enabled);
        Assert.Contains("old.deactivate", ms_asLog);
        Assert.DoesNotContain("sibling.activate", ms_asLog);

        EngineLoop.runFrames(5);
        Assert.Equal(2, l_oOld.m_iUpdates);
        // Old stays at 2 because its state is off, and new stops at 2 updates because it finished
        // on its second update.
        Assert.Equal(2, l_oNew.m_iUpdates);
        Assert.True(l_oNew.m_bFinished);
    }

    [Fact]
    public void transitionOnConditionFiresOnlyOnceItsSaveConditionIsMet()
    {
        // A fresh progression record is installed because the crystal level condition reads the
        // static DataManager data.
        DataManager.SaveDataProgression = new SaveDataProgression();
        StateMachine l_oMachine = new GameObject("Machine").AddComponent<StateMachine>();
        State l_oWaiting = child<State>(l_oMachine, "Waiting");
        State l_oDone = child<State>(l_oMachine, "Done");
        TransitionOnCondition l_oTransition = l_oWaiting.gameObject.AddComponent<TransitionOnCondition>();
        IsCrystalLevelEqualOrHigher l_oCondition = new IsCrystalLevelEqualOrHigher();
        // The threshold is written through JSON, setting the condition's m_iValue field to 2.
        JsonUtility.FromJsonOverwrite("{\"m_iValue\":2}", l_oCondition);
        l_oTransition.m_aoConditions.Add(l_oCondition);
        l_oTransition.m_oNextState = l_oDone;

        EngineLoop.runFrames(3);
        Assert.True(l_oWaiting.enabled);
        Assert.False(l_oDone.enabled);

        // Level 2 meets the equal-or-higher condition, and the transition fires within the next
        // frame.
        DataManager.SaveDataProgression.m_iCrystalLevel = 2;
        EngineLoop.runFrame();
        Assert.False(l_oWaiting.enabled);
        Assert.True(l_oDone.enabled);
    }

    [Fact]
    public void singletonIsFoundBeforeItsAwakeAndForgetsADestroyedInstance()
    {
        GameObject l_oInactive = new GameObject("Pause");
        l_oInactive.SetActive(false);
        PauseManager l_oFirst = l_oInactive.AddComponent<PauseManager>();
        // The instance is found while its object is inactive, before Awake has run, both through
        // PauseManager and through the generic singleton.
        Assert.Same(l_oFirst, PauseManager.Instance);
        Assert.Same(l_oFirst, StateMachineSingleton<PauseManager>.Instance);

        Object.Destroy(l_oInactive);
        // Unity destroys objects at the end of the frame, so a frame runs before isNull is
        // checked.
        EngineLoop.runFrame();
        Assert.True(PauseManager.isNull());
        PauseManager l_oSecond = new GameObject("Pause").AddComponent<PauseManager>();
        // Once the old instance is gone, a new component becomes the singleton instead of the
        // lookup staying null.
        Assert.Same(l_oSecond, StateMachineSingleton<PauseManager>.Instance);
        Assert.False(PauseManager.isNull());
    }
}
