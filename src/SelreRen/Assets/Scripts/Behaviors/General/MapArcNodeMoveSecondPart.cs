/*
 * Starts the map party accelerating on activation. Each update it measures the straight-line
 * distance from the party's initial position. Once that distance reaches the second stop distance,
 * it idles the party and finishes.
 */
using UnityEngine;

public class MapArcNodeMoveSecondPart : Behavior
{
	private MapParty m_oMapParty;

	public override void activate()
	{
		base.activate();
		m_oMapParty = StateMachineSingleton<MapManager>.Instance.m_oMapParty;
		m_oMapParty.transitionTo(MapParty.eState.PartyAccelerating);
	}
	public override void update()
	{
		base.update();
		float totalDistance = Vector2.Distance(Utils.xy(m_oMapParty.transform.position), m_oMapParty.getInitialPosition());
		// The party stops when approximately at the stop distance (tolerance 0.01) or beyond it,
		// so a frame that overshoots still ends the move.
		if (Utils.approximately(totalDistance, m_oMapParty.getSecondStopDistance(), 0.01f)
			|| totalDistance > m_oMapParty.getSecondStopDistance())
		{
			StateMachineSingleton<MapManager>.Instance.m_oMapParty.transitionTo(MapParty.eState.Idle);
			m_bFinished = true;
		}
	}
}
