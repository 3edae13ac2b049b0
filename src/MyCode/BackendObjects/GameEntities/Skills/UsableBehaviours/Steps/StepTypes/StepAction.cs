/*
 * Applies a skill action to the entities named by m_sTargetsReceiver, across the step phases.
 * checkStrings parses the receiver into the entity list and, by its first character, looks up a
 * skill Target ('t') or Area ('a'). calculateStep and preview run the SkillAction's calculation
 * and preview on each entity, and doStep applies the action and records each result in
 * m_oActionEvents. update calls doStep at once when there is no timeline, or once the timeline has
 * no timed events left. cleanStep clears whichever Target or Area was resolved.
 */
using System.Collections.Generic;
using UnityEngine;

public class StepAction : Step
{
    /// <summary>
    /// A leading 't' names a skill Target whose first entity acts; any other value, including the
    /// default "self", goes to GameUtils.parseEntity.
    /// </summary>
    public string           m_sPerformer                = "self";
    public SkillAction      m_oSkillAction;
    /// <summary>
    /// checkStrings reads the first character to pick a skill Target ('t') or Area ('a').
    /// Containing "mc" makes the entity list be parsed again during validation and calculation.
    /// </summary>
    public string           m_sTargetsReceiver;
    /// <summary>
    /// When set and an area exists, doStep updates the area origin's performer position and moves
    /// each target to a sampled nav-mesh point.
    /// </summary>
    public bool             m_bRepositionTargetsInArea = false;
    /// <summary>
    /// Resolved from the skill in checkStrings rather than kept with the step's serialized data.
    /// </summary>
    [System.NonSerialized] public Area m_oArea;
    public ActionEvents     m_oActionEvents = new ActionEvents();

    private Target          m_oTarget;

    /// <summary>
    /// Entities that the action calculates, previews and applies to. checkStrings sets the list,
    /// and calculateStep rebuilds it for "mc" receivers.
    /// </summary>
    private List<GameEntity> m_aoTargets = new List<GameEntity>();
    private List<TargetHit> m_aoTargetHits = new List<TargetHit>();

    /// <summary>
    /// Valid only when a resolved area or target is non-empty, an "mc" receiver parses to a list
    /// whose first entry is non-null, and a performer is set. Because the area and target checks
    /// come first, an empty selection rejects the step even when a performer exists.
    /// </summary>
    public override bool checkIfStepValid()
    {
        if(m_oArea!=null && m_oArea.isTargetEmpty())
        {
            return false;
        }
        if (m_oTarget != null)
        {
            if (m_oTarget.isEmpty())
            {
                return false;
            }

        }
        else
        {
            // The receiver is parsed twice: once for the emptiness test and once to read entry 0.
            // The && stops the index read from running on an empty list.
            if (m_sTargetsReceiver.Contains("mc"))
                return !Utils.isNullOrEmpty(GameUtils.parseEntities(m_sTargetsReceiver, m_oSkill, m_oHolder, m_oOwner)) && GameUtils.parseEntities(m_sTargetsReceiver, m_oSkill, m_oHolder, m_oOwner)[0] != null;
        }

        return m_oPerformer != null;
    }

    public override void checkStrings()
    {
        base.checkStrings();
        // The entity list is parsed before the 't'/'a' branch, so m_aoTargets is refreshed
        // whatever kind of receiver is named.
        m_aoTargets = GameUtils.parseEntities(m_sTargetsReceiver, m_oSkill, m_oHolder, m_oOwner);
        if (!Utils.isNullOrEmpty(m_sTargetsReceiver))
        {
            // Only the first character decides the kind of receiver. Other prefixes leave
            // m_oTarget and m_oArea as they were.
            if (m_sTargetsReceiver[0] == 't')
            {
                m_oTarget = m_oSkill.getTarget(m_sTargetsReceiver);
            }
            else if (m_sTargetsReceiver[0] == 'a')
            {
                m_oArea = m_oSkill.getArea(m_sTargetsReceiver); ;

            }
        }
    }

    public override void choosePerformer()
    {
        GameEntity _oPerformer;
        // A 't' prefix takes the first entity of that skill Target; anything else is handed to
        // GameUtils.parseEntity.
        if (m_sPerformer[0] == 't')
        {
            _oPerformer = m_oSkill.getTarget(m_sPerformer).getFirstTargetFromList();
        }
        else
        {
            _oPerformer = GameUtils.parseEntity(m_sPerformer, m_oSkill, m_oHolder, m_oOwner);
        }
        setPerformer(_oPerformer);
    }

