/*
 * Holds the targeting state of one skill step: a free ground point picked by cursor when m_bFree
 * is set, or otherwise a chosen entity taken from a list of available entities. After initialize
 * binds performer, skill and step, filterTargets fills m_aoTargetsAvailable from all combat
 * entities, and calculateAvailableTargets narrows it by camera, range or path and can pick a
 * default target. update runs each frame: it reads input, snaps, validates free points through
 * checkFreePositionAvailable and returns true once the choice is accepted. Validation failures go
 * into static forbid fields shared by every Target until resetForbid runs. Preview objects are
 * taken from pools in getPoolUI and returned in cleanPools.
 */
using RiftAnalytics;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using static SkillsEnums;

/// <summary>
/// Unity serializes the configuration fields of this class; fields marked NonSerialized hold
/// runtime state that initialize, the copy constructor or the setters fill.
/// </summary>
[Serializable]
public class Target
{
	#region public Variables

	/// <summary>
	/// Steptargets with false in these values can ignore them:
	/// </summary>
	// defines if this target must be calculated from fixed position:
	public bool m_bFree;
	// defines if can snap to target (steptargets value):
	public bool m_bSnap;
	/// <summary>
	/// When true and the target is not free, filterTargets and checkThisTargetAsFilter call
	/// addExtraFilters, which appends CONDUCTANT or IGNITABLE filter lists for lightning or fire
	/// skills.
	/// </summary>
	public bool m_bAddNewFiltersAutomatically;
	/// <summary>
	/// Chooses the base that getPosition (free case) and getMouseWorldPosition add m_vPosition to:
	/// true uses the performer's current XZ, so the point follows the performer; false uses
	/// m_vPerformerPosition, cached at the last setCursorPosition.
	/// </summary>
	public bool m_bFreeOrFixedMousePositionWhenExecuted;
	public bool m_bFarthestFromOpponentsOrRandom;
	/// <summary>
	/// When true, isPositionInSight raycasts against combat colliders, and preview draws a sight
	/// line for free targets.
	/// </summary>
	public bool m_bNeedsSight;
	/// <summary>
	/// When true, the point is clamped into the combat camera viewport in
	/// checkFreePositionAvailable and getPosition, with the safe-zone and navmesh flags passed to
	/// the clamp. The separate outCamera and noReachable checks and the safe-zone narrowing in
	/// calculateAvailableTargets are then skipped.
	/// </summary>
	public bool m_bCalculateClosestPointToScreenLimits;
	/// <summary>
	/// Checked directly only when m_bCalculateClosestPointToScreenLimits is false; otherwise it is
	/// passed to the viewport clamp.
	/// </summary>
	public bool m_bInCameraSafeZone;
	public bool m_bNavMeshReachable;
	/// <summary>
	/// Makes checkFreePositionAvailable forbid ("outShadow") any point where GameUtils reports the
	/// performer would not be in shadow.
	/// </summary>
	public bool m_bInShadow;
	/// <summary>
	/// Ring limits around the origin. A last entry of -1 counts as infinite in isRadiusInfinite,
	/// and a first entry of 0 with m_oTargetEntity set makes free points hug that entity. setRange
	/// and getPoolUI use one range UI per entry.
	/// </summary>
	public RadiusRange m_oRadius = new();
	/// <summary>
	/// Free points are moved onto the navmesh and forbidden ("insideObstacle") when a circle there
	/// overlaps an obstacle.
	/// </summary>
	public bool m_bDetectColliders;
	/// <summary>
	/// Circle radius used by getRadius when there is no m_oTargetEntity, and as the obstacle radius
	/// when the radius passed in is about zero.
	/// </summary>
	public float m_fDetectColliderRadius;
	public bool m_bDontShowDetectCollidersPreview;
	/// <summary>
	/// Passed to every entity getPosition call in this class, so origin, sorting and default
	/// positions all use the same mode.
	/// </summary>
	public bool m_bGetFixedOrEntityPosition;
	/// <summary>
	/// A list of filter lists handed to GameUtils.filterTargets. The copy constructor shares this
	/// list reference instead of copying it.
	/// </summary>
	public List<SkillTargetFilterList> m_aoFilters;
	/// <summary>
	/// Stored as an offset, so moving the performer moves the point unless updatePerformerPosition
	/// re-bases it. The default is not zero.
	/// </summary>
	[NonSerialized]
	public Vector2 m_vPosition = new(0.1f, 0f); // mouse position relative to performer position

	/// <summary>
	/// When set, points are pulled into the area through its own target filter in
	/// moveCircleBetweenMaxMinRadius and forbidden ("outArea") outside it.
	/// </summary>
	[NonSerialized]
	public Area m_oArea;
	[NonSerialized]
	public GameEntity m_oPerformer;
	/// <summary>
	/// Another Target whose position replaces the performer as origin. isEmpty and setEmpty pass
	/// through it, so an empty origin makes this target empty too.
	/// </summary>
	[NonSerialized]
	public Target m_oCustomOrigin;
	/// <summary>
	/// When set, it also supplies getRadius, the shape that checkSnap clamps around, and the shape
	/// used for positions around the entity.
	/// </summary>
	[NonSerialized]
	public GameEntity m_oTargetEntity; // default circle origin when moving the target only from keyboard/gamepad
	#endregion


	#region private variables
	/// <summary>
	/// Offset from the first target's position to the snapped border point. getPosition adds it,
	/// and update clears it each frame before snapping again.
	/// </summary>
	private Vector2 m_vSnapBorderPosition = Vector2.zero; // position from selected target
	/// <summary>
	/// Performer XZ captured by setCursorPosition. Added to m_vPosition, it gives the absolute
	/// point.
	/// </summary>
	private Vector2 m_vPerformerPosition;
	/// <summary>
	/// Both are set in calculateAvailableMeleeTargets and read by checkPathToTarget. Paths longer
	/// than the attack range are rejected, and paths longer than max movement are clamped.
	/// </summary>
	private float m_fMaxMovement;
	private float m_fAttackRangeMoving;
	[NonSerialized]
	public List<GameEntity> m_aoTargets = new(); // entities from selected target, updated on close
	[NonSerialized]
	public List<GameEntity> m_aoTargetsAvailable = new(); // entities that are on FILTERS and RADIUS zone (and 1 more)
	/// <summary>
	/// Snapshot of m_aoTargetsAvailable taken before range and path narrowing, so markTargets can
	/// still flag entities that are out of reach.
	/// </summary>
	private List<GameEntity> m_aoTargeteable = new(); // entities that are on FILTERS and RADIUS zone
	/// <summary>
	/// Filled by checkPathToTarget with paths that may be clamped. Read by getPath and
	/// hasValidPath, and cleared by cleanTarget.
	/// </summary>
	private Dictionary<GameEntity, List<Vector2>> m_dPathToTarget = new();
	[NonSerialized]
	private PathLine m_oUIPathfindingLine;
	[NonSerialized]
	private PathLine m_oUISightLine;
	[NonSerialized]
	public UICircle m_oUICirclePool;
	[NonSerialized]
	[ShowIf("m_bShowSnap", false)]
	private UISkillPreview m_oUISnapPoint;
	[NonSerialized]
	private List<RangeUI> m_oUIRangePools = new();

	/// <summary>
	/// canSnap, notClickableEntity, isFreeMove and the melee and default-target code read this
	/// without a null check, so it must be set through initialize before they run.
	/// </summary>
	private StepTarget m_oStepTargetUsed;
	private Skill m_oSkill;

	/// <summary>
	/// Gamepad rotation angle in degrees, turned into a direction from Vector2.up. initialize
	/// resets it to 90.
	/// </summary>
	private float m_fAngle = 90f;
	private string getFilterText()
	{
		if (m_bFree)
		{
			return "Point Inside This Shape Filters";
		}
		else
		{
			return "Target Available Filters";
		}
	}

	[NonSerialized]
	/// <summary>
	/// Indicates that this target can rotate with gamepad (arrows for walls on the desert)
	/// </summary>
	public bool m_bUsesRotation;
	/// <summary>
	/// calculateSnapWorldPosition sets this to true and setTargetsList sets it to false.
	/// </summary>
	[NonSerialized]
	[ShowIf("m_bShowSnap", false)]
	[HideIf("@" + nameof(m_bSnap))]
	public bool m_bShowSnap = true;

	/// <summary>
	/// isEmpty reads this only for free targets; for entity targets, emptiness comes from
	/// m_aoTargets.
	/// </summary>
	private bool m_bEmpty; // as flag for steps that doesn't need targets, like AoE for the ex: the target is empty but the step it's executed

