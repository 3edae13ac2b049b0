/*
 * Builds and positions a skill area. setup registers the area with the skill and, for a finite
 * radius, adds a preview UI instance. checkStrings turns the origin and destiny strings into
 * Targets ("self", "owner" or a 't' skill target) and then initializes the area's target filter
 * with the performer. calculateStep snaps cones or checks free positions; both it and doStep copy
 * the origin position, and the destiny position for non-circle areas, into the area's
 * fixed-position fields. For AI, anyTargetAvailable tests whether the area could catch any entity
 * from the previous target step.
 */
using UnityEngine;

public class StepArea : Step
{
    public Area         m_oArea = new Area();
    /// <summary>
    /// Used only by AI: when false, anyTargetAvailable reports true without filtering.
    /// </summary>
    public bool m_bCheckTargets = false;


    public string       m_sPerformer = "self";
    public string       m_sOrigin = "self";

    /// <summary>
    /// Ignored for circle areas; for other shapes, an empty value logs an error in checkStrings.
    /// </summary>
    public string       m_sDestiny;

    public override void setup()
    {
        // Guards against a repeat call creating the area or adding its preview instance twice.
        if (m_bSetupDone) return;
        base.setup();

        m_oSkill.createArea(m_oArea);

        if (!m_oArea.m_oTargetFilter.isRadiusInfinite())
            m_oSkill.m_aoUIInstancesPreviews.Add(m_oArea.getPoolUI(false));


    }

    public override bool checkIfStepValid()
    {
        return m_oPerformer != null;
    }

    public override void checkStrings()
    {
        base.checkStrings();

        // Origin and destiny are both built from the performer, so resolution stops when there is
        // none.
        if(!checkIfStepValid())
            return;

        if (!Utils.isNullOrEmpty(m_sOrigin))
        {
            // Matching uses Contains, so "self" wins over "owner", and both win over a 't' prefix.
            // A new Target wraps the entity and copies the filter's fixed-or-entity flag.
            if (m_sOrigin.Contains("self"))
            {
                m_oArea.m_oOrigin = new Target();
                m_oArea.m_oOrigin.m_bGetFixedOrEntityPosition = m_oArea.m_oTargetFilter.m_bGetFixedOrEntityPosition;

                m_oArea.m_oOrigin.initialize(m_oPerformer, m_oSkill);
                m_oArea.m_oOrigin.setTargetsList(m_oPerformer);
                m_oArea.m_oOrigin.m_bFreeOrFixedMousePositionWhenExecuted = true;
            }
            else if (m_sOrigin.Contains("owner"))
            {
                m_oArea.m_oOrigin = new Target();
                m_oArea.m_oOrigin.m_bGetFixedOrEntityPosition = m_oArea.m_oTargetFilter.m_bGetFixedOrEntityPosition;

                m_oArea.m_oOrigin.initialize(m_oOwner, m_oSkill);
                m_oArea.m_oOrigin.setTargetsList(m_oOwner);
                m_oArea.m_oOrigin.m_bFreeOrFixedMousePositionWhenExecuted = true;
            }
            else if (m_sOrigin[0] == 't')
            {
                m_oArea.m_oOrigin = m_oSkill.getTarget(m_sOrigin);
            }
        }
        else
        {
            Deb.logError("Skill " + m_oSkill + " needs a origin on STEPAREA");
        }


        // Circle areas need no destiny. Other shapes accept the same three forms as the origin,
        // but the destiny does not get the when-executed flag.
        if (!Utils.isNullOrEmpty(m_sDestiny) && !m_oArea.isCircle())
        {
            if (m_sDestiny.Contains("self"))
            {
                m_oArea.m_oDestiny = new Target();
                m_oArea.m_oDestiny.m_bGetFixedOrEntityPosition = m_oArea.m_oTargetFilter.m_bGetFixedOrEntityPosition;

                m_oArea.m_oDestiny.initialize(m_oPerformer, m_oSkill);
                m_oArea.m_oDestiny.setTargetsList(m_oPerformer);
            }
            else if (m_sDestiny.Contains("owner"))
            {
                m_oArea.m_oDestiny = new Target();
                m_oArea.m_oDestiny.m_bGetFixedOrEntityPosition = m_oArea.m_oTargetFilter.m_bGetFixedOrEntityPosition;

                m_oArea.m_oDestiny.initialize(m_oOwner, m_oSkill);
                m_oArea.m_oDestiny.setTargetsList(m_oOwner);
            }
            else if (m_sDestiny[0] == 't')
            {
                m_oArea.m_oDestiny = m_oSkill.getTarget(m_sDestiny);
            }
        }
        else if(!m_oArea.isCircle())
        {
            Deb.logError("Skill " + m_oSkill + " needs a destiny on STEPAREA");
        }

        // The filter is initialized last, with the performer, after origin and destiny are set.
        m_oArea.m_oTargetFilter.initialize(m_oPerformer, m_oSkill);
    }