    //Calculate
    public override void calculateStep()
    {
        // An invalid step skips both the base calculation and all per-target work.
        if (!checkIfStepValid())
             return;
        base.calculateStep();
        if (m_oArea != null)
        {
            //Aquí miramos si en el área hay algún target.
            m_oArea.m_oTargetFilter.filterTargets(m_oOwner, m_oArea.m_oOrigin.getFirstTargetFromList());
            // Filtering uses the first entity of the area origin, and calculateTargets runs after
            // it, on the filtered set.
            m_oArea.calculateTargets();

            for (int i=0; i<m_aoTargets.Count; i++)
            {
                // Polygon zones get a preview position at the point of their shape closest to the
                // area origin.
                if (m_aoTargets[i].isZone())
                    if (m_aoTargets[i].m_oShapeC.m_oShape is ShapePolygon)
                    {
                        m_aoTargets[i].setPreviewPosition(m_aoTargets[i].m_oShapeC.m_oShape.getClosestPointFromShape(m_oArea.m_oOrigin.getOriginPosition()));
                    }
            }
        }
        // "mc" receivers are parsed again so that the list matches the entities at calculation
        // time, not those found in checkStrings.
        if (!Utils.isNullOrEmpty(m_sTargetsReceiver) && m_sTargetsReceiver.Contains("mc"))
            m_aoTargets = GameUtils.parseEntities(m_sTargetsReceiver, m_oSkill, m_oHolder, m_oOwner);

        for (int i = 0; i < m_aoTargets.Count; i++)
        {
            // Undodgeability is read from the skill, so every target of this step gets the same
            // flag.
            m_oSkillAction.calculateTarget(m_oPerformer, m_aoTargets[i], isUndodgeable());
        }

    }

    private TargetHit calculate3Rays(Vector2 _vOrigin, GameEntity _oTarget)
    {
        TargetHit oTargetHit = new TargetHit
        {
            m_oTarget = _oTarget,
        };

        float fMaxAreaRadius = m_oArea.m_oTargetFilter.m_oRadius.getLastRadius();
        float fSizeAngle = m_oArea.isCone() ? m_oArea.m_fConeAngle : 0f;

        Vector2[] vRaysHitPoints = _oTarget.m_oShapeC.m_oShape.getShapeRaycastTargets(_vOrigin, m_oPerformer, _oTarget, m_oArea.getTargetPosition(), false, fMaxAreaRadius, fSizeAngle);
        Vector2 vMidPoint = vRaysHitPoints[0];
        oTargetHit.m_vTargetHitPoint = vRaysHitPoints[1];
        Vector2 vLastPoint = vRaysHitPoints[2];

        float fHitProbability = GameUtils.getTotalAccuracy(m_oSkillAction.m_fAccuracy, m_oPerformer, _oTarget);

        if (!_oTarget.isZone())
        {
            GameUtils.checkTargetHits(_vOrigin, (m_oPerformer, m_oPerformer), _oTarget, oTargetHit.m_aoObstacleHits);
            GameUtils.checkCovered(_oTarget, oTargetHit.m_aoObstacleHits);
            GameUtils.setAroundCollisionedLessHit(_oTarget, oTargetHit.m_aoObstacleHits);
            int iHitsNeeded = GameUtils.getSuccesfulHitPointsNeeded(Utils.distance(_vOrigin, oTargetHit.m_vTargetHitPoint), _oTarget.m_oCollidable.m_vRangedHitsRequired);

            (float fHitChance, float fCril) = GameUtils.calculateRangedProbabilities(iHitsNeeded, fHitProbability, _oTarget, oTargetHit.m_aoObstacleHits, isUndodgeable());
            oTargetHit.m_fHitChance = fHitChance;
            oTargetHit.m_fHitChanceForCritic = fCril;

        }
        else
        {
            float fCoverage = 0f;

            if (m_oArea.isPointIn(oTargetHit.m_vTargetHitPoint, 0f))
                fCoverage += GameUtils.checkRayHits(_vOrigin, oTargetHit.m_vTargetHitPoint, m_oPerformer, _oTarget, oTargetHit.m_aoObstacleHits, 0.4f);

            if (m_oArea.isPointIn(vMidPoint, 0f))
                fCoverage += GameUtils.checkRayHits(_vOrigin, vMidPoint, m_oPerformer, _oTarget, oTargetHit.m_aoObstacleHits, 0.3f, Color.green);

            if (m_oArea.isPointIn(vLastPoint, 0f))
                fCoverage += GameUtils.checkRayHits(_vOrigin, vLastPoint, m_oPerformer, _oTarget, oTargetHit.m_aoObstacleHits, 0.3f, Color.blue);


            (float fHitChance, float fCril) = GameUtils.calculate3RaysProbabilities(fHitProbability, _oTarget, oTargetHit.m_aoObstacleHits, fCoverage, isUndodgeable());
            oTargetHit.m_fHitChance = fHitChance;
            oTargetHit.m_fHitChanceForCritic = fCril;
        }

        return oTargetHit;
    }