	/// <summary>
	/// Scratch list rebuilt on every filter call. filterTargets and checkThisTargetAsFilter both
	/// overwrite it, so it holds only the latest call's filters.
	/// </summary>
	private List<SkillTargetFilterList> m_aoTempFilters = new();
	#endregion
	#region public Methods
	public Target() { }
	/// <summary>
	/// Copies the configuration fields. When _bOther is true it also copies the runtime selection:
	/// targets go into this instance's own list, so later changes to one list do not affect the
	/// other.
	/// </summary>
	public Target(Target _oTarget, bool _bOther)
	{
		m_bFree = _oTarget.m_bFree;
		m_bDetectColliders = _oTarget.m_bDetectColliders;
		m_bSnap = _oTarget.m_bSnap;
		m_aoFilters = _oTarget.m_aoFilters;
		m_oRadius = _oTarget.m_oRadius;
		m_bNeedsSight = _oTarget.m_bNeedsSight;
		m_oArea = _oTarget.m_oArea;
		m_oCustomOrigin = _oTarget.m_oCustomOrigin;
		m_oTargetEntity = _oTarget.m_oTargetEntity;
		m_bDontShowDetectCollidersPreview = _oTarget.m_bDontShowDetectCollidersPreview;
		m_bInShadow = _oTarget.m_bInShadow;
		m_fDetectColliderRadius = _oTarget.m_fDetectColliderRadius;
		m_bCalculateClosestPointToScreenLimits = _oTarget.m_bCalculateClosestPointToScreenLimits;
		m_bInCameraSafeZone = _oTarget.m_bInCameraSafeZone;
		m_bNavMeshReachable = _oTarget.m_bNavMeshReachable;
		m_bAddNewFiltersAutomatically = _oTarget.m_bAddNewFiltersAutomatically;
		m_bGetFixedOrEntityPosition = _oTarget.m_bGetFixedOrEntityPosition;
		m_bFreeOrFixedMousePositionWhenExecuted = _oTarget.m_bFreeOrFixedMousePositionWhenExecuted;
		m_bFarthestFromOpponentsOrRandom = _oTarget.m_bFarthestFromOpponentsOrRandom;

		if (_bOther)
		{
			m_aoTargets.AddRange(_oTarget.m_aoTargets);
			m_vPosition = _oTarget.m_vPosition;
			m_oPerformer = _oTarget.m_oPerformer;
			m_oStepTargetUsed = _oTarget.m_oStepTargetUsed;
			m_oSkill = _oTarget.m_oSkill;
			m_bEmpty = _oTarget.m_bEmpty;
		}

	}

	/// <summary>
	/// Binds the owners and resets the rotation angle. Selected targets, position and pools are
	/// left as they are.
	/// </summary>
	public void initialize(GameEntity _oSelf, Skill _oSkill, StepTarget _oStepTarget = null)
	{
		m_oPerformer = _oSelf;
		m_oStepTargetUsed = _oStepTarget;
		m_oSkill = _oSkill;
		m_fAngle = 90f;
	}

	/// <summary>
	/// Called every frame; returns true only on the frame the choice is accepted. In the free
	/// branch, the result of checkFreePositionAvailable is not checked here: failures show up only
	/// through setForbid's static flag.
	/// </summary>
	public bool update()
	{
		// Unless calculateSnapWorldPosition runs again this frame, getPosition falls back to the
		// raw target position.
		m_vSnapBorderPosition = Vector2.zero; // to erase old indicators
		if (m_bFree) // skills that don't need to look for target entities
		{
			if (RewiredManager.USING_GAMEPAD)
			{
				if (m_bUsesRotation)
				{
					// Horizontal stick movement adds to m_fAngle scaled by frame time. The point
					// is set one unit from the origin along Vector2.up rotated by that angle; the
					// later radius checks can still move it.
					Vector2 vCursorMovement = SceneSingleton<RewiredManager>.Instance.getControllerCursorMovement(
						SceneSingleton<RewiredManager>.Instance.m_fLSMovementAmountRotation,
						SceneSingleton<RewiredManager>.Instance.m_fRSMovementAmountRotation);
					// ROTATION
					m_fAngle += Time.deltaTime * vCursorMovement.x; // every 1 second remains in the same segment. 
					setCursorPosition(Utils.rotateClockwise(Vector2.up, m_fAngle) + getOriginPosition());
					SceneSingleton<Deb>.Instance.drawCircle(getPosition(), 0f);
				}
				else
				{
					SceneSingleton<CursorManager>.Instance.setGamepadCursorEnabled(true);
					setCursorPosition(SceneSingleton<CursorManager>.Instance.getCursorInFloor());
				}
			}
			else
			{
				setCursorPosition(SceneSingleton<CursorManager>.Instance.getCursorInFloor());
			}
			// check if it's inside an area, if it's near the skillowner(max range), etc:
			checkFreePositionAvailable(getRadius());
			if (GameUtils.acceptButton(true, true, true))
			{
				SceneSingleton<CursorManager>.Instance.setGamepadCursorEnabled(false);
				return true;
			}
		}
		else // skill that need targets selection
		{
			// the position must be updated always
			if (canSnap()) // You cannot snap on Free targets, because their position don't has to be changed by any target in stage (because the position is by matematical calculations)
			{
				calculateSnapWorldPosition();
			}

			// While either modifier input is held, no accept or click selection is processed.
			if (!GameUtils.isPressingAddIntermediatePoint() && !GameUtils.isPressingAttackDirection())
			{
				// With a selection already made, this accept variant confirms it without a click
				// on an entity.
				if (m_aoTargets.Count > 0 && GameUtils.acceptButton(false, true, true))
				{
					return true;
				}
				if (GameUtils.acceptButton(true, true, true))
				{
					GameEntity oClicked = CursorManager.getClickedGameEntity();
					if (oClicked != null)
					{
						// Clicking the already selected entity confirms it. Clicking another
						// available entity only selects it, resets previews and records a replay
						// action; confirming needs another accept.
						if (m_aoTargets.Contains(oClicked))
						{
							return true;
						}
						if (m_aoTargetsAvailable.Contains(oClicked))
						{
							setTargetsList(oClicked);
							m_oSkill.resetPreviewsFromLastPreviewed(true);
							m_oStepTargetUsed.checkPerformerNextSteps();
							SceneSingleton<CombatReplayManager>.Instance.AddAction(new SelectGameEntityTargetAction(m_oSkill, oClicked, m_oStepTargetUsed));
						}
						else
						{
							// When snapping with a selection, a click on an invalid entity or on
							// empty floor still confirms the current snapped choice. Otherwise a
							// pop-up explains why the entity is not clickable.
							if (canSnap() && m_aoTargets.Count > 0)
								return true;
							SceneSingleton<PopUpManager>.Instance.setCursorPop(notClickableEntity(oClicked), false, false, 0.75f);
						}
					}
					else if (canSnap() && m_aoTargets.Count > 0)
					{
						return true;
					}
				}
			}
		}
		// Here data is ready (free position or targets), check input for changes (potential action tons of times),
		// or accept (potential action once)


		// pass with arrows
		if (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("LB", true))
		{
			// Cycles the selection through m_aoTargetsAvailable with wrap-around. With 3 entries
			// and the selection at index 0, LB gives 2 and RB gives 1. If the selection is not in
			// the list, IndexOf returns -1, so LB gives Count-1 and RB gives 0.
			int iIndex = 0;
			if (m_aoTargets.Count > 0)
				iIndex = m_aoTargetsAvailable.IndexOf(m_aoTargets[0]);
			if (m_aoTargetsAvailable.Count > 0)
			{
				int iNewIndex = (iIndex - 1) < 0 ? m_aoTargetsAvailable.Count - 1 : iIndex - 1;
				setTargetsList(m_aoTargetsAvailable[iNewIndex]);
			}
		}
		else if (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("RB", true))
		{
			int iIndex = 0;
			if (m_aoTargets.Count > 0)
				iIndex = m_aoTargetsAvailable.IndexOf(m_aoTargets[0]);
			if (m_aoTargetsAvailable.Count > 0)
			{
				int iNewIndex = (iIndex + 1) % m_aoTargetsAvailable.Count;
				setTargetsList(m_aoTargetsAvailable[iNewIndex]);
			}
		}
		return false;
	}
	