    public override void choosePerformer()
    {
        GameEntity _oPerformer;
        // A 't' prefix takes the first entity of that skill Target; anything else goes to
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
        if (!checkIfStepValid())
            return;

        base.calculateStep();
        // Fixed cones first move the destiny cursor to the area's target position, so the snap
        // below starts from there.
        if (m_oArea.isCone() && m_oArea.m_bFixed)
        {
            m_oArea.m_oDestiny.setCursorPosition(m_oArea.getTargetPosition());
        }

        if (m_oArea.isCone())
        {
            // The snap uses half the cone angle: a cone angle of 90 snaps within 45.
            m_oArea.m_oDestiny.checkSnap(m_oArea.m_fConeAngle * 0.5f);
        }
        else if (m_sOrigin[0] == 't' && !m_bIsAI)
        {
            // Non-cone areas whose origin is a skill target check for a free position within the
            // last radius, except when the step runs for AI.
            m_oArea.m_oOrigin.checkFreePositionAvailable(m_oArea.m_oTargetFilter.m_oRadius.getLastRadius());
        }

        // Positions are frozen into the fixed fields here and again in doStep, so each phase uses
        // the positions taken at that moment.
        m_oArea.m_vFixedPositionOrigin = m_oArea.m_oOrigin.getPosition();
        if (!Utils.isNullOrEmpty(m_sDestiny) && !m_oArea.isCircle())
        {
            m_oArea.m_vFixedPositionDestiny = m_oArea.m_oDestiny.getPosition();
        }
    }

    //Update
    public override void update()
    {
        // An invalid step finishes at once; otherwise doStep runs immediately without a timeline,
        // or once no timed events remain, unless the timeline has a PlayStep component.
        if (!checkIfStepValid())
        {
            m_bFinished = true;
            return;
        }
        if (m_oTimeline == null)
        {
            doStep();
            m_bFinished = true;
            return;
        }

        m_oTimeline.update();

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
        base.doStep();

        m_oArea.m_vFixedPositionOrigin = m_oArea.m_oOrigin.getPosition();
        if (!Utils.isNullOrEmpty(m_sDestiny) && !m_oArea.isCircle())
        {
            m_oArea.m_vFixedPositionDestiny = m_oArea.m_oDestiny.getPosition();
        }
    }

    public override bool anyTargetAvailable()
    {
        base.anyTargetAvailable();
        // Non-AI steps always pass; the target test below applies only to AI steps with
        // m_bCheckTargets set.
        if (!m_bIsAI)
        {
            return true;
        }

        if (!m_bCheckTargets)
        {
            return true;
        }

        StepTarget oStepTarget = m_oSkill.getPreviousStepTarget(this);
        // isFirstStep is checked first, so the previous StepTarget is read only when this is not
        // the first step.
        if(m_oSkill.isFirstStep(this) ||oStepTarget.m_bAutoTarget)
        {
            return true;
        }
        

        // Strings are resolved again so that the origin and filter are current before filtering.
        checkStrings();
        Target oLastTarget = m_oSkill.getLastTarget(); 

        m_oArea.m_oTargetFilter.filterTargets(m_oOwner, m_oArea.m_oOrigin.m_oPerformer);
        if (m_oArea.isCircle())
        {
            // The circle is tried at each target available from the last Target, and the first
            // placement that catches any entity returns true.
            for(int i = 0; i < oLastTarget.m_aoTargetsAvailable.Count; i++)
            {
                if (oStepTarget.m_bPathfinding)
                {
                    // With pathfinding, the circle is centred on the end of the path the performer
                    // can walk with the APs left after paying for the skill: 6 left + 1
                    // conditioned − 3 skill cost leaves 4. A null interpolator skips that target.
                    PathInterpolator oPathInterpolator = GameUtils.getPathInterpolator(oLastTarget.m_aoTargetsAvailable[i].getPosition(), m_oPerformer, m_oPerformer.m_oPathfinding.getDistancePerAP(), m_oPerformer.m_oCombat.getActionPointsLeft() + m_oPerformer.m_oCombat.getSkillConditionedAPs(m_oSkill) - m_oSkill.m_iActionPoints);
                    if (oPathInterpolator == null)
                        continue;
                    m_oArea.checkTargetsInCircle(oPathInterpolator.endPoint);
                }
                else
                {
                    m_oArea.checkTargetsInCircle(oLastTarget.m_aoTargetsAvailable[i].getPosition());
                }

                if (m_oArea.m_oTargetFilter.m_aoTargets.Count > 0)
                {
                    return true;
                }
            }
        }
        else if (m_oArea.isCone())
        {
            // Cones with a free destiny test a circle around the performer; other cones pass
            // without a check.
            if (m_oArea.m_oDestiny.m_bFree)
            {
                m_oArea.checkTargetsInCircle(m_oPerformer.getPosition());
                return m_oArea.m_oTargetFilter.m_aoTargets.Count > 0;
            }
            else
            {
                return true;
            }
        }
        // Shapes that are neither circle nor cone report no target.
        return false;
    }

    //For now the only reason a skill won't be able to activate is if there is no possible targets. We might want to change this in the future.
    public override string getSkillNotActivatingReason()
    {
        // Returns a fixed reason string whatever the step's state.
        return "no targets in the area";
    }
    public override bool areTargetsStillAvailable()
    {
        // Reports targets as still available regardless of state.
        return true;
    }
}
