/*
 * Tracks where an entity is being moved by a push or throw, with eEntityLocation.None meaning it
 * is not moving, and exposes its extra push-and-throw damage.
 */
using UnityEngine;

public class EPropellable : EComponent
{
	[SerializeField] public float m_fPushAndThrowExtraDamage;

	public bool m_bStumbleIfDead = true;

	private eEntityLocation m_eEntityMovingLocation = eEntityLocation.None;
	public void setMovingLocationToNone()
	{
		m_eEntityMovingLocation = eEntityLocation.None;
	}
	public eEntityLocation EntityMovingLocation
	{
		set { m_eEntityMovingLocation = value; }
		get { return m_eEntityMovingLocation; }
	}
	public bool isMovingOn(eEntityLocation _eLocation)
	{
		return m_eEntityMovingLocation == _eLocation;
	}
	public bool isMoving()
	{
		return m_eEntityMovingLocation != eEntityLocation.None;
	}
	public float PushAndThrowExtraDamage
	{
		get { return m_fPushAndThrowExtraDamage; }
	}
}
