/*
 * Timed event that hides the MapManager's maps when played.
 */
using UnityEngine;

public class HideMapsTimedEvent : TimedEvent
{
    public override void play()
    {
        base.play();

        StateMachineSingleton<MapManager>.Instance.hideMaps();
    }
}
