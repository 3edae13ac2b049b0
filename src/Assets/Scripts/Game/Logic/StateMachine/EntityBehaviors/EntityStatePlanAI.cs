/*
 * Plans one AI turn step for a combat entity: once it gets a pathfinding slot it gathers filtered
 * opponents, lifts its own nav-mesh obstacle, then tries action-point budgets from the largest
 * down to pick a skill and an optional partial move before it. The plan is marked in the combat UI
 * and held behind a timer. When the timer finishes, the first computed path goes to the
 * pathfinding state, or else the best skill is activated. With no skill and no usable path, all
 * APs are spent and the entity goes idle.
 */
using RiftAnalytics;
using System;
using System.Collections.Generic;
using UnityEngine;

public class EntityStatePlanAI : EntityBehavior
{
	// Wait to do all the pathfinding calculations until the other guys have finished their movements.
	private bool m_bSkillCalculated = false;

	[SerializeField]
	private EntityStatePathfinding m_oEntityStatePathfinding;

	private PathInterpolator m_oPathInterpolator = null;
	/// <summary>
	/// Path that is actually executed; the loop keeps only the first one found, while
	/// m_oPathInterpolator holds the latest.
	/// </summary>
	private PathInterpolator m_oFirstCalculatedPathInterpolator = null;

	private List<GameEntity> m_oEnemyGameEntities = new List<GameEntity>();

	private AIManager.AICalculation m_oAICalculation = null;

	[NonSerialized]
	public Timer m_oTimer;

	private Vector2 vLocalPreviewPosition;

	/// <summary>
	/// True until targets are gathered; set again whenever the pathfinding request fails, so
	/// opponents are fetched again and the obstacle is disabled again.
	/// </summary>
	private bool m_bWait = true;

	public override void activate()
	{
		base.activate();
		m_bWait = true;
		m_bSkillCalculated = false;
		m_oPathInterpolator = null;
		m_oFirstCalculatedPathInterpolator = null;
		m_oAICalculation = null;
		m_oEnemyGameEntities.Clear();
		SceneSingleton<PathfindingManager>.Instance.CurrentPathfinding = Entity.m_oPathfinding;
	}


	public override void deactivate()
	{
		base.deactivate();
		Entity.m_oCombat.enableNavMeshObstacle(true);
		// Rebuild so the obstacle that was re-enabled above affects the other entities' paths.
		SceneSingleton<PathfindingManager>.Instance.buildNavMesh();
	}

