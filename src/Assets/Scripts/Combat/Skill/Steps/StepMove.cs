/*
 * Moves a performer toward a skill target: either the performer travels itself, or the owner
 * pushes or throws another entity. checkStrings resolves the target and choosePerformer resolves
 * the performer, then setup creates a Move and resets the attached skill actions. calculateStep
 * derives the direction, distance and height, has the Move compute the path, and marks the target
 * forbidden when crossing limits or end-point overlap fail; preview and trace draw from that
 * result. doStep starts the Move and update drives it frame by frame, waiting on the timeline
 * before the move starts and after it ends. The Move is shared through m_oMove, which
 * getCurrentMove creates lazily.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

/*-------------------------------------------------
Steps represent actions / behaviours fired by the 
skills. For example, one step will be used to make 
a character to move. While the skill is active, it 
holds a reference to the current step, updating it
and checking if it has finished or it wants to go 
to the next one. 
---------------------------------------------------*/

public class StepMove : Step
{
    /// <summary>
    /// Passed unchanged to Move.calculateMove as its stop angle.
    /// </summary>
    public float m_fStopAngle = 360f;

    /// <summary>
    /// Both actions go into Move.calculateMove; setup marks them not calculated and deactivate
    /// clears their targets.
    /// </summary>
    public SkillAction m_oSkillActionOnHit;
    public SkillAction m_oSkillActionOnBounce;

    /// <summary>
    /// Passed whole to calculateMove; this class itself only resets and cleans m_oRepelSkillAction.
    /// </summary>
    [System.Serializable]
    public class Repel
    {
        public SkillAction m_oRepelSkillAction;

        public string m_sRepelPerformer;
        public string m_sRepelFromTarget;        
        public Vector2 m_vEndPosition;
    }

    public Repel m_oRepel;

    /// <summary>
    /// Besides going to calculateMove, the radius reaches previewMove only while m_bSphereCast is
    /// set; otherwise -1 is passed.
    /// </summary>
    [System.Serializable]
    public class Sphere
    {
        public bool m_bSphereCast;
        public SkillAction m_oSkillActionOnSphereCast;
        public float m_fSphereCastRadius;
        public List<SkillTargetFilterList> m_aoSphereFilters = new List<SkillTargetFilterList>();
    }

    public Sphere m_oSphereCast;

    /// <summary>
    /// Passed to calculateMove. m_oEntity is not serialized because calculateStep fills it at run
    /// time with the target's first entity whenever the target is not free.
    /// </summary>
    [System.Serializable]
    public class MoveProperties
    {
        public bool m_bMustOnlyCollideWithTarget;
        public bool m_bIgnoreTargetHeight = false;
        public bool m_bWaitTargetDying = false;
        public bool m_bCustomBounce = false;
        public AnimationCurve m_oBounceCurve;

        /// <summary>
        /// Filled by calculateStep and never saved with the asset.
        /// </summary>
        [System.NonSerialized]
        public GameEntity m_oEntity;
    }

    public MoveProperties m_oMoveProperties;

    /// <summary>
    /// With m_bTeleport set, doStep starts the move at float.MaxValue speed. With the end-collider
    /// check also set, calculateStep moves the cursor to the computed landing point, and trace
    /// recalculates the move first.
    /// </summary>
    [System.Serializable]
    public class TeleportProperties
    {
        public bool m_bTeleport = false;

        [SerializeField]
        private bool m_bCheckCollidersOnEnd = false;

        [SerializeField]
        private LayerMask m_oExcludeLayersFromColliders;

        public bool hasTeleportCollision()
        {
            return m_bCheckCollidersOnEnd;
        }
        /// <summary>
        /// The exclusion mask applies only when the end-collider check is on; otherwise a default
        /// LayerMask is returned.
        /// </summary>
        public LayerMask getLayerMaskExclusion()
        {
            if(hasTeleportCollision())
            {
                return m_oExcludeLayersFromColliders;
            }
            else
            {
                return new LayerMask();                
            }
        }
    }

    public bool m_bTeleport;
    public TeleportProperties m_oTeleport;

    /// <summary>
    /// Speed given to Move.startMove; a teleport replaces it with float.MaxValue.
    /// </summary>
    public float m_fSpeed;
    /// <summary>
    /// A non-zero value also makes setup enable target rotation, and it turns the table-based
    /// push/throw distance into one capped at the distance to the target.
    /// </summary>
    public float m_fDistance = 0; // 0 sets distance to travel to target
    /// <summary>
    /// Inverted into calculateMove's collision flag, and passed as-is to previewMove.
    /// </summary>
    public bool m_bDontCollision = false;

