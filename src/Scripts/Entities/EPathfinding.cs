/*
 * Holds an entity's movement data: a cache of precomputed 2D paths keyed by target, the active
 * path copied out of that cache, and the figures that turn action points into distance and speed.
 * Callers fill the cache with addPath, pick one entry with setPathTo, which copies it into
 * m_avPath, and then check isPathValid before moving. onPrepareCombat, run from afterInitialized,
 * binds every timed event under the start and end timelines to this entity as both performer and
 * owner. Footstep signals pair the current speed with a surface taken from the zones the entity
 * stands in, falling back to the map biome.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Rewired;
using System.Linq;

[System.Serializable]
public class EPathfinding : EComponent
{
	public bool m_bCanUsePathfindingWhenPlanning = true;
	public bool m_bDontPlayMoveAnimation = false;
	public float m_fDistancePerAP;
	public float m_fEntitySpeed;
	public State m_oStartPathfndingTimeline;
	public State m_oEndPathfndingTimeline;
	public eEntityLocation m_eEntityPathfindingLocation;

	[NonSerialized] public NavMeshPath m_oPath;
	public ePathLayers m_ePathLayer = ePathLayers.Default;
	[NonSerialized] public List<Vector2> m_avPath = new List<Vector2>();
	/// <summary>
	/// Filled by addPath and read by setPathTo and getPathTo; each target holds at most one path.
	/// </summary>
	Dictionary<GameEntity, Vector2[]> m_dPathsToTargets = new Dictionary<GameEntity, Vector2[]>();


	[NonSerialized] public bool m_bMovingByPathfinding;
	public SkillTargetFilter m_aoPathFilter = new SkillTargetFilter(eSkillTargetFilter.ZONE);

	public override void initialize()
	{
		base.initialize();

		m_oPath = new NavMeshPath();
	}
	public override void afterInitialized()
	{
		base.afterInitialized();

		onPrepareCombat();
	}
	public void clearPaths()
	{
		m_dPathsToTargets.Clear();
	}
	public void addPath(GameEntity _oEntity, Vector2[] _avPath)
	{
		// Overwrites an existing entry so planning again to the same target keeps one path;
		// Dictionary.Add alone would throw on the duplicate key.
		if (m_dPathsToTargets.ContainsKey(_oEntity))
		{
			m_dPathsToTargets[_oEntity] = _avPath;
			return;
		}

		m_dPathsToTargets.Add(_oEntity, _avPath);
	}
	public void removePath(GameEntity _oEntity)
	{
		m_dPathsToTargets.Remove(_oEntity);
	}
	public bool hasPathTo(GameEntity _oEntity)
	{
		return m_dPathsToTargets.ContainsKey(_oEntity);
	}
	public Vector2[] getPathTo(GameEntity _oEntity)
	{
		if (m_dPathsToTargets.ContainsKey(_oEntity))
			return m_dPathsToTargets[_oEntity];

		// An unknown target yields a new empty array rather than null, so callers can iterate the
		// result without a null check.
		return new Vector2[0];
	}
	public bool isPath(NavMeshPathStatus _oStatus)
	{
		return m_oPath.status == _oStatus;
	}
	public GameEntity[] getEntitiesWithPath()
	{
		return m_dPathsToTargets.Keys.ToArray();
	}
	public void onPrepareCombat()
	{
		if (m_oStartPathfndingTimeline != null)
		{
			// Passing true also returns events on inactive children, so disabled parts of the
			// timeline are bound as well.
			SkillTimedEvent[] aoSkillTimeEvents = m_oStartPathfndingTimeline.GetComponentsInChildren<SkillTimedEvent>(true);
			foreach (SkillTimedEvent skillTimedEvent in aoSkillTimeEvents)
			{
				skillTimedEvent.m_oPerformer = GameEntity;
				skillTimedEvent.m_oOwner = GameEntity;
			}
		}

		if (m_oEndPathfndingTimeline != null)
		{
			SkillTimedEvent[] aoSkillTimeEvents = m_oEndPathfndingTimeline.GetComponentsInChildren<SkillTimedEvent>(true);
			foreach (SkillTimedEvent skillTimedEvent in aoSkillTimeEvents)
			{
				skillTimedEvent.m_oPerformer = GameEntity;
				skillTimedEvent.m_oOwner = GameEntity;
			}
		}
	}
	public bool isPathValid()
	{
		// A walkable path needs a start point and at least one more point, so an empty or
		// single-point list counts as invalid.
		return m_avPath.Count >= 2;
	}
	public bool setPathTo(GameEntity _oEntity)
	{
		bool bResult = m_dPathsToTargets.ContainsKey(_oEntity);

		if (bResult)
			m_avPath = m_dPathsToTargets[_oEntity].ToList();

		return bResult;
	}


	public void cancel()
	{
		m_bMovingByPathfinding = false;
		// Clears the local moving flag first, then asks the scene's PathfindingManager to cancel
		// this entity's movement.
		SceneSingleton<PathfindingManager>.Instance.cancel(GameEntity);
	}
	public float getDistancePerAP()
	{
		// Flat bonuses plus the base, plus the base times the Move100 modifier; for example a
		// thread effect of 0.5, Move of 1, base 2 and Move100 of 0.25 give 0.5 + 1 + 2 + 0.5 = 4.
		return SceneSingleton<GameCommon>.Instance.getThreadEffectValue(eModifierStat.Move, GameEntity.gameObject) +
			GameEntity.m_oModifiers.getEffectValue(eModifierStat.Move, false, false, true) +
			m_fDistancePerAP + m_fDistancePerAP * GameEntity.m_oModifiers.getEffectValue(eModifierStat.Move100, false, false, true);
	}
	public bool canUsePathfinding(bool _bForce = false)
	{
		// Forcing skips the planning flag but never the distance check, so a total of 0 or less
		// blocks pathfinding even when forced.
		return (m_bCanUsePathfindingWhenPlanning || _bForce) && getDistancePerAP() > 0;
	}
	public float getSpeed()
	{
		// Speed scales with distance per AP, so the same modifiers that lengthen a move also make
		// it faster.
		return getDistancePerAP() * m_fEntitySpeed;
	}
	public bool isCalculatingMoveInPlanning()
	{
		return GameEntity.m_oMachine.isActive("plan") && (GameEntity.m_oMachine.getState("plan")).GetComponent<EntityStatePlanHuman>().isCalculatingPaths();
	}
	public bool isMoving()
	{
		return m_bMovingByPathfinding;
	}
	public bool isMovingOn(eEntityLocation _eLocation)
	{
		return m_eEntityPathfindingLocation == _eLocation;
	}
	public bool isUsingPathfinding(ePathLayers _ePathLayer)
	{
		return m_ePathLayer == _ePathLayer;
	}
	#region Footsteps
	public void playFootstepLoop()
	{
		// m_fVelocity carries the modified speed while m_fBaseVelocity is built from the raw
		// fields only, so listeners receive both values.
		EventManager.TriggerEventsWithArgs(new FootstepSignal()
		{
			m_iEntityId = GameEntity.InstanceID,
			m_eEntity = GameEntity.eFootStepEntityType,
			m_eSize = GameEntity.eFootStepEntitySize,
			m_eSurface = getCurrentSurfaceType(),
			m_fVelocity = getSpeed(),
			m_fBaseVelocity = m_fEntitySpeed * m_fDistancePerAP
		});
	}
	public void stopFootstep()
	{
		EventManager.TriggerEventsWithArgs(new FootstepStopSignal(GameEntity.InstanceID));
	}
	public void triggerChangeFootstep()
	{
		EventManager.TriggerEventsWithArgs(new FootstepChangeSignal(new FootstepSignal()
		{
			m_iEntityId = GameEntity.InstanceID,
			m_eEntity = GameEntity.eFootStepEntityType,
			m_eSize = GameEntity.eFootStepEntitySize,
			m_eSurface = getCurrentSurfaceType(),
			m_fVelocity = getSpeed(),
			m_fBaseVelocity = m_fEntitySpeed * m_fDistancePerAP
		}));
	}
	eFootStepType getCurrentSurfaceType()
	{
		// Zones take precedence over the biome and are tested in order vegetation, water (puddle
		// or pond), then sand, so an entity in both vegetation and sand reports Grass.
		if (SceneSingleton<ZoneManager>.Instance.isEntityInZoneType(GameEntity, eZoneType.Vegetation))
			return eFootStepType.Grass;
		else if (SceneSingleton<ZoneManager>.Instance.isEntityInZoneType(GameEntity, eZoneType.WaterPuddle) ||
			SceneSingleton<ZoneManager>.Instance.isEntityInZoneType(GameEntity, eZoneType.Pond))
			return eFootStepType.Water;
		else if (SceneSingleton<ZoneManager>.Instance.isEntityInZoneType(GameEntity, eZoneType.Sand))
			return eFootStepType.Sand;
		// With no node map, or a biome not listed below, the result falls through to Dirt.
		if (NodeInfo.NodeInfoMap != null)
		{
			switch (NodeInfo.NodeInfoMap.m_oBiome)
			{
				case eBiome.Moor:
					return eFootStepType.Dirt;
				case eBiome.Forest:
					return eFootStepType.Grass;
				case eBiome.Mountain:
					return eFootStepType.Rock;
				case eBiome.Desert:
					return eFootStepType.Sand;
				case eBiome.Corruption:
					return eFootStepType.Rock;
				default:
					break;
			}
		}
		return eFootStepType.Dirt;
	}
	#endregion
}
