/*
 * Defines a serializable base for 2D collision shapes whose queries return neutral defaults
 * (false, empty collections, zero vectors or the input point) until a subclass overrides them.
 * Contact and containment between two shapes both go through shapeGetIntForContactOrInside, read
 * as 0 for contact and 1 for inside; the default -1 makes both false. The one concrete search
 * scans m_avInsideHomogeneousPoints, which starts empty, and relies on the overridable
 * circleInsideShape and getCentroid.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class for shape collision
/// </summary>
[System.Serializable]
public class Shape
{
    public virtual void calculateShape() { }
    public virtual bool circleContactsShape(Vector2 _vOrigin, RadiusRange _oRadius) { return false; }
    public virtual bool circleContactsShape(Vector2 _vOrigin, float _fRadius) { return false; }
    public virtual bool coneContactsShape(Vector2 _vOrigin, RadiusRange _oRadius, float _fConeAngle, Vector2 _vConeCenter) { return false; }
    /// <summary>
    /// True only when the shared integer check yields 0, so overriding
    /// shapeGetIntForContactOrInside changes both this and shapeInsideShape.
    /// </summary>
    public virtual bool shapeContactsShape(Shape _oShape) { return shapeGetIntForContactOrInside(_oShape) == 0; }

    public virtual bool pointInsideShape(Vector2 _vPoint) { return false; }
    public virtual bool circleInsideShape(Vector2 _vOrigin, float _fRadius, bool _bPartly = false) { return false; }
    public bool shapeInsideShape(Shape _oShape) { return shapeGetIntForContactOrInside(_oShape) == 1; }
    public virtual bool cheapCheckCircle(Vector2 _vPoint, float _fRadius) { return true; }
    public virtual List<Vector2> shapeSurroundingPointsInsideShape(GameEntity _oTarget, Shape _oShape) { return new List<Vector2>(); }
    public virtual int shapeGetIntForContactOrInside(Shape _oShape)  { return -1; }
    public virtual Vector2 getClosestPointFromShape(Vector2 _vPoint) { return _vPoint; }
    protected Vector2[] m_avInsideHomogeneousPoints = new Vector2[0];
    // the less the better but it generates grabage^^ BEWARE
    protected const float m_fInsideHomogeneousPointsStepSize = 0.1f;
    /// <summary>
    /// Picks the stored point nearest _vPoint among those inside the camera safe zone where a
    /// circle of _fRadius fits in the shape. Because the comparison is strict, ties keep the
    /// earlier point. Example: qualifying points (0,0) and (2,0) with _vPoint (1.5,0) give
    /// distances 1.5 and 0.5, so (2,0) is returned.
    /// </summary>
    public Vector2 getClosestInsideHomogeneousPointWithRadiusFrom(Vector2 _vPoint, float _fRadius) {
        Vector2 vResult = getCentroid();
        float fResultDistance = float.MaxValue;
        for (int i = 0; i < m_avInsideHomogeneousPoints.Length; i++) {
            if (GameUtils.isPositionV2InCameraSafeZone(m_avInsideHomogeneousPoints[i]) && circleInsideShape(m_avInsideHomogeneousPoints[i], _fRadius)) {
                float fTempDistance = Vector2.Distance(m_avInsideHomogeneousPoints[i], _vPoint);
                if (fTempDistance < fResultDistance) {
                    vResult = m_avInsideHomogeneousPoints[i];
                    fResultDistance = fTempDistance;
                }
            }
        }
        // With an empty array or no qualifying point, the centroid is returned unchanged.
        return vResult; 
    }

    public virtual List<Vector2> getClosestSegments(Vector2 _vOrigin) {
        return new List<Vector2>();
    }
    public virtual Vector2 getClosestPointFromShapeInRadius(Vector2 _vPoint, Vector2 _vRadiusCenter, RadiusRange _Radius, float _fSnapDistance = 0) { return Vector2.zero;}

    public virtual Vector2[] getShapeRaycastTargets(Vector2 _vOrigin, GameEntity _oShooter, GameEntity _oTarget, Vector2 _vTarget, bool _bGetContinuousLines, float _fMaxRadius = 0, float _fAngle = 0) { return new Vector2[0]; }
    public virtual Vector2 getNormalFromSegment(Vector2 _v1) { return Vector2.zero; }
    public virtual Vector2 getCentroid() { return Vector2.zero; }
    /// <summary>
    /// Excluded from Unity serialization, so its value is not saved with the shape.
    /// </summary>
    [System.NonSerialized]
    public Bounds2D m_oBounds;
    private GameEntity m_oEntity;
    public GameEntity getGameEntity() { return m_oEntity; }
    public void setGameEntity(GameEntity _oE) {  m_oEntity = _oE; }
}