	/// <summary>
	/// Picks the first matching reason in order: dead, pathfinding step, passes filters (so range
	/// or path removed it), OWNER or SELF excluded, repeating, throwable or pushable, then generic.
	/// The out-of-range test filters into a local list so m_aoTargetsAvailable is left untouched.
	/// </summary>
	public string notClickableEntity(GameEntity _oTarget)
	{
		if (_oTarget.m_oCombat?.isDead() ?? false)
		{
			return Utils.getTranslation("target_dead", "combat");
		}
		
		if (m_oStepTargetUsed.m_bPathfinding)
		{
			return Utils.getTranslation("target_unreachable", "combat");
		}
		List<GameEntity> aoLocalEntities = new List<GameEntity>();
		filterTargets(aoLocalEntities, m_oStepTargetUsed.m_oOwner, m_oPerformer, eSkillTargetFilter.NONE);
		if (aoLocalEntities.Contains(_oTarget))
		{
			return Utils.getTranslation("target_outOfRange", "combat");
		}

		if ((GameUtils.hasFlag(m_aoFilters, eSkillTargetFilter.OWNER) && GameUtils.isExcluded(m_aoFilters, eSkillTargetFilter.OWNER)) ||
			(GameUtils.hasFlag(m_aoFilters, eSkillTargetFilter.SELF) && GameUtils.isExcluded(m_aoFilters, eSkillTargetFilter.SELF)))
		{
			return Utils.getTranslation("target_invalidEntity", "combat");
		}
		
		if (m_oSkill.isTargetUnavailableFromRepeating(_oTarget))
		{
			return Utils.getTranslation("target_repeating", "combat");
		}
		if (GameUtils.hasFlag(m_aoFilters, eSkillTargetFilter.THROWABLE) || GameUtils.hasFlag(m_aoFilters, eSkillTargetFilter.PUSHABLE))
		{
			return Utils.getTranslation("target_tooBig", "combat");
		}
		return Utils.getTranslation("target_invalidEntity", "combat");
	}
	
	/// <summary>
	/// Builds the key from the static reason stored by setForbid. For example, "outSight" becomes
	/// "target_outSight".
	/// </summary>
	public string getUnavailableI2()
	{
		return Utils.getTranslation("target_" + m_oForbidReasonKey, "combat");
	}

	public void addRadiusToSnap(float _fPerformerRadius)
	{
	}

	/// <summary>
	/// Finds the point on the first target's shape closest to the floor cursor, limited by the
	/// origin and m_oRadius. It is stored relative to the target's XZ so getPosition can add it
	/// back. It needs a first target; update checks canSnap first.
	/// </summary>
	public void calculateSnapWorldPosition()
	{
		m_bShowSnap = true;
		m_vSnapBorderPosition = getFirstTargetFromList().m_oShapeC.m_oShape.getClosestPointFromShapeInRadius(
			SceneSingleton<CursorManager>.Instance.getCursorInFloor(), getOriginPosition(), m_oRadius, 0.2f) - Utils.posXZ(getFirstTargetFromList());
	}

	/// <summary>
	/// Keeps the cursor direction from the origin inside a cone of fMaxAngle around the outward
	/// direction of the target entity's (or performer's) shape. If the cursor is outside, it moves
	/// to the cone edge at the same distance. _fExtraAngle narrows the cone: with 90 and 10, an
	/// angle of -95 is below -80, so the cursor is rotated to the 80 degree edge.
	/// </summary>
	public void checkSnap(float _fExtraAngle = 0)
	{
		Vector2 vOrigin = getOriginPosition();
		Vector2 vRight = (getMouseWorldPosition() - vOrigin).normalized; 

		Vector2 vToShapeDirection;
		float fMaxAngle = 90;
		ShapePolygon shapePolygon = (getTargetEntityOrPerformer().m_oShapeC.m_oShape as ShapePolygon);
		if (shapePolygon != null)
		{
			// With more than two nearby segments, the forward direction is the bisector of the
			// first two normals, and the normal on the cursor's side of it is used. Otherwise the
			// first segment's normal is used.
			List<Vector2> aoSegments = shapePolygon.getClosestSegments(vOrigin);
			if (aoSegments.Count > 2)
			{
				Vector2 vForward = (getTargetEntityOrPerformer().m_oShapeC.m_oShape.getNormalFromSegment(aoSegments[0]) 
					+ getTargetEntityOrPerformer().m_oShapeC.m_oShape.getNormalFromSegment(aoSegments[1])).normalized;
				SceneSingleton<Deb>.Instance.draw2DArrow(vOrigin, vOrigin + vForward, Color.red);
				SceneSingleton<Deb>.Instance.draw2DArrow(vOrigin, vOrigin + vRight, Color.blue);
				SceneSingleton<Deb>.Instance.draw2DArrow(vOrigin, vOrigin + shapePolygon.getNormalFromSegment(aoSegments[0]), Color.green);
				SceneSingleton<Deb>.Instance.draw2DArrow(vOrigin, vOrigin + shapePolygon.getNormalFromSegment(aoSegments[1]), Color.yellow);
				if (Vector2.SignedAngle(vForward, vRight) < 0)
				{
					if (Vector2.SignedAngle(vForward, shapePolygon.getNormalFromSegment(aoSegments[0])) < 0)
					{
						vToShapeDirection = shapePolygon.getNormalFromSegment(aoSegments[0]);
					}
					else
					{
						vToShapeDirection = shapePolygon.getNormalFromSegment(aoSegments[1]);
					}
				}
				else
				{
					if (Vector2.SignedAngle(vForward, shapePolygon.getNormalFromSegment(aoSegments[0])) > 0)
					{
						vToShapeDirection = shapePolygon.getNormalFromSegment(aoSegments[0]);
					}
					else
					{
						vToShapeDirection = shapePolygon.getNormalFromSegment(aoSegments[1]);
					}
				}

			}
			else
			{
				vToShapeDirection = shapePolygon.getNormalFromSegment(aoSegments[0]);
			}
		}
		else
		{
			// Non-polygon shapes use the direction from the entity centre to the origin and allow
			// a wider cone (120 degrees).
			vToShapeDirection = (vOrigin - Utils.posXZ(getTargetEntityOrPerformer())).normalized;
			fMaxAngle += 30;
		}

		float fAngle = Vector2.SignedAngle(vToShapeDirection, vRight);

		if (fAngle < -fMaxAngle + _fExtraAngle)
		{
			setCursorPosition( vOrigin + Utils.rotateClockwise(vToShapeDirection, fMaxAngle - _fExtraAngle) * Vector2.Distance(vOrigin, getMouseWorldPosition()));
		}
		else if (fAngle > fMaxAngle - _fExtraAngle)
		{
			setCursorPosition(vOrigin + Utils.rotateClockwise(vToShapeDirection, -fMaxAngle + _fExtraAngle) * Vector2.Distance(vOrigin, getMouseWorldPosition()));
		}

	}

	private Vector2 checkSegmentPositive(Vector2 _vOrigin, Vector2 _vV1, Vector2 _vV2)
	{
		// Unit direction from _vV1 to _vV2, reversed when the signed angle from origin-to-_vV1 to
		// origin-to-_vV2 is positive.
		Vector2 vValue = (_vV2 - _vV1).normalized;
		if (Vector2.SignedAngle(_vV1 - _vOrigin, _vV2 - _vOrigin) > 0)
			vValue *= -1;
		return vValue;
	}

	/// <returns>1 if newpoint is better option (closer to mouse)</returns>
	private int sortClosestPointToShape(Vector2 vPreviousPoint, Vector2 vNewPoint)
	{
		// Used by List.Sort in anyPositionAroundTargetEntityAvailable, so the candidate nearest
		// the current getPosition ends up at index 0.
		if (Vector2.Distance(vPreviousPoint, getPosition()) > Vector2.Distance(vNewPoint, getPosition()))
			return 1;
		else
			return -1;
	}

	/// <summary>
	/// this is due to the close skillaction
	/// </summary>
	/// <param name="_vAvailableClosestToCursorPoint"> If it returns true, this value has the closest point to the position </param>
	/// <returns> True if any point is available </returns>
	public bool anyPositionAroundTargetEntityAvailable(out Vector2 _vAvailableClosestToCursorPoint)
	{
		// Asks GameUtils for free positions around the target entity's shape at the sum of both
		// radii. Only the first filter of the first list is passed, or null when there is none.
		// Requires m_oTargetEntity to be set.
		_vAvailableClosestToCursorPoint = Vector2.zero;
		SkillTargetFilter firstFilter = null;
		if (!Utils.isNullOrEmpty(m_aoFilters) && !Utils.isNullOrEmpty(m_aoFilters[0].m_aoFilters))
		{
			firstFilter = m_aoFilters[0].m_aoFilters[0];
		}
		List<Vector2> aoPositions = GameUtils.getAvailablePositionsAround(m_oTargetEntity.m_oShapeC.m_oShape, getOriginPosition(),
			m_oPerformer.getRadius(true) + m_oTargetEntity.getRadius(true), firstFilter);
		if (aoPositions.Count > 0)
		{
			aoPositions.Sort(sortClosestPointToShape);
			_vAvailableClosestToCursorPoint = aoPositions[0];
			SceneSingleton<Deb>.Instance.drawCircle(_vAvailableClosestToCursorPoint, 0.6f, 6, Color.yellow, 0);
			return true;
		}
		return false;
	}

	/// <summary>
	/// The target entity's radius when it is set, otherwise the configured collider radius.
	/// </summary>
	public float getRadius()
	{
		if(m_oTargetEntity != null)
			return m_oTargetEntity.getRadius(false);
		else 
			return m_fDetectColliderRadius;
	}

