/*
 * When played, asks CombatManager to run doEndCombatStuff.
 */
using UnityEngine;

public class EndCombatStuff : TimedEvent
{
    public override void play()
    {
        base.play();
        StateMachineSingleton<CombatManager>.Instance.doEndCombatStuff();
    }
}
