/*
 * Timed event that ends the scene's Campfire when played.
 */
using UnityEngine;

public class EndCampfire : TimedEvent
{
    public override void play()
    {
        base.play();
        SceneSingleton<Campfire>.Instance.endCampfire();
    }
}
