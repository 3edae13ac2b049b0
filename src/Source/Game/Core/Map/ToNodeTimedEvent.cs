/*
 * Timed event that marks the current node as visited, then has the map party load it.
 */
using UnityEngine;

public class ToNodeTimedEvent : TimedEvent
{
		public override void play()
		{
    				base.play();
				StateMachineSingleton<MapManager>.Instance.CurrentNode.setVisited();
				StateMachineSingleton<MapManager>.Instance.m_oMapParty.loadNode();
		}
}