	public override void update()
	{
		if (!SceneSingleton<PathfindingManager>.Instance.tryRequestPathfinding(Entity))
		{
			m_bWait = true;
			return;
		}

		if (m_bWait)
		{
			m_oEnemyGameEntities = StateMachineSingleton<CombatManager>.Instance.getAllCharacterOpponents(Entity);
			GameUtils.applyConditionalFiltersToTargets(m_oEnemyGameEntities, Entity);
			if (Utils.isNullOrEmpty(m_oEnemyGameEntities)) Deb.log("NO TARGETS TO PLAN AI");


			m_bWait = false;
			// The entity's own obstacle is disabled so it doesn't block its own paths; if the nav
			// mesh still has pending changes, planning waits a frame, and m_bWait stays false so
			// targets aren't fetched again.
			Entity.m_oCombat.enableNavMeshObstacle(false);

			if (SceneSingleton<PathfindingManager>.Instance.getNavMeshObstaclesHavePendingChanges())
			{
				return;
			}
		}

		if (!m_bSkillCalculated)
		{
			vLocalPreviewPosition = Entity.getPosition(false);
			var bIsFirstCalculation = false;
			int iMaxMovementAPsAvaialble = Entity.m_oCombat.getActionPointsLeft(true);
			// Budgets go from high to low: with 3 APs, i=0 looks for a skill with 3 APs and, if
			// moving is allowed, builds a 1-AP path and checks the skill with the remaining 2 at
			// its end point.
			for (int i = 0; i < iMaxMovementAPsAvaialble; i++)
			{
				var iActionPoints = iMaxMovementAPsAvaialble - i;

				m_oAICalculation = SceneSingleton<AIManager>.Instance.calculateBestAvailableSkill(Entity, vLocalPreviewPosition, iActionPoints, bIsFirstCalculation);

				// Moving first is only allowed when no skill was found, or when a skill without
				// its own pathfinding is an end action or belongs to a ranged style and is still
				// affordable with one AP less; CUSTOM style never moves.
				var bCanUsePartialMovement = false;
				if (m_oAICalculation.m_oBestSkill == null)
				{
					bCanUsePartialMovement = true;
				}
				else
				{
					if (!m_oAICalculation.m_oBestSkill.hasPathfinding())
					{
						if (m_oAICalculation.m_oEntityStyle == eCombatStyle.CUSTOM)
						{
							Entity.countAICustomCalculation(m_oAICalculation.m_oBestSkill);
							bCanUsePartialMovement = false;
						}
						else
						{
							if (m_oAICalculation.m_oBestSkill.isEndAction() || m_oAICalculation.m_oEntityStyle == eCombatStyle.RANGED)
							{
								if (m_oAICalculation.m_oBestSkill.isAvailableWithAps(iActionPoints - 1))
								{
									bCanUsePartialMovement = true;
								}
							}
						}
					}
				}

				// Without movement the current calculation stands as it is.
				if (!bCanUsePartialMovement || !Entity.canMove(true, false, true, false))
					break;

				if (m_oAICalculation.m_oEntityStyle == eCombatStyle.RANGED)
				{
                    // A ranged entity with no opponent close by is treated as NEUTRAL, so it
                    // approaches an enemy instead of retreating.
                    if (!isEntityNearOpponentEntities(Entity))
                    {
                        m_oAICalculation.m_oEntityStyle = eCombatStyle.NEUTRAL;
                    }
				}

				// From here on, later skill calculations get true for this flag.
				bIsFirstCalculation = true;
				m_oPathInterpolator = getRandomPosInterpolator(i + 1);
                if (m_oFirstCalculatedPathInterpolator == null)
                    m_oFirstCalculatedPathInterpolator = m_oPathInterpolator;

				if (m_oPathInterpolator != null)
				{
					vLocalPreviewPosition = m_oPathInterpolator.endPoint;
				}

				if (m_oAICalculation.m_oBestSkill != null)
				{
					// If the skill fits at the path end with one AP less, plan is move-then-skill;
					// otherwise the move is dropped and the skill is recalculated from the current
					// position with all APs.
					if (SceneSingleton<AIManager>.Instance.isSkillAvailableInPosition(m_oAICalculation.m_oBestSkill, Entity, iActionPoints - 1, vLocalPreviewPosition))
						break;
					else
					{
						// At this point we know that the result skill and movement is no longer available, so reset it and return only the movement
						m_oFirstCalculatedPathInterpolator = null;
						m_oAICalculation = SceneSingleton<AIManager>.Instance.calculateBestAvailableSkill(Entity, Entity.getPosition(true), Entity.m_oCombat.getActionPointsLeft(true), false);
						break;
					}
				}
			}

			if (GameUtils.isSkillNull(m_oAICalculation))
			{
				// Fallback with zero APs from the last preview position.
				m_oAICalculation = SceneSingleton<AIManager>.Instance.calculateBestAvailableSkill(Entity, vLocalPreviewPosition, 0, bIsFirstCalculation);
				if (!GameUtils.isSkillNull(m_oAICalculation))
				{
					Entity.countAICustomCalculation(m_oAICalculation.m_oBestSkill);
				}
			}

			GameUtils.resetPreviewAffectedEntities(true);
			GameUtils.updateStatusModifiersUIEntities();

			if (GameUtils.isSkillNull(m_oAICalculation))
			{
				// No skill at all: execute the last computed path, which may be null.
				m_oFirstCalculatedPathInterpolator = m_oPathInterpolator;
			}

			// CANCEL BECAUSE THERE IS NOTHING TO DO
			if ((GameUtils.isSkillNull(m_oAICalculation) && m_oFirstCalculatedPathInterpolator == null)
			 || (m_oFirstCalculatedPathInterpolator != null && (!m_oFirstCalculatedPathInterpolator.valid
														    || (m_oFirstCalculatedPathInterpolator.GetPath()[0] == m_oFirstCalculatedPathInterpolator.GetPath()[1]))))
			{
				// Reached when there is neither skill nor path, or the path is invalid, or its
				// first two points are equal.
				Deb.log("CAN'T SKILL NEITHER MOVE");

				Entity.m_oCombat.consumeAllAPs(false);
				Entity.m_bUnableToDoAnything = true;
				Entity.m_oMachine.toIdle();
				return;
			}

			// MARK ALL THE INVOLVED THINGS IN THIS CALCULATION, FOR MOVEMENTS CAN JUST RETURN THE ZONE TARGETS
			SceneSingleton<CombatUI>.Instance.setSelfAIMarkers(Entity);

			m_bSkillCalculated = true;

			// Created only once the plan is fixed; time spent paused doesn't count.
			m_oTimer = new Timer(SceneSingleton<CombatUI>.Instance.m_fAIWaitingTime, eType.StopWhenPaused);
			m_oTimer.start(0f);
		}

		if (m_oTimer.isFinished())
		{
			Entity.m_iActionsDoneThisTurn++;

			Entity.m_oSelectable?.resetMarkersUI();
			Entity.m_oCombat.resetScaleAps();
			Entity.m_oSelectable?.showMarkers(true);

			SceneSingleton<CombatUI>.Instance.resetAIMarkers();

			// A planned move wins over the skill; the skill is left for a later planning pass
			// after moving.
			if (m_oFirstCalculatedPathInterpolator != null)
			{
				Deb.log("START MOVING");
				m_oEntityStatePathfinding.planMove(m_oFirstCalculatedPathInterpolator);
				Entity.m_oMachine.setState("pathfinding");
			}
			else
			{
				Deb.log("START SKILL: " + m_oAICalculation.m_oBestSkill.name);
                Entity.m_oSkills.activateSkill(m_oAICalculation.m_oBestSkill);
			}
		}
	}

