/*
 * While this behavior is active, every map node's target is enabled with false passed;
 * deactivation disables them all again.
 */
using UnityEngine;

public class HandleMapNodeBehavior : Behavior
{
	public override void activate()
	{
		foreach (MapNode node in StateMachineSingleton<MapManager>.Instance.MapNodes)
		{
			node.Target.enable(false);
		}
	}

	public override void deactivate()
	{
		foreach (MapNode node in StateMachineSingleton<MapManager>.Instance.MapNodes)
		{
			node.Target.disable();
		}
	}
}
