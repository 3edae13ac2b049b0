/*
 * When played, asks the map manager to draw its connections.
 */
using UnityEngine;

public class DrawMapConnections : TimedEvent
{
	public override void play()
	{
		base.play();
		StateMachineSingleton<MapManager>.Instance.drawConnections();
	}
}
