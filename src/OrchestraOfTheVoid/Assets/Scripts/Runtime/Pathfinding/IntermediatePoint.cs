/*
 * Lets the player bend a computed path through one extra point near the cursor. storePreviousPath
 * snapshots the current path, and getCustomIntermediatePointClosestSegment picks the path segment
 * nearest the cursor. getCustomIntermediatePointClosestPointOptimized then inserts a point after
 * that segment's start and recalculates the path; when the path condition fails, it searches along
 * the line from the segment to the cursor for a usable point. restorePreviousPath puts the
 * snapshot back, and a counter kept by the preview calls decides whether the custom path is used.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class IntermediatePoint
{
	List<Vector2> m_avCustomPath = new List<Vector2>();
	Vector2[] m_avPreviousPath;
	Vector2[] m_avClosestSegment;
	int m_iClosestSegmentIndex;
	/// <summary>
	/// Despite the prefix this is a counter: showPreview and showPath add one, hidePreview
	/// subtracts one, reset zeroes it, and useCustomPath only tests it against zero.
	/// </summary>
	int m_bAnyPointAdded = 0;


	public void getCustomIntermediatePointClosestPointOptimized(
		Vector2   _vCursor,
		Condition _oPathValidCondition
	)
	{
		// The custom path outgrows the snapshot only after a point has been inserted behind the
		// closest segment's start, so that point is removed first and repeated calls replace it
		// instead of piling up points.
		if ( m_avCustomPath.Count > m_avPreviousPath.Length )
		{
			m_avCustomPath.RemoveAt(
				m_iClosestSegmentIndex +
				1
			);
		}

		m_avCustomPath.Insert(
			m_iClosestSegmentIndex +
			1,
			_vCursor
		);
		PathfindingManager.Instance.calculatePath();

		if ( !_oPathValidCondition.isMet() )
		{
			Vector2 auxPoint = Utils.getClosestPointToSegment(
				_vCursor,
				m_avClosestSegment[0],
				m_avClosestSegment[1]
			);
			Vector2 direction = ( _vCursor -
			                      auxPoint
			                    ).normalized;

			const int iMaxStepCount = 100;
			int       i             = 0;

			// Bisection from the segment toward the cursor: a cursor 4 units off the segment gives
			// steps of 2, 1, 0.5 and so on, moving forward while the point is valid and backward
			// once it is not.
			float step = ( _vCursor -
			               auxPoint
			             ).magnitude /
			             2;

			for ( ; i < iMaxStepCount; i++ )
			{
				auxPoint += direction * step;

				if ( PathfindingManager.Instance.CurrentPathfinding.m_avPath
				                       .Count >
				     m_avPreviousPath.Length
				   )
				{
					m_avCustomPath.RemoveAt(
						m_iClosestSegmentIndex +
						1
					);
				}

				m_avCustomPath.Insert(
					m_iClosestSegmentIndex +
					1,
					auxPoint
				);
				PathfindingManager.Instance.calculatePath();

				bool bValid = _oPathValidCondition.isMet();

				// Stops once the step just taken is under 0.01; for the 4-unit example that is the
				// ninth move, with a step of 2/256.
				if ( Mathf.Abs(
					     step
				     ) <
				     0.01 )
				{
					PathfindingManager.Instance.calculatePath();

					return;
				}

				step = Mathf.Abs(
					step
				) *
				0.5f;

				var bOverlapped = false;

				// A point that passes the condition must also be free of obstacles for the
				// entity's radius, with the moving entity itself left out of the test.
				if ( bValid )
				{
					bValid = !GameUtils.isOverlappingObstacle(
						auxPoint,
						PathfindingManager.Instance
						                  .CurrentPathfinding
						                  .GameEntity.getRadius(
							                  true
						                  ), new List<GameEntity>
						   {
							   PathfindingManager.Instance
							                     .CurrentPathfinding
							                     .GameEntity
						   }
					);

					if ( !bValid )
					{
						bOverlapped = true;
						
					}
				}

				// The next halved step is reversed, which pulls the point back toward the segment.
				if ( !bValid )
				{
					step *= -1;
				}
			}
		}
	}


	public void getCustomIntermediatePointClosestSegment(
		Vector2 _vCursor
	)
	{
		// Each selection starts again from a copy of the snapshot, so storePreviousPath must have
		// run first.
		m_avCustomPath = m_avPreviousPath.ToList();

		var avSegment = new Vector2[2];
		List<Vector2[]> _aoPathSegments = new List<Vector2[]>();

		int  iAuxLoop;
		for ( iAuxLoop = 0;
		     iAuxLoop < PathfindingManager.Instance.CurrentPathfinding.m_avPath
		                                  .Count -
		     1;
		     iAuxLoop++
		    )
		{
			_aoPathSegments.Add(
				new []
				{
					PathfindingManager.Instance.CurrentPathfinding
					                  .m_avPath[iAuxLoop],
					PathfindingManager.Instance.CurrentPathfinding
					                  .m_avPath[iAuxLoop +
					                            1]
				}
			);
		}

		// Needs a path of at least two points; with fewer, the segment list is empty and this
		// indexing throws.
		avSegment = _aoPathSegments[0];

		float fDistance = Utils.getDistancePointToSegment(
			_vCursor,
			avSegment[0],
			avSegment[1]
		);
		int tempSegmentSelected = 0;

		for ( var iLoop = 1; iLoop < _aoPathSegments.Count; iLoop++ )
		{
			float fAuxDistance = Utils.getDistancePointToSegment(
				_vCursor,
				_aoPathSegments[iLoop][0],
				_aoPathSegments[iLoop][1]
			);

			// The strict comparison keeps the earliest segment when distances are equal.
			if ( fAuxDistance < fDistance )
			{
				fDistance            = fAuxDistance;
				tempSegmentSelected = iLoop;
			}
		}

		// An exact tie usually means the cursor is nearest a shared corner. The side of the cursor
		// relative to the averaged direction of the two segments then decides which segment takes
		// the point.
		for ( var iLoop = 0; iLoop < _aoPathSegments.Count; iLoop++ )
		{
			if ( iLoop != tempSegmentSelected &&
			     Utils.getDistancePointToSegment(
				     _vCursor,
				     _aoPathSegments[iLoop][0],
				     _aoPathSegments[iLoop][1]
			     ) ==
			     fDistance
			   )
			{
				var index = tempSegmentSelected;

				var segmentOne = _aoPathSegments[index][1] -
				                 _aoPathSegments[index][0];

				var segmentTwo = _aoPathSegments[iLoop][0] -
				                 _aoPathSegments[iLoop][1];

				var average = ( segmentOne +
				                segmentTwo
				              ) *
				              0.5f;

				var baseNormal = new Vector2(
					-average.y,
					average.x
				);

				float dot = Vector2.Dot(
					_vCursor -
					_aoPathSegments[index][1],
					baseNormal
				);

				if ( ( baseNormal.y > 0 &&
				       dot < 0 ) ||
				     ( baseNormal.y < 0 &&
				       dot > 0
				     )
				   )
				{
					tempSegmentSelected = iLoop;
				}
			}
		}

		m_iClosestSegmentIndex = tempSegmentSelected;
		m_avClosestSegment     = _aoPathSegments[tempSegmentSelected];
	}


	public int ClosestSegmentIndex => m_iClosestSegmentIndex;


	public void storePreviousPath()
	{
		m_avPreviousPath = ( PathfindingManager.Instance.CurrentPathfinding
		                                       .m_avPath ).ToArray();
	}


	public void restorePreviousPath()
	{
		PathfindingManager.Instance.CurrentPathfinding.m_avPath = m_avPreviousPath
			.ToList();
		m_avCustomPath = m_avPreviousPath.ToList();
	}


	public Vector2[] getCustomPath()
	{
		return m_avCustomPath.ToArray();
	}


	public void showPreview()
	{
		m_bAnyPointAdded++;
	}


	public void hidePreview()
	{
		m_bAnyPointAdded--;
	}


	public void showPath()
	{
		m_bAnyPointAdded++;
	}


	public bool useCustomPath()
	{
		return m_bAnyPointAdded > 0;
	}


	/// <summary>
	/// Points the custom path at the pathfinding's own list, not a copy, and clears the preview
	/// counter.
	/// </summary>
	public void reset()
	{
		if ( PathfindingManager.Instance.CurrentPathfinding != null )
		{
			m_avCustomPath = PathfindingManager.Instance
			                                   .CurrentPathfinding.m_avPath;
		}

		m_bAnyPointAdded = 0;
	}
}