    [System.Serializable]
    public class OnReceiveDamageColliding
    {
        public SkillAction m_oSkillActionOnPerformerReceiveDamage;
        public LayerMask m_oExcludeLayersFromColliders;
    }
    /// <summary>
    /// Passed to calculateMove; its skill action is reset in setup and cleaned in deactivate like
    /// the others.
    /// </summary>
    public OnReceiveDamageColliding m_oOnReceiveDamageColliding;
           
    public bool m_bPassThrough = false;
    /// <summary>
    /// Copied into every Move built by createNewMove.
    /// </summary>
    public int m_iBounces = 0;
    public bool m_bStumbles = false;
    /// <summary>
    /// Only takes effect together with m_bPassThrough (see isCrossing and the checks at the end of
    /// calculateStep).
    /// </summary>
    public int m_iMaxCrossableEntities = 0; // Max number of entities can be crossed over

    public bool m_bCheckOwnerCollisions = false; // Check collisions when the performer != owner
    
    /// <summary>
    /// Selects the three-ray path in calculateStep, preview and doStep instead of the regular
    /// calculateMove/previewMove.
    /// </summary>
    public bool m_bUse3Rays = false;
    /// <summary>
    /// Lets a non-AI user toggle the move height between 0 and 3 with the change-height input
    /// during calculateStep.
    /// </summary>
    public bool m_bUseHeight = false;

    public eEntityLocation m_eEntityMovingLocation;

    /// <summary>
    /// The three event holders are handed to Move.startMove.
    /// </summary>
    [Header("events")]
    public GameObject m_oOnStartEvents;
    public GameObject m_oOnBounceEvents;
    public GameObject m_oOnFinishEvents;
    
    public ActionEvents m_oActionEvents = new ActionEvents();

    /// <summary>
    /// When set, doStep turns the performer's visual to face the target on the XZ plane.
    /// </summary>
    public bool m_bOrientedToTarget = false;
        
    public bool m_bDontFace = false;
    /// <summary>
    /// Skips the end-point overlap test that calculateStep otherwise runs for non-projectile moves.
    /// </summary>
    public bool m_bForceUncheckingOverlapping = false;

    /// <summary>
    /// After a missed or dodged move, the target becomes the obstacle actually hit if it passes the
    /// target filter; otherwise it is emptied.
    /// </summary>
    public bool m_bMissSetsTargetEmpty = false;

    /// <summary>
    /// Adds the performer's Move modifier to whatever distance calculateStep derived.
    /// </summary>
    public bool m_bApplyMoveModifiers = false;


    /// <summary>
    /// Also forwarded to startMove; when false, calculateStep recalculates covers after each
    /// successful move calculation.
    /// </summary>
    public bool m_bDontCheckCoversOnEnd = false;
    
    public bool m_bDontTrace = false;
    /// <summary>
    /// Passed to calculateMove; when the owner moves another entity, it also makes calculateStep
    /// use the fixed or to-target distance instead of the push/throw table.
    /// </summary>
    public bool m_bMoveAround = false;

    /// <summary>
    /// Resolved in checkStrings; while null or empty the step counts as invalid and most methods
    /// return early.
    /// </summary>
    private Target m_oTarget = null;

    /// <summary>
    /// A value whose first character is 't' names one of the skill's targets; any other value goes
    /// through GameUtils.parseEntity.
    /// </summary>
    public string m_sPerformer = "self";
    public string m_sTarget = "t1";

    /// <summary>
    /// Created lazily by getCurrentMove and dropped by cleanStep, so the next access builds a fresh
    /// Move.
    /// </summary>
    [NonSerialized]
    public Move m_oMove = null;

    /// <summary>
    /// m_bMoveStarted is set by doStep; m_bEnd marks the move as over while update waits for the
    /// remaining timeline events.
    /// </summary>
    private bool m_bMoveStarted = false;
    private bool m_bStumbling = false;
    private bool m_bEnd = false;

    /// <summary>
    /// Either 0 (ground) or 3 (raised), toggled in calculateStep and reset by cancelStep.
    /// </summary>
    private float m_fCurrentHeight = 0;

    /// <summary>
    /// Filters for entities that the end-point overlap test in isInAnObstacle ignores.
    /// </summary>
    public List<SkillTargetFilterList> m_aoExceptObstacleTargets = new List<SkillTargetFilterList>();

    /// <summary>
    /// Collects preview UI objects for a single preview call before they are handed to the skill.
    /// </summary>
    private List<GameObject> m_aoTempUIElements = new List<GameObject>();
    /// <summary>
    /// Reused buffer for isInAnObstacle, cleared on every call to avoid reallocating.
    /// </summary>
    private List<GameEntity> m_aoException = new List<GameEntity>(20);

    ///////

    public override void activate()
    {
        // An invalid step returns before base.activate, so the move flags keep their previous
        // values.
        if (!checkIfStepValid())
        {
            return;
        }

        m_bMoveStarted = false;
        m_bEnd = false;

        base.activate();
    }