    //Preview
    public override void preview()
    {
        if(!checkIfStepValid())
            return;

        base.preview();
        //Aquí hacemos el resultado de la accion pero sin modificar nada, solo para que se pueda hacer Preview.
        for (int i = 0; i < m_aoTargets.Count; i++)
        {
            // Entities without combat are always previewed, and combat entities only while alive.
            if (!m_aoTargets[i].hasCombat() || m_aoTargets[i].m_oCombat.isAlive())
            {
                m_oSkillAction.previewTarget(m_oPerformer, m_aoTargets[i], isUndodgeable());
            }
        }

        // No area UI is placed during AI calculation, for trigger or campfire skills, or without
        // an area. A pooled preview instance is added only when the area has none and its radius
        // is finite, but the UI position is set in every remaining case.
        if (!AIManager.CALCULATING_SKILL && !m_oSkill.isInTriggerSkill() && m_oArea != null && !m_oSkill.m_bCampfireSkill)
        {
            if (m_oArea.m_oUIPool == null && !m_oArea.m_oTargetFilter.isRadiusInfinite())
                m_oSkill.m_aoUIInstancesPreviews.Add(m_oArea.getPoolUI(false));

            m_oArea.setUIPosition();
        }
    }

    private void previewWithObstacles()
    {
        Vector2 vOrigin = m_oArea.m_oOrigin.getPosition();

        for (int i = 0; i < m_aoTargetHits.Count; i++)
        {
            TargetHit oTargetHit = m_aoTargetHits[i];
            GameEntity oTarget = oTargetHit.m_oTarget;

            m_oSkillAction.previewTarget(m_oOwner, oTarget, oTargetHit.m_fHitChance);

            if (oTarget.m_oCollidable != null)
                oTarget.m_oCollidable.paintHitPoints();

            if (!AIManager.CALCULATING_SKILL)
                GameUtils.preview3RaysHit(m_oSkill, vOrigin, oTargetHit.m_vTargetHitPoint, oTargetHit.m_oTarget.getPosition(), oTargetHit.m_oTarget != null && oTargetHit.m_oTarget.m_oShapeC.m_oShape is ShapeRadius, oTargetHit.m_aoObstacleHits);
        }
    }

    //Trace
    public override void trace()
    {
        base.trace();
        // Finite-radius areas add one trace instance and one preview instance. The trace just
        // added is the last list entry, and it goes to addTrace with the area's fixed flag and
        // target position.
        if (m_oArea != null && !m_oArea.m_oTargetFilter.isRadiusInfinite())
        {
            m_oSkill.m_aoUIInstancesTrace.Add(m_oArea.getPoolUI(true).gameObject);
            m_oSkill.m_aoUIInstancesPreviews.Add(m_oArea.getPoolUI(false));

            GameUtils.addTrace(m_oSkill.m_aoUIInstancesTrace[m_oSkill.m_aoUIInstancesTrace.Count - 1].gameObject, m_oArea.isFixedArea(), m_oArea.getTargetPosition());
        }
    }

    //Update
    public override void update()
    {
        // An invalid step finishes at once without applying anything.
        if(!checkIfStepValid())
        {
            m_bFinished = true;
            return;
        }
        // Without a timeline, the action is applied in the same call.
        if (m_oTimeline == null)
        {
            doStep();
            m_bFinished = true;
            return;
        }

        m_oTimeline.update();

        // Once the timeline has no timed events left, doStep runs here only when the timeline
        // object has no PlayStep component. The step finishes either way.
        if (m_oTimeline.m_iTimedEventsLeft <= 0)
        {
            if (m_oTimeline.GetComponent<PlayStep>() == null)
            {
                doStep();
            }

            m_bFinished = true;
        }
    }