	/// <summary>
	/// Steps run in a fixed order: screen clamp, placement around the entity, ring and area clamp,
	/// navmesh and obstacle, area, sight, shadow, camera and reachability, zone. Each failure calls
	/// setForbid and returns false. Because the forbid flag is static and keeps its first reason,
	/// this can also return false when an earlier check or step already forbade the click.
	/// </summary>
	public bool checkFreePositionAvailable(float _fRadiusUsed)
	{
		if (m_bCalculateClosestPointToScreenLimits)
		{
			setCursorPosition(GameUtils.getClosestPointFromCombatCameraViewportAndOrigin(getPosition(), m_bInCameraSafeZone, m_bNavMeshReachable, radius:getTargetEntityOrPerformer().getRadius(false)));
		}

		// A first radius of 0 with a target entity means the point must sit next to that entity.
		// When no free spot exists around it, the point is out of range.
		if (m_oTargetEntity != null && !Utils.isNullOrEmpty(m_oRadius.m_afRadius) && m_oRadius.m_afRadius[0] == 0)
		{
			if (anyPositionAroundTargetEntityAvailable(out Vector2 vAvailableClosestToCursorPoint))
			{
				setCursorPosition(vAvailableClosestToCursorPoint);
			}
			else
			{
				setForbid(true, "outOfRange");
				return false;
			}
		}
		// The ring clamp runs after entity placement, so it decides the final distance from the
		// origin.
		setCursorPosition(moveCircleBetweenMaxMinRadius(_fRadiusUsed));
		
		if (m_bDetectColliders)
		{
			if (m_oTargetEntity != null)
				SceneSingleton<PathfindingManager>.Instance.getAgent(m_oTargetEntity, true);
			else
				SceneSingleton<PathfindingManager>.Instance.getAgent(m_oPerformer, true);

			// this ensures that the point is always on navmesh:
			Vector2 vValid = GameUtils.getPositionInNavmesh(getPosition(), m_oRadius.getLastRadius(), null);
			setCursorPosition(vValid);
			
			// If the radius passed in is about zero (an entity with no radius), the configured
			// collider radius is used for the overlap test.
			if (isCircleOverlappingObstacle(Utils.approximately(_fRadiusUsed, 0) ? m_fDetectColliderRadius : _fRadiusUsed))
			{ // this could indicate that the whole area is shut off
				setForbid(true, "insideObstacle");
				return false;
			}
		}
		if (m_oArea != null && !m_oArea.isPointIn(getPosition(), getRadius()))
		{
			setForbid(true, "outArea");
			return false;
		}

		if (!isPositionInSight(getOriginPosition(), getPosition()))
		{
			setForbid(true, "outSight");
			return false;
		}
		if (m_bInShadow)
		{
			if(!GameUtils.isEntityInShadowInPreviewPos(m_oPerformer, getPosition()))
			{
				setForbid(true, "outShadow");
				return false;
			}
		}

		if (!m_bCalculateClosestPointToScreenLimits)
		{
			// If CalculateClosestPointToScreenLimits is enabled it checks before correctly moving the width of the selector inside the screen
			if (m_bInCameraSafeZone && !GameUtils.isPositionV2InCameraSafeZone(getPosition()))
			{
				setForbid(true, "outCamera");
				return false;
			}

			if (m_bNavMeshReachable && !GameUtils.anyPathToPos(getOriginPosition(), getPosition()))
			{
				setForbid(true, "noReachable");
				return false;
			}
		}

		// When filters exist, the point must lie inside at least one available entity's shape.
		// With filters but an empty available list, bInside stays true and the point is forbidden
		// as "outZone".
		if (m_aoFilters.Count > 0 && !ForbiddenClick)
		{ // works for Dash or Blink(triggers before condition of out of range)
			bool bInside = true;
			for (int i = 0; i < m_aoTargetsAvailable.Count; i++)
			{
				if (m_aoTargetsAvailable[i].m_oShapeC.m_oShape.pointInsideShape(getPosition()))
				{
					bInside = false;
					break;
				}
			}
			if (bInside)
			{
				setForbid(true, "outZone");
				return false;
			}
		}
		// Catches a forbid set before this call, since the flag is shared by all Targets and
		// steps.
		if(ForbiddenClick)
		{	
			return false;
		}
		return true;
	}

	public Vector2 moveCircleBetweenMaxMinRadius(float _fRadius)
	{
		return moveCircleBetweenMaxMinRadius(getOriginPosition(), getPosition(), _fRadius);
	}


	/// <summary>
	/// Clamps into this target's ring first, then into the area's ring through the area's own
	/// Target. That Target uses its first target as origin for circle areas, and the fixed origin
	/// or the origin position otherwise.
	/// </summary>
	public Vector2 moveCircleBetweenMaxMinRadius(Vector2 _vOrigin, Vector2 _vTarget, float _fRadius)
	{
		Vector2 vValid = _vTarget;
		if (!m_oRadius.checkPointBetweenMaxMinRadius(_vOrigin, vValid, false, _fRadius))
			// this ensures that the point is always on the ring/position between min and max radius available
			vValid = m_oRadius.validatePoint(_vOrigin, vValid, _fRadius);

		if (m_oArea != null)
		{
			// this ensures that the selector is always on the area:
			if (m_oArea.isCircle())
			{// apply when origin and radius are random
				vValid = m_oArea.m_oTargetFilter.moveCircleBetweenMaxMinRadius(
					m_oArea.m_oOrigin.getFirstTargetFromList().getPosition(m_bGetFixedOrEntityPosition), vValid, _fRadius);
			}
			else // apply when origin is random only:
			{
				Vector2 vOrigin = m_oArea.m_bFixed ? m_oArea.m_vFixedPositionOrigin : m_oArea.m_oOrigin.getPosition();
				vValid = m_oArea.m_oTargetFilter.moveCircleBetweenMaxMinRadius(vOrigin, vValid, _fRadius);
			}
		}

		return vValid;
	}

	private bool isCircleOverlappingObstacle(float _fRadius)
	{
		// The 0.01 margin also treats a circle that just touches an obstacle as overlapping.
		return m_bDetectColliders && GameUtils.isOverlappingObstacle(getPosition(), _fRadius + 0.01f);
	}

	/// <summary>
	/// Odin inspector button. Clears candidates, area state and cached paths; m_aoTargets and
	/// m_aoTargeteable are not cleared.
	/// </summary>
	[Button("clean target")]
	public void cleanTarget()
	{
		m_aoTargetsAvailable.Clear();
		m_oArea?.clearArea();
		m_dPathToTarget.Clear();
	}
	/// <summary>
	/// Free targets that need sight draw a line from the origin to the current point; entity
	/// targets highlight their candidates.
	/// </summary>
	public void preview()
	{
		if (m_bFree)
		{
			if(m_bNeedsSight)
			{
				List<Vector2> poins = new();

				poins.Add(getOriginPosition());
				poins.Add(getPosition());
				
				GameUtils.setLinePath(m_oUISightLine, poins[0], SceneSingleton<CombatUI>.Instance.m_fLineRendererProjectileWidth);
				GameUtils.updateLinePath(m_oUISightLine, poins[0], 0f, poins, 300f, 0f, false);
			}
		}
		else
		{
			markTargets();
		}
	}

	public void showSnapPreview(bool _bShow)
	{
		if (_bShow)
		{
			// Requires getPoolUI(false) to have assigned m_oUISnapPoint.
			Utils.setPositionXZ(m_oUISnapPoint.transform, getPosition());
		}
		else
		{
			m_oUISnapPoint.resetPos();
		}
	}

	/// <summary>
	/// Only sets flags to true: available, targeted (the selection) and targeteable. Nothing is
	/// unflagged here.
	/// </summary>
	public void markTargets()
	{
		for (int i = 0; i < m_aoTargetsAvailable.Count; i++)
		{
			m_aoTargetsAvailable[i].m_oSelectable.setAvailableTarget(true);
		}
		
		for(int i = 0; i < m_aoTargets.Count; i ++)
		{
			m_aoTargets[i].showUIAsTargeted(false);
		}

		for (int i = 0; i < m_aoTargeteable.Count; i++)
		{
			m_aoTargeteable[i].m_oSelectable.setTargeteable(true);
		}
	}
	
	public void setCircle(Vector2 _vOrigin, float _fWidth)
	{
		// The forbid flag is passed so the circle can reflect a forbidden point.
		GameUtils.setCircle(m_oUICirclePool, _vOrigin, _fWidth, ForbiddenClick);
	}

	public void updatePathLine(List<Vector2> _aoPoints, float _fMargin = 0f)
	{
		// The line starts at the performer's XZ and uses its radius and the step's APs per move to
		// lay out the path.
		GameUtils.setLinePath(m_oUIPathfindingLine, Utils.posXZ(m_oPerformer), SceneSingleton<CombatUI>.Instance.m_fLineRendererDefaultWidth);
		GameUtils.updateLinePath(m_oUIPathfindingLine, Utils.posXZ(m_oPerformer), m_oPerformer.getRadius(false),
			_aoPoints, m_oStepTargetUsed.getAPsPerMove(), _fMargin);
	}

