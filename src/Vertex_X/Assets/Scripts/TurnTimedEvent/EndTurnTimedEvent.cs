/*
 * When played, calls CombatManager's endTurnPressed.
 */
using UnityEngine;

public class EndTurnTimedEvent : TimedEvent
{
    public override void play()
    {
        base.play();
        StateMachineSingleton<CombatManager>.Instance.endTurnPressed();
    }
}
