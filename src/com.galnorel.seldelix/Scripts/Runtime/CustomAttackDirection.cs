/*
 * Picks the spot from which the entity being pathed attacks a target, on the side of the target
 * facing the cursor. Each candidate is written to m_vCustom_AttackDirection_TargetPoint before
 * PathfindingManager.calculatePath runs, and the given Condition then judges it. A round target
 * gets a point at the sum of both radii along the cursor direction; a polygon target gets the
 * closest shape point pushed out by the entity radius. If that fails the condition or overlaps an
 * obstacle, a search runs in two directions, sweeping around a round target or walking a polygon's
 * edges. The better of the two hits is kept, and with none, the entity or target position is used.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;


public class CustomAttackDirection
{
	/// <summary>
	/// Cursor saved by the polygon search; setInitialPositionSegmentIndex and
	/// selectClosestPointToCursor read it instead of taking a parameter.
	/// </summary>
	private Vector2 m_vCursorPosition;

	/// <summary>
	/// Holds both the current candidate and the final answer: every search step overwrites it
	/// before recalculating the path, and a failed search leaves the fallback position here.
	/// </summary>
	public Vector2 m_vCustom_AttackDirection_TargetPoint;
	/// <summary>
	/// Polygon edges as two-point lists, built by constructVectorSegments and indexed by
	/// m_iSegmentIndex.
	/// </summary>
	private List<List<Vector2>> m_aoSegments;
	private ShapePolygon m_oShape;
	private int m_iSegmentIndex;


	public void handleCustomAttackDirection( Vector2 _vCursor, GameEntity _oTarget, Condition _oPathValidCondition )
	{
		GameEntity oEntity = PathfindingManager.Instance.CurrentPathfinding.GameEntity;

		if ( _oTarget.m_oShapeC.m_oShape is ShapeRadius )
		{
			// Example: target at (0,0) with radius 1, entity radius 0.5, cursor at (3,4) gives
			// direction (0.6,0.8) and point (0.9,1.2). A cursor on the target centre gives a zero
			// direction and so the centre itself.
			m_vCustom_AttackDirection_TargetPoint = _oTarget.getPosition(
				false
			) +
			                                        ( oEntity.getRadius(
				                                          false
			                                          ) +
			                                          _oTarget.getRadius(
				                                          false
			                                          )
			                                        ) *
			                                        (
				                                        _vCursor -
				                                        _oTarget.getPosition(
					                                        false
				                                        )
			                                        ).normalized;
		}
		else
		{
			var oTarget = _oTarget.m_oShapeC.m_oShape as ShapePolygon;

			m_vCustom_AttackDirection_TargetPoint = oTarget.getClosestPointFromShape(
				_vCursor
			);

			Vector2 vNormal = ( _vCursor -
			                    m_vCustom_AttackDirection_TargetPoint
			                  ).normalized;

			// Pushes the contact point out by the entity radius along the line toward the cursor.
			m_vCustom_AttackDirection_TargetPoint += vNormal *
			                                         oEntity.getRadius(
				                                         false
			                                         );

			// If the pushed point still lies inside the polygon, the direction is retaken from
			// that point toward the cursor and the point is rebuilt from the closest shape point
			// using getRadius(true).
			if ( oTarget.pointInsideShape(
				     m_vCustom_AttackDirection_TargetPoint
			     )
			   )
			{
				vNormal = ( _vCursor -
				            m_vCustom_AttackDirection_TargetPoint
				          ).normalized;

				m_vCustom_AttackDirection_TargetPoint = oTarget
				                                       .getClosestPointFromShape(
					                                       _vCursor
				                                       ) +
				                                        vNormal *
				                                        oEntity.getRadius(
					                                        true
				                                        );
			}
		}

		PathfindingManager.Instance.calculatePath();

		// The overlap test pads the entity radius by 0.01 and leaves out the target and the
		// entity, so touching the target alone does not count as blocked.
		if ( !_oPathValidCondition.isMet()
		     ||
		     GameUtils.isOverlappingObstacle(
			     m_vCustom_AttackDirection_TargetPoint,
			     oEntity.getRadius(
				     false
			     ) +
			     0.01f,
			     new List<GameEntity>
			     {
				     _oTarget,
				     oEntity
			     }
		     )
		   )
		{
			// The search ends by writing its choice to the field, and the path is recalculated so
			// it matches that final point.
			getCustomAttackDirectionClosestPoint(
				_oTarget,
				_oPathValidCondition
			);
			PathfindingManager.Instance.calculatePath();
		}
	}


	private void getCustomAttackDirectionClosestPoint( GameEntity _oTarget,
	                                                   Condition _oPathValidCondition
	                                                 )
	{
		// The search reads the floor cursor from CursorManager, not the cursor passed to
		// handleCustomAttackDirection.
		Vector2 vCursor = CursorManager.Instance.getCursorInFloor();

		if ( _oTarget.m_oShapeC.m_oShape is ShapeRadius )
		{
			getCustomAttackDirectionClosestPointShapeRadius(
				vCursor,
				_oTarget,
				_oPathValidCondition
			);
		}
		else
		{
			getCustomAttackDirectionClosestPointShapePolygon(
				vCursor,
				_oTarget,
				_oPathValidCondition
			);
		}
	}


	private bool getCustomAttackDirectionClosestPointShapeRadius(
		Vector2 _vCursor,
		GameEntity _oTarget,
		Condition _oPathValidCondition
	)
	{
		GameEntity  oEntity          = PathfindingManager.Instance.CurrentPathfinding.GameEntity;
		var targetPoint = _oTarget.getPosition(
			false
		);
		int[] arLoopValues =
		{
			1,
			-1
		};

		Vector2[] avAux =
		{
			Vector2.zero,
			Vector2.zero
		};

		int[] arClosestPointIndex =
		{
			-1,
			-1
		};

		// The sweep starts from the rejected first candidate, not from the cursor passed in.
		Vector2 vCursor      = m_vCustom_AttackDirection_TargetPoint;
		var     iDirectionMax = 18;
		// Angle per step shrinks as the target grows: radius 1 gives 18/(2π) ≈ 2.86 degrees,
		// radius 2 about 1.43 degrees.
		float   fStepDegrees = ( float )
			iDirectionMax /
			( 2 *
			  Mathf.PI *
			  _oTarget.getRadius(
				  false
			  )
			);
		// Not reset between the two passes, so together they stop once 360 degrees of turning have
		// been used up.
		float fDegreesGap = 0;

		for ( int iLoop = 0; iLoop < 2; iLoop++ )
		{
			int   iAxisDirection = arLoopValues[iLoop];
			Vector2 vDirection     = ( vCursor - targetPoint ).normalized;
			bool  bValidPath     = false;
			int   iCorrectIndex  = -1;

			while ( fDegreesGap <= 360 &&
			        !bValidPath
			)
			{
				iCorrectIndex++;
				fDegreesGap += fStepDegrees;
				// A positive angle about Vector3.forward turns +x toward +y; pass 0 turns that way
				// and pass 1 the other way.
				vDirection = Quaternion.AngleAxis(
					             fStepDegrees *
					             iAxisDirection,
					             Vector3.forward
				             ) *
				             vDirection;
				Vector2 vNewTargetPoint = targetPoint +
				                          ( oEntity.getRadius(
					                            false
				                            ) +
				                            _oTarget.getRadius(
					                            true
				                            )
				                          ) *
				                          vDirection;
				m_vCustom_AttackDirection_TargetPoint = vNewTargetPoint;
				PathfindingManager.Instance.calculatePath();
				bValidPath = _oPathValidCondition.isMet();

				// An empty path always counts as invalid.
				if ( !Utils.isNullOrEmpty(
					     PathfindingManager.Instance.CurrentPathfinding.m_avPath
				     )
				   )
				{
					bool bIsOverlappingPath =
						GameUtils.isOverlappingObstacle(
							m_vCustom_AttackDirection_TargetPoint,
							oEntity.getRadius(
								true
							), new List<GameEntity>
							{
								_oTarget,
								oEntity
							}
						);
					// The path is recalculated after the overlap test, and the condition is judged
					// on that fresh path.
					PathfindingManager.Instance.calculatePath();
					bValidPath = _oPathValidCondition.isMet() &&
					             !bIsOverlappingPath;

					if ( bValidPath )
					{
						// Stores the last point of the computed path rather than the candidate
						// itself, along with the step at which it was found.
						arClosestPointIndex[iLoop] = iCorrectIndex;
						avAux[iLoop] =
							PathfindingManager.Instance
							                  .CurrentPathfinding
							                  .m_avPath[PathfindingManager
							                            .Instance
							                            .CurrentPathfinding
							                            .m_avPath.Count -
							                            1];
					}

					// Debug lines last 0.1 seconds: green or red for the first step of a pass,
					// magenta or cyan for later steps of pass 0, white or blue for pass 1.
					if ( iCorrectIndex == 0 )
					{
						Debug.DrawLine(
							m_vCustom_AttackDirection_TargetPoint.toVector3xz(
							),
							targetPoint.toVector3xz(),
							bValidPath
								? Color.green
								: Color.red,
							0.1f
						);
					}
					else if ( iAxisDirection == 1 )
					{
						Debug.DrawLine(
							m_vCustom_AttackDirection_TargetPoint.toVector3xz(
							),
							targetPoint.toVector3xz(),
							bValidPath
								? Color.magenta
								: Color.cyan,
							0.1f
						);
					}
					else
					{
						Debug.DrawLine(
							m_vCustom_AttackDirection_TargetPoint.toVector3xz(
							),
							targetPoint.toVector3xz(),
							bValidPath
								? Color.white
								: Color.blue,
							0.1f
						);
					}
				}
				else
				{
					bValidPath = false;
				}
			}
		}

		// A hit from only one pass is taken as it is.
		if ( arClosestPointIndex[0] != -1 && arClosestPointIndex[1] == -1 )
		{
			m_vCustom_AttackDirection_TargetPoint = avAux[0];

			return true;
		}

		if ( arClosestPointIndex[1] != -1 && arClosestPointIndex[0] == -1 )
		{
			m_vCustom_AttackDirection_TargetPoint = avAux[1];

			return true;
		}

		if ( arClosestPointIndex[0] != -1 && arClosestPointIndex[1] != -1 )
		{
			Vector2 vPointOneNormal = ( avAux[0] -
			                            targetPoint
			                          ).normalized;
			Vector2 vPointTwoNormal = ( avAux[1] -
			                            targetPoint
			                          ).normalized;
			Vector2 vCursorNormal = ( _vCursor -
			                          targetPoint
			                        ).normalized;

			// With both hits, the one whose direction from the target centre is closer to the
			// cursor direction wins: for cursor direction (1,0), a hit along (0.8,-0.6) scores 0.8
			// and beats one along (0.6,0.8) at 0.6. Equal scores pick the second hit.
			m_vCustom_AttackDirection_TargetPoint = Vector2.Dot(
				                                               vCursorNormal,
				                                               vPointOneNormal
			                                               ) >
			                                        Vector2.Dot(
				                                        vCursorNormal,
				                                        vPointTwoNormal
			                                        )
				                                        ? avAux[0]
				                                        : avAux[1];

			return true;
		}

		return selectEntityOrTargetPosition(
			oEntity,
			_oTarget
		);
	}

	// No point found: the performer's own position if it touches the target, else the target's
	private bool selectEntityOrTargetPosition( GameEntity _oEntity, GameEntity _oTarget )
	{
		m_vCustom_AttackDirection_TargetPoint =
			GameUtils.isEntityInContactWith(
				_oEntity,
				_oTarget
				)
				? _oEntity.getPosition(
					false
				)
				: _oTarget.getPosition(
					false
				);

		// The path is recalculated for the fallback point, and false reports that no point was
		// found.
		PathfindingManager.Instance.calculatePath();

		return false;
	}


	/// <summary>
	/// Gets an edge normal from the shape, then tests a point 0.05 out from the edge midpoint; if
	/// that point is inside the polygon, the normal is flipped so it always points outward.
	/// </summary>
	private Vector2 getNormalFromShapeSegment( Vector2[] _avSegment )
	{
		Vector2 vSlider        = _avSegment[1] - _avSegment[0];
		Vector2 vNormal        = m_oShape.getNormalFromSegment_2( vSlider );
		Vector2 vMiddlePointSegment = _avSegment[0] +
		                          ( _avSegment[1] -
		                            _avSegment[0]
		                          ) *
		                          0.5f +
		                          0.05f *
		                          vNormal;

		if ( m_oShape.pointInsideShape(
			     vMiddlePointSegment
		     )
		   )
		{
			vNormal *= -1;
		}

		return vNormal;
	}


	private void constructVectorSegments()
	{
		List<Vector2> _aoSegment = m_oShape.getClosestSegments(
			m_vCustom_AttackDirection_TargetPoint
		);
		Vector2[] avPoints = m_oShape.getPolygonPoints();
		m_aoSegments = new List<List<Vector2>>();

		// One edge per polygon point, the last closing back to the first: a square with points p0
		// to p3 yields (p0,p1), (p1,p2), (p2,p3) and (p3,p0).
		for ( int iLoop = 0; iLoop < avPoints.Length; iLoop++ )
		{
			var newSegment = new List<Vector2>
			{
				avPoints[iLoop],
				iLoop < avPoints.Length - 1
					? avPoints[iLoop + 1]
					: avPoints[0]
			};
			m_aoSegments.Add(
				newSegment
			);
		}
	}


	private void setInitialPositionSegmentIndex( int _iDir )
	{
		List<Vector2> aoSegment = m_oShape.getClosestSegments(
			m_vCursorPosition
		);

		List<Vector2> aoSegment2 = m_oShape.getClosestSegments(
			m_vCustom_AttackDirection_TargetPoint
		);

		// When the list for the cursor has more than two entries, direction 1 drops the first two
		// and direction -1 the last two, so each pass starts from a different edge.
		if ( aoSegment.Count > 2 )
		{
			if ( _iDir == 1 )
			{
				aoSegment.RemoveAt(
					0
				);
				aoSegment.RemoveAt(
					0
				);
			}
			else
			{
				aoSegment.RemoveAt(
					aoSegment.Count -
					1
				);
				aoSegment.RemoveAt(
					aoSegment.Count -
					1
				);
			}
		}

		// Matches edges by their start point, and a later match overwrites an earlier one. With no
		// match, m_iSegmentIndex keeps its old value, which is -1 on the first pass.
		for ( var iLoop = 0; iLoop < m_aoSegments.Count; iLoop++ )
		{
			List<Vector2> _aoSegment = m_aoSegments[iLoop];

			if ( _aoSegment[0].x == aoSegment[0].x &&
			     _aoSegment[0].y == aoSegment[0].y
			     ||
			     _aoSegment[0].x == aoSegment[0].y &&
			     _aoSegment[0].y == aoSegment[0].x
			   )
			{
				m_iSegmentIndex = iLoop;
			}
		}
	}


	/// <summary>
	/// Wraps around the ring: with 4 edges, stepping forward from 3 gives 0 and stepping back from
	/// 0 gives 3.
	/// </summary>
	private void setSegmentNextIndex( bool _bPositive )
	{
		if ( _bPositive )
		{
			if ( m_iSegmentIndex < m_aoSegments.Count -
			    1 )
			{
				m_iSegmentIndex++;
			}
			else
			{
				m_iSegmentIndex = 0;
			}
		}
		else
		{
			if ( m_iSegmentIndex > 0 )
			{
				m_iSegmentIndex--;
			}
			else
			{
				m_iSegmentIndex = m_aoSegments.Count -
				                  1;
			}
		}
	}


	/// <summary>
	/// Used with iLoop == 1, so pass 1 walks edge indices downward and pass -1 walks them upward.
	/// </summary>
	private void setSegmentPreviousIndex( bool _bIsPositive )
	{
		setSegmentNextIndex(
			!_bIsPositive
		);
	}


	public bool getCustomAttackDirectionClosestPointShapePolygon(
		Vector2 _vCursor,
		GameEntity  _oTarget,
		Condition   _oPathValidCondition
	)
	{
		m_iSegmentIndex = -1;
		m_oShape        = _oTarget.m_oShapeC.m_oShape as ShapePolygon;
		m_vCursorPosition   = _vCursor;
		Vector2 auxClosestPoint = m_oShape.getClosestPointFromShape(
			m_vCursorPosition
		);

		// A float.MaxValue x marks a pass that found nothing; selectClosestPointToCursor tests for
		// it.
		var avClosestPoints = new Vector2[2];

		avClosestPoints[0] = new Vector2(
			float.MaxValue,
			float.MaxValue
		);
		avClosestPoints[1] = avClosestPoints[0];

		constructVectorSegments();

		// Pass 1 fills slot 0 and pass -1 fills slot 1.
		foreach ( int iLoop in new[]
		         {
			         1,
			         -1
		         }
		        )
		{
			setInitialPositionSegmentIndex(
				iLoop
			);

			var fCastDistance = 0.1f;
			int iMaxLoops    = 0;

			// Visits at most every edge once per pass, starting at the edge chosen by
			// setInitialPositionSegmentIndex.
			while ( iMaxLoops < m_aoSegments.Count )
			{
				Vector2[] vSegment =
					m_aoSegments[m_iSegmentIndex
					            ].ToArray();

				Vector2 vNormal = getNormalFromShapeSegment(
					vSegment
				);
				var fTotalDistance         = Utils.distance(
					vSegment[0],
					vSegment[1]
				);
				// Spacing is the edge length split into steps of at most 0.1: an edge of 1.05
				// gives ceil(10.5) = 11 steps of about 0.0955.
				int   iIterations            = Mathf.CeilToInt(
					fTotalDistance /
					fCastDistance
				);
				float fSegmentCastDistance = fTotalDistance /
				                             iIterations;
				int iSegmentIterations;

				// On the first edge, only the stretch from the cursor's closest shape point to the
				// edge end counts; later edges use their full length.
				if ( iMaxLoops == 0 )
				{
					iSegmentIterations = Mathf.RoundToInt(
						Utils.distance(
							auxClosestPoint,
							iLoop == 1
								? vSegment[0]
								: vSegment[1]
						) /
						fSegmentCastDistance
					);
				}
				else
				{
					iSegmentIterations = Mathf.RoundToInt(
						fTotalDistance /
						fSegmentCastDistance
					);
				}

				//Si este es el primer par de puntos cogemos desde el punto correcto y luego desplazamos el inicio.
				//Va muy rapido hacerlo asi que no complico el codigo.
				Vector2 vSegmentStartingPoint;

				// Pass 1 moves from vSegment[1] toward vSegment[0], and pass -1 the reverse.
				Vector2 vTangent = iLoop == 1
					? ( vSegment[0] -
					    vSegment[1]
					  ).normalized
					: ( vSegment[1] -
					    vSegment[0]
					  ).normalized;

				if ( iMaxLoops == 0 )
				{
					vSegmentStartingPoint = ( iLoop == 1
							                  ? vSegment[0]
							                  : vSegment[1] ) -
					                        vTangent *
					                        iSegmentIterations *
					                        fSegmentCastDistance;
				}
				else
				{
					vSegmentStartingPoint = iLoop == 1
					                        ? vSegment[1]
					                        : vSegment[0];
				}

				// Lifts the sample line off the edge by the entity radius plus 0.02, along the
				// outward normal.
				vSegmentStartingPoint += vNormal *
				                         ( PathfindingManager.Instance
				                                             .CurrentPathfinding
				                                             .GameEntity
				                                             .getRadius(
					                                             false
				                                             ) +
				                           0.02f
				                         );

				var bFoundPoint = false;

				while ( !bFoundPoint )
				{
					// The point advances before each test, so the starting point itself is never
					// tested.
					vSegmentStartingPoint += vTangent *
					                         fSegmentCastDistance;
					// Debug circle for each sample: full radius in green for pass 1, half radius
					// in red for pass -1.
					SceneSingleton<Deb>.Instance.drawCircle(
						vSegmentStartingPoint,
						iLoop == 1
							? PathfindingManager.Instance
							                    .CurrentPathfinding
							                    .GameEntity.getRadius(
								                    false
							                    )
							: PathfindingManager.Instance
							                    .CurrentPathfinding
							                    .GameEntity.getRadius(
								                    false
							                    ) /
							2,
						20,
						iLoop == 1
							? Color.green
							: Color.red,
						1
					);

					// The cheaper overlap check runs first, and the path is only recalculated for
					// a free point.
					bool bAllowed = !GameUtils.isOverlappingObstacle(
						vSegmentStartingPoint,
						PathfindingManager.Instance
						                  .CurrentPathfinding
						                  .GameEntity.getRadius(
							                  true
						                  ), new List<GameEntity>
						   {
							   _oTarget,
							   PathfindingManager.Instance
							                     .CurrentPathfinding
							                     .GameEntity
						   }
					);

					if ( bAllowed )
					{
						m_vCustom_AttackDirection_TargetPoint =
							vSegmentStartingPoint;
						PathfindingManager.Instance.calculatePath();
						bAllowed = _oPathValidCondition.isMet();
					}

					if ( bAllowed )
					{
						bFoundPoint = true;
						// Pushes the edge counter past the edge count, so this pass ends after the
						// current edge for any polygon of up to 101 edges.
						iMaxLoops = 100;

						avClosestPoints[iLoop == 1
							                ? 0
							                : 1
						               ] = vSegmentStartingPoint;
					}
					else
					{
						// Once this edge's sample budget drops below zero, the walk moves on to
						// the next edge.
						iSegmentIterations--;
						bFoundPoint = iSegmentIterations < 0;
					}
				}

				iMaxLoops++;
				setSegmentPreviousIndex(
					iLoop == 1
				);
			}
		}

		if ( selectClosestPointToCursor(
			     avClosestPoints
		     )
		   )
		{
			return true;
		}

		return selectEntityOrTargetPosition(
			PathfindingManager.Instance.CurrentPathfinding.GameEntity,
			_oTarget
		);
	}


	/// <summary>
	/// Picks between the two passes' hits by measuring each with the shape's
	/// getDistanceBetweenTwoPoints against the cursor's closest shape point. It returns false only
	/// when both slots still hold the sentinel.
	/// </summary>
	private bool selectClosestPointToCursor( Vector2[] _avClosestPoints )
	{
		Vector2 vCursorClosestPoint = m_oShape.getClosestPointFromShape(
			m_vCursorPosition
		);

		if ( _avClosestPoints[0].x == float.MaxValue &&
		     _avClosestPoints[1].x == float.MaxValue
		   )
		{
			return false;
		}

		if ( _avClosestPoints[0].x == float.MaxValue )
		{
			m_vCustom_AttackDirection_TargetPoint = _avClosestPoints[1];
		}
		else if ( _avClosestPoints[1].x == float.MaxValue )
		{
			m_vCustom_AttackDirection_TargetPoint = _avClosestPoints[0];
		}
		else
		{
			var fOneToCursorDistance = m_oShape.getDistanceBetweenTwoPoints(
				_avClosestPoints[0],
				vCursorClosestPoint
			);
			var fTwoToCursorDistance = m_oShape.getDistanceBetweenTwoPoints(
				_avClosestPoints[1],
				vCursorClosestPoint
			);

			// Equal distances favour the pass 1 hit.
			if ( fOneToCursorDistance == fTwoToCursorDistance )
			{
				m_vCustom_AttackDirection_TargetPoint = _avClosestPoints[0];
			}
			else if ( fOneToCursorDistance < fTwoToCursorDistance )
			{
				m_vCustom_AttackDirection_TargetPoint = _avClosestPoints[0];
			}
			else
			{
				m_vCustom_AttackDirection_TargetPoint = _avClosestPoints[1];
			}
		}

		// The path is recalculated so it matches the chosen point.
		PathfindingManager.Instance.calculatePath();

		return true;
	}
}