    public override void deactivate()
    {
        base.deactivate();

        if(m_oPerformer != null)
        {
            // -1 is written as the performer's last velocity once the step deactivates.
            m_oPerformer.m_fLastVelocity = -1;
        }

        if (m_oSkillActionOnHit != null)
        {
            m_oSkillActionOnHit.cleanTargets();
        }

        if (m_oSkillActionOnBounce != null)
        {
            m_oSkillActionOnBounce.cleanTargets();
        }

        if (m_oOnReceiveDamageColliding.m_oSkillActionOnPerformerReceiveDamage != null)
        {
            m_oOnReceiveDamageColliding.m_oSkillActionOnPerformerReceiveDamage.cleanTargets();
        }

        if(m_oRepel.m_oRepelSkillAction != null)
        {
            m_oRepel.m_oRepelSkillAction.cleanTargets();
        }
        if(m_oSphereCast.m_oSkillActionOnSphereCast != null)
        {
            m_oSphereCast.m_oSkillActionOnSphereCast.cleanTargets();
        }
    }

    public override bool checkIfStepValid()
    {
        return m_oTarget != null && !m_oTarget.isEmpty()
               && m_oPerformer != null;
    }

    public override void setup()
    {
        // setup runs once per setup cycle; the guard also keeps the Move built below from being
        // replaced on repeated calls.
        if (m_bSetupDone)
        {
            return;
        }

        base.setup();

        if (!checkIfStepValid())
        {
            return;
        }

        // Each setup builds a new Move and registers it with the skill, replacing any previous
        // one.
        createNewMove();

        // Rotation is used when a fixed distance is set or when the owner moves someone else,
        // because then the end point is not simply the clicked position.
        m_oTarget.m_bUsesRotation = m_fDistance > 0 || isMovingOtherEntity();

        m_fCurrentHeight = 0;

        if (m_oSkillActionOnHit != null)
        {
            m_oSkillActionOnHit.setNotCalculated();
        }

        if (m_oSkillActionOnBounce != null)
        {
            m_oSkillActionOnBounce.setNotCalculated();
        }

        if (m_oRepel.m_oRepelSkillAction != null)
        {
            m_oRepel.m_oRepelSkillAction.setNotCalculated();
        }

        if (m_oSphereCast.m_oSkillActionOnSphereCast != null)
        {
            m_oSphereCast.m_oSkillActionOnSphereCast.setNotCalculated();
        }
        if(m_oOnReceiveDamageColliding.m_oSkillActionOnPerformerReceiveDamage != null)
        {
            m_oOnReceiveDamageColliding.m_oSkillActionOnPerformerReceiveDamage.setNotCalculated();
        }
    }

    public override void checkStrings()
    {
        base.checkStrings();

        if (m_oPerformer == null)
        {
            return;
        }
        
        // An empty target name leaves m_oTarget unchanged and logs an error.
        if (!Utils.isNullOrEmpty(m_sTarget))
        {
            // Names not starting with 't' get their own Target filled from the parsed entity; 't'
            // names share the skill's Target object directly.
            if(m_sTarget[0] != 't')
            {
                m_oTarget = new Target();
                m_oTarget.initialize(m_oOwner, m_oSkill);
                m_oTarget.setTargetsList(GameUtils.parseEntity(m_sTarget, m_oSkill, m_oHolder, m_oOwner));
            }
            else
            {
                m_oTarget = m_oSkill.getTarget(m_sTarget);
            }
        }
        else
        {
            Deb.logError("STEP MOVE in " + m_oSkill.name + " needs a Target");
        }
    }

    public override void choosePerformer()
    {
        GameEntity oEntityTemp;

        // For a skill target name, the first entity in that target's list becomes the performer.
        if (m_sPerformer[0] == 't')
        {
            oEntityTemp = m_oSkill.getTarget(m_sPerformer).getFirstTargetFromList();
        }
        else
        {
            oEntityTemp = GameUtils.parseEntity(m_sPerformer, m_oSkill, m_oHolder, m_oOwner);
        }

        setPerformer(oEntityTemp);
    }

    public override void cleanCurrentPerformer()
    {
        if (m_oPerformer != null)
        {
            if (m_oMove != null)
            {
                // Passing true avoids creating a Move only in order to clean it.
                Move oMove = getCurrentMove(true);
                if (oMove != null)
                {
                    oMove.cleanPreviousCalculations(false, true);
                }
            }
            if ((m_oPerformer != null) && (m_oPerformer.m_oPropellable != null))
            {
                m_oPerformer.m_oPropellable.setMovingLocationToNone();
            }
        }
        base.cleanCurrentPerformer();
    }