	/// <summary>
	/// Builds a path limited to iActionPoints. Default layer: non-ranged heads to a random opponent
	/// (null if none), ranged heads to the point farthest from opponents. Zones and Teleport look
	/// for free positions along the line toward each opponent, starting at the full AP distance and
	/// shrinking it by 5% per round down to about 10%; Teleport passes no path filter.
	/// </summary>
	private PathInterpolator getRandomPosInterpolator(int iActionPoints)
	{
		PathInterpolator oPath = null;

		// MELEE AND NOT RANGED
		//BASIC PATHFINDING
		if (Entity.m_oPathfinding.isUsingPathfinding(ePathLayers.Default))
		{
			if (m_oAICalculation.m_oEntityStyle != eCombatStyle.RANGED)
			{
				if (Utils.isNullOrEmpty(m_oEnemyGameEntities))
				{
					return null;
				}
				oPath = GameUtils.getPathInterpolator(RandomUtils.getRandomElement(m_oEnemyGameEntities, "NODE", "[EntityStatePlanAI] Get entity").getPosition(false), Entity, Entity.m_oPathfinding.getDistancePerAP(), iActionPoints, 0f);
			}
			//RANGED
			else
			{
				oPath = GameUtils.getPathInterpolator(getFarthestPointFromOpponents(), Entity, Entity.m_oPathfinding.getDistancePerAP(), iActionPoints, 0f);
			}
		}
		//ZONES PATHFINDING
		else if (Entity.m_oPathfinding.isUsingPathfinding(ePathLayers.Zones))
		{
			// For example, 2 m per AP and 2 APs tries 4 m, then 3.8 m, and so on down to about 0.4
			// m.
			float fMinDist = 0.1f;
			float fPathPercentage = 1f;
			// We want at least a small path
			while (fPathPercentage >= fMinDist && oPath == null)
			{
				for (int i = 0; i < m_oEnemyGameEntities.Count; i++)
				{
					var vDirToEnemy = (m_oEnemyGameEntities[i].getPosition(false) - Entity.getPosition(false)).normalized;
					var fNewDist = Entity.m_oPathfinding.getDistancePerAP() * iActionPoints * fPathPercentage;
					var vPointsAroundEnemy = GameUtils.getAvailablePositionsAround(Entity.m_oShapeC.m_oShape, Entity.getPosition(false) + vDirToEnemy * fNewDist, 0f, Entity.m_oPathfinding.m_aoPathFilter, true);
					if (!Utils.isNullOrEmpty(vPointsAroundEnemy))
					{
						oPath = GameUtils.getPathInterpolator(RandomUtils.getRandomElement(vPointsAroundEnemy, "NODE", "[EntityStatePlanAI] Get path for zones"), Entity, Entity.m_oPathfinding.getDistancePerAP(), iActionPoints, 0f);
						if (oPath != null)
							break;
					}
				}

				fPathPercentage -= 0.05f;
			}
		}
		else if (Entity.m_oPathfinding.isUsingPathfinding(ePathLayers.Teleport))
		{
			float fMinDist = 0.1f;
			float fPathPercentage = 1f;
			// We want at least a small path
			while (fPathPercentage >= fMinDist && oPath == null)
			{
				for (int i = 0; i < m_oEnemyGameEntities.Count; i++)
				{
					var vDirToEnemy = (m_oEnemyGameEntities[i].getPosition(false) - Entity.getPosition(false)).normalized;
					var fNewDist = Entity.m_oPathfinding.getDistancePerAP() * iActionPoints * fPathPercentage;
					var vPointsAroundEnemy = GameUtils.getAvailablePositionsAround(Entity.m_oShapeC.m_oShape, Entity.getPosition(false) + vDirToEnemy * fNewDist, 0f, null, true);
					if (!Utils.isNullOrEmpty(vPointsAroundEnemy))
					{
						oPath = GameUtils.getPathInterpolator(RandomUtils.getRandomElement(vPointsAroundEnemy, "NODE", "[EntityStatePlanAI] Get path for teleport"), Entity, Entity.m_oPathfinding.getDistancePerAP(), iActionPoints, 0f);

						if (oPath != null)
							break;
					}
				}

				fPathPercentage -= 0.05f;
			}
		}

		// A path that covers no distance counts as no path.
		if (oPath != null && Utils.approximately(oPath.remainingDistance, 0f))
		{
			oPath = null;
		}

		return oPath;
	}

