/*
 * Keeps a 2D polygon outline for a game entity's combat shape and answers geometric queries
 * against it. calculateShape or calculatePoints builds the vertex array from a mesh and hands it
 * to setPoints. setPoints derives the edge normals, bounds, perimeter samples, centroid and
 * interior points that the query methods read, so it must run before queries give meaningful
 * answers. Contact, containment and closest-point queries walk the edges as consecutive vertex
 * pairs, with the last vertex joined back to the first. getShapeRaycastTargets also casts physics
 * rays toward this entity's colliders to pick three aim points on the outline that are least
 * blocked from a given origin.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[SerializeField]
public class ShapePolygon: Shape // this is 2d shape. Combat shape should be circle based
{
    /// <summary>
    /// Vertices in the order the mesh stores them; edges join each vertex to the next and the last
    /// back to the first. Starting empty makes most query loops do nothing until setPoints runs.
    /// </summary>
    Vector2[] m_avPoints = new Vector2[0];
    /// <summary>
    /// One normal per vertex, for the edge from that vertex to the next; rebuilt by setPoints
    /// rather than serialized.
    /// </summary>
    [NonSerialized]
    public Vector2[] m_avNormals = new Vector2[0];

    /// <summary>
    /// Source outline: calculatePoints reads this mesh's vertices, and its transform supplies the
    /// polygon's position.
    /// </summary>
    public MeshFilter m_oMesh2D;
    public MeshFilter m_oMesh3D;

    /// <summary>
    /// Cached by setPoints via calculatePolygonCentroid and returned by getCentroid.
    /// </summary>
    private Vector2 m_vCentroid;
    /// <summary>
    /// Perimeter samples about 0.2 units apart, used by coneContactsShape; stays null until
    /// setPoints receives at least one point.
    /// </summary>
    private Vector2[] m_avPointsAlongPath;

    public override void calculateShape()
    {
        // Uses the entity's shape-component transform for scale and rotation.
        calculatePoints(getGameEntity().m_oShapeC.transform);
    }

    /// <summary>
    /// Each mesh vertex goes through Utils.xz, is multiplied component-wise by the entity's lossy
    /// scale passed through Utils.xz, rotated by the entity's Y euler angle, then offset by
    /// Utils.posXZ of the mesh transform, in that order. Scale and rotation come from the entity
    /// transform, position from the mesh's own transform. Without a mesh the current points stay as
    /// they are and nothing is recomputed.
    /// </summary>
    public void calculatePoints(Transform _oEntityTransform)
    { 
        if (m_oMesh2D != null && m_oMesh2D.sharedMesh != null)
        {
            m_avPoints = new Vector2[ m_oMesh2D.sharedMesh.vertexCount];
            for (int i=0; i<m_avPoints.Length;i++)
            {
                Vector2 _v = Utils.xz(m_oMesh2D.sharedMesh.vertices[i]);
                _v *= Utils.xz(_oEntityTransform.lossyScale);
                _v = Utils.rotateClockwise(_v, _oEntityTransform.eulerAngles.y);
                m_avPoints[i] = _v + Utils.posXZ(m_oMesh2D.transform);
            }
            // Passes the member array itself, so setPoints stores it again and rebuilds every
            // derived cache.
            setPoints(m_avPoints); 
        }
    }

    /// <summary>
    /// Stores the given array by reference, then derives, in order: winding, edge normals, bounds,
    /// perimeter samples, centroid and interior points. Later steps read m_avPoints, so the
    /// assignment must come first; callers that change the array's contents afterwards must call
    /// setPoints again for the caches to follow.
    /// </summary>
    public void setPoints(Vector2[] _aoPoints)
    {
        m_avPoints = _aoPoints;
        m_avNormals = new Vector2[_aoPoints.Length];

        // Sums the signed turn between each edge and the next around the closed loop; for a simple
        // polygon this totals +360 when the vertices run counterclockwise (SignedAngle's positive
        // sense) and -360 when clockwise. Example: the square (0,0),(1,0),(1,1),(0,1) turns +90
        // four times for +360. An empty array leaves the sum at 0.
        float angleSum = 0;
        bool clockwise = true;

        {
            Vector2 v1;
            Vector2 v2;
            for (int i = 0; i < m_avPoints.Length; i++)
            {
                // The last two iterations wrap: the second-to-last pairs its edge with the closing
                // edge, and the last pairs the closing edge with the first edge.
                if (i + 2 == m_avPoints.Length)
                {
                    v1 = m_avPoints[i + 1] - m_avPoints[i];
                    v2 = m_avPoints[0] - m_avPoints[i + 1];
                }
                else if (i + 1 == m_avPoints.Length)
                {
                    v1 = m_avPoints[0] - m_avPoints[i];
                    v2 = m_avPoints[1] - m_avPoints[0];
                }
                else
                {
                    v1 = m_avPoints[i + 1] - m_avPoints[i];
                    v2 = m_avPoints[i + 2] - m_avPoints[i + 1];
                }
                angleSum += Vector2.SignedAngle(v1, v2);
            }
        }

        // A positive sum keeps the flag true; only a negative sum clears it.
        if (angleSum < 0)
        {
            clockwise = false;
        }
        for (int i = 0; i < m_avPoints.Length; i++)
        {
            Vector2 lineDirNormalized;
            if (i + 1 == m_avPoints.Length)
            {
                lineDirNormalized = ((m_avPoints[0] - m_avPoints[i]).normalized);
            }
            else
            {
                lineDirNormalized = ((m_avPoints[i + 1] - m_avPoints[i]).normalized);
            }

            // The flag picks the 90-degree turn of the edge direction that, for a simple outline,
            // faces out of the polygon for either winding. Square example above: sum +360 keeps
            // the flag true, and edge direction (1,0) gets (0,-1), pointing away from the
            // interior.
            m_avNormals[i] = clockwise ? new Vector2(lineDirNormalized.y, -lineDirNormalized.x) : new Vector2(-lineDirNormalized.y, lineDirNormalized.x);
        }

        // m_oBounds backs the cheap rejection tests in pointInsideShape, cheapCheckCircle and
        // shapeGetIntForContactOrInside.
        m_oBounds.updateBounds(m_avPoints);

        
        //lets save some points for the cone vs shape usage
        if (m_avPoints.Length > 0)
        {
            // Skipped for an empty outline, leaving the previous samples in place.
            m_avPointsAlongPath = Utils.getPointsAlongPathByDistance(m_avPoints, 0.2f).ToArray();
        }

        if (getGameEntity() != null)
            Deb.log("[System] " + Utils.getParentNames(getGameEntity().gameObject), eLogFlags.SYSTEM);


        // Reads the new m_avPoints, so it has to follow the assignment above.
        m_vCentroid = calculatePolygonCentroid();

        // Fills the inherited interior sample array using the inherited step size, passing this
        // shape along to the generator.
        m_avInsideHomogeneousPoints = Utils.generatePointsInPolygonEqualDistribution(m_avPoints, m_fInsideHomogeneousPointsStepSize, this).ToArray();
    }

    /// <summary>
    /// Tests edges only: for each edge it takes the distance from the origin to the closest point
    /// on that edge. With two or more radii an edge counts when that distance falls in the ring
    /// [first, last]; with one radius when it is within it, or at once when the first radius is 0;
    /// with no radii the first edge returns true. An empty outline returns false. Example: unit
    /// square, origin (0.5, 0.5), ring [1, 2]: every edge is 0.5 away, so false.
    /// </summary>
    public override bool circleContactsShape(Vector2 _vOrigin, RadiusRange _oRadius)
    {
        // Running i up to Length and using i % Length makes the final pair the closing edge from
        // the last vertex back to the first.
        for (int i = 1; i <= m_avPoints.Length; i++)
        {
            Vector2 _vIntersection = Utils.getClosestPointToSegment(_vOrigin, m_avPoints[i - 1], m_avPoints[i % m_avPoints.Length]);
            float _fDistance = Utils.distance(_vOrigin, _vIntersection);
            if (_oRadius.m_afRadius.Length > 1)
            {
                if (_fDistance >= _oRadius.getFirstRadius() && _fDistance <= _oRadius.getLastRadius())
                {
                    return true;
                }
            }
            else if (_oRadius.m_afRadius.Length == 1)
            {
                if (_oRadius.getFirstRadius()==0 || _fDistance <= _oRadius.getLastRadius())
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Edge-distance test only, so a circle wholly inside the polygon that reaches no edge gives
    /// false: unit square, origin (0.5, 0.5), radius 0.4, each edge 0.5 away, result false.
    /// </summary>
    public override bool circleContactsShape(Vector2 _vOrigin, float _fRadius)
    {
        for (int i = 1; i <= m_avPoints.Length; i++)
        {
            Vector2 _vIntersection = Utils.getClosestPointToSegment(_vOrigin, m_avPoints[i - 1], m_avPoints[i % m_avPoints.Length]);
            float _fDistance = Utils.distance(_vOrigin, _vIntersection);
            if (_fDistance <= _fRadius)
            {
                return true;
            }
        }

        return false;
    }

    //points along
    public override bool coneContactsShape(Vector2 _vOrigin, RadiusRange _oRadius, float _fConeAngle, Vector2 _vConeCenter)
    {
        // Rejects on bounds against the cone's outer radius first, then reports contact as soon as
        // one perimeter sample lies in the cone, so contact is only seen where a sample falls
        // inside. Requires setPoints to have built m_avPointsAlongPath. Each tested sample is also
        // drawn for debugging.
        if (cheapCheckCircle(_vOrigin, _oRadius.getLastRadius()))
        {
            for (int i = 0; i < m_avPointsAlongPath.Length; i++)
            {
                SceneSingleton<Deb>.Instance.drawCircle(m_avPointsAlongPath[i], 10);
                if (Utils.isPointInCone(_fConeAngle, _vConeCenter, _vOrigin, _oRadius.getLastRadius(), m_avPointsAlongPath[i]))
                {
                    return true;
                }
            }
        }
        return false;
    }

    public override bool pointInsideShape(Vector2 _vPoint)
    {
        // A zero-radius bounds check rejects far points before the full polygon test.
        if (!m_oBounds.cheapCheckCircle(_vPoint, 0))
        {
            return false;
        }

        return Utils.isPointInsideShape(getPolygonPoints(), _vPoint);
    }

    public override bool circleInsideShape(Vector2 _vOrigin, float _fRadius, bool _bPartly = false)
    {
        // A result of 1 is treated as fully inside, and any non-negative result as at least partly
        // inside.
        int _iInsideProbability = Utils.isCircleInsideShape(m_avPoints, _vOrigin, _fRadius);
        if (_bPartly)
            return _iInsideProbability >= 0;
        else
            return _iInsideProbability==1;
    }

    public override bool cheapCheckCircle(Vector2 _vPoint, float _fRadius)
    {
        return m_oBounds.cheapCheckCircle(_vPoint, _fRadius);
    }

    /// <summary>
    /// A point already inside is its own answer; otherwise the nearest point on any edge, with no
    /// range filter since the range passed is null.
    /// </summary>
    public override Vector2 getClosestPointFromShape(Vector2 _vPoint)
    {
        if (pointInsideShape(_vPoint))
        {
            return _vPoint;
        }
        return getClosestPointFromShapeInRadius(_vPoint, Vector2.zero, null);
    }

    /// <summary>
    /// Checks edges starting with the closing edge (last to first) and returns the first crossing
    /// found in that order, not the one nearest _v1. The ref buffer starts at zero and is shared by
    /// every call, so on false the out value is whatever it holds after the last check.
    /// </summary>
    public bool getIntersectionOfSegment(Vector2 _v1, Vector2 _v2, out Vector2 _vIntersectingPoint)
    {
        Vector2 _vA=default;
        Vector2 _vB=default;
        Vector2 _vIntersection = Vector2.zero;
        for (int i=0;i< m_avPoints.Length;i++)
        {
            if (i == 0)
            {
                _vA = m_avPoints[m_avPoints.Length - 1];
                _vB = m_avPoints[i];
            }
            else
            {
                _vA = m_avPoints[i-1];
                _vB = m_avPoints[i];
            }
            
            bool _bIntersect = Utils.isIntersecting(_vA, _vB, _v1, _v2, ref _vIntersection);
            if (_bIntersect)
            {
                _vIntersectingPoint = _vIntersection;
                return true;
            }
        } 
        _vIntersectingPoint = _vIntersection;
        return false;
    }

    /// <summary>
    /// Picks three points on this polygon to aim at from _vOrigin: a left, a best and a right one.
    /// It finds the angular span the polygon covers from the origin, fans rays across it roughly
    /// 0.5 units apart, scores each ray by the physics hits in its way, then picks the best ray and
    /// two side rays and snaps them to this entity's colliders. Both early exits return one point
    /// three times.
    /// </summary>
    public override Vector2[] getShapeRaycastTargets(Vector2 _vOrigin, GameEntity _oShooter, GameEntity _oTarget, Vector2 _vTarget, bool _bGetContinuousLines, float _fMaxRadius = 0, float _fAngle = 0)
    {
        // An origin inside the outline aims at itself.
        if (pointInsideShape(_vOrigin))
        {
            return new Vector2[] { _vOrigin, _vOrigin, _vOrigin };
        }

        // When the shooter's shape already touches this one, every target is the nearest outline
        // point.
        if(_oShooter.m_oShapeC.m_oShape.shapeContactsShape(this))
        {
            Vector2 _v = getClosestPointFromShape(_vOrigin );
            return new Vector2[] { _v,_v,_v };
        }

        // Candidate outline points whose angular extremes, seen from the origin, bound the fan of
        // rays.
        List<Vector2> _avPoints = new List<Vector2>();
        Vector2 _vPathPointDirection = (getClosestPointFromShape(_vOrigin) - _vOrigin).normalized;

        SceneSingleton<Deb>.Instance.draw2DArrow(_vOrigin, _vOrigin + _vPathPointDirection * 2f, Color.blue, 0.25f);

        // With a positive range, candidates are vertices inside the cone (positive angle) or the
        // circle, plus the points where edges cross its border; otherwise every vertex is a
        // candidate. The add-if-absent helpers keep repeated points out.
        if (_fMaxRadius>0)
        {
            Vector2 _v =Vector2.zero;
            List<Vector2> _avSegVsCone = new List<Vector2>();
            for(int i=0;i<m_avPoints.Length;i++)
            {
                Vector2 _vP1 = m_avPoints[i];
                Vector2 _vP2 = Utils.getNextCircular(m_avPoints, i);
                if (_fAngle > 0)
                {
                    if (Utils.isPointInCone(_fAngle, _vTarget, _vOrigin, _fMaxRadius, _vP1))
                    {
                        Utils.addIfNotContains(_avPoints, _vP1);
                    }
                    if (Utils.segmentvsCone(out _avSegVsCone, _vP1, _vP2, _vOrigin, _vTarget, _fMaxRadius, _fAngle))
                    {
                        Utils.addRangeIfNotContains(_avPoints, _avSegVsCone);
                    }
                }
                else
                {
                    if (Utils.isPointInCircle(_vOrigin, _fMaxRadius, _vP1))
                    {
                        Utils.addIfNotContains(_avPoints, _vP1);
                    }


                    if (Utils.segmentvsCircle(out _v, _vP1, _vP2, _vOrigin, _fMaxRadius))
                    {
                        Utils.addIfNotContains(_avPoints, _v);
                    }
                }
            }
        }
        else
        {
            _avPoints.AddRange(m_avPoints);
        }

        // Guarantees index 0 exists for the sweep below when nothing lay in range.
        if (_avPoints.Count==0)
        {
            Utils.addIfNotContains(_avPoints,getClosestPointFromShape(_vOrigin));
        }

        Vector2 _vFinalLine1 = _avPoints[0];
        Vector2 _vFinalLine2 = _avPoints[0];

        int _iIndex1 = 0;
        int _iIndex2 = 0;

        float _fSum1 = 0;
        float _fSum2 = 0;

        // Walks the candidates in order, accumulating the turn seen from the origin; negating
        // SignedAngle makes clockwise turns positive. _iIndex2 records the largest running sum
        // reached on a positive step, _iIndex1 the smallest on a negative step; both start at
        // candidate 0. Example: origin (0,0), candidates (1,1),(1,0),(1,-1): steps +45 and +45
        // give sums 45 and 90, so _iIndex2 = 2 and _iIndex1 = 0, spanning (1,1) to (1,-1). The
        // result depends on candidates following the outline order.
        Vector2 _vPrevPoint = _avPoints[0];
        float _fCurrSum = 0;
        for (int i= 1;i< _avPoints.Count;i++)
        {
            var _vCurrPoint = _avPoints[i];

            Vector2 _vCurrDirNorm = (_vCurrPoint - _vOrigin).normalized;
            float _fAngleBtwPoints = -Vector2.SignedAngle((_vPrevPoint - _vOrigin).normalized, _vCurrDirNorm);

            _fCurrSum += _fAngleBtwPoints;

            if (_fAngleBtwPoints < 0)
            {
                if (_fCurrSum < _fSum1)
                {
                    _fSum1 = _fCurrSum;
                    _iIndex1 = i;
                }
            }
            else
            {
                if (_fCurrSum>_fSum2)
                {
                    _fSum2 = _fCurrSum;
                    _iIndex2 = i;
                }
            }

            _vPrevPoint = _vCurrPoint;
        }

        _vFinalLine1 = _avPoints[_iIndex1];
        _vFinalLine2 = _avPoints[_iIndex2];

        // Moves the farther endpoint along its own ray to the nearer one's distance, so both lie
        // on one circle around the origin and the chord between them measures the span's width.
        if (Vector2.Distance(_vFinalLine1, _vOrigin) > Vector2.Distance(_vFinalLine2, _vOrigin))
        {
            _vFinalLine1 = _vOrigin + (_vFinalLine1 - _vOrigin).normalized * (_vFinalLine2 - _vOrigin).magnitude;
        }
        else
        {
            _vFinalLine2 = _vOrigin + (_vFinalLine2 - _vOrigin).normalized * (_vFinalLine1 - _vOrigin).magnitude;
        }

        float _fX = (_vFinalLine1 - _vFinalLine2).magnitude;

        Vector2 _vDir = (_vFinalLine1 - _vOrigin).normalized;

        // One ray per 0.5 units of chord, floored: a 2.0 chord gives 4 rays; a chord under 0.5
        // gives none and the fan loop is skipped.
        int _iOwnerChecks = Mathf.FloorToInt(_fX / 0.5f);
        // Angle from the first span direction to the second, made non-negative by adding 360.
        float _fTotalSum = Utils.signedAngle(_vDir, (_vFinalLine2 - _vOrigin).normalized);
        if (_fTotalSum < 0)
        {
            _fTotalSum += 360;
        }

        // Spreads the rays so the first lies on _vDir and the last at _fTotalSum; Max guards the
        // division for one or zero rays. Example: 90 degrees over 4 rays gives a 30-degree step:
        // 0, 30, 60, 90.
        float _fStep = _fTotalSum / Mathf.Max(1, (_iOwnerChecks-1));

        // Per-ray score. In non-continuous mode every ray starts at 1; in continuous mode the
        // first and last stay at 0, so the end rays start behind the interior ones.
        float[] _afLineLengths = new float[_iOwnerChecks];

        for (int i= 0;i< _iOwnerChecks;i++)
        {
            if (!_bGetContinuousLines)
            {
                _afLineLengths[i] = 1;
            }
            else
            {
                if (i != 0 && i != _iOwnerChecks-1)
                {
                    _afLineLengths[i] = 1;
                }
            }

            // Adding and subtracting _vOrigin cancels, leaving the rotated direction normalized.
            Vector2 _vDirRotated = (_vOrigin + Utils.rotateClockwise(_vDir, _fStep * i) - _vOrigin).normalized;
            // Point where the ray meets this entity's 2D collider; a miss returns the origin,
            // which makes the check below zero-length.
            Vector2 _vHittingPoint = getShapePos(_vOrigin, _vDirRotated);

            float _fHPLen = (_vHittingPoint - _vOrigin).magnitude;
            // Physics hits between the origin and that outline point on the combat and projectile
            // layers.
            var _avHits = Physics.RaycastAll(Utils.toVector3xz(_vOrigin) + Vector3.up * 0.01f, Utils.toVector3xz(_vDirRotated) + Vector3.up * 0.01f, _fHPLen, (int)Layers.ms_maskCombatCollidersProjectiles);
            
            bool _anyHit = false;

            // A hit blocks when it belongs to any entity other than this one and its owner
            // spawner, or when it is a projectile-layer collider of this entity or its spawner for
            // which the shooter's isSameTeam check is false. Colliders without a GameEntity are
            // ignored; the first blocking hit ends the scan.
            for (int j=0;j<_avHits.Length;j++)
            {
                var _oHit = _avHits[j].collider;

                GameEntity _oHitEntity = _oHit.gameObject.GetComponentInParent<GameEntity>();
                if (_oHitEntity != null)
                {
                    if (_oHitEntity != getGameEntity() && _oHitEntity != getGameEntity().m_oOwnerSpawner)
                    {
                        _anyHit = true;
                        break;
                    }
                    else if (_oHit.gameObject.layer == Layers.ms_iCombatCollidersProjectiles && !_oShooter.m_oCombat.isSameTeam(_oHitEntity, true))
                    {
                        _anyHit = true;
                        break;
                    }
                }
            }
            if (_anyHit)
            {
                // Only blocked rays are penalised, by the value checkRayHits returns for the ray
                // to the outline point. Continuous mode also subtracts the values for the
                // directions one step before and after; for the first and last ray these lie
                // outside the span.
                _afLineLengths[i] -= GameUtils.checkRayHits(_vOrigin, _vHittingPoint, _oShooter, _oTarget, new List<GameUtils.ObstacleHit>(), 0.4f, 1);

                if (_bGetContinuousLines)
                {
                    _afLineLengths[i] -= GameUtils.checkRayHits(_vOrigin, getShapePos(_vOrigin, Utils.rotateClockwise(_vDir, _fStep * (i - 1))), _oShooter, _oTarget, new List<GameUtils.ObstacleHit>(), 0.3f, 1);
                    _afLineLengths[i] -= GameUtils.checkRayHits(_vOrigin, getShapePos(_vOrigin, Utils.rotateClockwise(_vDir, _fStep * (i + 1))), _oShooter, _oTarget, new List<GameUtils.ObstacleHit>(), 0.3f, 1);
                }
            }

            // Debug only: white for an unpenalised score of exactly 1, black otherwise.
            if (_afLineLengths[i]==1)
            {
                Debug.DrawLine(Utils.toVector3xz(_vOrigin), Utils.toVector3xz(_vHittingPoint), Color.white);
            }
            else
            {
                Debug.DrawLine(Utils.toVector3xz(_vOrigin), Utils.toVector3xz(_vOrigin) + Utils.toVector3xz(_vDirRotated) * 30f, Color.black);
            }
        }
        int _iMaxIndex = 0;
        int _iLeftIndex = 0;
        int _iRightIndex = 0;
        Dictionary<int, int> _aiFreqs = new Dictionary<int, int>();

        // Continuous mode picks the middle of the longest run of rays sharing the top score.
        // Example, scores [0,1,1,1,0]: at i=1 the score beats the peak, so key 1 is opened and
        // counts up to 3 over i=1..3, and i=4 breaks the run. The highest count, 3 at key 1, gives
        // _iMaxIndex = 1 + 3/2 = 2, with side rays 1 and 3.
        if (_bGetContinuousLines)
        {
            // Starts at 1 so index 0 is compared against its neighbour; with one or no rays the
            // scan is skipped and the best index stays 1.
            var _iPeak = 1;
            if (_afLineLengths.Length > 1)
            {
                float _fPeakLength = float.MinValue;
                for (int i = 0; i < _afLineLengths.Length; i++)
                {
                    if (_afLineLengths[i] > _afLineLengths[_iPeak])
                    {
                        _iPeak = i;

                        if (_afLineLengths[i] >= _fPeakLength)
                        {
                            _aiFreqs[i] = 0;
                            _fPeakLength = _afLineLengths[i];
                        }
                    }

                    // Counts a ray toward the current run only while it matches both the run's
                    // start score and the best score seen so far.
                    if (_afLineLengths[i] == _afLineLengths[_iPeak] && _fPeakLength == _afLineLengths[i])
                    {
                        _aiFreqs[_iPeak]++;
                    }
                    else
                    {
                        _iPeak = i;
                    }
                }
            }
            // Keeps the key with the highest count; because the comparison is strict, ties keep
            // the key enumerated first. With no key recorded, _iPeak keeps its value from the
            // scan.
            int _iFreqMax = 0;
            foreach(var _oKey in _aiFreqs.Keys)
            {
                if (_aiFreqs[_oKey] > _iFreqMax)
                {
                    _iFreqMax = _aiFreqs[_oKey];
                    _iPeak = _oKey;
                }
            }

            // The side rays sit either side of the chosen ray and can fall one past the fan's
            // ends; the angle math below still accepts such indices.
            _iMaxIndex = _iPeak + _iFreqMax/2;
            _iLeftIndex = _iMaxIndex - 1;
            _iRightIndex = _iMaxIndex + 1;
        }
        else
        {
            // Non-continuous mode searches outward from the middle, alternating sides: with 5 rays
            // _iTempIndex visits 2, 1, 3, 0, 4. A later ray replaces the best only with a strictly
            // higher score, so ties go to the ray nearest the middle.
            bool _bClock = true;
            int _iTempIndex = _afLineLengths.Length / 2;
            _iMaxIndex = _afLineLengths.Length / 2;
            for (int i = 0; i < _afLineLengths.Length; i++)
            {
                _iTempIndex = _bClock ? _iTempIndex + i : _iTempIndex - i;
                if (_afLineLengths[_iTempIndex] > _afLineLengths[_iMaxIndex])
                {
                    _iMaxIndex = _iTempIndex;
                }
                _bClock = !_bClock;
            }

            // Side rays start at the two ends and are pushed off the best index when they land on
            // it.
            _iRightIndex = _afLineLengths.Length - 1;
            if (_iRightIndex == _iMaxIndex && (_iRightIndex - 1) > -1)
            {
                _iRightIndex--;
            }
            if (_iLeftIndex == _iMaxIndex && (_iLeftIndex + 1) < _afLineLengths.Length)
            {
                _iLeftIndex++;
            }
            // Each side then moves to any higher-scoring ray not already used for the best or for
            // the other side: the left scanning from the front, the right from the back.
            for (int i = 0; i < _afLineLengths.Length; i++)
            {
                if (_afLineLengths[i] > _afLineLengths[_iLeftIndex] && _iMaxIndex != i && _iRightIndex != i) _iLeftIndex = i;
                if (_afLineLengths[_afLineLengths.Length - i - 1] > _afLineLengths[_iRightIndex] && _iMaxIndex != _afLineLengths.Length - i - 1 && _iLeftIndex != _afLineLengths.Length - i - 1) _iRightIndex = _afLineLengths.Length - i - 1;
            }
        }

        // Rays are rebuilt from the chosen indices and the step, then replaced by the actual hit
        // point on this entity's colliders, keeping the rebuilt point when nothing is hit.
        Vector2[] avReturn = new Vector2[3];
        avReturn[0] = _vOrigin + Utils.rotateClockwise(_vDir, _fStep * _iLeftIndex);
        avReturn[1] = _vOrigin + Utils.rotateClockwise(_vDir, _fStep * _iMaxIndex);
        avReturn[2] = _vOrigin + Utils.rotateClockwise(_vDir, _fStep * _iRightIndex);

        avReturn[0] = getIntersectionByRaycast(_vOrigin, (avReturn[0] - _vOrigin).normalized, avReturn[0]);
        avReturn[1] = getIntersectionByRaycast(_vOrigin, (avReturn[1] - _vOrigin).normalized, avReturn[1]);
        avReturn[2] = getIntersectionByRaycast(_vOrigin, (avReturn[2] - _vOrigin).normalized, avReturn[2]);

        return avReturn;
    }

    /// <summary>
    /// Casts up to 100 units, first against 3D combat colliders, then 2D ones, and returns the
    /// first hit in each result array that belongs to this entity; other entities' colliders are
    /// skipped, not treated as blockers. Falls back to _vFallback when neither cast reaches this
    /// entity.
    /// </summary>
    public Vector2 getIntersectionByRaycast(Vector2 _vOrigin, Vector2 _vDirection, Vector2 _vFallback)
    {
        var _avHits3d = Physics.RaycastAll(Utils.toVector3xz(_vOrigin) + Vector3.up * 0.01f, Utils.toVector3xz(_vDirection) + Vector3.up * 0.01f, 100f, (int)Layers.ms_maskCombatColliders);
        for (int j = 0; j < _avHits3d.Length; j++)
        {
            if (_avHits3d[j].collider.GetComponentInParent<GameEntity>() == getGameEntity())
            {
                return Utils.xz(_avHits3d[j].point);
            }
        }

        var _avHits2d = Physics2D.RaycastAll(_vOrigin, _vDirection, 100, (int)Layers.ms_maskCombat2DColliders);
        for (int j = 0; j < _avHits2d.Length; j++)
        {
            if (_avHits2d[j].collider.GetComponentInParent<GameEntity>() == getGameEntity())
            {
                return _avHits2d[j].point;
            }
        }

        return _vFallback;
    }

    /// <summary>
    /// A 2D-only variant of the same lookup; a miss returns _vOrigin itself, so callers measure a
    /// zero distance.
    /// </summary>
    public Vector2 getShapePos(Vector2 _vOrigin, Vector2 _vDirection)
    {
        var _avHits2d = Physics2D.RaycastAll(_vOrigin, _vDirection, 100f, (int)Layers.ms_maskCombat2DColliders);
        for (int j = 0; j < _avHits2d.Length; j++)
        {
            if (_avHits2d[j].collider.GetComponentInParent<GameEntity>() == getGameEntity())
            {
                return _avHits2d[j].point;
            }
        }

        return _vOrigin;
    }

    /// <summary>
    /// Walks the edges from the closing one onward and takes the closest point on each to _vPoint,
    /// passing _fSnapDistance to the helper. An edge is accepted when no range is given, when that
    /// point lies within the range around _vRadiusCenter, or when the edge crosses the circle of
    /// the last radius; in that last case the crossing point replaces it. The nearest accepted
    /// point wins, with later edges winning ties. With nothing accepted the result is the zero
    /// vector. The null check comes first, so the later terms only run when a range is given.
    /// </summary>
    public override Vector2 getClosestPointFromShapeInRadius(Vector2 _vPoint, Vector2 _vRadiusCenter, RadiusRange _oRadius, float _fSnapDistance = 0f)
    {
        float _fMinDistance = float.MaxValue;
        Vector2 _vReturn = Vector2.zero;

        Vector2 _vA = default;
        Vector2 _vB = default;
        for (int i = 0; i < m_avPoints.Length; i++)
        {
            if (i == 0)
            {
                _vA = m_avPoints[m_avPoints.Length - 1];
                _vB = m_avPoints[i];
            }
            else
            {
                _vA = m_avPoints[i - 1];
                _vB = m_avPoints[i];
            }

            Vector2 _vClosestPoint = Utils.getClosestPointToSegment(_vPoint, _vA, _vB, _fSnapDistance);

            if (_oRadius == null || _oRadius.isPointInRadius(_vRadiusCenter, _vClosestPoint) || Utils.segmentvsCircle(out _vClosestPoint, _vA, _vB, _vRadiusCenter, _oRadius.getLastRadius()))
            {
                float _fCurrDist = Vector2.Distance(_vPoint, _vClosestPoint);

                if (_fCurrDist <= _fMinDistance)
                {
                    _fMinDistance = _fCurrDist;
                    _vReturn = _vClosestPoint;
                }
            }
        }

        return _vReturn;
    }

    /// <summary>
    /// Collects the single crossing point segmentvsCircle gives per edge for the circle around
    /// _vRadiusCenter; a non-positive distance yields an empty list.
    /// </summary>
    public List<Vector2> getIntersectingPointsFromShapeInRadius(Vector2 _vRadiusCenter, float _fMaxDistance)
    {
        List<Vector2> _avReturn = new List<Vector2>();
        if (_fMaxDistance > 0)
        {
            Vector2 _vA = default;
            Vector2 _vB = default;
            for (int i = 0; i < m_avPoints.Length; i++)
            {
                if (i == 0)
                {
                    _vA = m_avPoints[m_avPoints.Length - 1];
                    _vB = m_avPoints[i];
                }
                else
                {
                    _vA = m_avPoints[i - 1];
                    _vB = m_avPoints[i];
                }

                bool _bRet = Utils.segmentvsCircle(out var _vIntersectingPoint, _vA, _vB, _vRadiusCenter, _fMaxDistance);
                if (_bRet)
                {
                    _avReturn.Add(_vIntersectingPoint);
                }
            }
        }
        return _avReturn;
    }

    /// <summary>
    /// Like the circle version, but each edge can add several points: all those segmentvsCone
    /// reports for the cone toward _vTarget.
    /// </summary>
    public List<Vector2> getIntersectingPointsFromShapeInCone(Vector2 _vRadiusCenter,Vector2 _vTarget, float _fMaxDistance, float _fAngle)
    {
        List<Vector2> _avReturn = new List<Vector2>();
        if (_fMaxDistance > 0)
        {
            Vector2 _vA = default;
            Vector2 _vB = default;
            for (int i = 0; i < m_avPoints.Length; i++)
            {
                if (i == 0)
                {
                    _vA = m_avPoints[m_avPoints.Length - 1];
                    _vB = m_avPoints[i];
                }
                else
                {
                    _vA = m_avPoints[i - 1];
                    _vB = m_avPoints[i];
                }

                if (Utils.segmentvsCone(out var _avIntersectingPoints, _vA, _vB, _vRadiusCenter, _vTarget, _fMaxDistance, _fAngle))
                {
                    _avReturn.AddRange(_avIntersectingPoints);
                }
            }
        }
        return _avReturn;
    }

    /// <summary>
    /// When _vOrigin matches a vertex (Unity's Vector2 == tolerates tiny differences), returns four
    /// points: the previous vertex and the vertex, then the next vertex and the vertex, which are
    /// the two edges meeting there. Otherwise returns the two endpoints of the nearest edge, with
    /// later edges winning ties; an empty outline gives two zero vectors.
    /// </summary>
    public override List<Vector2> getClosestSegments(Vector2 _vOrigin)
    {
        Vector2 _vPointA = default;
        Vector2 _vPointB = default;

        float _fMinDistance = float.MaxValue;
        Vector2 _vClosestPoint;

        List<Vector2> _avReturn = new List<Vector2>();
        Vector2[] _avLineSegment = new Vector2[2];
        for (int i = 0; i < m_avPoints.Length; i++)
        {
            if (m_avPoints[i] == _vOrigin)
            {
                if (i == 0)
                {
                    _avReturn.Add(m_avPoints[m_avPoints.Length - 1]);
                    _avReturn.Add(m_avPoints[i]);
                    _avReturn.Add(m_avPoints[i + 1]);
                    _avReturn.Add(m_avPoints[i]);
                }
                else if (i == m_avPoints.Length-1)
                {
                    _avReturn.Add(m_avPoints[i - 1]);
                    _avReturn.Add(m_avPoints[i]);
                    _avReturn.Add(m_avPoints[0]);
                    _avReturn.Add(m_avPoints[i]);
                }
                else
                {
                    _avReturn.Add(m_avPoints[i - 1]);
                    _avReturn.Add(m_avPoints[i]);
                    _avReturn.Add(m_avPoints[i + 1]);
                    _avReturn.Add(m_avPoints[i]);
                }
                return _avReturn;
            }
        }

        // The closing edge is produced as (last, first), the others as (previous, current).
        for (int i = 0; i < m_avPoints.Length; i++)
        {
            if (i == 0)
            {
                _vPointA = m_avPoints[m_avPoints.Length - 1];
                _vPointB = m_avPoints[i];
            }
            else
            {
                _vPointA = m_avPoints[i - 1];
                _vPointB = m_avPoints[i];
            }

            _vClosestPoint = Utils.getClosestPointToSegment(_vOrigin, _vPointA, _vPointB, 0f);

            float _fCurrDist = Vector2.Distance(_vOrigin, _vClosestPoint);

            if (_fCurrDist <= _fMinDistance)
            {
                _fMinDistance = _fCurrDist;

                _avLineSegment[0] = _vPointA;
                _avLineSegment[1] = _vPointB;
            }
        }

        _avReturn.AddRange(_avLineSegment);

        return _avReturn;
    }

    /// <summary>
    /// Returns 1 when the other polygon's first vertex is inside this one, 0 when any pair of edges
    /// crosses, and -1 otherwise, including for shapes that are not polygons or whose bounds do not
    /// overlap. Only the first vertex is tested for 1, so 1 means at least partly inside. A polygon
    /// that encloses this one with no crossing edges and its first vertex outside gives -1.
    /// </summary>
    public override int shapeGetIntForContactOrInside(Shape _oShape)
    {
        var _oShapeIn = _oShape as ShapePolygon;
        if (_oShapeIn!=null)
        {
            if (!_oShapeIn.m_oBounds.cheapCheckSquare(m_oBounds))
            {
                return -1;
            }

            var _avInputShapePoints = _oShapeIn.getPolygonPoints();

            if (Utils.isPointInsideShape(m_avPoints, _avInputShapePoints[0]))
            {
                return 1;
            }

            Vector2 _vIntersection = Vector2.zero;

            // Indices run up to Length with modulo, so both closing edges are tested.
            for (int j = 1; j <= _avInputShapePoints.Length; j++)
            {
                for (int i = 1; i <= m_avPoints.Length; i++)
                {
                    if (Utils.isIntersecting(_avInputShapePoints[j - 1], _avInputShapePoints[j % _avInputShapePoints.Length], m_avPoints[i - 1], m_avPoints[i % m_avPoints.Length], ref _vIntersection))
                    {
                        return 0;
                    }
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// Distance along the outline between two points on or near it, taking the shorter way round.
    /// Example, unit square (0,0),(1,0),(1,1),(0,1) with P1 (0.5,0) on edge 0 and P2 (0.5,1) on
    /// edge 2: forward 0.5 + 1 + 0.5 = 2, backward 0.5 + 1 + 0.5 = 2, result 2.
    /// </summary>
    public float getDistanceBetweenTwoPoints(Vector2 _vP1, Vector2 _vP2)
    {
        // Steps one edge forward or back, wrapping between the last index and 0.
        int getNextSegmentIndex(int _iIndex, int _iLength, bool _bPositiveDirection)
        {
            if (_bPositiveDirection)
            {
                if (_iIndex >= _iLength - 1)
                {
                    return 0;
                }
                return _iIndex + 1;
            }
            if (_iIndex <= 0)
            {
                return _iLength - 1;
            }
            return _iIndex - 1;
        }

        // For a point exactly on a vertex, only the first pair (previous vertex to the vertex) is
        // used below.
        List<Vector2> _avFirstSegment = getClosestSegments(_vP1);
        List<Vector2> _avLastSegment = getClosestSegments(_vP2);

        // When both points share an edge, in either orientation, the straight distance is the
        // path.
        if (_avFirstSegment[0] == _avLastSegment[0] && _avFirstSegment[1] == _avLastSegment[1] || _avFirstSegment[0] == _avLastSegment[1] && _avFirstSegment[1] == _avLastSegment[0])
        {
            return Vector2.Distance(_vP1, _vP2);
        }

        // Edge i runs from vertex i to i+1, with the closing edge last.
        List<List<Vector2>> _avAllSegments = new List<List<Vector2>>();
        for (int i = 0; i < m_avPoints.Length - 1; i++)
        {
            _avAllSegments.Add(new List<Vector2>() { m_avPoints[i], m_avPoints[i + 1] });
        }
        _avAllSegments.Add(new List<Vector2>() { m_avPoints[m_avPoints.Length - 1], m_avPoints[0] });

        int _iFirstIndex = -1, _iLastIndex = -1;
        // Matches in either orientation, since getClosestSegments gives the closing edge reversed.
        for (int i = 0; i < _avAllSegments.Count; i++)
        {
            if (_avFirstSegment[0] == _avAllSegments[i][0] && _avFirstSegment[1] == _avAllSegments[i][1] || _avFirstSegment[0] == _avAllSegments[i][1] && _avFirstSegment[1] == _avAllSegments[i][0])
            {
                _iFirstIndex = i;
            }
            if (_avLastSegment[0] == _avAllSegments[i][0] && _avLastSegment[1] == _avAllSegments[i][1] || _avLastSegment[0] == _avAllSegments[i][1] && _avLastSegment[1] == _avAllSegments[i][0])
            {
                _iLastIndex = i;
            }
        }

        //Calculate in normal direction
        int _iTempIndex = _iFirstIndex;
        float _fDistance1 = 0f;

        // Forward: from P1 to its edge's end, then whole intermediate edges, then from the last
        // edge's start to P2.
        _fDistance1 += Vector2.Distance(_avAllSegments[_iTempIndex][1], _vP1);
        _iTempIndex = getNextSegmentIndex(_iTempIndex, _avAllSegments.Count, true);

        while (_iTempIndex != _iLastIndex)
        {
            _fDistance1 += Vector2.Distance(_avAllSegments[_iTempIndex][0], _avAllSegments[_iTempIndex][1]);

            _iTempIndex = getNextSegmentIndex(_iTempIndex, _avAllSegments.Count, true);
        }

        _fDistance1 += Vector2.Distance(_avAllSegments[_iTempIndex][0], _vP2);

        //Calculate in reverse direction
        _iTempIndex = _iFirstIndex;
        float _fDistance2 = 0f;

        // Backward: from P1 to its edge's start, then whole edges walking down, then from the last
        // edge's end to P2.
        _fDistance2 += Vector2.Distance(_avAllSegments[_iTempIndex][0], _vP1);
        _iTempIndex = getNextSegmentIndex(_iTempIndex, _avAllSegments.Count, false);

        while (_iTempIndex != _iLastIndex)
        {
            _fDistance2 += Vector2.Distance(_avAllSegments[_iTempIndex][0], _avAllSegments[_iTempIndex][1]);

            _iTempIndex = getNextSegmentIndex(_iTempIndex, _avAllSegments.Count, false);
        }
        _fDistance2 += Vector2.Distance(_avAllSegments[_iTempIndex][1], _vP2);

        // Ties return the backward distance.
        if (_fDistance1 < _fDistance2)
        {
            return _fDistance1;
        }

        return _fDistance2;
    }

    /// <summary>
    /// Returns the live array, not a copy; writing into it changes the outline without rebuilding
    /// the normals, bounds or other caches.
    /// </summary>
    public Vector2[] getPolygonPoints()
    {
        return m_avPoints;
    }

    /// <summary>
    /// Null until setPoints has run with a non-empty outline.
    /// </summary>
    public Vector2[] getPointsAlongPath()
    {
        return m_avPointsAlongPath;
    }

    /// <summary>
    /// _v1 is looked up as a vertex; the normal returned belongs to the edge starting at that
    /// vertex.
    /// </summary>
    public override Vector2 getNormalFromSegment(Vector2 _v1)
    {
        int _iPointId = Utils.indexOf(m_avPoints, _v1);

        return m_avNormals[_iPointId];
    }

    public override Vector2 getCentroid()
    {
       return m_vCentroid;
    }

    /// <summary>
    /// Matches by direction instead: returns the normal of the first edge, among those starting at
    /// vertices 0 to n-2, whose direction is parallel or antiparallel to _v1 within 0.01 on |dot|.
    /// Returns the zero vector when none match.
    /// </summary>
    public Vector2 getNormalFromSegment_2(Vector2 _v1)
    {
        for (int i = 0; i < m_avPoints.Length-1; i++)
        {
            if (Utils.approximately(Mathf.Abs(Vector2.Dot((m_avPoints[i + 1] - m_avPoints[i]).normalized, _v1.normalized)), 1f, 0.01f))
            {
                return m_avNormals[i];
            }
        }
        return Vector2.zero;
    }

        /// <summary>
        /// Area-weighted centroid by the shoelace formula; the sign of the area cancels in the
        /// division, so either winding works. Unit square check: cross terms 0, 1, 1, 0 give area
        /// 1, both numerators are 3, and 3/6 gives (0.5, 0.5).
        /// </summary>
        public Vector2 calculatePolygonCentroid()
    {
        // Returns the average of all vertices (simpler reference point)
        Vector2 averageOfPoints()
        {
            Vector2 sum = Vector2.zero;
            foreach (Vector2 p in m_avPoints) sum += p;
            return sum / m_avPoints.Length;
        }

        // Handle invalid cases (not enough vertices)
        if (m_avPoints == null || m_avPoints.Length < 3)
        {
            Deb.logWarning($"Centroid requires ≥3 vertices.");
            // Fewer than three vertices give the zero vector.
            return Vector2.zero;
        }

        int n = m_avPoints.Length;
        double area = 0.0;    // Total signed area (positive = CCW, negative = CW)
        double cx = 0.0;      // Numerator for centroid X
        double cy = 0.0;      // Numerator for centroid Y

        // Phase 1: Area Calculation + Centroid Accumulation
        for (int i = 0; i < n; i++)
        {
            Vector2 current = m_avPoints[i];
            Vector2 next = m_avPoints[(i + 1) % n];  // Wraps around to first vertex at end

            // --- Shoelace Formula Components ---
            // Contribution to total area
            double crossProduct = (current.x * next.y) - (next.x * current.y);
            area += crossProduct;

            // --- Centroid Numerator Accumulation ---
            cx += (current.x + next.x) * crossProduct;
            cy += (current.y + next.y) * crossProduct;
        }

        // Finalize area (split in half due to Shoelace formula derivation)
        area *= 0.5;

        // Detect degenerate cases (zero/near-zero area)
        if (Math.Abs(area) < 1e-8)
        {
            Deb.logWarning($"Zero or near-zero area — returning vertex average.");
            // Collinear or overlapping vertices fall back to the plain average.
            return averageOfPoints();
        }

        // Phase 2: Normalize by Area (1/(6A) factor from centroid formula)
        double areaNormalizer = 1.0 / (6.0 * area);
        return new Vector2(
            (float)(cx * areaNormalizer),
            (float)(cy * areaNormalizer)
        );
    }
}
