/*
 * Moves an entity along a precomputed fall path and then applies an outcome based on the zone it
 * fell into. setupFallState or setupFallStateInSelf must run before activate, because activate
 * plays effects keyed on the zone type they store. Each frame, update advances a PathInterpolator
 * until a deactivation timer from CommonStats runs out. Then the entity is snapped to the end
 * point and hurt: a hole deals fixed damage and calls fallInHole, while precipice, quicksand and
 * blighted flux deal life-based damage and destroy the entity.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class EntityStateFalling : EntityBehavior
{
    /// <summary>
    /// Event objects played once on activation, one per zone type.
    /// </summary>
    [SerializeField] private GameObject m_oHOCEventsHole;
    [SerializeField] private GameObject m_oHOCEventsPrecipice;
    [SerializeField] private GameObject m_oHOCEventsQuickSand;
    [SerializeField] private GameObject m_oHOCEventsBlightFlux;

    private PathInterpolator m_oPathInterpolator = new PathInterpolator();

    /// <summary>
    /// Gates update and is cleared after the outcome runs, so damage is applied only once per
    /// activation.
    /// </summary>
    private bool m_bIsFalling;
    private float m_fDeactivationTimer;
    private Vector2 m_vEndPoint;
    private eZoneType m_eFallsTo;
    private bool m_bUseCurve;

    public override void activate()
    {
        base.activate();
        m_bIsFalling = true;
        m_fDeactivationTimer = 0;
        triggerEffects();

        Entity.m_oSelectable?.enableCursorTarget(false);
        Entity.m_oCombat?.showLifeBar(false);
        Entity.m_oSelectable?.showMarkers(false);
    }

    public override void update()
    {
        base.update();
        if (!m_bIsFalling) return;

        moveFall();

        m_fDeactivationTimer += Time.deltaTime;
        // The timer, not the path, decides when the fall ends; if the path finishes first,
        // moveFall keeps holding the entity at the end point.
        if (m_fDeactivationTimer >= SceneSingleton<CommonStats>.Instance.m_fFallingDeactivateDuration)
        {
            endPath();
            m_bIsFalling = false;
            switch (m_eFallsTo) // Damages
            {
                case eZoneType.Hole:
                    Damage oDa;
                    // When the entity has combat and checkDeathWard(false) passes, the damage also
                    // carries a true flag and the current life.
                    if (Entity.m_oCombat && Entity.checkDeathWard(false))
                    {
                        oDa = new Damage(SceneSingleton<CommonStats>.Instance.m_fDamageFallingHole, eDamageType.NORMAL, 1, 1, (true, Entity.m_oCombat ? Entity.m_oCombat.m_fCurrentLife : 0f));
                    }
                    else
                        oDa = new Damage(SceneSingleton<CommonStats>.Instance.m_fDamageFallingHole, eDamageType.NORMAL);
                    Attack oAttack = new Attack(null, Entity, oDa);
                    oAttack.doAttack(Entity.getDefaultAttackDirection(), true, false, true);
                    Entity.m_oCombat?.fallInHole();
                    break;
                case eZoneType.Precipice:
                case eZoneType.BlightedFlux:
                    // Damage is the current life, doubled for a precipice: with 40 life, a
                    // precipice deals 80 and blighted flux deals 40.
                    float fD = (Entity.m_oCombat ? Entity.m_oCombat.m_fCurrentLife : 0f) * (m_eFallsTo == eZoneType.Precipice ? 2 : 1);
                    Attack oAtt = new Attack(null, Entity, new Damage(fD, eDamageType.NORMAL));
                    oAtt.doAttack(Entity.getDefaultAttackDirection(), true, false, true);
                    Entity.dieAndDestroy();
                    break;
                case eZoneType.QuickSand:
                    Attack oA = new Attack(null, Entity, new Damage(Entity.m_oCombat ? Entity.m_oCombat.m_fCurrentLife : 0f, eDamageType.NORMAL));
                    oA.doAttack(Entity.getDefaultAttackDirection(), true, false, true);
                    Entity.dieAndDestroy();
                    break;
            }
        }
    }

    private void triggerEffects()
    {
        switch (m_eFallsTo) // Effects
        {
            case eZoneType.Hole:
                HOCUtils.playHOCEvents(m_oHOCEventsHole);
                break;
            case eZoneType.Precipice:
                HOCUtils.playHOCEvents(m_oHOCEventsPrecipice);
                break;
            case eZoneType.QuickSand:
                HOCUtils.playHOCEvents(m_oHOCEventsQuickSand);
                break;
            case eZoneType.BlightedFlux:
                HOCUtils.playHOCEvents(m_oHOCEventsBlightFlux);
                break;
        }
    }

    private void moveFall()
    {
        // A near-zero remaining distance counts as arrival, which avoids floating-point creep at
        // the path's end.
        if (m_oPathInterpolator.remainingDistance < 0.0001f)
        { // Path done
            endPath();
            return;
        }

        // The influence curve, sampled at the fraction travelled, scales the speed: a curve value
        // of 0.5 at velocity 4 over 0.02 s advances 0.04 units.
        m_oPathInterpolator.distance += SceneSingleton<CommonStats>.Instance.m_oFallingVelocityInfluenceCurve.Evaluate(m_oPathInterpolator.percentComplete) * getVelocity() * Time.deltaTime;
        Vector2 position = m_oPathInterpolator.position;
        Entity.setPosition(position);
    }

    private void endPath()
    {
        Entity.setPosition(m_vEndPoint, true);
    }

    /// <summary>
    /// Standard quadratic Bezier (1-t)²·p0 + 2(1-t)t·p1 + t²·p2; at t = 0.5 this gives 0.25·p0 +
    /// 0.5·p1 + 0.25·p2.
    /// </summary>
    private Vector2 calculateQuadraticBezierPoint(float t, Vector2 p0, Vector2 p1, Vector2 p2)
    {
        float firstMultiplier = 1 - t;
        float secondMultiplier = t * t;

        return firstMultiplier * firstMultiplier * p0 + 2 * firstMultiplier * t * p1 + secondMultiplier * p2;
    }


    public void setupFallState(Shape _oShape, eZoneType _eFallsTo)
    {
        float fromVelocity = getVelocity();
        // A velocity of float.MaxValue is replaced by 1 so the projected end point stays finite.
        fromVelocity = fromVelocity >= float.MaxValue ? 1 : fromVelocity;

        Vector2 extraEndPoint = Entity.getPosition() + Entity.m_fLastDirection * fromVelocity * SceneSingleton<CommonStats>.Instance.m_fFallingEndPointVelocityMultiplier;
        SceneSingleton<Deb>.Instance.drawCircle(m_vEndPoint, Color.red, 10f);
        // With no shape, or when the entity's circle fits at the projected point, the fall is a
        // straight line; otherwise the point is pulled inside the shape and the path bends.
        if (_oShape != null && !_oShape.circleInsideShape(extraEndPoint, Entity.getRadius()))
        {
            extraEndPoint = _oShape.getClosestInsideHomogeneousPointWithRadiusFrom(extraEndPoint, Entity.getRadius());
            m_bUseCurve = true;
        }
        else
            m_bUseCurve = false;

        m_vEndPoint = extraEndPoint;

        SceneSingleton<Deb>.Instance.drawCircle(m_vEndPoint, Color.blue, 10f);

        m_eFallsTo = _eFallsTo;


        // The Bezier control point uses the same projection as the end point but with the
        // curve-influence multiplier, so the path leaves along the last direction of motion.
        Vector2 extraMidPoint = Entity.getPosition() + Entity.m_fLastDirection * fromVelocity * SceneSingleton<CommonStats>.Instance.m_fFallingCurveInfluence;
        List<Vector2> avPathPoints = new List<Vector2>();

        float fIncrements = 50;
        // The 50 samples run from t = 0.02 to t = 1, so the last point equals the end point and
        // the start position itself is not in the list.
        for (float f = 0; f < fIncrements; f++)
        {
            float t = (f + 1) / fIncrements;
            Vector2 vP;
            if (m_bUseCurve)
                vP = calculateQuadraticBezierPoint(t, Entity.getPosition(), extraMidPoint, m_vEndPoint);
            else
                vP = Vector2.Lerp(Entity.getPosition(), m_vEndPoint, t);

            avPathPoints.Add(vP);
        }

        m_oPathInterpolator = new PathInterpolator();
        m_oPathInterpolator.SetPath(new List<Vector2>(avPathPoints));
        m_oPathInterpolator.distance = 0;
    }

    public void setupFallStateInSelf(eZoneType _eFallsTo)
    {
        m_bUseCurve = false;

        m_vEndPoint = Entity.getPosition();

        m_eFallsTo = _eFallsTo;

        // The current position used twice gives a zero-length path, so the entity falls in place.
        List<Vector2> avPathPoints = new List<Vector2>(2) { m_vEndPoint, m_vEndPoint };

        m_oPathInterpolator = new PathInterpolator();
        m_oPathInterpolator.SetPath(new List<Vector2>(avPathPoints));
        m_oPathInterpolator.distance = 0;
    }


    private float getVelocity()
    {
        // -1 marks "no recorded velocity"; the pathfinding speed is used instead, or 1 when the
        // entity has no pathfinding.
        if (Entity.m_fLastVelocity == -1f)
            if (Entity.hasPathfinding())
                return Entity.m_oPathfinding.getSpeed();
            else
                return 1;
        else
            return Entity.m_fLastVelocity;
    }
}