	/// <summary>
	/// Samples points at one AP's distance around the entity, replaces each with the end of a
	/// one-AP path to it (or the entity's own position when no path exists), and returns the one
	/// whose farthest opponent is farthest away.
	/// </summary>
	private Vector2 getFarthestPointFromOpponents()
	{
		float fStepDist = Entity.m_oPathfinding.getDistancePerAP();
		List<Vector2> vClosestCircularPoints = GameUtils.getCircularPoints(Utils.posXZ(Entity), fStepDist, fStepDist, 1, 20);
		for (int j = 0; j < vClosestCircularPoints.Count; j++)
		{
			var oCircularPath = GameUtils.getPathInterpolator(vClosestCircularPoints[j], Entity, fStepDist, 1, 0);
			vClosestCircularPoints[j] = oCircularPath != null ? oCircularPath.endPoint : Entity.getPosition(false);
		}
		vClosestCircularPoints.Sort(sortFarthestPosFromOpponentsFirst);
		return vClosestCircularPoints[0];
	}

	/// <summary>
	/// Larger distance sorts first; it never returns 0, even for equal points.
	/// </summary>
	int sortFarthestPosFromOpponentsFirst(Vector2 _v1, Vector2 _v2)
	{
		if (getFarthestDistanceToPointFromOpponent(_v1) > getFarthestDistanceToPointFromOpponent(_v2))
			return -1;
		else
			return 1;
	}

	/// <summary>
	/// Largest distance from the point to any stored opponent; 0 when there are none.
	/// </summary>
	float getFarthestDistanceToPointFromOpponent(Vector2 _vPoint)
	{
		float fDist = 0;
		for (int i = 0; i < m_oEnemyGameEntities.Count; i++)
		{
			float fTmpDist = Utils.distance(_vPoint, m_oEnemyGameEntities[i].getPosition(false));
			if (fTmpDist > fDist)
				fDist = fTmpDist;
		}
		return fDist;
	}

	/// <summary>
	/// Fetches opponents again rather than using the stored list; skips itself, concealed entities
	/// and anyone not on an opponent team, and measures to the closest point of each opponent's
	/// shape against AIManager.METERS_UNTIL_RANGED_ARE_NEAR_OTHERS.
	/// </summary>
	bool isEntityNearOpponentEntities(GameEntity _oE)
	{
        List<GameEntity> oOpponentGameEntities = StateMachineSingleton<CombatManager>.Instance.getAllCharacterOpponents(_oE);
        GameUtils.applyConditionalFiltersToTargets(oOpponentGameEntities, _oE);

		for (int i = 0; i < oOpponentGameEntities.Count; i++)
		{
			if (_oE != oOpponentGameEntities[i] && !oOpponentGameEntities[i].isConcealed())
			{
				if (GameUtils.getTeamTypeWith(_oE, oOpponentGameEntities[i]) == eTeam.OPPONENT)
				{
					Vector2 vClosestPoint = oOpponentGameEntities[i].m_oShapeC.m_oShape.getClosestPointFromShape(_oE.getPosition(false));
					if (Utils.distance(_oE.getPosition(false), vClosestPoint) < AIManager.METERS_UNTIL_RANGED_ARE_NEAR_OTHERS)
					{
						return true;
					}
				}
			}
		}
		return false;
	}
}