	public void hidePath()
	{
		m_oUIPathfindingLine.resetPos();
		m_oUICirclePool.resetPos();
	}

	public void setRange()
	{
		// One range UI per radius entry, centred on the performer or the custom origin. The last
		// entry uses getLastRadius, and the boolean is true for every entry except the last.
		// Requires m_oUIRangePools to hold as many entries as m_afRadius, as getPoolUI(false)
		// builds it.
		for (int j = 0; j < m_oRadius.m_afRadius.Length; j++)
		{
			Utils.setPositionXZ(m_oUIRangePools[j].transform, getPerformerPositionWorld());
			m_oUIRangePools[j].setRange(j == m_oRadius.m_afRadius.Length - 1 ? m_oRadius.getLastRadius() : m_oRadius.m_afRadius[j],
				(j < m_oRadius.m_afRadius.Length - 1));
		}
	}

	public List<UISkillPreview> getPoolUI(bool _bTrace)
	{
		// Trace mode returns only a line parented under the performer's traces root. Otherwise it
		// takes the circle, pathfinding line, snap point and sight line plus one range UI per
		// radius, and returns them all for the caller to activate.
		if(_bTrace)
		{
			UISkillPreview oPreview = SceneSingleton<CombatUI>.Instance.getLineFromPool(true).GetComponent<PathLine>();
			oPreview.transform.SetParent(m_oPerformer.m_oTracesRoot, false);
			m_oPerformer.showTrace(true);
			return new List<UISkillPreview>(1) { oPreview };
		}
		else 
		{
			m_oUIRangePools.Clear();

			m_oUIPathfindingLine = SceneSingleton<CombatUI>.Instance.getPathfindingLineFromPool().GetComponent<PathLine>();
			m_oUICirclePool = SceneSingleton<CombatUI>.Instance.getCircleFromPool().GetComponent<UICircle>();
			m_oUISnapPoint = SceneSingleton<CombatUI>.Instance.getSnapPointFromPool().GetComponent<UISkillPreview>();
			m_oUISightLine = SceneSingleton<CombatUI>.Instance.getProjectileLineFromPool().GetComponent<PathLine>();
			
			List<UISkillPreview> aoAddToActivationPool = new List<UISkillPreview>(4)
			{ m_oUICirclePool,	m_oUIPathfindingLine, m_oUISnapPoint, m_oUISightLine};
			
			
			for (int j = 0; j < m_oRadius.m_afRadius.Length; j++)
			{
				m_oUIRangePools.Add(SceneSingleton<CombatUI>.Instance.getRangeFromPool().GetComponent<RangeUI>());
				aoAddToActivationPool.Add(m_oUIRangePools[m_oUIRangePools.Count - 1]);

			}
			
			return aoAddToActivationPool;
		}
		
	}

	public void cleanPools()
	{
		// The null-conditional calls let this run even when getPoolUI never assigned these fields.
		m_oUIPathfindingLine?.returnToPool();
		m_oUISightLine?.returnToPool();
		m_oUICirclePool?.returnToPool();
		m_oUISnapPoint?.returnToPool();
		for (int i = 0; i < m_oUIRangePools.Count; i++)
		{
			m_oUIRangePools[i]?.returnToPool();
		}
	}

	public void setTargetsList(GameEntity _oTarget)
	{
		// Single selection: null clears the list and marks the target empty, and any entity
		// replaces the list. Snap preview is hidden until the next snap calculation.
		m_bEmpty = _oTarget == null;
		m_aoTargets.Clear();
		if (_oTarget != null)
			m_aoTargets.Add(_oTarget);
		m_bShowSnap = false;
	}

	public void filterTargets(GameEntity _oOwner, GameEntity _oPerformer, eSkillTargetFilter _eFilterToRemove = eSkillTargetFilter.NONE)
	{
		filterTargets(m_aoTargetsAvailable, _oOwner, _oPerformer, _eFilterToRemove);
	}
	
	/// <summary>
	/// Free targets pass an empty filter list. A target whose only filter is non-excepted SELF
	/// returns just the performer without querying the combat entities.
	/// </summary>
	private void filterTargets(List<GameEntity> _aoEntities, GameEntity _oOwner, GameEntity _oPerformer, eSkillTargetFilter _eFilterToRemove = eSkillTargetFilter.NONE)
	{
		_aoEntities.Clear();
		m_aoTempFilters.Clear();
		if (!m_bFree)
		{
			m_aoTempFilters.AddRange(m_aoFilters);
			if (m_aoTempFilters.Count > 0 && m_bAddNewFiltersAutomatically)
				addExtraFilters();
		}
		
		if (hasOnlySelfAsTarget())
		{
			_aoEntities.Add(_oPerformer);
			return;
		}
		
		_aoEntities.AddRange( GameUtils.filterTargets(StateMachineSingleton<CombatManager>.Instance.getAllEntities(),
				_oPerformer, _oOwner, m_aoTempFilters, m_oSkill, _eFilterToRemove));
	}

	/// <summary>
	/// Builds the same filters as filterTargets but tests a single entity, using the step's owner.
	/// Returns true if the entity passes.
	/// </summary>
	public bool checkThisTargetAsFilter(GameEntity _oEntity)
	{
		List<GameEntity> aoEntityToCheck = new List<GameEntity>(1);
		aoEntityToCheck.Add(_oEntity);

		m_aoTempFilters.Clear();
		if (!m_bFree)
		{
			m_aoTempFilters.AddRange(m_aoFilters);
			if (m_aoTempFilters.Count > 0 && m_bAddNewFiltersAutomatically)
				addExtraFilters();
		}
		
		return GameUtils.filterTargets(aoEntityToCheck, m_oPerformer, m_oStepTargetUsed.m_oOwner, m_aoTempFilters, m_oSkill).Count > 0;
	}
	
	/// <summary>
	/// Each extra filter is added as its own one-filter list: CONDUCTANT for lightning from the
	/// skill or performer modifiers, IGNITABLE for fire or Burning from the skill or performer
	/// items.
	/// </summary>
	private void addExtraFilters()
	{
		SkillTargetFilterList oSingleFilterList;
		if (m_oPerformer.m_oModifiers.getExtraEffectsDamageType(m_oSkill.getDamageTypeInSkillActions(), false, false).HasFlag(eDamageType.LIGHTNING) || 
		    m_oSkill.hasDamageTypeInSkillActions(eDamageType.LIGHTNING))
		{
			oSingleFilterList = new SkillTargetFilterList();
			var oFilterLocal = new SkillTargetFilter();
			oFilterLocal.m_eFilter = eSkillTargetFilter.CONDUCTANT;
			oSingleFilterList.m_aoFilters.Add(oFilterLocal);
			m_aoTempFilters.Add(oSingleFilterList);
		}
		
		if (m_oSkill.hasStatus(eStatus.Burning) ||
		    m_oSkill.hasDamageTypeInSkillActions(eDamageType.FIRE) ||
			m_oPerformer.m_oModifiers.hasItemsStatus(eStatus.Burning) ||
			m_oPerformer.m_oModifiers.getExtraEffectsDamageType(m_oSkill.getDamageTypeInSkillActions(), false, false).HasFlag(eDamageType.FIRE))
		{
			oSingleFilterList = new SkillTargetFilterList();
			var oFilterLocal = new SkillTargetFilter();
			oFilterLocal.m_eFilter = eSkillTargetFilter.IGNITABLE;
			oSingleFilterList.m_aoFilters.Add(oFilterLocal);
			m_aoTempFilters.Add(oSingleFilterList);
		}
		
	}
	
	/// <summary>
	/// Expects filterTargets to have filled m_aoTargetsAvailable. That list is copied into
	/// m_aoTargeteable, then narrowed by camera safe zone and by range (ranged) or by contact and
	/// path (melee). When asked, a non-free target then sorts the list and selects the first entry
	/// only if it fits the method; otherwise it selects nothing.
	/// </summary>
	public void calculateAvailableTargets(int _iActionPoints, bool _bPathFinding, bool _bFreeMove,
		StepTarget.eDefaultTargetMethod _oTargetMethod, bool _bSetDefaultTarget = false)
	{
		m_aoTargeteable.Clear();
		m_aoTargeteable.AddRange(m_aoTargetsAvailable);
		
		if (m_bInCameraSafeZone && !m_bCalculateClosestPointToScreenLimits)
		{
			GameUtils.checkListWithLambda(m_aoTargetsAvailable, t => GameUtils.isPositionV2InCameraSafeZone(t.getPosition(m_bGetFixedOrEntityPosition)));
		}
		
		if (!_bPathFinding)
		{
			calculateAvailableRangedTargets();
		}
		else
		{
			calculateAvailableMeleeTargets(_iActionPoints,_bFreeMove);
		}
		
		if (!m_bFree && _bSetDefaultTarget)
		{
			if (m_aoTargetsAvailable.Count > 0)
			{
				StepTarget.eDefaultTargetMethod eTargetMethod = checkAutomaticPreferredOrder(_oTargetMethod);
				sortAvailableTargetsByTeam(eTargetMethod);
				setTargetsList(checkDefaultTargetSelected(m_aoTargetsAvailable[0], eTargetMethod)
					? m_aoTargetsAvailable[0]
					: null);
			}
			else
			{
				setTargetsList(null);
			}
		}
	}

