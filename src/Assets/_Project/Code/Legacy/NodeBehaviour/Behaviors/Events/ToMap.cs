/*
 * Timed event that switches gameplay to the map, then clears both static node info references.
 */
using UnityEngine;

public class ToMap : TimedEvent 
{
    public override void play()
    {
		base.play();

		SceneSingleton<GameplayManager>.Instance.toMap();
		NodeInfo.NodeInfoMap = null;
		NodeInfo.NodeInfoScene = null;
	}
}