    public override void onChangePerformer()
    {
        base.onChangePerformer();

        // Rebinds an existing Move to the new performer; does nothing when no Move exists yet.
        getCurrentMove(true)?.setEntity(m_oPerformer);
    }

    public override void calculateStep()
    {
        if (!checkIfStepValid())
        {
            return;
        }

        base.calculateStep();

        // Pressing either change-height action flips the height: 0 becomes 3 and 3 becomes 0. When
        // moving another entity, the flip happens only if the owner can pick it up; otherwise a
        // "too big" popup is shown and the height stays.
        if (m_bUseHeight && !m_bIsAI && hasChangedSizeForward())
        {
            bool bContinue = false;

            if (isMovingOtherEntity())
            {
                if (canBeThrowed())
                {
                    bContinue = true;
                }
                else
                {
                    SceneSingleton<PopUpManager>.Instance.setCursorPop(Utils.getTranslation("target_tooBig", "combat"), false);
                }
            }
            else
            {
                bContinue = true;
            }

            if(bContinue)
            {
                m_fCurrentHeight = m_fCurrentHeight == 0 ? 3 : 0;
            }
        }

        Move oMove = getCurrentMove(false);

        // Height 0 keeps the performer's own location; any positive height moves it through the
        // air.
        if (m_fCurrentHeight == 0)
        {
            m_oPerformer.m_oPropellable.EntityMovingLocation = m_oPerformer.m_eEntityLocation;
        }
        else if (m_fCurrentHeight > 0)
        {
            m_oPerformer.m_oPropellable.EntityMovingLocation = eEntityLocation.Air;
        }
        

        if (!m_oTarget.m_bFree)
        {
            m_oMoveProperties.m_oEntity = m_oTarget.getFirstTargetFromList();
        }

        Vector2 vStep = m_oPerformer.getPosition(false);
        Vector2 vTargetPosition = m_oTarget.getPosition();
        Vector2 vDirection = (vTargetPosition - vStep).normalized;

        float fDistance;
        float fHeight = 0;
        // Push/throw distance comes from the strength table. For example, skill strength 2, owner
        // strength 3 and a grounded target of size 4 give 2 + 3 - 4 = 1. Throws read both distance
        // and height from the table, while pushes read distance only, leaving the height at 0.
        if (isMovingOtherEntity() && !m_bMoveAround)
        {
            float fStrength = getStrengthDifference(m_oSkill.m_fSkillStrength, m_oOwner, m_oPerformer);
            if (m_fCurrentHeight > 0)
            {
                fDistance = SceneSingleton<CommonStats>.Instance.m_oPushThrowTable.getThrowDistance(fStrength);
                fHeight = SceneSingleton<CommonStats>.Instance.m_oPushThrowTable.getThrowHeight(fStrength);
            }
            else
            {
                fDistance = SceneSingleton<CommonStats>.Instance.m_oPushThrowTable.getPushDistance(fStrength);
            }

            // The PushDistance modifier is added only to a positive table distance, so a zero
            // result does not turn into a push.
            if (fDistance > 0)
            {
                fDistance += m_oOwner.m_oModifiers.getEffectValue(eModifierStat.PushDistance);
            }
            // With a non-zero m_fDistance the result is capped by the distance to the target: a
            // table value of 7 with the target 5 away gives 5.
            if (m_fDistance != 0)
                fDistance = Mathf.Min(Utils.distance(vStep, vTargetPosition), fDistance);
        }
        else
        {
            // Self-moves travel exactly to the target when m_fDistance is about 0, or else the
            // fixed m_fDistance along the same direction.
            if (Utils.approximately(m_fDistance, 0f)) fDistance = Utils.distance(vStep, vTargetPosition);
            else fDistance = m_fDistance;
            fHeight = m_fCurrentHeight;
        }

        if (m_bApplyMoveModifiers)
        {
            fDistance += m_oPerformer.m_oModifiers.getEffectValue(eModifierStat.Move);
        }

        oMove.setCensored(m_oPerformer);
        oMove.setSkill(m_oSkill);

        // Unless owner collisions are requested, the owner is censored like the performer, so a
        // pushed entity does not collide with whoever pushed it.
        if (!m_bCheckOwnerCollisions)
        {
            oMove.addCensored(m_oOwner);
        }

        if (m_bUse3Rays)
        {
            oMove.calculateMove3Rays(vStep, m_oTarget.getFirstTargetFromList(), m_oSkillActionOnHit);
        }
        else
        {
            // The OnStartMove event skill is previewed before the path is calculated; the
            // OnEndMove event skill follows only when a move was actually produced.
            if(m_oPerformer.m_oSkills != null)
            {
                m_oPerformer.m_oSkills.calculateOrPreviewEventSkill(eOnEventSkillType.OnStartMove);
            }

            oMove.calculateMove(
                               vStep,
                               vDirection,
                               fHeight,
                               !m_bDontCollision,
                               m_oTeleport,
                               m_bMoveAround,
                               m_bPassThrough,
                               fDistance,
                               m_iBounces,
                               m_fStopAngle,
                               m_oSkillActionOnHit,                                                       
                               m_oSkillActionOnBounce,
                               m_oOnReceiveDamageColliding,
                               isCrossing(),
                               m_oRepel,
                               m_oSphereCast,
                               m_oMoveProperties,
                               true);

            if(oMove.hasMoveCalculated())
            {
                if(!m_bDontCheckCoversOnEnd)
                {
                    StateMachineSingleton<CombatManager>.Instance.reCalculateCovers();
                }

                if (m_oPerformer.m_oSkills != null)
                {
                    m_oPerformer.m_oSkills.calculateOrPreviewEventSkill(eOnEventSkillType.OnEndMove);
                }
            }
        }

        // Check if the target position has changed
        if (m_oTeleport.m_bTeleport && m_oTeleport.hasTeleportCollision())
        {
            // A teleport with end-collider checks may land short of the cursor, so the cursor is
            // moved to the last computed path point.
            if ((getCurrentMove(false).m_avPathPoints.Count > 0))
            {
                m_oTarget.setCursorPosition(getCurrentMove(false).m_avPathPoints[getCurrentMove(false).m_avPathPoints.Count - 1]);
            }
        }

        
        // Target allowed?
        if (!m_bIsAI || AIManager.CALCULATING_SKILL)
        {
            // Crossable entities            
            if (m_bPassThrough)
            {
                // Each collided entity is checked in order: an index at or past the limit (with a
                // limit of 2, the third entity, index 2) or an entity the skill can't hit again
                // forbids the target and stops calculation at once.
                if (m_iMaxCrossableEntities > 0)
                {
                    for (int i = 0; i < oMove.m_aoCollisionedTargets.Count; ++i)
                    {
                        Move.CollisionedTarget oTarget = oMove.m_aoCollisionedTargets[i];
                        if (i >= m_iMaxCrossableEntities || 
                            ((oTarget.m_oEntity != null) && m_oSkill.isTargetUnavailableFromRepeating(oTarget.m_oEntity)))
                        {
                            m_oTarget.setForbid(true, getForbidKeyReason(), this);
                            return;
                        }
                    }
                }                
            }
            else if(!m_bForceUncheckingOverlapping && !m_oPerformer.isProjectile() && !oMove.m_bFallingInZoneOrTrigger)
            {
                // Also runs with a false result, which clears a previous overlap forbid.
                bool bForbid = isInAnObstacle(m_aoExceptObstacleTargets);

                m_oTarget.setForbid(bForbid, getForbidKeyReason(), this);
                

                if (bForbid)
                {
                    Deb.logWarning("Move: Performer over Target -> tell Rowan");
                }
            }             
        }
    }