	public bool checkDefaultTargetSelected(GameEntity _oEntity, StepTarget.eDefaultTargetMethod _oTargetMethod)
	{
		// break for self and attacked and any
		if (shouldIgnoreDefaultTargetMethod(_oTargetMethod)) return true;
		// The first offensive action under ENEMIESFIRST, or the first curative action under
		// ALLIESFIRST, decides. Enemies, neutrals and entities without combat pass for enemies;
		// only adventurers pass for allies. With no matching action, or OBJECTSFIRST, the entity
		// is accepted.
		SkillAction[] oActions = m_oSkill.GetComponentsInChildren<SkillAction>();
		for (int i = 0; i < oActions.Length; i++)
		{
			switch (_oTargetMethod)
			{
				case StepTarget.eDefaultTargetMethod.ENEMIESFIRST:
					if (oActions[i].isOffensive())
					{
						return _oEntity.m_oCombat == null || _oEntity.m_oCombat.isEnemyTeam() || _oEntity.m_oCombat.isNeutral();
					}
					break;
				case StepTarget.eDefaultTargetMethod.ALLIESFIRST:
					if (oActions[i].isCurative())
					{
						return _oEntity.m_oCombat != null && _oEntity.m_oCombat.isAdventurerTeam();
					}
					break;
			}
		}

		return true;
	}

	private bool isAIDefaultTargetSelected()
	{
		return m_oStepTargetUsed.m_bIsAI && AIManager.CALCULATING_SKILL;
	}
	
	/// <summary>
	/// Assumes that when m_aoFilters is not empty, its first list holds at least one filter,
	/// because entry [0][0] is read directly.
	/// </summary>
	public bool shouldIgnoreDefaultTargetMethod(StepTarget.eDefaultTargetMethod _oTargetMethod)
	{
		if (_oTargetMethod == StepTarget.eDefaultTargetMethod.ANY || Utils.isNullOrEmpty(m_aoFilters) || isAIDefaultTargetSelected() || m_oStepTargetUsed.m_bAutoTarget)
		{
			return true;
		}
		foreach (eSkillTargetFilter eFilter in new [] { eSkillTargetFilter.SELF, eSkillTargetFilter.LAST_MELEE_ATTACKER, eSkillTargetFilter.LAST_RANGE_ATTACKER, eSkillTargetFilter.LAST_MELEE_ATTACKED, eSkillTargetFilter.LAST_RANGE_ATTACKED, eSkillTargetFilter.LAST_TARGETED }) 
		{
			if (m_aoFilters[0].m_aoFilters[0].m_eFilter == eFilter)
				return true;
		}
		return false;

	}
	
	/// <summary>
	/// Only ANY is resolved. Steps are scanned in order, and the first StepMove, or the first
	/// StepAction whose content decides, gives the result. Offensive gives enemies; curative or
	/// ADD_BLIGHT gives allies; a none-action or an action-less step decides through its first
	/// ImpassEffect (value 0 or more means allies) or ImpassStatus (not negative means allies), and
	/// falls back to enemies with a log. If no step decides, ANY is returned.
	/// </summary>
	public StepTarget.eDefaultTargetMethod checkAutomaticPreferredOrder(StepTarget.eDefaultTargetMethod _oTargetMethod)
	{
		// STATUS THAT CAN CONVERT ATTACKS
		if (_oTargetMethod == StepTarget.eDefaultTargetMethod.ANY)
		{
			for (int j = 0; j < m_oSkill.m_aoAllSteps.Count; j++)
			{
				if (m_oSkill.m_aoAllSteps[j].GetComponent<StepAction>())
				{
					StepAction oStepAction = m_oSkill.m_aoAllSteps[j].GetComponent<StepAction>();
					if (oStepAction.m_oSkillAction.m_aoActions.Count > 0)
					{
						for (int k = 0; k < oStepAction.m_oSkillAction.m_aoActions.Count; k++)
						{

							if (oStepAction.m_oSkillAction.isOffensive())
							{
								return StepTarget.eDefaultTargetMethod.ENEMIESFIRST;
							}
							else if (oStepAction.m_oSkillAction.isCurative() || oStepAction.m_oSkillAction.m_aoActions[k].isCombatAction(eActionTypeCombat.ADD_BLIGHT))
							{
								return StepTarget.eDefaultTargetMethod.ALLIESFIRST;
							}
							else if (oStepAction.m_oSkillAction.m_aoActions[k].isNone())
							{
								for (int l = 0; l < oStepAction.m_oSkillAction.m_aoModifiers.Count; l++)
								{
									if (oStepAction.m_oSkillAction.m_aoModifiers[l] is ImpassEffect)
									{
										if (((ImpassEffect)oStepAction.m_oSkillAction.m_aoModifiers[l]).getValueAsInt() >= 0)
										{
											return StepTarget.eDefaultTargetMethod.ALLIESFIRST;
										}
										else
										{
											return StepTarget.eDefaultTargetMethod.ENEMIESFIRST;
										}
									}
									if (oStepAction.m_oSkillAction.m_aoModifiers[l] is ImpassStatus)
									{
										if (!((ImpassStatus)oStepAction.m_oSkillAction.m_aoModifiers[l]).isNegative())
										{
											return StepTarget.eDefaultTargetMethod.ALLIESFIRST;
										}
										else
										{
											return StepTarget.eDefaultTargetMethod.ENEMIESFIRST;
										}
									}
								}
								Deb.log("Nu: error in steptarget checkPreferedOrder: " + m_oSkill.name);
								return StepTarget.eDefaultTargetMethod.ENEMIESFIRST;
							}
						}
					}
					else
					{
						for (int l = 0; l < oStepAction.m_oSkillAction.m_aoModifiers.Count; l++)
						{
							if (oStepAction.m_oSkillAction.m_aoModifiers[l] is ImpassEffect)
							{
								if (((ImpassEffect)oStepAction.m_oSkillAction.m_aoModifiers[l]).getValueAsInt() >= 0)
								{
									return StepTarget.eDefaultTargetMethod.ALLIESFIRST;
								}
								else
								{
									return StepTarget.eDefaultTargetMethod.ENEMIESFIRST;
								}
							}
							if (oStepAction.m_oSkillAction.m_aoModifiers[l] is ImpassStatus)
							{
								if (!((ImpassStatus)oStepAction.m_oSkillAction.m_aoModifiers[l]).isNegative())
								{
									return StepTarget.eDefaultTargetMethod.ALLIESFIRST;
								}
								else
								{
									return StepTarget.eDefaultTargetMethod.ENEMIESFIRST;
								}
							}
						}
						Deb.log("Nu: error in steptarget checkPreferedOrder: " + m_oSkill.name);
						return StepTarget.eDefaultTargetMethod.ENEMIESFIRST;
					}
				}
				else if (m_oSkill.m_aoAllSteps[j].GetComponent<StepMove>())
				{
					return StepTarget.eDefaultTargetMethod.ENEMIESFIRST;
				}
			}
		}
		return _oTargetMethod;
	}
	
	/// <summary>
	/// Methods other than the three listed leave the order unchanged.
	/// </summary>
	public void sortAvailableTargetsByTeam(StepTarget.eDefaultTargetMethod _oTargetMethod )
	{
		if (m_aoTargetsAvailable.Count > 0)
		{
			switch (_oTargetMethod)
			{
				case StepTarget.eDefaultTargetMethod.ENEMIESFIRST:
					m_aoTargetsAvailable.Sort(sortEnemiesFirst);
				break;
				case StepTarget.eDefaultTargetMethod.ALLIESFIRST:
					m_aoTargetsAvailable.Sort(sortHumansFirst);
				break;
				case StepTarget.eDefaultTargetMethod.OBJECTSFIRST:
					m_aoTargetsAvailable.Sort(sortNeutralFirst);
				break;
			}
		}
	}
	
	private void calculateAvailableRangedTargets()
	{
		// Keeps entities whose shape touches the origin's radius ring.
		GameUtils.checkListWithLambda(m_aoTargetsAvailable, 
			(target) => target.m_oShapeC.m_oShape.circleContactsShape(getOriginPosition(), m_oRadius));
	}

