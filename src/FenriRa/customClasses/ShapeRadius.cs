/*
 * Circle shape centred on its game entity's position, answering contact, containment and
 * closest-point queries against circles, cones and other shapes. Most tests take the distance to
 * the entity centre and subtract the radius, so they measure from the circle's edge rather than
 * its centre. A RadiusRange is read as a band of allowed edge distances. The cone test starts from
 * the range test, then adds angle and side-segment checks.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

public class ShapeRadius : Shape
{
    /// <summary>
    /// Read through getRadius by the contact, containment and closest-point queries.
    /// </summary>
    public float m_fCharacterRadius = 0.5f;

    public override void calculateShape()
    {
        base.calculateShape();
        Utils.generatePointsInCircleEqualDistribution(getCentroid(), 0f, getRadius(), m_fInsideHomogeneousPointsStepSize);
    }

    public override bool circleContactsShape(Vector2 _vOrigin, RadiusRange _oRadius)
    {
        Vector2 vTargetCenter = getGameEntity().getPosition();
        float fDistanceToTarget = Utils.distance(_vOrigin, vTargetCenter);
        
        // Two or more radii form a band. For example, with radius 0.5 and a centre 3 away, the
        // edge gap is 2.5: it passes for range [1, 4] but fails for [3, 4].
        if(_oRadius.m_afRadius.Length > 1)
            return (fDistanceToTarget - getRadius()) >= _oRadius.getFirstRadius() && (fDistanceToTarget - getRadius()) <= _oRadius.getLastRadius();
        else if(_oRadius.m_afRadius.Length == 1)
        {
            // A single radius of 0 accepts any distance; any other single value is only an upper
            // limit. An empty range also falls through to true.
            if(_oRadius.getFirstRadius() == 0)
                return true;
            else
                return (fDistanceToTarget - getRadius()) <= _oRadius.getLastRadius();
        }
        return true;
    }
    public override bool circleContactsShape(Vector2 _vOrigin, float _fRadius)
    {
        // Example: radius 0.5 with the centre 2 away gives an edge gap of 1.5, so contact needs
        // _fRadius of at least 1.5.
        return Utils.distance(_vOrigin, getGameEntity().getPosition()) - getRadius() <= _fRadius;
    }
    public override bool coneContactsShape(Vector2 _vOrigin, RadiusRange _oRadius, float _fConeAngle, Vector2 _vConeCenter)
    {
        if (circleContactsShape(_vOrigin, _oRadius))
        {
            Vector2 vTargetCenter = getGameEntity().getPosition();
            // The axis is scaled to the range's last radius so the rotated copies below end at the
            // cone's outer edge.
            Vector2 vDirection = (_vConeCenter - _vOrigin).normalized * _oRadius.getLastRadius();
            Vector2 vDistanceFromCenter = vTargetCenter - _vOrigin;


            // The centre lies within the half-angle. For example, a 90 degree cone accepts centres
            // up to 45 degrees off its axis.
            if (Vector2.Angle(vDirection, vDistanceFromCenter) < _fConeAngle * 0.5f)
                return true;
            else
            {
                // Otherwise the circle can still touch a cone side. Each side is a segment from
                // the origin to the axis rotated by half the angle, and contact means the centre
                // lies within this radius of either segment.
                Vector2 vLeftPoint = _vOrigin + Utils.rotateClockwise(vDirection, -_fConeAngle * 0.5f);
                Vector2 vRightPoint = _vOrigin + Utils.rotateClockwise(vDirection, _fConeAngle * 0.5f);
                //left and right
                if (Utils.getDistancePointToSegment(vTargetCenter, _vOrigin, vLeftPoint) <= getRadius() ||
                    Utils.getDistancePointToSegment(vTargetCenter, _vOrigin, vRightPoint) <= getRadius())
                {
                    return true;
                }
            }
        }
        return false;
    }
    public override bool circleInsideShape(Vector2 _vOrigin, float _fRadius, bool _bPartly = false)
    {
        // Partly means some overlap. With radius 2, centre distance 3 and _fRadius 1.5, 2-3+1.5 =
        // 0.5 > 0 gives true. Fully inside needs 2-3 = -1 > 1.5, which gives false.
        if (_bPartly) //partly
            return getRadius() - Utils.distance(getGameEntity().getPosition(), _vOrigin) + _fRadius > 0f;
        else //only if full inside
            return getRadius() - Utils.distance(getGameEntity().getPosition(), _vOrigin) > _fRadius;
    }

    public override bool pointInsideShape(Vector2 _vPoint)
    {
        return Utils.distance(_vPoint, getGameEntity().getPosition()) <= getRadius();
    }
    public override Vector2 getClosestPointFromShape(Vector2 _vPoint)
    {
        // A point at the exact centre normalizes to zero, so the centre itself is returned.
        Vector2 vDirection = ((_vPoint - getGameEntity().getPosition())).normalized;
        return getGameEntity().getPosition() + vDirection * getRadius();
    }
    public override Vector2 getClosestPointFromShapeInRadius(Vector2 _vPoint, Vector2 _vRadiusCenter, RadiusRange _oRadius, float _fSnapDistance = 0)
    {
        Vector2 vDirection = ((_vPoint - getGameEntity().getPosition())).normalized; //same as where I'll hit

        if (_oRadius != null)
        {
            Vector2 vNewPos;
            // Walks the circle outward from the direction toward _vPoint, testing +i and -i
            // degrees in turn. The first point found inside the range therefore has the smallest
            // angular offset, and 180 steps cover both halves.
            for (int i = 0; i < 180; i++)
            {
                vNewPos = getGameEntity().getPosition() + Utils.rotateClockwise(vDirection, i) * getRadius();
                
                if(_oRadius.isPointInRadius(_vRadiusCenter, vNewPos))
                {
                    return vNewPos;
                }
                vNewPos = getGameEntity().getPosition() + Utils.rotateClockwise(vDirection, -i) * getRadius();
                if(_oRadius.isPointInRadius(_vRadiusCenter, vNewPos))
                {
                    return vNewPos;
                }
            }
            
        }
        // Reached without a range, or when no tested point lies in it; falls back to the plain
        // closest point.
        return getClosestPointFromShape(_vPoint);
    }
    public override List<Vector2> shapeSurroundingPointsInsideShape(GameEntity _oTarget, Shape _oShape)
    {
        List<Vector2> avInsideShapePoints = new List<Vector2>();
        List<Vector2> avSurroundingPointsInside = new List<Vector2>();
        ShapeRadius oShape = _oTarget.m_oShapeC.m_oShape as ShapeRadius; //crystal is not shape radius
        if (oShape != null)
        {
            // The 20 candidates sit on a circle around the target whose radius is both radii
            // added. These are the centre positions where this circle would just touch the target.
            // Only candidates inside _oShape are kept, and targets that are not ShapeRadius give
            // an empty list.
            Utils.getPointsOnCircle(ref avSurroundingPointsInside, _oTarget.getPosition(), oShape.getRadius() + getRadius(), 20);
            for (int i = 0; i < avSurroundingPointsInside.Count; i++)
            {
                if (_oShape.pointInsideShape(avSurroundingPointsInside[i]))
                {
                    avInsideShapePoints.Add(avSurroundingPointsInside[i]);
                }
            }
        }
        return avInsideShapePoints;
    }
    /// <summary>
    /// Returns 1 when this circle is fully inside _oShape, 0 when it touches, and -1 when apart or
    /// when the shape type is not handled. A polygon is first rejected by a cheap bounds check
    /// before the full test.
    /// </summary>
    public override int shapeGetIntForContactOrInside(Shape _oShape)
    {
        Vector2 vCenter = getGameEntity().getPosition();
        
        if (_oShape is ShapePolygon)
        {
            ShapePolygon oPolygon = (ShapePolygon)_oShape;
            if (!_oShape.m_oBounds.cheapCheckCircle(vCenter, getRadius()))
                return -1;
            return Utils.isCircleInsideShape(oPolygon.getPolygonPoints(), vCenter, getRadius());
        }
        else if (_oShape is ShapeRadius)
        {
            // Uses _oShape's own methods with this circle's centre and radius, so the question is
            // whether this circle lies in or touches the other one.
            if (_oShape.circleInsideShape(vCenter, getRadius(), false))
                return 1;
            else if (_oShape.circleContactsShape(vCenter, getRadius()))
                return 0;
            else
                return -1;
        }
        else
        {
            return -1;
        }
    }
    public override Vector2 getCentroid()
    {
        return getGameEntity().getPosition();
    }
    public override Vector2[] getShapeRaycastTargets(Vector2 _vOrigin, GameEntity _oShooter, GameEntity _oTarget, Vector2 _vTarget, bool _bGetContinuousLines, float _fMaxRadius = 0, float _fAngle = 0)
    {
        // All three points come from _oTarget, not from this shape: two side points offset
        // perpendicular to the line of sight, and between them the target's edge point facing the
        // origin.
        return new Vector2[] {
            getLeftTarget(_vOrigin, _oTarget.getPosition(), _oTarget.getRadius()),
            _oTarget.getPosition() + (_vOrigin - _oTarget.getPosition()).normalized * _oTarget.getRadius(),
            getRightTarget(_vOrigin, _oTarget.getPosition(), _oTarget.getRadius()),
        };
    }
    private Vector2 getLeftTarget(Vector2 _vOrigin, Vector2 _vTarget, float _fDistance)
    {
        Vector2 vDir = (_vTarget - _vOrigin).normalized;
        // Offsets the target centre by _fDistance perpendicular to the line from the origin;
        // getRightTarget applies the same offset in the opposite direction.
        return _vTarget - Vector2.Perpendicular(vDir) * _fDistance;
    }
    private Vector2 getRightTarget(Vector2 _vOrigin, Vector2 _vTarget, float _fDistance)
    {
        Vector2 vDir = (_vTarget - _vOrigin).normalized;
        return _vTarget + Vector2.Perpendicular(vDir) * _fDistance;
    }
    public float getRadius(bool _bWithSkin = false)
    {
        // The skin adds a fixed 0.01. Every call in this class uses the default, without skin.
        return m_fCharacterRadius + (_bWithSkin ? 0.01f : 0);
    }
}