    public override void preview()
    {
        if(!checkIfStepValid())
        {
            return;
        }

        base.preview();

        Move oMove = getCurrentMove(false);
        
        if (m_bUse3Rays)
        {
            oMove.preview3Rays(m_aoTempUIElements, m_oTarget.getFirstTargetFromList(), m_oOwner, gameObject);
        }
        else
        {
            if (m_bUseHeight && !m_bIsAI)
            {                
                if(!isMovingOtherEntity() || canBeThrowed())
                    SceneSingleton<CursorManager>.Instance.setCursorHeight();
            }
            
            // The forbidden-click state and the current height shape the drawn path; the sphere
            // radius is drawn only when sphere casting is enabled.
            oMove.previewMove(Target.ForbiddenClick,
                              m_aoTempUIElements,
                              m_oOwner,
                              m_bPassThrough,
                              m_oSphereCast.m_bSphereCast ? m_oSphereCast.m_fSphereCastRadius : -1,
                              m_fCurrentHeight,
                              m_bDontCollision);
        }

        // Si no està al final del move vol dir que estàs colisionant amb un entity
        if (!m_oTarget.m_bFree)
        {
            // A target that is not free but whose move stops early shows a warning cursor.
            if (oMove.isHittingObstacle())
            {
                SceneSingleton<CursorManager>.Instance.setCursorWarning();
            }
        }

        // Ownership of this preview's UI passes to the skill, and the local list is emptied so the
        // next preview starts clean.
        m_oSkill.m_aoUITempInstancesPreviews.AddRange(m_aoTempUIElements);
        m_aoTempUIElements.Clear();
    }

