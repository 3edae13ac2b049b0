/*
 * Models a circle or cone targeting area around an origin Target and, for cones, a destiny Target
 * or a fixed direction. calculateTargets filters the filter Target's available entities into its
 * targets list, and getPoolUI builds preview UI taken from CombatUI pools. Other methods test
 * single points or entities, or generate spread-out points inside the shape. m_oOrigin, m_oDestiny
 * and the fixed positions are runtime-only state that callers must assign before these methods
 * run. getPoolUI(false) must run before setUIPosition, because it fills the m_oUIPool preview that
 * setUIPosition moves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Area
{
    public Target m_oTargetFilter = new Target();

    //--- Shape parameters ---
    public eAreaShape m_eShape;

    //--- Cone ---
    public float m_fConeAngle;
    /// <summary>
    /// For cones, true takes the aim from m_eConeDirection through directionToVector2 instead of
    /// the destiny's current position; isFixedArea returns it directly for cones.
    /// </summary>
    public bool m_bFixed;
    public SkillsEnums.eTargetDirection m_eConeDirection;
    public bool m_bSortByClosestPointsToOrigin;

    /// <summary>
    /// Read in place of the live origin and destiny positions when m_bFixed is set, in the trace
    /// preview, setUIPosition, circle checks in isEntityInArea and the DESTINY direction cases.
    /// </summary>
    [NonSerialized]
    public Vector2 m_vFixedPositionOrigin;
    [NonSerialized]
    public Vector2 m_vFixedPositionDestiny;
    /// <summary>
    /// Not serialized, so it must be assigned at runtime; clearArea and nearly every query
    /// dereference it without a null check, while m_oDestiny is checked only in clearArea.
    /// </summary>
    [NonSerialized]
    public Target m_oOrigin;
    [NonSerialized]
    public Target m_oDestiny;
    /// <summary>
    /// Holds the non-trace preview created by getPoolUI(false), which setUIPosition later positions
    /// and rotates.
    /// </summary>
    [NonSerialized]
    public UISkillPreview m_oUIPool;

    public void clearArea()
    {
        m_oOrigin.cleanTarget();
        if (m_oDestiny != null)
        {
            m_oDestiny.cleanTarget();
        }
    }

    /// <summary>
    /// With _bTrace the preview is parented to the performer's trace root at local zero, that trace
    /// is shown, and the preview is returned without being stored; without it the preview is kept
    /// in m_oUIPool and has its position reset.
    /// </summary>
    public UISkillPreview getPoolUI(bool _bTrace)
    {
        if (_bTrace)
        {
            UISkillPreview oUI = null;
            if (isCircle())
            {
                oUI = SceneSingleton<CombatUI>.Instance.getAreaFromPool(true).GetComponent<UISkillPreview>();
                GameUtils.setArea(oUI.GetComponent<UIArea>(), m_oTargetFilter.m_oRadius);
            }
            else if (isCone())
            {
                oUI = SceneSingleton<CombatUI>.Instance.getConeFromPool(true).GetComponent<UISkillPreview>();
                UICone oCone = oUI.GetComponent<UICone>();
                Vector2 vOrigin = m_bFixed ? m_vFixedPositionOrigin : m_oOrigin.getPosition();
                // SignedAngle is counterclockwise in 2D, and negating it gives a rotation about Y
                // for the XZ plane; for example, aiming straight up (0,1) gives 90, so fAngle is
                // -90.
                float fAngle = -Vector2.SignedAngle(Vector2.right, m_bFixed ? directionToVector2() : m_oDestiny.getPosition() - vOrigin);
                float fDistance = m_oTargetFilter.m_oRadius.getLastRadius();
                GameUtils.setCone(oCone, fDistance, fAngle, m_fConeAngle);
            }
            oUI.transform.SetParent(m_oOrigin.getTargetEntityOrPerformer().m_oTracesRoot);
            oUI.transform.setLocalPosXZ(Vector2.zero);
            m_oOrigin.getTargetEntityOrPerformer().showTrace(true);
            return oUI;
        }
        else
        {
            if (isCircle())
            {
                m_oUIPool = SceneSingleton<CombatUI>.Instance.getAreaFromPool(false).GetComponent<UISkillPreview>();
                GameUtils.setArea(m_oUIPool.GetComponent<UIArea>(), m_oTargetFilter.m_oRadius);
            }
            else if (isCone())
            {
                m_oUIPool = SceneSingleton<CombatUI>.Instance.getConeFromPool(false).GetComponent<UISkillPreview>();
                float fDistance = m_oTargetFilter.m_oRadius.getLastRadius();
                float fAngle = -Vector2.SignedAngle(Vector2.right, m_bFixed ? directionToVector2() : m_oDestiny.getPosition() - m_oOrigin.getPosition());
                GameUtils.setCone(m_oUIPool.GetComponent<UICone>(), fDistance, fAngle, m_fConeAngle);
            }

            m_oUIPool.resetPos();

            return m_oUIPool;
        }
    }
    /// <summary>
    /// With an infinite radius every available entity is copied unfiltered; otherwise the list is
    /// rebuilt by shape. A circle here is always centred on the live origin, even when m_bFixed is
    /// set.
    /// </summary>
    public void calculateTargets()
    {
        if (m_oTargetFilter.isRadiusInfinite())
        {
            m_oTargetFilter.m_aoTargets.Clear();
            m_oTargetFilter.m_aoTargets.AddRange(m_oTargetFilter.m_aoTargetsAvailable);
        }
        else
        {
            if (isCircle())
            {
                checkTargetsInCircle(m_oOrigin.getPosition());
            }
            else if (isCone())
            {
                checkTargetsInCone();
            }
        }

        // List.Sort is not stable, so entities that compare equal may not keep their original
        // order within either group.
        m_oTargetFilter.m_aoTargets.Sort(sortCorruptedFirst);
    }
    /// <summary>
    /// Puts blighted or demon entities before all others, so a demon A with a plain B gives -1 and
    /// A sorts first; two entities of the same kind give 0.
    /// </summary>
    private int sortCorruptedFirst(GameEntity _oA, GameEntity _oB)
    {
        if (_oA.isBlighted() || _oA.isDemon())
        {
            return (_oB.isBlighted() || _oB.isDemon()) ? 0 : -1;
        }
        else
        {
            return (_oB.isBlighted() || _oB.isDemon()) ? 1 : 0;
        }
    }
    /// <summary>
    /// The centre is passed in rather than read from m_oOrigin, so callers can test a circle at
    /// another position.
    /// </summary>
    public void checkTargetsInCircle(Vector2 _vOrigin)
    {
        m_oTargetFilter.m_aoTargets.Clear();
        for (int i = 0; i < m_oTargetFilter.m_aoTargetsAvailable.Count; ++i)
        {
            if (isEntityInCircle(_vOrigin, m_oTargetFilter.m_aoTargetsAvailable[i]))
            {
                m_oTargetFilter.m_aoTargets.Add(m_oTargetFilter.m_aoTargetsAvailable[i]);
            }
        }
    }
    /// <summary>
    /// Returns a new list and leaves the filter's lists untouched; the cone branch ignores _vOrigin
    /// and uses m_oOrigin, and any other shape yields an empty list.
    /// </summary>
    public List<GameEntity> getEntitiesInArea(List<GameEntity> _aoEntities, Vector2 _vOrigin)
    {
        List<GameEntity> aoAffectedEntities = new List<GameEntity>();

        foreach (GameEntity oE in _aoEntities)
        {
            if (m_eShape == eAreaShape.CIRCLE && isEntityInCircle(_vOrigin, oE))
            {
                aoAffectedEntities.Add(oE);
            }
            else if (m_eShape == eAreaShape.CONE && isEntityInCone(oE))
            {
                aoAffectedEntities.Add(oE);
            }
        }

        return aoAffectedEntities;
    }
    private void checkTargetsInCone()
    {
        m_oTargetFilter.m_aoTargets.Clear();
        for (int i = 0; i < m_oTargetFilter.m_aoTargetsAvailable.Count; ++i)
        {
            if (isEntityInCone(m_oTargetFilter.m_aoTargetsAvailable[i]))
            {
                m_oTargetFilter.m_aoTargets.Add(m_oTargetFilter.m_aoTargetsAvailable[i]);
            }
        }
    }

    /// <summary>
    /// Every shape other than a circle needs both origin and destiny filled.
    /// </summary>
    public bool isTargetEmpty()
    {     
        if (isCircle())
        {
            return m_oOrigin.isEmpty(); //circle only need m_oOrigin;
        }
        else
        {
            return (m_oOrigin.isEmpty() || m_oDestiny.isEmpty());
        }
    }

    /// <summary>
    /// _fRadius is the tested point's own radius, so points that only overlap the edge can count;
    /// the circle is always centred on m_oOrigin.
    /// </summary>
    private bool isPointInCircle(Vector2 _vPoint, float _fRadius)
    {
        if (m_oTargetFilter.isRadiusInfinite())
        {
            return true;
        }

        return Utils.isPointInCircle(m_oOrigin.getPosition(), m_oTargetFilter.m_oRadius.getLastRadius(), _vPoint, _fRadius);
    }
    private bool isEntityInCircle(Vector2 _vOrigin, GameEntity _oE)
    {
        if (m_oTargetFilter.isRadiusInfinite())
        {
            return true;
        }

        // The inside test gets only the outer radius value, while the contact test receives the
        // whole radius object.
        if (_oE.m_oShapeC.m_oShape.circleInsideShape(_vOrigin, m_oTargetFilter.m_oRadius.getLastRadius(), true))
        {
            return true;
        }
        else if (_oE.m_oShapeC.m_oShape.circleContactsShape(_vOrigin, m_oTargetFilter.m_oRadius))
        {
            return true;
        }
        return false;
    }
    private bool isPointInCone(Vector2 _vPoint, float _fRadius)
    {
        if (m_oTargetFilter.isRadiusInfinite())
        {
            return true;
        }

        // The cone's aim comes from getTargetPosition, so fixed cones use origin plus the
        // direction vector.
        return Utils.isPointInCone(m_fConeAngle, getTargetPosition(), m_oOrigin.getPosition(), m_oTargetFilter.m_oRadius.getLastRadius(), _vPoint, _fRadius);
    }
    private bool isEntityInCone(GameEntity _oE)
    {
        if (m_oTargetFilter.isRadiusInfinite())
        {
            return true;
        }

        return _oE.m_oShapeC.m_oShape.coneContactsShape(m_oOrigin.getPosition(), m_oTargetFilter.m_oRadius, m_fConeAngle, getTargetPosition());
    }

    /// <summary>
    /// The four compass cases return unit vectors. The DESTINY cases return unnormalized
    /// differences, so origin (1,1) and destiny (4,5) give (3,4). FACING reads the origin
    /// performer's visual, and unknown values give zero.
    /// </summary>
    private Vector2 directionToVector2()
    {
        switch (m_eConeDirection)
        {
            case SkillsEnums.eTargetDirection.LEFT:
                return Vector2.left;
            case SkillsEnums.eTargetDirection.DOWN:
                return Vector2.down;
            case SkillsEnums.eTargetDirection.RIGHT:
                return Vector2.right;
            case SkillsEnums.eTargetDirection.UP:
                return Vector2.up;
            case SkillsEnums.eTargetDirection.DESTINY:
                {
                    if (m_bFixed)
                    {
                        return (m_vFixedPositionDestiny - m_vFixedPositionOrigin);
                    }
                    else
                    {
                        return (m_oDestiny.getPosition() - m_oOrigin.getPosition());
                    }
                }
            case SkillsEnums.eTargetDirection.DESTINY_REVERSE:
                {
                    if (m_bFixed)
                    {
                        return (m_vFixedPositionOrigin - m_vFixedPositionDestiny);
                    }
                    else
                    {
                        return (m_oOrigin.getPosition() - m_oDestiny.getPosition());
                    }
                }
            case SkillsEnums.eTargetDirection.FACING:
                {
                    if (!m_oOrigin.m_oPerformer.m_oVisual.isFacingRight())
                    {
                        return Vector2.left;
                    }
                    else
                    {
                        return Vector2.right;
                    }
                }
            case SkillsEnums.eTargetDirection.FACING_REVERSE:
                {
                    if (!m_oOrigin.m_oPerformer.m_oVisual.isFacingRight())
                    {
                        return Vector2.right;
                    }
                    else
                    {
                        return Vector2.left;
                    }
                }
            default:
                return Vector2.zero;
        }
    }
    /// <summary>
    /// _fRadius is the radius of the thing at _vPoint, passed through to the shape test; shapes
    /// other than circle or cone never contain anything.
    /// </summary>
    public bool isPointIn(Vector2 _vPoint, float _fRadius)
    {
        if (isCircle())
        {
            return isPointInCircle(_vPoint, _fRadius);
        }
        else if (isCone())
        {
            return isPointInCone(_vPoint, _fRadius);
        }
        else
        {
            return false;
        }
    }
    /// <summary>
    /// Unlike calculateTargets, the circle is centred on the fixed origin when m_bFixed is set.
    /// </summary>
    public bool isEntityInArea(GameEntity _oE)
    {
        if (isCircle())
        {
            return isEntityInCircle(m_bFixed ? m_vFixedPositionOrigin : m_oOrigin.getPosition(), _oE);
        }
        else if (isCone())
        {
            return isEntityInCone(_oE);
        }
        else
        {
            return false;
        }
    }
    public List<Vector2> getRandomPoints()
    {
        List<Vector2> aoLst;
        // The inner bound keeps generated points away from the centre: the first radius when a
        // minimum exists, otherwise the radius of the filter's target entity or performer.
        float fMinDistance = m_oTargetFilter.m_oRadius.hasMinRadius() ? m_oTargetFilter.m_oRadius.getFirstRadius() : m_oTargetFilter.getTargetEntityOrPerformer().getRadius(false);

        if (isCircle())
        {
            // Points are generated between the inner and outer radius, using the 0.35 value passed
            // here to the generator.
            aoLst = Utils.generatePointsInCircleEqualDistribution(m_oOrigin.getPosition(), fMinDistance, m_oTargetFilter.m_oRadius.getLastRadius(), 0.35f);
        }
        else
        {
            // Any shape that is not a circle is treated as a cone here.
            aoLst = Utils.generatePointsInConeEqualDistribution(m_oOrigin.getPosition(), fMinDistance, m_oTargetFilter.m_oRadius.getLastRadius(), 0.35f, m_fConeAngle,
                                                                                               m_bFixed ? directionToVector2() : m_oDestiny.getPosition() - m_oOrigin.getPosition());
        }

        return aoLst;
    }

    /// <summary>
    /// Requires m_oUIPool from getPoolUI(false). With an infinite radius the preview is not moved,
    /// but the performer's trace is hidden in all cases.
    /// </summary>
    public void setUIPosition()
    {
        if (!m_oTargetFilter.isRadiusInfinite())
        {
            if (isCircle()) //Moves the area to the origin
            {
                m_oUIPool.transform.setPositionXZ(m_oOrigin.getPosition());
            }
            else //Prepare and move the cone to origin position
            {
                Vector2 vOrigin = m_bFixed ? m_vFixedPositionOrigin : m_oOrigin.getPosition();
                float fAngle = -Vector2.SignedAngle(Vector2.right, m_bFixed ? directionToVector2() : m_oDestiny.getPosition() - vOrigin);

                UICone oCone = m_oUIPool.GetComponent<UICone>();
                oCone.transform.setPositionXZ(vOrigin);
                // The two edge lines sit half the cone angle on each side of the aim; with fAngle
                // -90 and a 60 degree cone they rotate to -60 and -120.
                oCone.m_oLine1TransformPreview.transform.rotation = Quaternion.Euler(0, fAngle + (m_fConeAngle * 0.5f), 0);
                oCone.m_oLine2TransformPreview.transform.rotation = Quaternion.Euler(0, fAngle - (m_fConeAngle * 0.5f), 0);
                // The mask rotation is the negated first edge angle plus 270; with the same
                // numbers it is -(-60 + 270) = -210.
                oCone.m_oMaskFillPreview.material.SetFloat("_Rotation", -(fAngle + (m_fConeAngle * 0.5f) + 270));
            }
        }

        m_oOrigin.m_oPerformer.showTrace(false);
    }

    public bool isCone()
    {
        return m_eShape == eAreaShape.CONE;
    }
    public bool isCircle()
    {
        return m_eShape == eAreaShape.CIRCLE;
    }
    /// <summary>
    /// A fixed cone aims at origin plus the direction vector, one unit away for compass directions;
    /// circles simply return the origin.
    /// </summary>
    public Vector2 getTargetPosition()
    {
        if (isCone())
        {
            if (m_bFixed)
            {
                return m_oOrigin.getPosition() + directionToVector2();
            }
            else
            {
                return m_oDestiny.getPosition();
            }
        }
        else
        {
            return m_oOrigin.getPosition();
        }
    }
    /// <summary>
    /// Circles are fixed when the origin was not set to follow a free or fixed mouse position at
    /// execution.
    /// </summary>
    public bool isFixedArea()
    {
        if (isCone())
        {
            return m_bFixed;
        }
        else
        {
            return !m_oOrigin.m_bFreeOrFixedMousePositionWhenExecuted;
        }
    }
}