	private void calculateAvailableMeleeTargets(int _iActionPoints, bool _bFreeMove)
	{
		float fContactDistance = StateMachineSingleton<CombatManager>.Instance.m_fContactDistance;
		float fCourtesyDistance = StateMachineSingleton<CombatManager>.Instance.m_fCourtesyDistance;
		// Reach is cost times APs per move, or 0 without pathfinding. Courtesy distance is added
		// only when reach is positive: cost 2, 3 APs per move and courtesy 0.5 give 6.5 for both
		// limits.
		m_fMaxMovement = m_oPerformer.hasPathfinding() ? m_oStepTargetUsed.getCost() * m_oStepTargetUsed.getAPsPerMove() : 0; 
		
		m_fAttackRangeMoving = m_fMaxMovement;
		
		if (m_fMaxMovement > 0)
		{
			m_fAttackRangeMoving += fCourtesyDistance;
			m_fMaxMovement += fCourtesyDistance;
		}

		for (int j = 0; j < m_aoTargetsAvailable.Count; j++)
		{
			// filter, if it is in range
			GameEntity oTarget = m_aoTargetsAvailable[j];

			// The performer is never removed by the range test.
			if (oTarget == m_oPerformer) continue;
			
			Vector2 vOrigin = m_oPerformer.getPosition(m_bGetFixedOrEntityPosition);
			Vector2 vPointInTargetShape = oTarget.m_oShapeC.m_oShape.getClosestPointFromShape(vOrigin);
			// Gap between the performer's edge and the target's shape. Within contact distance the
			// target stays without a path; beyond it, the performer must be able to move and
			// checkPathToTarget must succeed.
			float fDistanceFromPerformerToShape = Utils.distance(vOrigin, vPointInTargetShape) - m_oPerformer.getRadius(false);
			bool bRemove = false;
			if (fDistanceFromPerformerToShape > fContactDistance) 
			{
				if (m_oPerformer.canMove())
				{
					if (!checkPathToTarget(oTarget))
					{
						bRemove = true;
					}
				}
				else
				{
					bRemove = true;
				}
			}
			if(bRemove)
			{
				// Decrementing j after RemoveAt keeps the next element from being skipped.
				m_aoTargetsAvailable.RemoveAt(j);
				j--;
			}
		}
	}

	private int sortEnemiesFirst(GameEntity _oA, GameEntity _oB)
	{
		// Resulting order is enemies, then neutrals and entities without combat, then adventurers
		// last, with ties broken by distance to the origin.
		bool bATeamA = _oA.m_oCombat != null && _oA.m_oCombat.isAdventurerTeam();
		bool bBTeamA = _oB.m_oCombat != null && _oB.m_oCombat.isAdventurerTeam();
		bool bATeamB = _oA.m_oCombat != null && _oA.m_oCombat.isEnemyTeam();
		bool bBTeamB = _oB.m_oCombat != null && _oB.m_oCombat.isEnemyTeam();
		bool bAObject = _oA.m_oCombat == null || _oA.m_oCombat.isNeutral();
		bool bBObject = _oB.m_oCombat == null || _oB.m_oCombat.isNeutral();
		if (bATeamA && !bBTeamA)
			return 1;
		if(bAObject && bBTeamB)
			return 1;
		else if (bBTeamA && !bATeamA)
			return -1;
		else if(bBObject && bATeamB)
			return -1;
		return sortClosestoOriginFirst(_oA, _oB);
	}
	
	private int sortHumansFirst(GameEntity _oA, GameEntity _oB)
	{
		// Resulting order is adventurers, then neutrals and entities without combat, then enemies,
		// with ties broken by distance to the origin.
		bool bATeamA = _oA.m_oCombat != null && _oA.m_oCombat.isAdventurerTeam();
		bool bBTeamA = _oB.m_oCombat != null && _oB.m_oCombat.isAdventurerTeam();
		bool bATeamB = _oA.m_oCombat != null && _oA.m_oCombat.isEnemyTeam();
		bool bBTeamB = _oB.m_oCombat != null && _oB.m_oCombat.isEnemyTeam();
		bool bAObject = _oA.m_oCombat == null || _oA.m_oCombat.isNeutral();
		bool bBObject = _oB.m_oCombat == null || _oB.m_oCombat.isNeutral();

		if (bATeamA && !bBTeamA)
			return -1;
		if(bAObject && bBTeamB)
			return -1;
		else if (bBTeamA && !bATeamA)
			return 1;
		else if(bBObject && bATeamB)
			return 1;
		return sortClosestoOriginFirst(_oA, _oB);
	}
	
	private int sortNeutralFirst(GameEntity _oA, GameEntity _oB)
	{
		// Neutrals and entities without combat come first, with ties broken by distance to the
		// origin.
		bool bAObject = _oA.m_oCombat == null || _oA.m_oCombat.isNeutral();
		bool bBObject = _oB.m_oCombat == null || _oB.m_oCombat.isNeutral();
		if (bAObject && !bBObject)
			return -1;
		if (bBObject && !bAObject)
			return 1;
		return sortClosestoOriginFirst(_oA, _oB);
	}
	
	private int sortClosestoOriginFirst(GameEntity _oA, GameEntity _oB)
	{
		// Distances are measured from getOriginPosition, so a custom origin changes the order.
		float impDistanceA = Utils.distance(getOriginPosition(), _oA.getPosition(m_bGetFixedOrEntityPosition));
		float impDistanceB = Utils.distance(getOriginPosition(), _oB.getPosition(m_bGetFixedOrEntityPosition));
		if (impDistanceA < impDistanceB)
			return -1;
		else
			return 1;
	}

	public bool isPositionInSight(Vector2 _vOrigin, Vector2 _vPosition)
	{
		if (m_bNeedsSight)
		{
			// Both ends are raised to sight height before the raycast against combat colliders.
			// Any hit counts as blocked, and the debug line is red when blocked.
			Vector3 origin = Utils.toVector3xz(_vOrigin) + Vector3.up * CommonStats.getHeight(eHeight.SIGHT);
			Vector3 position = Utils.toVector3xz(_vPosition) + Vector3.up * CommonStats.getHeight(eHeight.SIGHT);
			bool hasWall = Physics.Raycast(origin, position - origin, (position - origin).magnitude, Layers.ms_maskCombatColliders);
			Debug.DrawLine(origin, position, hasWall ?  Color.red : Color.green );
			return !hasWall;
		}
		return true;
	}

	public void setCursorPosition(Vector2 _vNewPos)
	{
		// Stores the point relative to the performer and caches the performer's XZ. With the
		// performer at (2,3), a new point (5,7) gives an offset of (3,4).
		m_vPosition = _vNewPos - Utils.posXZ(m_oPerformer);
		m_vPerformerPosition = Utils.posXZ(m_oPerformer);
	}

	public void updatePerformerPosition()
	{
		// Keeps the same absolute point after the performer moves. From (2,3) to (4,3), point
		// (5,7) is re-stored with offset (1,4).
		Vector2 vNewPerformerPos = m_vPosition + m_vPerformerPosition;
		setCursorPosition(vNewPerformerPos);
	}

	public Vector2 getOriginPosition()
	{
		if (m_oCustomOrigin != null)
			return m_oCustomOrigin.getPosition(); 
		return m_oPerformer.getPosition(m_bGetFixedOrEntityPosition);
	}
	
	public Vector2 getPerformerPositionWorld()
	{
		// Used for range rings: the custom origin's first target plus its snap offset, otherwise
		// the custom origin's position, otherwise the performer.
		if (m_oCustomOrigin != null)
		{
			if (m_oCustomOrigin.getFirstTargetFromList() != null)
				return Utils.posXZ(m_oCustomOrigin.getFirstTargetFromList()) + m_oCustomOrigin.m_vSnapBorderPosition;
			
			return m_oCustomOrigin.getPosition();
		}
		
		return Utils.posXZ(m_oPerformer);
	}

	public GameEntity getTargetEntityOrPerformer()
	{
		if (m_oTargetEntity != null)
			return m_oTargetEntity; 
		else return m_oPerformer;
	}
	
	public Vector2 getSnapBorderPosition()
	{
		return m_vSnapBorderPosition;
	}

	public void setSnapBorderPositionTo(Vector2 _vPosition)
	{
		m_vSnapBorderPosition = _vPosition;
	}
	
	public Vector2 getPosition()
	{
		if (m_bFree)
		{
			// Free points are the base from m_bFreeOrFixedMousePositionWhenExecuted plus the
			// offset. Entity targets use the first target, or the performer, plus the snap offset,
			// and both pass through the optional viewport clamp.
			return (m_bFreeOrFixedMousePositionWhenExecuted ? Utils.posXZ(m_oPerformer) : m_vPerformerPosition) + m_vPosition;
		}
		Vector2 vPosition;
		if (!Utils.isNullOrEmpty(m_aoTargets))
		{
			vPosition = m_aoTargets[0].getPosition(m_bGetFixedOrEntityPosition) + m_vSnapBorderPosition;
		}
		else
		{
			vPosition = m_oPerformer.getPosition(m_bGetFixedOrEntityPosition) + m_vSnapBorderPosition;
		}

		if (m_bCalculateClosestPointToScreenLimits)
		{
			vPosition = GameUtils.getClosestPointFromCombatCameraViewportAndOrigin(vPosition, m_bInCameraSafeZone
				, m_bNavMeshReachable, getTargetEntityOrPerformer().getRadius(false));
		}

		return vPosition;
	}