    public override void trace()
    {
        if (!checkIfStepValid())
        {
            return;
        }

        base.trace();

        Vector2 vStep = m_oPerformer.getPosition(false);

        // The target cursor may have been moved to the teleport landing point, so the move is
        // recalculated before the line is drawn.
        if (m_oTeleport.m_bTeleport && m_oTeleport.hasTeleportCollision())
        {
            calculateStep(); // Recalculates the move in case we need to check collisions when teleporting
        }

        Vector2 vTargetPosition = m_oTarget.getPosition();
        Vector2 vDirection = (vTargetPosition - vStep).normalized;

        float fDistance = Utils.approximately(m_fDistance, 0f) ? Utils.distance(vStep, vTargetPosition)
                                                                  : m_fDistance;

        // The trace is a straight segment from the start along the target direction; bounces and
        // push/throw distances are not reflected in it.
        Vector2 vEndPosition = vStep + vDirection * fDistance;

        if (!m_bDontTrace)
        {
            // Uses the first pooled UI object of the target as the path line and registers it with
            // the skill's trace instances.
            PathLine oPathLine = m_oTarget.getPoolUI(true)[0].GetComponent<PathLine>();
            m_oSkill.m_aoUIInstancesTrace.Add(oPathLine.gameObject);
            GameUtils.setLinePath(oPathLine, Utils.posXZ(m_oPerformer), m_oPerformer.getRadius(true));
            GameUtils.updateLinePath(oPathLine, Utils.posXZ(m_oPerformer), m_oPerformer.getRadius(true),
                                     new List<Vector2>() { vStep, vEndPosition }
                                    );
            GameUtils.addTrace(oPathLine.gameObject, false, Utils.posXZ(m_oPerformer));
        }

        if (m_oPerformer != null)
        {
            if (m_oPerformer.m_oPropellable != null)
            {
                // Clears the moving location set during calculateStep, since tracing does not move
                // anything.
                m_oPerformer.m_oPropellable.setMovingLocationToNone();
            }
        }
        
    }

    public override void doStep()
    {
        base.doStep();

        Move oMove = getCurrentMove(false);
        oMove.setEntity(m_oPerformer);
        // The Move is reset and rebound to the current performer before starting, since
        // calculations may have run for a different performer.
        oMove.resetMove();

        if (m_bUse3Rays)
        {
            GameEntity oTargetEntity = m_oTarget.getFirstTargetFromList();
            // Three-ray moves are recalculated right before starting and the skill's steps and
            // previews reset, because the target object may have moved or been removed.
            calculateStep(); // Recalculates moves just in case. The user might have moved or removed the object
            m_oSkill.resetStepsAndPreviews(false);
            oMove.readyToMove3Rays(oTargetEntity, m_oSkillActionOnHit, m_oOwner);
        }

        if(m_oPerformer.m_oSkills != null)
        {
            m_oPerformer.m_oSkills.checkOnEventSkill(eOnEventSkillType.OnStartMove);
        }

        // Teleports start with float.MaxValue speed instead of m_fSpeed.
        oMove.startMove(m_oTeleport.m_bTeleport ? float.MaxValue : m_fSpeed,
                        m_oOnStartEvents,
                        m_oOnBounceEvents,
                        m_oOnFinishEvents,
                        m_oActionEvents,
                        m_bDontFace, m_bDontCheckCoversOnEnd);

        m_bMoveStarted = true;

        if (m_bOrientedToTarget)
        {
            Vector2 vDirection = m_oTarget.getPosition() - m_oPerformer.getPosition(false);
            if (m_oPerformer.m_oCharacterVisual)
                m_oPerformer.m_oCharacterVisual.transform.rotation = Quaternion.LookRotation(Utils.toVector3xz(vDirection), Vector3.up);
        }
    }

