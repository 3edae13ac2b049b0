/*
 * Timed event that calls Campfire.finishCampfireStuff when played.
 */
using UnityEngine;

public class FinishCampfire : TimedEvent
{
    public override void play()
    {
        base.play();
        SceneSingleton<Campfire>.Instance.finishCampfireStuff();
    }
}
