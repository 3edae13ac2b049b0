/*
 * Checks that a StopWhenPaused timer freezes while the TimerManager is paused, while a plain timer
 * keeps running. The asserts fix one frame at 1/60 s, so 30 frames make 0.5 s.
 */
using UnityEngine;
using Xunit;

public class TimerManagerTests : GameTest
{
    [Fact]
    public void stopWhenPausedTimerStandsStillWhileTimerManagerPauses()
    {
        TimerManager l_oTimers = new GameObject("TimerManager").AddComponent<TimerManager>();
        Timer l_oPausable = new Timer(1f, eType.StopWhenPaused);
        Timer l_oNormal = new Timer(1f);
        l_oPausable.start();
        l_oNormal.start();
        EngineLoop.runFrames(30);

        l_oTimers.pause();
        EngineLoop.runFrames(30);
        l_oTimers.pause();
        EngineLoop.runFrames(30);
        // The pausable timer stays at 0.5 s through 60 paused frames, while the plain timer has
        // passed 1 s.
        Assert.Equal(0.5f, l_oPausable.getTime(), 3);
        Assert.False(l_oPausable.isFinished());
        Assert.True(l_oNormal.isFinished());

        l_oTimers.unpause();
        l_oTimers.unpause();
        // 0.5 s plus 29 frames is still under 1 s. Two more frames finish it, and the elapsed time
        // stops at exactly 1.
        EngineLoop.runFrames(29);
        Assert.False(l_oPausable.isFinished());
        EngineLoop.runFrames(2);
        Assert.True(l_oPausable.isFinished());
        Assert.Equal(1f, l_oPausable.getElapsedTime());
    }
}