    public override void update()
    {
        // Only an invalid step that has not yet started finishes at once; after doStep, losing the
        // target does not stop the move.
        if(!m_bMoveStarted && !checkIfStepValid())
        {
            m_bFinished = true;
            return;
        }

        base.update();

        // After the move ends, the step finishes immediately without a timeline, or once every
        // timed event has fired.
        if (m_bEnd)
        {
            if (m_oTimeline == null)
            {
                m_bFinished = true;
            }
            else
            {
                m_oTimeline.update();
                if (m_oTimeline.m_iTimedEventsLeft <= 0)
                {
                    m_bFinished = true;
                }
            }
        }
        else
        {
            if (m_bStumbling)
            {
                // While stumbling, the step waits until the performer is gone or no longer acting,
                // then enters the ending phase.
                if (m_oPerformer == null || !m_oPerformer.isActing(true, false))
                {
                    m_bStumbling = false;
                    m_bEnd = true;
                }
            }
            else
            {
                if (!m_bMoveStarted)
                {
                    if (m_oTimeline == null)
                    {
                        doStep();
                    }
                    else
                    {
                        m_oTimeline.update();                        
                        // With a timeline, the move starts only once the timeline has no PlayStep
                        // component and all its timed events are used up.
                        if (m_oTimeline.GetComponent<PlayStep>() == null && m_oTimeline.m_iTimedEventsLeft <= 0)
                        {
                            doStep();
                        }
                    }
                }

                // Checked again after doStep, so the move gets its first update in the same frame
                // it starts.
                if (m_bMoveStarted)
                {
                    bool bEnd = false;
                    Move oMove = getCurrentMove(false);

                    oMove.updateMove();

                    // A performer removed during the update ends the step without the usual
                    // end-of-move handling.
                    if (m_oPerformer == null)
                    {
                        m_bEnd = true;
                        return;
                    }

                    if (oMove.m_bEndedMove)
                    {
                        bEnd = true;

                        // Projectiles skip the idle animation, trace and OnEndMove event that
                        // characters get when a move ends.
                        if (!m_oPerformer.isProjectile())
                        {
                            m_oPerformer.m_oVisual.playAnimationIdle(0f);

                            if (m_oPerformer.m_oCombat.isAlive())
                            {
                                m_oPerformer.showTrace(true);
                            }
                            if (m_oPerformer.m_oSkills != null)
                            {
                                m_oPerformer.m_oSkills.checkOnEventSkill(eOnEventSkillType.OnEndMove);
                            }
                        }
                        
                        if (oMove.m_bDodgedOrMiss && m_bMissSetsTargetEmpty)
                        {
                            if(oMove.m_oObstacleHit != null && m_oTarget.checkThisTargetAsFilter(oMove.m_oObstacleHit))
                            {
                                m_oTarget.setTarget(oMove.m_oObstacleHit);
                            }
                            else
                            {
                                m_oTarget.setEmpty();
                            }
                        }
                    }

                    if (bEnd)
                    {
                        // The performer is put back as a nav mesh obstacle and paths are reset,
                        // because its position has changed.
                        if (!m_bStumbling)
                        {
                            m_bEnd = true;
                            if (m_oPerformer.m_oCombat != null)
                            {
                                SceneSingleton<PathfindingManager>.Instance.enableNavMeshObstacle(m_oPerformer, true);
                                SceneSingleton<PathfindingManager>.Instance.resetPaths();
                            }
                        }

                        m_oSkill.hideSpawns(false, m_oPerformer);

                        // Moves that flag m_bStopSkills also stop the performer's current and
                        // saved skills.
                        if (oMove.m_bStopSkills)
                        {
                            m_oPerformer.stopMoveAndSkills(false, false, true);
                            m_oPerformer.stopSavedSkills();
                        }
                    }
                }
            }
        }
    }

    public override void cleanStep()
    {
        base.cleanStep();

        cleanCurrentPerformer();
        // Dropping the Move makes the next getCurrentMove build a new one.
        m_oMove = null;
    }

    public override void stopStep()
    {
        base.stopStep();
        
        if (m_oPerformer != null)
        {
            Move oMove = getCurrentMove(false);
            // Marking the move ended stops further updates of the Move.
            oMove.m_bEndedMove = true;

            // A move interrupted mid-way gets the same end handling that update applies on normal
            // completion, except that a miss always empties the target.
            if (m_bMoveStarted && !m_bEnd)
            {
                m_oPerformer.m_bPerformingAction = false;
                if (!m_oPerformer.isProjectile())
                {
                    m_oPerformer.m_oVisual.playAnimationIdle(0f);

                    if (m_oPerformer.m_oCombat.isAlive())
                    {
                        m_oPerformer.showTrace(true);
                    }

                    if (m_oPerformer.m_oSkills != null)
                    {
                        m_oPerformer.m_oSkills.checkOnEventSkill(eOnEventSkillType.OnEndMove);
                    }
                }

                if (oMove.m_bDodgedOrMiss && m_bMissSetsTargetEmpty)
                {
                    m_oTarget.setEmpty();
                }
            }
        }        
    }

    public override void cancelStep()
    {
        base.cancelStep();
        // Height returns to ground level so the next use of the skill starts at 0.
        m_fCurrentHeight = 0;

        cleanCurrentPerformer();        
    }

    public override string getForbidKeyReason()
    {
        // Called after a forbid is decided. For crossing moves the reasons are checked in order:
        // more collided entities than allowed (max 2 with 3 hit gives "crossing"), then the first
        // collided entity being unavailable for repeating. Non-crossing moves report overlapping.
        if (m_bPassThrough)
        {
            Move oMove = getCurrentMove(false);
            if (oMove.m_aoCollisionedTargets.Count > m_iMaxCrossableEntities)
            {
                return "crossing";
            }
            else if (m_oSkill.isTargetUnavailableFromRepeating(oMove.m_aoCollisionedTargets[0].m_oEntity))
            {
                return "repeating";
            }
            else
            {
                return "invalidEntity";
            }            
        }

        return "overlapping";
    }