    //DOSTEP
    public override void doStep()
    {
        // Fire actions ignite zone targets first. Vegetation zones get an ignition point shaped by
        // a circle or cone area, or a plain one when there is no area.
        for (int i = 0; i < m_aoTargets.Count; i++)
        {
            if (m_aoTargets[i].isZone() && m_oSkillAction.isFireAction())
            {
                m_aoTargets[i].m_oZone.propagateFire(null, false, false);
                if (m_aoTargets[i].m_oZone.isVegetation())
                {
                    if (m_oArea != null)
                    {
                        if (m_oArea.isCircle())
                        {
                            m_aoTargets[i].m_oZone.setIgnitedPointByArea(m_oArea.m_oOrigin.getPosition(), m_oArea.m_oTargetFilter.m_oRadius.getLastRadius() , true);
                        }
                        else if (m_oArea.isCone())
                        {
                            // The cone direction is destiny minus origin: origin (1,1) and destiny
                            // (4,5) give (3,4).
                            m_aoTargets[i].m_oZone.setIgnitedPointByCone(m_oArea.m_oOrigin.getPosition(), m_oArea.m_oTargetFilter.m_oRadius.getLastRadius(), m_oArea.m_fConeAngle, m_oArea.m_oDestiny.getPosition() - m_oArea.m_oOrigin.getPosition(), true);
                        }
                    }
                    else
                            m_aoTargets[i].m_oZone.setIgnitedPoint();
                }
            }
        }

        // Paired with resetRandom at the end, so both calls bracket every applyToTarget call in
        // this doStep.
        m_oSkillAction.calculateFixRandom();

        if(m_bRepositionTargetsInArea && m_oArea != null)
        {
            m_oArea.m_oOrigin.updatePerformerPosition();
        }

        for (int i = 0; i < m_aoTargets.Count; i++)
        {

            // The performer's current position is passed as the application point for each target.
            m_oSkillAction.applyToTarget(m_oPerformer, m_aoTargets[i], m_oPerformer.getPosition(), isUndodgeable());
            m_oActionEvents.setEntity(m_aoTargets[i], m_oSkillAction.getActionResult());

            // Reset after each target, once its result has been stored in m_oActionEvents.
            m_oSkillAction.setNotCalculated();

            if(m_bRepositionTargetsInArea && m_oArea != null)
            {
                float fTargetProximity = m_oArea.m_oTargetFilter.m_oRadius.getLastRadius() + m_aoTargets[i].getRadius();
                // With a last radius of 3 and a target radius of 0.5, the proximity is 3.5 and the
                // total length is 3.5*2 + 2.5 + 0.5*2 = 10.5.
                float fTotalRadiusLength = fTargetProximity * 2 + 2.5f + m_aoTargets[i].getRadius() * 2;

                // Sampling starts from the target's position, takes every nav-meshable target from
                // the combat manager and uses the area origin. The target is then placed at the
                // returned point.
                Vector2 vRepositionPoint = GameUtils.sampleCircularNavMeshPoint(m_aoTargets[i].getPosition(), StateMachineSingleton<CombatManager>.Instance.getAllNavMeshableTargets(), fTotalRadiusLength, fTargetProximity, m_oArea.m_oOrigin.getPosition());
                GameUtils.setPositionInNavMesh(m_aoTargets[i], vRepositionPoint);
            }
        }

        m_oSkillAction.resetRandom();
    }

    private void applyNonHomogeneus(TargetHit _oTargetHit)
    {
        float fRandom = RandomUtils.value("NODE", "[StepAction] Calculate hit for non homogeneus");

        if (fRandom <= _oTargetHit.m_fHitChance)
        {
            m_oSkillAction.setHit();
        }
        else if(fRandom < (_oTargetHit.m_fHitChance + _oTargetHit.m_oTarget.m_oCombat.getDodge()))
        {
            m_oSkillAction.setDodge();
        }
        else
        {
            m_oSkillAction.setMiss();
        }

        m_oActionEvents.setEntity(_oTargetHit.m_oTarget, m_oSkillAction.getActionResult());

        m_oSkillAction.applyToTarget(m_oPerformer, _oTargetHit.m_oTarget, _oTargetHit.m_vTargetHitPoint, _oTargetHit.m_fHitChance, _oTargetHit.m_fHitChanceForCritic, isUndodgeable());
        m_oSkillAction.setNotCalculated();
    }

    //CLEAN
    public override void cleanStep()
    {
        base.cleanStep();

        // Null-conditional calls are used because either the target or the area may never have
        // been resolved.
        m_oTarget?.cleanTarget();
        m_oArea?.clearArea();
    }

    public override void deactivate()
    {
        base.deactivate();
        m_oSkillAction.cleanTargets();
    }


    private bool isUndodgeable()
    {
        return m_oSkill.m_bUndodgeable;
    }

    private bool isArea()
    {
        if (!Utils.isNullOrEmpty(m_sTargetsReceiver))
            return m_sTargetsReceiver[0].Equals('a');

        return false;
    }

    /// <summary>
    /// Per-target ray result: the hit point, the hit and critical chances, and the obstacle hits
    /// collected along the rays.
    /// </summary>
    public class TargetHit
    {
        public GameEntity m_oTarget;
        public Vector2 m_vTargetHitPoint;
        public float m_fHitChance;
        public float m_fHitChanceForCritic;
        public List<GameUtils.ObstacleHit> m_aoObstacleHits = new List<GameUtils.ObstacleHit>();
    }
}