	public Vector2 getMouseWorldPosition()
	{
		// Same formula as the free branch of getPosition, but applied whatever m_bFree is and
		// without the viewport clamp.
		return (m_bFreeOrFixedMousePositionWhenExecuted ? Utils.posXZ(m_oPerformer) : m_vPerformerPosition) + m_vPosition;
	}

	public GameEntity getFirstTargetFromList()
	{
		// A null first entry, which setTarget can store, counts as no target.
		if (Utils.isNullOrEmpty(m_aoTargets) || m_aoTargets[0] == null)
			return null;
		return m_aoTargets[0];
	}
	// fall conditions to performer as origin target
	public GameEntity getFirstTargetFromListOrPerformer()
	{
		if (Utils.isNullOrEmpty(m_aoTargets) || m_aoTargets[0] == null)
			return m_oPerformer;
		return m_aoTargets[0];
	}

	public bool isEmpty()
	{
		// An empty custom origin makes this target empty regardless of its own selection.
		if (m_oCustomOrigin != null)
		{
			if(m_oCustomOrigin.isEmpty())
				return true;
		}
		
		if(!m_bFree) 
		{
			return getFirstTargetFromList() == null;
		}
		else
		{
			return m_bEmpty;
		}
	}

	public void setEmpty(bool _bEmpty = false)
	{
		// Passes down the custom origin chain. Setting it to true also drops the selection.
		if (m_oCustomOrigin != null)
		{
			m_oCustomOrigin.setEmpty(_bEmpty);
		}
		m_bEmpty = _bEmpty;
		if(_bEmpty)
			m_aoTargets.Clear();
	}

	public void setTarget(GameEntity _oEntityTarget, Vector2 _vPos = default(Vector2), bool _bCheckPosition = true)
	{
		// An entity's position overrides _vPos. Free targets move the cursor there and validate it
		// unless told not to; entity targets replace the selection, a null entity included.
		Vector2 vTargetPosition = (_oEntityTarget != null ? _oEntityTarget.getPosition(m_bGetFixedOrEntityPosition) : _vPos);
		if (m_bFree)
		{
			setCursorPosition(vTargetPosition);
			
			if (_bCheckPosition)
				checkFreePositionAvailable(getRadius());
		}
		else
		{
			m_aoTargets.Clear();
			m_aoTargets.Add(_oEntityTarget);
		}
	}

	
	
	/// <summary>
	/// Static, so one forbid state is shared by every Target and step until resetForbid.
	/// </summary>
	[NonSerialized]
	[ShowIf("ForbiddenClick", false)]
	public static bool ForbiddenClick = false;
	[NonSerialized]
	public static Step m_oForbiddingStep;

	/// <summary>
	/// Reason key without the "target_" prefix, read by getUnavailableI2.
	/// </summary>
	private static string m_oForbidReasonKey = "";
	public void setForbid(bool _bValue,string _sForbidReason ,Step _oStep = null)
	{
		// The first reason wins: later calls and false values are ignored while the flag is set.
		if (!ForbiddenClick && _bValue) // Once you triggered this event, this will only be resets after returing in preview targets mode	
		{
			ForbiddenClick = _bValue;
			m_oForbidReasonKey = _sForbidReason;
			m_oForbiddingStep = _oStep;
		}
	}

	public static void resetForbid()
	{
		ForbiddenClick = false;
		m_oForbiddingStep = null;
		m_oForbidReasonKey = "";
	}

	
	public bool canSnap()
	{
		// Snapping needs the flag, a non-pathfinding step and a current selection.
		return m_bSnap && !m_oStepTargetUsed.m_bPathfinding && m_aoTargets.Count > 0;
	}

	public bool isFreeMove()
	{
		return m_oStepTargetUsed.m_bFreeMove;
	}

	///<returns> If this target has position as center without hitting any limit </returns>
	public bool isRadiusInfinite()
	{
		// No radius entries also count as infinite.
		if (!Utils.isNullOrEmpty(m_oRadius.m_afRadius))
		{
			return m_oRadius.m_afRadius[m_oRadius.m_afRadius.Length - 1] == -1;
		}
		return true;
	}

	public PathInterpolator getPath(GameEntity _oGameEntity)
	{
		// Computes the path on demand when none is cached. That computation uses the reach limits
		// from the last melee calculation. Each call returns a new interpolator starting at
		// distance 0, or null when no path could be stored.
		if (!m_dPathToTarget.ContainsKey(_oGameEntity) || m_dPathToTarget[_oGameEntity].Count == 0)
		{
			checkPathToTarget(_oGameEntity);
		}
		if (m_dPathToTarget.ContainsKey(_oGameEntity))
		{
			PathInterpolator oPI = new PathInterpolator();
			oPI.SetPath(m_dPathToTarget[_oGameEntity]);
			oPI.distance = 0;
			return oPI;
		}
		return null;
	}

	public bool hasValidPath(GameEntity _oGameEntity)
	{
		// A valid path needs at least two points.
		return m_dPathToTarget.ContainsKey(_oGameEntity) && m_dPathToTarget[_oGameEntity].Count > 1;
	}

	public Vector2 getLastPathPosition(GameEntity _oGameEntity)
	{
		// Falls back to the entity's XZ position when the performer has no path to it.
		if (!m_oPerformer.m_oPathfinding.hasPathTo(_oGameEntity))
		{ // This can happen because of colliders (current bug) and for an actor in the start-floor
			return Utils.posXZ(_oGameEntity.transform);
		}
		Vector2[] aoPath = m_oPerformer.m_oPathfinding.getPathTo(_oGameEntity);
		return aoPath[aoPath.Length-1];
	}

	/// <returns> Successfully created path to target and returned on m_dPathToTarget </returns>
	public bool checkPathToTarget(GameEntity _oTarget)
	{

		// Requires pathfinding and a known path. A path of length 5 with a limit of 6.5 is stored
		// as is, and a path of length 8 is rejected. Only Default-layer paths longer than the max
		// movement are clamped. Replaces any cached entry for the target.
		if (!m_oPerformer.hasPathfinding() || !m_oPerformer.m_oPathfinding.hasPathTo(_oTarget))
		{
			return false;
		}

		Vector2[] aoPath = m_oPerformer.m_oPathfinding.getPathTo(_oTarget);

		if (!Utils.isNullOrEmpty(aoPath) && GameUtils.totalLength(aoPath) <= m_fAttackRangeMoving)
		{
			List<Vector2> aoClampedPath = new List<Vector2>();
			if (GameUtils.totalLength(aoPath) > m_fMaxMovement && m_oPerformer.m_oPathfinding.isUsingPathfinding(ePathLayers.Default))
			{
				aoClampedPath.AddRange(GameUtils.clampPath(aoPath, m_fMaxMovement));
			}
			else
			{
				aoClampedPath.AddRange(aoPath);
			}

			if (m_dPathToTarget.ContainsKey(_oTarget))
			{
				m_dPathToTarget[_oTarget] = aoClampedPath;
			}
			else
			{
				m_dPathToTarget.Add(_oTarget, aoClampedPath);
			}
			return true;
		}
		return false;
	}
	#endregion

	public bool hasOnlySelfAsTarget()
	{
		// True only for exactly one list holding exactly one non-excepted SELF filter. Assumes
		// m_aoFilters is not null.
		return m_aoFilters.Count == 1 && m_aoFilters[0].m_aoFilters.Count == 1
			&& m_aoFilters[0].m_aoFilters[0].m_eFilter == eSkillTargetFilter.SELF && !m_aoFilters[0].m_aoFilters[0].m_bExcept;
	}

	public bool hasSelfAsTarget()
	{
		// Needs exactly one filter list that contains SELF. An excepted SELF may still count,
		// depending on hasFilter.
		return m_aoFilters.Count == 1 && m_aoFilters[0].hasFilter(eSkillTargetFilter.SELF);
	}
	/// <summary>
	/// Static value list of creature and category filters, offered as an Odin ValueDropdownList.
	/// </summary>
	public static IEnumerable m_aeIsTarget = new ValueDropdownList<eSkillTargetFilter>() {
			eSkillTargetFilter.BLIGHTED, eSkillTargetFilter.BEAST, eSkillTargetFilter.HUMANOID,
			eSkillTargetFilter.WOLF, eSkillTargetFilter.UNDEAD, eSkillTargetFilter.UNHOLY,
		eSkillTargetFilter.CRYSTAL, eSkillTargetFilter.CHARACTER, eSkillTargetFilter.DEMON, eSkillTargetFilter.ALL_FOLLOWERS
	};
}