    /// <summary>
    /// Tests whether the performer's final path point, at its radius, overlaps an obstacle.
    /// Entities matching the filters, all non-nav-meshable targets and the performer itself are
    /// excluded; an empty path returns false.
    /// </summary>
    public bool isInAnObstacle(List<SkillTargetFilterList> _aoTargetList)
    {
        Move oMove = getCurrentMove(false);

        if (oMove.m_avPathPoints.Count > 0)
        {
            m_aoException.Clear();
            if (!Utils.isNullOrEmpty(_aoTargetList))
            {
                m_aoException.AddRange(GameUtils.filterTargets(StateMachineSingleton<CombatManager>.Instance.getAllShapedEntitiesExceptZones(),
                                                               m_oPerformer, m_oOwner,
                                                               _aoTargetList, m_oSkill));
            }

            m_aoException.AddRange(StateMachineSingleton<CombatManager>.Instance.getAllNonNavMeshableTargets());
            m_aoException.Add(m_oPerformer);
            Vector2 vPerformerPosition = oMove.m_avPathPoints[oMove.m_avPathPoints.Count - 1];

            return GameUtils.isOverlappingObstacle(vPerformerPosition, m_oPerformer.getRadius(false), m_aoException);
        }

        return false;
    }

    /// <summary>
    /// Crossing needs both pass-through and a positive entity limit.
    /// </summary>
    private bool isCrossing()
    {
        return m_iMaxCrossableEntities > 0 && m_bPassThrough;
    }

    /// <summary>
    /// A null entity counts as hittable. Otherwise non-objects and non-characters, dead or
    /// underground entities are rejected, and a projectile performer also skips entities with
    /// projectile invulnerability or same-team ranged colliders.
    /// </summary>
    public bool checkEntityPrePreviewIfCanBeHit(GameEntity oGameEntityHit)
    {
        if (oGameEntityHit != null)
        {
            if (!oGameEntityHit.isObject() && !oGameEntityHit.isCharacter())
            {
                return false;
            }

            if (m_oPerformer.isProjectile() && oGameEntityHit.m_oModifiers.hasEffectOfType(eModifierStat.TeamProjectilesInvulnerable, false))
            {
                return false;
            }

            // Can't collide with dead entities
            if (oGameEntityHit.m_oCombat.isDead(true))
            {
                return false;
            }

            // Can't collide with underground entities
            if (oGameEntityHit.isUnderground())
            {
                return false;
            }

            // Projectiles shouldn't hit allies
            if (GameUtils.isAColliderFromSameTeamForProjectiles(m_oPerformer, oGameEntityHit.m_oCollidable.m_oColliderRanged, oGameEntityHit))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// True when any player pressed either height action this frame; the reverse action only flips
    /// the same toggle in calculateStep.
    /// </summary>
    private bool hasChangedSizeForward()
    {
        return (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("changeHeight"))
               || (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("changeHeightReverse"));
    }

    private bool hasChangedSizeBackwards()
    {
        return (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("changeHeightReverse"));
    }

    /// <summary>
    /// A projectile performer always counts as moving itself; otherwise any performer other than
    /// the owner is being pushed or thrown.
    /// </summary>
    private bool isMovingOtherEntity()
    {
        // projectile never is moving other entity
        if (m_oPerformer.isProjectile())
        {
            return false;
        }

        return m_oOwner != m_oPerformer;
    }

    private bool canBeThrowed()
    {
        return m_oOwner.canPickUp(m_oPerformer, m_oSkill.m_fSkillStrength);
    }

    /// <summary>
    /// The effective strength is skill strength plus owner strength minus the target's size, with
    /// airborne targets one size smaller; for example, 2 + 3 - (4 - 1) = 2.
    /// </summary>
    public static float getStrengthDifference(float _fStrength, GameEntity _oOwner, GameEntity _oTarget)
    {
        float fSize = _oTarget.m_oCollidable.getSize() - (_oTarget.isInAir(true) ? 1 : 0);
        return _fStrength + _oOwner.getStrength() - (fSize);
    }

    /// <summary>
    /// The new Move is bound to the performer, takes the stumble setting, and is registered with
    /// the skill before use.
    /// </summary>
    private void createNewMove()
    {
        Move oNewMove = new Move();
        oNewMove.setEntity(m_oPerformer);
        oNewMove.m_bStumbles = m_bStumbles;
        m_oMove = oNewMove;
        m_oSkill.createMove(oNewMove);
    }

    /// <summary>
    /// Passing true returns null when no Move exists instead of creating one.
    /// </summary>
    public Move getCurrentMove(bool _bDontCreateOne = false)
    {
        if (m_oMove == null)
        {
            if (!_bDontCreateOne)
            {
                createNewMove();
            }
        }           

        return m_oMove;
    }
}
