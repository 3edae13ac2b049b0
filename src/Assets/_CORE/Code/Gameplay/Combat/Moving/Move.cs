using System.Collections.Generic;
using System.Linq;
using Rewired;
using Rewired.Integration.UnityUI;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Assertions;
using UnityEngine.ParticleSystemJobs;
using UnityEngine.Profiling;
using UnityEngine.UI;


/// <summary>
/// Holds the state of one performer's move across both phases: fields written by the calculate
/// methods are read again by the preview and update methods, so a calculation has to run before
/// startMove and updateMove.
/// </summary>
[System.Serializable]
public class Move
{
    /// <summary>
    /// Entity that is cast from and moved; getOwnerIfProjectile maps it to its spawner when it is a
    /// projectile, and that owner is used as the attacker.
    /// </summary>
    [SerializeField] private GameEntity m_oPerformer = null;//Not actual performer, but the performer of the skillaction
    /// <summary>
    /// Walks the calculated path at run time; startMove replaces it with a fresh instance built
    /// from a copy of m_avPathPoints, and updateMove reads its position, distance and segmentIndex.
    /// </summary>
    private PathInterpolator m_oPathInterpolator = new PathInterpolator();
    /// <summary>
    /// Holds the origin of every calculation step in order, then the final end point; when a repel
    /// applies, the last origin is added a second time before the end. Point i is the start of the
    /// segment whose contact is the collision entry of step i.
    /// </summary>
    public List<Vector2> m_avPathPoints = new List<Vector2>();
    /// <summary>
    /// Filled through GameUtils.add on steps that collide; an entry with a null entity marks a wall
    /// or another hit that is not a living target.
    /// </summary>
    public List<CollisionedTarget> m_aoCollisionedTargets = new List<CollisionedTarget>();//entity and where the target has been collisioned
    /// <summary>
    /// Entities met by the optional sphere cast, each tagged with its step index and its distance
    /// from that step's origin, so updateMove can apply them when the performer gets there.
    /// </summary>
    public List<SphereCastTarget> m_aoSphereCastedTargets = new List<SphereCastTarget>();
    /// <summary>
    /// Passed to moveCast as the entity censor; it grows as the recursion hits entities and is
    /// emptied only by cleanPreviousCalculations or setCensored.
    /// </summary>
    private List<GameEntity> m_aoCensored = new(3 * 3);//represents entities already collided, not to count them again (player towards enemy)
    /// <summary>
    /// One entry per calculation step: the on-hit action when the step ends the move, otherwise the
    /// on-bounce action. An entry is null when the caller passed null.
    /// </summary>
    public List<SkillAction> m_aoSkillActions = new List<SkillAction>();
    /// <summary>
    /// First path segment whose end collision updateMove has not resolved yet; it moves up each
    /// frame so no contact is applied twice.
    /// </summary>
    private int m_iLastNextIndexToCheck = 0;
    /// <summary>
    /// Obstacles on the chosen ranged shot with their hit chances, copied from the best of the
    /// three origins and used in order by readyToMove3Rays.
    /// </summary>
    private List<GameUtils.ObstacleHit> m_aoObstaclesHit = new List<GameUtils.ObstacleHit>();
    /// <summary>
    /// Units per second along the path, multiplied by Time.deltaTime in each update.
    /// </summary>
    private float m_fSpeed;
    private bool m_bTeleport;
    private bool m_bMoveAround;
    /// <summary>
    /// Inverse of the collision flag given to calculateMove; together with teleport and move-around
    /// it decides whether triggers and zones are checked along the path.
    /// </summary>
    private bool m_bDontCollision;
    /// <summary>
    /// Colliders hit during the current calculation chain, given to moveCast so the next step does
    /// not collide again with the surface it just left.
    /// </summary>
    private List<Collider> m_aoCensoredColliders = new List<Collider>();
    /// <summary>
    /// Colliders whose entity has already granted projectile perks, plus that entity's main and
    /// ranged colliders; cleared at the start of each calculation, each ranged calculation and
    /// startMove, so preview and execution each grant once.
    /// </summary>
    private List<Collider> m_aoCensoredC = new List<Collider>();
    public bool m_bReceiveDamageOnHit; //attacker received this skillaction too if true
    /// <summary>
    /// Stored only on the first calculation step; the recursive steps pass this same object on.
    /// </summary>
    public StepMove.OnReceiveDamageColliding m_oOnReceiveDamageSkillAction; //skillaction received by the attacker who touch player
    public StepMove.Sphere m_oSphereCast;
    public StepMove.Repel m_oRepel;
    public StepMove.MoveProperties m_oMoveProperties;
    /// <summary>
    /// Supplies named targets for repel and the undodgeable flag; setSkill must have been called
    /// before isUndodgeable or the repel checks run.
    /// </summary>
    public Skill m_oSkill;
    /// <summary>
    /// Event objects played at the start of the move, at each resolved collision and when the move
    /// ends.
    /// </summary>
    private GameObject m_oOnStartEvents;
    private GameObject m_oOnBounceEvents;
    public GameObject m_oOnFinishEvents;
    private ActionEvents m_oActionEvents;
    /// <summary>
    /// Best ranged hit chance and its matching critical chance from calculateMove3Rays; reset to -1
    /// before each ranged calculation.
    /// </summary>
    private float m_fHitChanceTarget;
    private float m_fHitChanceTargetForCritic;
    /// <summary>
    /// Width of the dodge band that follows the hit band in readyToMove3Rays.
    /// </summary>
    private float m_fDodge;
    /// <summary>
    /// Index of the calculation step being built; updateMove reuses it for the segment whose
    /// collision it is resolving.
    /// </summary>
    private int m_iMoveCalculations;
    /// <summary>
    /// Set when the move stops inside a zone with colliders, at a trigger that stops movement, or
    /// at an entity that a moving trigger skill reacts to.
    /// </summary>
    public bool m_bFallingInZoneOrTrigger;
    private bool m_bDontFace;
    /// <summary>
    /// When true, updateMove skips the per-frame cover recalculation.
    /// </summary>
    private bool m_bDontCalculateCovers;
    public bool m_bStumbles;//Setted at the Step
    public bool m_bPassThrough;
    /// <summary>
    /// Ranged shots test this many parallel origins; the next constant sets their spacing as a
    /// multiple of the owner's radius (1.2 gives 1.2 radii).
    /// </summary>
    private const int RAYS_SHOT = 3;
    private const float RAYS_SHOT_EXTRA_RADIUS_100 = 1.2f;
    /// <summary>
    /// Set when a ranged roll misses the target, and when a collision resolved in updateMove is a
    /// wall or does not end in HIT; cleared by resetMove.
    /// </summary>
    public bool m_bDodgedOrMiss;
    public GameEntity m_oObstacleHit;//Only with 3-1 Ray, when a move touches an obstacle (cover or entity).
    /// <summary>
    /// Becomes true when the interpolator reaches the end, when the performer falls or enters
    /// quicksand, or when a contact fails; updateMove then stops advancing.
    /// </summary>
    public bool m_bEndedMove;
    public bool m_bStopSkills;
    /// <summary>
    /// Guards executeRepel so it runs only once per execution.
    /// </summary>
    private bool m_bRepelExecuted;
    
    public void setEntity(GameEntity _oEntity) => m_oPerformer = _oEntity;

    /// <summary>
    /// Clears only the ranged outcome flags; path, target lists and actions stay as they are.
    /// </summary>
    public void resetMove()
    {
        m_bDodgedOrMiss = false;
        m_oObstacleHit = null;
    }
    
    /// <summary>
    /// Computes one step of a preview move and recurses for the next. It casts from _vOrigin along
    /// _vDirection for _fDistanceLeft and picks an end point from the hit. It records the target
    /// and skill action for this step and previews their effects. Then it either finishes the path
    /// or calls itself from the end point with the reduced distance, the new bounce count and the
    /// new direction. _bStart must be true only on the first call, because it resets the lists and
    /// the counter that later steps add to.
    /// </summary>
    public void calculateMove(Vector2 _vOrigin, Vector2 _vDirection, float _fLaunchHeight, bool _bCollision, StepMove.TeleportProperties _oTeleport,
        bool _bMoveAround, bool _bPassThrough,
        float _fDistanceLeft, int _iBouncesLeft, float _fStopAngle, 
        SkillAction _oOnHitSkillAction, SkillAction _oOnBounceSkillAction,
        StepMove.OnReceiveDamageColliding _oOnReceiveDamageSkillAction, 
        bool _bCross, StepMove.Repel _oRepel, StepMove.Sphere _oSphereCast,  
        StepMove.MoveProperties _oProperties, 
        bool _bStart)
    {
        // Actions that can land through this move are flagged to add the attacker's collision
        // damage.
        if (_oOnHitSkillAction != null)
            _oOnHitSkillAction.m_bAddExtraAttackerCollidingDamage = true;

        if (_oOnBounceSkillAction != null)
            _oOnBounceSkillAction.m_bAddExtraAttackerCollidingDamage = true;
        
        // Remembers whether a receive-damage action exists, so that a later contact can set
        // m_bReceiveDamageOnHit.
        bool bOnReceiveDamageSkillAction = false;
        if(_oOnReceiveDamageSkillAction.m_oSkillActionOnPerformerReceiveDamage != null)
        {
            _oOnReceiveDamageSkillAction.m_oSkillActionOnPerformerReceiveDamage.m_bAddExtraAttackerCollidingDamage = true;
            bOnReceiveDamageSkillAction = true;
        }
        
        m_oSphereCast = _oSphereCast;
        m_oRepel = _oRepel;
        m_oMoveProperties = _oProperties;
        m_bPassThrough = _bPassThrough;
        // Reset on every step, so only the last step's contact decides whether the performer takes
        // its own damage.
        m_bReceiveDamageOnHit = false;
        m_bTeleport = _oTeleport.m_bTeleport;
        m_bMoveAround = _bMoveAround;
        m_bDontCollision = !_bCollision;
        if(_bStart)
        {
            // Starts at -1 so that the increment below makes the first step index 0.
            m_iMoveCalculations = -1;
            m_aoSkillActions.Clear();
            m_bFallingInZoneOrTrigger = false;
            m_bStopSkills = false;
            m_aoCensoredColliders.Clear();
            m_aoCensoredC.Clear();
            m_avPathPoints.Clear();
            m_aoCollisionedTargets.Clear();
            m_aoSphereCastedTargets.Clear();
            m_oOnReceiveDamageSkillAction = _oOnReceiveDamageSkillAction;
        }

        m_iMoveCalculations++;
        // Each step adds its origin, so path point i is the start of step i.
        m_avPathPoints.Add(_vOrigin);
        bool bIsBouncing = false;

        RaycastHit oHit = new RaycastHit();
        Vector2 vEndPoint;
        
        // The agent's height sets the capsule height; an entity without an agent is cast with zero
        // height, which makes the capsule a sphere.
        NavMeshAgent oNavMeshAgent = SceneSingleton<PathfindingManager>.Instance.getAgent(m_oPerformer);
        // A teleport casts only when it keeps collision, and nothing is cast when collision is
        // off; without a hit the step covers its whole remaining distance.
        bool bCollisioned = (!_oTeleport.m_bTeleport || _oTeleport.hasTeleportCollision()) && _bCollision && moveCast(ref oHit, _vOrigin, _vDirection, _fLaunchHeight, _fDistanceLeft, 
                                            m_aoCensored, 
                                            m_aoCensoredColliders, 
                                            oNavMeshAgent != null ? oNavMeshAgent.height : 0, _oTeleport.getLayerMaskExclusion());
        
        if (bCollisioned)
        {
            // Each hit uses up one bounce; a pass-through hit on a non-entity or a source gives it
            // back further down.
            _iBouncesLeft--;
            // The 3D hit normal and point are flattened to the xz plane to match the 2D path.
            Vector2 vNormal = Utils.xz(oHit.normal);
            Vector2 vNormalN = vNormal.normalized;
            Vector2 vCollisionedPosition = Utils.xz(oHit.point);
            // Recorded at once so that the next step ignores the surface just hit.
            m_aoCensoredColliders.Add(oHit.collider);
            StepTrigger oCollisionedTrigger = oHit.collider.GetComponentInParent<StepTrigger>();
            GameEntity oCollisionedEntity = oHit.collider.GetComponentInParent<GameEntity>();
            Zone oZone = oCollisionedEntity != null && oCollisionedEntity.isZone() ? oCollisionedEntity.m_oZone : null;
            
            
            // A walking performer that runs into a trigger or a zone stops there instead of
            // sliding on, unless it passes through.
            if (!m_oPerformer.isProjectile() && (oCollisionedTrigger != null || oZone != null) && !m_bPassThrough)
            {
                if (oZone != null)
                {
                    // Holes and quicksand put the end exactly on the contact point so the
                    // performer enters them. Other zones hold it back along the normal by
                    // getRadius(false) minus half of getRadius(true). Triggers hold it back by
                    // getRadius(false) less 0.01.
                    if (oZone.m_eZoneType == eZoneType.Hole)
                        vEndPoint = vCollisionedPosition;
                    else if(oZone.m_eZoneType == eZoneType.QuickSand)
                        vEndPoint = vCollisionedPosition;
                    else
                        vEndPoint = vCollisionedPosition + vNormalN * (m_oPerformer.getRadius(false) - m_oPerformer.getRadius(true)/2);
                }
                else
                    vEndPoint = vCollisionedPosition + vNormalN * (m_oPerformer.getRadius(false) - 0.01f);

                // Only zones with colliders and triggers that stop movement mark the move as
                // ending inside them.
                if ((oZone != null && oZone.hasColliders()) || (oCollisionedTrigger && oCollisionedTrigger.hasStop()))
                    m_bFallingInZoneOrTrigger = true;
            
                // In this method the flag ends the recursion and picks the on-hit action for the
                // step.
                bIsBouncing = true;
            }
            else
            {
                // bCont stays true unless a moving trigger skill claims the entity that was hit;
                // that claim ends the step the same way a trigger contact does.
                bool bCont = true;
                vEndPoint = Vector2.zero;
                if(oCollisionedEntity != null && !oCollisionedEntity.isSource())
                {
                    // An enabled trigger skill that reacts while moving, and that has not already
                    // previewed this entity, stops the performer in front of it; the first
                    // matching skill wins.
                    if (m_oPerformer.m_oSkills != null && m_oPerformer.m_oSkills.hasTriggerWhenMoving())
                    {
                        for(int i = 0; i < m_oPerformer.m_oSkills.m_aoAllSkills.Count; i++)
                        {
                            if(m_oPerformer.m_oSkills.m_aoAllSkills[i].enabled && m_oPerformer.m_oSkills.m_aoAllSkills[i].isTriggerSkillWhenMoving())
                            {
                                StepTrigger oTrigger = m_oPerformer.m_oSkills.m_aoAllSkills[i].getStepTrigger();
                                if(!oTrigger.m_aoTriggeredPreviewEntities.Contains(oCollisionedEntity) 
                                    && oTrigger.isEntityATargetFromTrigger(oCollisionedEntity, true))
                                {
                                    bIsBouncing = true;
                                    vEndPoint = vCollisionedPosition + vNormalN * (m_oPerformer.getRadius(false) - 0.01f);
                                    m_bFallingInZoneOrTrigger = true;
                                    bCont = false;
                                    break;
                                }   
                            }   
                        }
                    }
                }

                if (bCont)
                {   
                    // Contact with anything outside the excluded layers makes the performer
                    // receive its own damage action.
                    if (bOnReceiveDamageSkillAction && !Layers.isInMask(oHit.collider.gameObject.layer, m_oOnReceiveDamageSkillAction.m_oExcludeLayersFromColliders))
                        m_bReceiveDamageOnHit = true;
                    
                    // Passing through walls or sources does not use up a bounce.
                    if((oCollisionedEntity == null || oCollisionedEntity.isSource()) && m_bPassThrough)
                    {
                        _iBouncesLeft++;
                    }
                    
                    // With pass-through, the end is set off the contact point along the normal by
                    // getRadius(true) and the distance travelled is subtracted at once. Otherwise
                    // the end stops 0.01 short of the hit along the travel direction.
                    if(m_bPassThrough)
                    {
                        vEndPoint = vCollisionedPosition + vNormalN * m_oPerformer.getRadius(true);
                        _fDistanceLeft -= (vEndPoint - _vOrigin).magnitude;
                    }
                    else
                        vEndPoint = _vOrigin + _vDirection.normalized * (oHit.distance - 0.01f);
                
                    // Living non-NPC entities are recorded as targets and highlighted. Anything
                    // else, including dead entities and NPCs, is recorded as an entry with no
                    // entity.
                    if(oCollisionedEntity != null && !oCollisionedEntity.isNPC() && oCollisionedEntity.m_oCombat?.isAlive() == true)
                    {
                        //NPCs non important make them stop
                        GameUtils.add(m_aoCollisionedTargets, oCollisionedEntity, vCollisionedPosition);
                        oCollisionedEntity.showUIAsTargeted(true);
                    }
                    else
                    {
                        // The scene limit records nothing and sets the remaining distance to zero,
                        // which stops the recursion at the end check below.
                        if (!oHit.collider.CompareTag("sceneLimitsCollider"))
                        {
                            GameUtils.add(m_aoCollisionedTargets, null, vCollisionedPosition);
                        }
                        else
                        {
                            _fDistanceLeft = 0; //If sceneLimit do not move
                        }
                    }

                    // Custom bounce takes the signed angle between the way back to the origin and
                    // the surface normal. It maps the size of that angle through m_oBounceCurve,
                    // restores the sign, then rotates the back direction by the result and
                    // reverses it. This branch leaves the remaining distance and the stop flag as
                    // they were.
                    if (m_oMoveProperties.m_bCustomBounce)
                    {
                        Vector2 vOriginDir = (_vOrigin - vCollisionedPosition).normalized;
                        // Debug arrows: blue points back to the origin, red is the normal, and
                        // green is the result (yellow when the curve gives 0).
                        SceneSingleton<Deb>.Instance.draw2DArrow(vCollisionedPosition, vCollisionedPosition + vOriginDir, Color.blue, .25f);
                        SceneSingleton<Deb>.Instance.draw2DArrow(vCollisionedPosition, vCollisionedPosition + vNormalN, Color.red, .25f);
                        float fAngle = Vector2.SignedAngle(vOriginDir, vNormalN);
                        float fSign = fAngle < 0 ? -1 : 1;
                        fAngle = Mathf.Abs(fAngle);
                        float fRad = m_oMoveProperties.m_oBounceCurve.Evaluate(fAngle) * fSign;
                        Vector2 vResult = -vOriginDir.rotateClockwise(fRad);
                        _vDirection = vResult;
                        SceneSingleton<Deb>.Instance.draw2DArrow(vCollisionedPosition, vCollisionedPosition + vResult, fRad != 0 ? Color.green : Color.yellow, .25f);
                        
                    }
                    else
                    {
                        if(!_bPassThrough)
                        {
                            // vDir points from the end back to the origin. For steps shorter than
                            // 0.2 it falls back to the reversed travel direction, which avoids
                            // normalising an almost-zero vector.
                            Vector2 vDir = _vOrigin - vEndPoint;
                            if(vDir.magnitude < .2f)
                                vDir = -_vDirection;
                            else
                                vDir.Normalize();
                        
                            // The step stops when the way back lies within _fStopAngle of the
                            // normal, which is a near head-on hit. With 30, a hit 10° off the
                            // normal stops the move, while one 60° off slides on.
                            bIsBouncing = Mathf.Abs(Vector2.SignedAngle(vDir, vNormalN)) <= _fStopAngle;
                            
                            // Sliding: the new direction runs along the surface and is flipped if
                            // needed, so it stays within 90° of the old direction instead of
                            // turning back.
                            Vector2 vPerpendicular = Vector2.Perpendicular(vNormalN);

                            if (Vector2.Angle(vPerpendicular, _vDirection) > 90f)
                            {
                                vPerpendicular = -vPerpendicular;
                            }

                            _vDirection = vPerpendicular;
                        
                            _fDistanceLeft -= (vEndPoint - _vOrigin).magnitude;
                        }
                    }
                }
            }
        }
        else
        {
            // With no hit, the step runs the whole remaining distance along the given direction.
            vEndPoint = _vOrigin + _vDirection * _fDistanceLeft;
        }
    
        // After a short previous segment, a turn sharper than _fStopAngle is refused. This step's
        // origin and the last target entry are dropped, and the performer is left at the start of
        // that short segment, which ends the recursion.
        if (checkAngleFromShortMoves(vEndPoint, _fStopAngle))
        {
            m_avPathPoints.removeLast();
            m_aoCollisionedTargets.removeLast();
            m_oPerformer.setPreviewPosition(m_avPathPoints[m_avPathPoints.Count - 1]);
            return;
        }

        // The preview position moves to the end so that the checks below judge the performer from
        // there.
        m_oPerformer.setPreviewPosition(vEndPoint);
        // Slot m_iMoveCalculations of this list now belongs to this step.
        if(bIsBouncing)
        {
            m_aoSkillActions.Add(_oOnHitSkillAction);
        }
        else
        {
            m_aoSkillActions.Add(_oOnBounceSkillAction);
        }

        // Same-team projectile colliders crossed on this step grant their perks in preview.
        checkAddedPerksToProjectile(_vOrigin, vEndPoint, true);
        
        if (m_bReceiveDamageOnHit && !m_oPerformer.isProjectile())
        {
            // The static flag marks this calculation as a contact effect and is cleared right
            // after.
            SkillAction.m_bOnContactApplied = true;
            
            // Uses this step's target entry, which may have no entity (a wall).
            if (isCollisionTargetAvailable(false)) 
            {                
                m_oOnReceiveDamageSkillAction.m_oSkillActionOnPerformerReceiveDamage.setMovedEntity(m_oPerformer);
                m_oOnReceiveDamageSkillAction.m_oSkillActionOnPerformerReceiveDamage.calculateTarget(m_aoCollisionedTargets[m_iMoveCalculations].m_oEntity, 
                                                                                                     m_oPerformer, isUndodgeable());                
            }

            SkillAction.m_bOnContactApplied = false;
        }
        
        // Moving trigger skills get the already-hit entities added to their censor while the
        // step-by-step check runs, and have them removed again after it.
        if(m_oPerformer.m_oSkills?.hasTriggerSkill() == true)
        {
            for(int i = 0; i < m_oPerformer.m_oSkills.m_aoAllSkills.Count; i++)
            {
                if(m_oPerformer.m_oSkills.m_aoAllSkills[i].enabled && m_oPerformer.m_oSkills.m_aoAllSkills[i].isTriggerSkillWhenMoving())
                {
                    m_oPerformer.m_oSkills.m_aoAllSkills[i].getStepTrigger().m_aoCensoredEntities.AddRange(m_aoCensored);
                }   
            }
        }

        if (!m_oPerformer.isProjectile())
        {
            // Walking performers with collision, teleport or move-around have the triggers and
            // zones along this step previewed.
            if (!m_bDontCollision || m_bTeleport || m_bMoveAround)
            {
                GameUtils.calculateMovingBySteps(m_oPerformer, _vOrigin, vEndPoint, true, true, m_bTeleport);
            }
        }


        //Do not know why we add and remove the censored entities. Maybe crashes when do not do it for the other entities?
        if(m_oPerformer.m_oSkills?.hasTriggerSkill() == true)
        {
            for(int i = 0; i < m_oPerformer.m_oSkills.m_aoAllSkills.Count; i++)
            {
                if(m_oPerformer.m_oSkills.m_aoAllSkills[i].isTriggerSkillWhenMoving())
                {
                    Utils.remove(m_oPerformer.m_oSkills.m_aoAllSkills[i].getStepTrigger().m_aoCensoredEntities, m_aoCensored);
                }
            }
            
        }

        // This step's skill action is previewed against the entity it hit, skipping sources; for
        // projectiles the owner is the attacker.
        if (isCollisionTargetAvailable(true) && !m_aoCollisionedTargets[m_iMoveCalculations].m_oEntity.isSource())
        {
            if(!m_oPerformer.isProjectile())
            {
                m_aoSkillActions[m_iMoveCalculations].setMovedEntity(m_oPerformer);
            }
            m_aoSkillActions[m_iMoveCalculations].calculateTarget(getOwnerIfProjectile(), m_aoCollisionedTargets[m_iMoveCalculations].m_oEntity, isUndodgeable());
        }

        // A living target that was hit may be pushed: the push runs from the contact point through
        // the target's centre for the action's push distance.
        if (isCollisionTargetAvailable(true) && m_aoCollisionedTargets[m_iMoveCalculations].m_oEntity.m_oCombat.isAlive())
        {
            GameEntity oTarget = m_aoCollisionedTargets[m_iMoveCalculations].m_oEntity;
            SkillAction oSkillAction = bIsBouncing ? _oOnHitSkillAction : _oOnBounceSkillAction;
            if (m_bStumbles && canStumble(getOwnerIfProjectile(), oTarget, oSkillAction, true))
            {
                Vector2 vDir = (oTarget.getPosition(false) - m_aoCollisionedTargets[m_iMoveCalculations].m_vCollisionedPosition).normalized;
                Vector2 vDestinityStumble = m_aoCollisionedTargets[m_iMoveCalculations].m_vCollisionedPosition + vDir * oSkillAction.getPushDistance(getOwnerIfProjectile(), oTarget);
                StateMachineSingleton<CombatManager>.Instance.calculateStumble(oTarget, getOwnerIfProjectile(),
                    vDestinityStumble, oSkillAction.getPushDamage(getOwnerIfProjectile(), oTarget), oSkillAction.getStumbleStrength(getOwnerIfProjectile()));
            }
        }
        
        // The recursion stops when nothing was hit, when the hit stops the move, when bounces run
        // out (unless _bCross), or when less than 0.5 of distance is left. For example, 3.2 left
        // after a slide goes on, while 0.4 stops.
        if (!bCollisioned || bIsBouncing || (_iBouncesLeft <= 0 && !_bCross) || _fDistanceLeft < .5f)
        {
            // A valid repel is previewed from the final origin, and that origin is added again
            // before the end point.
            if (isRepelValid())
            {
                calculateRepel();
                executeRepel(true);
                m_avPathPoints.Add(_vOrigin);
            }
            
            m_avPathPoints.Add(vEndPoint);

            // Projectile modifiers granted during the preview are removed once the path is
            // finished.
            if (m_oPerformer.isProjectile())
            {
                getOwnerIfProjectile().m_oModifiers.deleteAllProjectileModifiers();
            }
        }
        else
        {
            // Otherwise the entity and collider just hit are censored, and the next step starts
            // from this end point with the new direction.
            GameEntity oEntity = oHit.collider.GetComponentInParent<GameEntity>();
            if (oEntity != null)
            {
                m_aoCensored.Add(oEntity);
            }

            m_aoCensoredColliders.Add(oHit.collider);
            calculateMove(vEndPoint, _vDirection, _fLaunchHeight, _bCollision, _oTeleport, _bMoveAround, _bPassThrough, _fDistanceLeft, _iBouncesLeft, _fStopAngle, 
                          _oOnHitSkillAction, _oOnBounceSkillAction, m_oOnReceiveDamageSkillAction, 
                          _bCross, m_oRepel,  m_oSphereCast, _oProperties, false);
        }
    }

    /// <summary>
    /// Valid only with a repel action whose push distance is positive and when both named entities
    /// resolve. Names starting with 't' are looked up among the skill's targets; other names are
    /// parsed as entities. An empty from-target name makes the repel invalid.
    /// </summary>
    private bool isRepelValid()
    {
        bool bTarget1Valid = false;
        if (m_oRepel != null &&
            m_oRepel.m_oRepelSkillAction != null && 
            m_oRepel.m_oRepelSkillAction.getPushDistance(getOwnerIfProjectile(), m_oPerformer) > 0)
        {
            
            if(!Utils.isNullOrEmpty(m_oRepel.m_sRepelFromTarget))
            {
                if(m_oRepel.m_sRepelFromTarget[0] != 't')
                    bTarget1Valid = GameUtils.parseEntity(m_oRepel.m_sRepelFromTarget, m_oSkill, m_oPerformer, getOwnerIfProjectile()) != null;
                else
                    bTarget1Valid = m_oSkill.getTarget(m_oRepel.m_sRepelFromTarget) != null;
            }

            if (bTarget1Valid && !Utils.isNullOrEmpty(m_oRepel.m_sRepelPerformer))
            {
                if (m_oRepel.m_sRepelPerformer[0] != 't')
                    return GameUtils.parseEntity(m_oRepel.m_sRepelPerformer, m_oSkill, m_oPerformer, getOwnerIfProjectile()) != null;
                else
                    return m_oSkill.getTarget(m_oRepel.m_sRepelPerformer) != null;
            }
        }

        return false;
    }

    private void calculateRepel()
    {
        // Stores the from-target's position as the point the performer is pushed away from; call
        // it only after isRepelValid has confirmed that the name resolves.
        if (m_oRepel.m_sRepelFromTarget[0] != 't')
            m_oRepel.m_vEndPosition = GameUtils.parseEntity(m_oRepel.m_sRepelFromTarget, m_oSkill, m_oPerformer, getOwnerIfProjectile()).getPosition(false);
        else
            m_oRepel.m_vEndPosition = m_oSkill.getTarget(m_oRepel.m_sRepelFromTarget).getPosition();
    }

    private void executeRepel(bool _bPreview)
    {
        // Pushes the named entity away from m_vEndPosition, the push distance measured from its
        // own current position; _bPreview chooses calculateStumble over executeStumble. It relies
        // on calculateRepel having set m_vEndPosition, which at run time still holds the value set
        // during preview.
        GameEntity oTarget;
        float fPushDistance = m_oRepel.m_oRepelSkillAction.getPushDistance(getOwnerIfProjectile(), m_oPerformer);
        // For a 't' name, the first entity of the skill's target list is the one pushed.
        if (m_oRepel.m_sRepelPerformer[0] != 't')
            oTarget = GameUtils.parseEntity(m_oRepel.m_sRepelPerformer, m_oSkill, m_oPerformer, getOwnerIfProjectile());
        else
            oTarget = m_oSkill.getTarget(m_oRepel.m_sRepelPerformer).getFirstTargetFromList();

        if (canStumble(getOwnerIfProjectile(), oTarget, m_oRepel.m_oRepelSkillAction, _bPreview))
        {
            Vector2 vDir = (oTarget.getPosition(false) - m_oRepel.m_vEndPosition).normalized;
            Vector2 vDestinityStumble = oTarget.getPosition(false) + vDir * fPushDistance;
            if (_bPreview)
            {
                StateMachineSingleton<CombatManager>.Instance.calculateStumble(oTarget, getOwnerIfProjectile(),
                    vDestinityStumble, m_oRepel.m_oRepelSkillAction.getPushDamage(getOwnerIfProjectile(), oTarget), 
                    m_oRepel.m_oRepelSkillAction.getStumbleStrength(getOwnerIfProjectile()));
            }
            else
                StateMachineSingleton<CombatManager>.Instance.executeStumble(oTarget, getOwnerIfProjectile(),
                    vDestinityStumble, m_oRepel.m_oRepelSkillAction.getPushDamage(getOwnerIfProjectile(), oTarget), 
                    m_oRepel.m_oRepelSkillAction.getStumbleStrength(getOwnerIfProjectile()));
        }
    }

    private bool isCollisionTargetAvailable(bool _bCheckEntity)
    {
        // True when the current step has a collision entry; with _bCheckEntity, that entry must
        // also hold an entity. The count check covers steps that recorded no entry.
        return !m_aoCollisionedTargets.isNullOrEmpty() && m_aoCollisionedTargets.Count > m_iMoveCalculations && m_aoCollisionedTargets[m_iMoveCalculations] != null 
               && (!_bCheckEntity || m_aoCollisionedTargets[m_iMoveCalculations].m_oEntity != null);
    }

    /// <summary>
    /// One candidate hit inside moveCast; the flag is true for capsule hits, which can block, and
    /// false for sphere-cast hits.
    /// </summary>
    private class MoveCast
    {
        public GameEntity m_oEntityCollided;
        public RaycastHit m_oHit;
        public bool m_bCollisionOrSphereCast;

        public MoveCast(GameEntity _oE, RaycastHit oHit, bool bCollisionOrSphereCast)
        {
            m_oEntityCollided = _oE;
            m_oHit = oHit;
            m_bCollisionOrSphereCast = bCollisionOrSphereCast;
        }
    }

    private int sortRayCastDistance(MoveCast _oA, MoveCast _oB)
    {
        // Orders candidates by distance, nearest first. When both start already touching (distance
        // about 0), sphere-cast hits come before capsule hits, so they stay ahead of the blocker.
        if (_oA.m_oHit.distance.approximately(0) && _oB.m_oHit.distance.approximately(0))
        {
            if(!_oA.m_bCollisionOrSphereCast && _oB.m_bCollisionOrSphereCast)
            {
                return -1;
            }
            else if(_oA.m_bCollisionOrSphereCast && !_oB.m_bCollisionOrSphereCast)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }
        
        if (_oA.m_oHit.distance < _oB.m_oHit.distance)
            return -1;
        else
            return 1;
    }

    /// <summary>
    /// Candidates of the current moveCast, cleared at the start of each call.
    /// </summary>
    private List<MoveCast> aoRaycastHitsCast = new List<MoveCast>();
    

    private RaycastHit[] aoRaycastHits = new RaycastHit[10];
    /// <summary>
    /// Holds the colliders that overlap the performer's capsule at the step origin;
    /// checkOverlappedCollider reads it.
    /// </summary>
    private Collider[] aoOverlapSphereColliders = new Collider[5];
    
    /// <summary>
    /// Finds the nearest blocking hit for one step, writes it to _oHit, and returns whether there
    /// is one. It gathers sphere-cast candidates (effects along the way) and capsule-cast
    /// candidates (blockers), keeps one per entity, and sorts them by distance. It checks blockers
    /// against the launch height, turns sphere-cast hits nearer than the blocker into
    /// SphereCastTargets, and lets stopping trigger skills claim an even nearer entity. The preview
    /// position is saved here and restored at the end, because those previews move it.
    /// </summary>
    private bool moveCast(ref RaycastHit _oHit, 
                          Vector2 _vOrigin, Vector2 _vDirection, float _fLaunchHeight, float _fDistance, 
                          List<GameEntity> _aoCensored, List<Collider> _aoCensoredC, 
                          float _fEntityHeight, LayerMask _oExcludeMask)
    {
        float fNearest = float.MaxValue;
        GameObject oClosestTarget = null;
        aoRaycastHitsCast.Clear();
        // Projectiles use their own collider mask; other performers also see triggers.
        int iMask = (int)(m_oPerformer.isProjectile() ? Layers.ms_maskCombatCollidersProjectiles : Layers.ms_maskCombatCollidersWithTriggers);
        List<GameEntity> aoEntitiesCollided = new List<GameEntity>();

        Vector3 v3 = (Vector3)m_oPerformer.getPosition(false);
        if (m_oSphereCast != null && m_oSphereCast.m_bSphereCast)
        {
            // Sphere-cast hits are kept only for entities that are not censored and that pass the
            // cast's filters.
            aoRaycastHits = Physics.SphereCastAll(Utils.toVector3xz(_vOrigin), m_oSphereCast.m_fSphereCastRadius, Utils.toVector3xz(_vDirection), _fDistance, iMask);
            for (int i = 0; i < aoRaycastHits.Length; i++)
            {
                GameEntity oEntity = aoRaycastHits[i].collider.GetComponentInParent<GameEntity>();
                if (oEntity != null && 
                    !_aoCensored.Contains(oEntity) && 
                    GameUtils.checkEntityInFilter(m_oSphereCast.m_aoSphereFilters, oEntity, getOwnerIfProjectile()))
                {
                    // A hit with distance 0 (already touching at the origin) gets its point
                    // replaced by the closest point on the entity's shape, and its distance is
                    // measured to that point.
                    if (aoRaycastHits[i].distance.approximately(0))
                    {
                        aoRaycastHits[i].point = Utils.toVector3xz(oEntity.m_oShapeC.m_oShape.getClosestPointFromShape(_vOrigin));
                        aoRaycastHits[i].distance = Vector2.Distance(aoRaycastHits[i].point.xz(), _vOrigin);
                    }
                    
                    // One candidate per entity: a second collider of the same entity replaces the
                    // first only when it is nearer.
                    if (aoEntitiesCollided.Contains(oEntity))
                    {
                        checkClosestCollider(oEntity, aoRaycastHits[i], false);
                    }
                    else
                    {
                        aoRaycastHitsCast.Add(new MoveCast(oEntity, aoRaycastHits[i], false));
                        aoEntitiesCollided.Add(oEntity);
                    }
                }
            }
        }
        // The entity list is reused for the capsule pass, so duplicates are merged within each
        // pass only.
        aoEntitiesCollided.Clear();
        // Colliders already overlapping the capsule at the origin; their cast hits are moved to
        // the origin below.
        aoOverlapSphereColliders = Physics.OverlapCapsule(Utils.toVector3xz(_vOrigin), 
                                        Utils.toVector3xz(_vOrigin) + Vector3.up * _fEntityHeight, m_oPerformer.getRadius(true), 
                                        iMask);
        
        
        aoRaycastHits = Physics.CapsuleCastAll(Utils.toVector3xz(_vOrigin), 
            Utils.toVector3xz(_vOrigin) + Vector3.up * _fEntityHeight, m_oPerformer.getRadius(true),
                Utils.toVector3xz(_vDirection), _fDistance, iMask);
        for (int i = 0; i < aoRaycastHits.Length; i++)
        {
            Collider oCollider = aoRaycastHits[i].collider;
            GameEntity oEntityCollided = oCollider.GetComponentInParent<GameEntity>();
            if (!_aoCensoredC.Contains(oCollider) && 
                (oEntityCollided == null || !_aoCensored.Contains(oEntityCollided))  &&
                !Layers.isInMask(oCollider.gameObject.layer, _oExcludeMask))
            {
                // Touching colliders become zero-distance hits at the origin with no normal.
                checkOverlappedCollider(oCollider, ref aoRaycastHits[i], Utils.toVector3xz(_vOrigin));
                
                // The entity's ranged collider is skipped as a blocker.
                if (oEntityCollided != null
                    && oEntityCollided.m_oCollidable?.m_oColliderRanged == oCollider)
                    continue;
                
                // Non-obstacles are dropped; colliders with no entity are never merged, so each
                // stays its own candidate.
                if (checkIfHitAnObstacle(oCollider, oEntityCollided))                                    
                {                    
                    if (aoEntitiesCollided.Contains(oEntityCollided))
                    {
                        checkClosestCollider(oEntityCollided, aoRaycastHits[i], true);
                    }
                    else
                    {
                        aoRaycastHitsCast.Add(new MoveCast(oEntityCollided, aoRaycastHits[i], true));
                        if(oEntityCollided != null)
                            aoEntitiesCollided.Add(oEntityCollided);
                    }
                }    
            }   
        }

        aoRaycastHitsCast.Sort(sortRayCastDistance);

        bool bRaycastValid = false;
        // Colliders reached at the launch height, used below to accept blockers when the performer
        // is launched.
        List<Collider> aoColliders = checkCollidersFromHeightHit(_vOrigin, _vDirection, _fDistance, _fLaunchHeight);
        for (int i = 0; i < aoRaycastHitsCast.Count; i++)
        {
            Collider oCollider = aoRaycastHitsCast[i].m_oHit.collider;
            GameEntity oEntityCollided = oCollider.GetComponentInParent<GameEntity>();
            if (aoRaycastHitsCast[i].m_bCollisionOrSphereCast)
            {
                // Blockers are checked again against the censors and the excluded layers.
                if (!_aoCensoredC.Contains(oCollider) && 
                    (oEntityCollided == null || !_aoCensored.Contains(oEntityCollided))  &&
                    !Layers.isInMask(oCollider.gameObject.layer, _oExcludeMask))
                {
                    bool bValid = false;
                    
                    // With no launch height every blocker counts. Otherwise it counts when it is
                    // the target whose height is ignored, when the height cast reached it, or when
                    // it still overlaps a capsule placed at the far end of the step.
                    if (_fLaunchHeight <= 0)
                    {
                        bValid = true;
                    }
                    else if (m_oMoveProperties.m_bIgnoreTargetHeight && oEntityCollided == m_oMoveProperties.m_oEntity)
                    {
                        bValid = true;
                    }
                    else if (aoColliders.Contains(oCollider))
                    {
                        bValid = true;                        
                    }
                    else
                    {
                        //Crear una linea paralela a la de la colision y comprobar si esta colisiona con alguna o en la misma posicion (que seria que ambas estan a la misma altura)
                        //Esto es por si el raycast produce la colision muy por debajo del objetivo como en los bordes                        
                        if (_fLaunchHeight > 0)
                        {
                            Vector3 v3NewOrigin = Utils.toVector3xz(_vOrigin) + Utils.toVector3xz(_vDirection) * _fDistance;
                            
                            Collider[] aoCols = Physics.OverlapCapsule(v3NewOrigin, v3NewOrigin + Vector3.up*_fEntityHeight, m_oPerformer.getRadius(true), iMask);
                            for (int j = 0; j < aoCols.Length; j++)
                            {
                                if (aoCols[j] == oCollider)
                                {
                                    bValid = true;
                                    break;
                                }
                            }
                        }
                    }

                    
                    
                    // With m_bMustOnlyCollideWithTarget, every other entity is thrown out.
                    if (m_oMoveProperties.m_bMustOnlyCollideWithTarget && oEntityCollided != m_oMoveProperties.m_oEntity)
                        bValid = false;
                    
                    // The sorted order together with checkDistanceWithNearest keeps the nearest
                    // valid blocker, and a trigger wins a tie.
                    if (bValid && checkDistanceWithNearest(aoRaycastHitsCast[i].m_oHit, fNearest))
                    {
                        fNearest = aoRaycastHitsCast[i].m_oHit.distance;
                        _oHit = aoRaycastHitsCast[i].m_oHit;
                        oClosestTarget = oCollider.gameObject;
                        bRaycastValid = true;
                    }
                }
            }
            else
            {
                // Once a valid blocker is found, each later sphere-cast candidate lies at or past
                // it and is removed, so it is never applied.
                if (bRaycastValid)
                {
                    aoRaycastHitsCast.RemoveAt(i);
                    i--;
                }
            }
        }

        
        // The remaining sphere-cast candidates are previewed from their hit point and stored with
        // this step's index and distance for updateMove; entities that are dead are skipped.
        for (int i = 0; i < aoRaycastHitsCast.Count; i++)
        {
            GameEntity oEntity = aoRaycastHitsCast[i].m_oHit.collider.GetComponentInParent<GameEntity>();
            if (!aoRaycastHitsCast[i].m_bCollisionOrSphereCast)
            {
                m_oPerformer.setPreviewPosition(aoRaycastHitsCast[i].m_oHit.point.xz());
                if(!oEntity.m_oCombat.isDead(true))
                {
                    m_oSphereCast.m_oSkillActionOnSphereCast.calculateTarget(m_oPerformer, oEntity, isUndodgeable());
                    m_aoSphereCastedTargets.Add(new SphereCastTarget(oEntity, m_iMoveCalculations, aoRaycastHitsCast[i].m_oHit.distance, aoRaycastHitsCast[i].m_oHit.point.xz()));
                }
            }
        }
        
        // A trigger skill that stops movement casts its area radius along the step; an eligible
        // entity nearer than the current blocker becomes the hit.
        if(m_oPerformer.m_oSkills?.hasTriggerSkill() == true)
        {
            for(int i = 0; i < m_oPerformer.m_oSkills.m_aoAllSkills.Count; i++)
            {
                if(m_oPerformer.m_oSkills.m_aoAllSkills[i].isInTriggerSkill())
                {
                    StepTrigger oStepTrigger = m_oPerformer.m_oSkills.m_aoAllSkills[i].getStepTrigger();

                    if (oStepTrigger.hasStop())
                    {
                        float fSphereRadius = oStepTrigger.m_oArea.m_oTargetFilter.m_oRadius.getLastRadius();
                        Vector3 v3Performer = Utils.toVector3xz(_vOrigin);
                        Vector3 v3Direction = Utils.toVector3xz(_vDirection);
                        RaycastHit[] aoRaycastHits = Physics.SphereCastAll(v3Performer, fSphereRadius, v3Direction, _fDistance,
                            (int)Layers.ms_maskCombatColliders);
                        for (int j = 0; j < aoRaycastHits.Length; j++)
                        {
                            if(aoRaycastHits[j].collider != null)
                            {
                                GameEntity oEntityCollided = aoRaycastHits[j].collider.GetComponentInParent<GameEntity>();
                                if (oEntityCollided != null && oEntityCollided != m_oPerformer && 
                                    !_aoCensored.Contains(oEntityCollided) && 
                                    !_aoCensoredC.Contains(aoRaycastHits[j].collider)
                                    && oStepTrigger.isEntityATargetFromTrigger(oEntityCollided, true, true)
                                    && aoRaycastHits[j].distance < fNearest)
                                {
                                    fNearest = aoRaycastHits[j].distance;
                                    _oHit = aoRaycastHits[j];
                                    oClosestTarget = aoRaycastHits[j].collider.gameObject;
                                    bRaycastValid = true;
                                }
                            }

                        }
                    }
                }
            }
        }
        
        // Restores the preview position saved at the start.
        m_oPerformer.setPreviewPosition((Vector2)v3);
        
        return oClosestTarget != null;
    }

    private void checkClosestCollider(GameEntity _oE, RaycastHit _oHit, bool bCollisionOrSphereCast)
    {
        // Finds the candidate of the same kind for this entity, swaps in _oHit if it is nearer,
        // and stops at the first match.
        for (int i = 0; i < aoRaycastHitsCast.Count; i++)
        {
            if (aoRaycastHitsCast[i].m_bCollisionOrSphereCast == bCollisionOrSphereCast && aoRaycastHitsCast[i].m_oEntityCollided == _oE)
            {
                if (checkDistanceWithNearest(_oHit, aoRaycastHitsCast[i].m_oHit.distance))
                {
                    aoRaycastHitsCast[i].m_oHit = _oHit;
                }
                break;
            }
        }
    }

    private void checkOverlappedCollider(Collider _oC, ref RaycastHit _oHit, Vector3 _vOrigin)
    {
        // If _oC was overlapping at the origin, the hit is rewritten as a zero-distance hit at the
        // origin with a zero normal, which sorts it first.
        for (int i = 0; i < aoOverlapSphereColliders.Length; i++)
        {
            if (aoOverlapSphereColliders[i] == _oC)
            {
                _oHit.point = _vOrigin;
                _oHit.distance = 0;
                _oHit.normal = Vector3.zero;
                break;
            }
        }
    }

    //For what I know, the only obstacle are the covers and entities
    private bool checkIfHitAnObstacle(Collider oColliderHit, GameEntity oGameEntityHit)
    {
        // An entity fails to block when it is an isPlaceHolder entity, when its team protection
        // stops projectiles, or when it is dead, a projectile or underground. It also fails when
        // it is a zone that does not target the performer, a zone with colliders during
        // pass-through, or a same-team collider for projectiles. A trigger-layer collider blocks
        // only when GameUtils.isTriggerACollider accepts it; anything else blocks.
        if (oGameEntityHit != null)
        {
            if(oGameEntityHit.isPlaceHolder())
            {
                return false;
            }
            
            if (m_oPerformer.isProjectile() && 
                oGameEntityHit.m_oModifiers?.hasEffectOfType(eModifierStat.TeamProjectilesInvulnerable, false) == true)
            {
                return false;
            }

            if (oGameEntityHit.hasCombat() && oGameEntityHit.m_oCombat.isDead(true))
                return false;

            if (oGameEntityHit.isProjectile() || oGameEntityHit.isUnderground())
                return false;

            if (oGameEntityHit.isZone() && !oGameEntityHit.m_oZone.isEntityAZoneTarget(m_oPerformer))
                return false;

            if (oGameEntityHit.isZone() && oGameEntityHit.m_oZone.hasColliders() && m_bPassThrough)
                return false;
            
            if (GameUtils.isAColliderFromSameTeamForProjectiles(m_oPerformer, oColliderHit, oGameEntityHit))
                return false;
        }

        if (oColliderHit.gameObject.layer == Layers.ms_iLayerTrigger && 
            !GameUtils.isTriggerACollider(m_oPerformer, oColliderHit))
            return false;
        
        return true;
    }

    private bool checkDistanceWithNearest(RaycastHit _RayCastHit, float _fNearest)
    {
        // Strictly nearer wins; at about equal distance a trigger-layer hit also wins, so triggers
        // take precedence on ties.
        if (_RayCastHit.distance.approximately(_fNearest) && _RayCastHit.collider.gameObject.layer == Layers.ms_iLayerTrigger)
            return true;
        else
            return _RayCastHit.distance < _fNearest;
    }

    public void calculateMove3Rays(Vector2 _vOrigin, GameEntity _oTarget, 
                                   SkillAction _oOnHitSkillAction)
    {
        // Computes a straight ranged shot at _oTarget: a path from the chosen origin to the
        // target's aim point, hit and critical chances, and the obstacles in the way, and previews
        // the single skill action. readyToMove3Rays later rolls against the stored chances and
        // obstacles.
        m_bReceiveDamageOnHit = false;
        m_avPathPoints.Clear();
        m_aoCollisionedTargets.Clear();
        m_aoObstaclesHit.Clear();
        m_aoSkillActions.Clear();
        m_aoCensoredC.Clear();
            
        m_aoSkillActions.Add(_oOnHitSkillAction);
        
        // Any non-negative chance beats -1, so at least the first origin tried is always stored.
        m_fHitChanceTarget = -1;
        m_fHitChanceTargetForCritic = -1;
        float fHitChanceTarget = 0;
        float fHitChanceTargetForCritic = 0;

        // 3-1 Ray
        List<GameUtils.ObstacleHit> aoObstacles = new List<GameUtils.ObstacleHit>();
        // Three aim points on the target's shape; index 1 is the one aimed at and becomes the path
        // end.
        Vector2[] avTargetPoints = _oTarget.m_oShapeC.m_oShape.getShapeRaycastTargets(_vOrigin, getOwnerIfProjectile(), _oTarget, Vector2.zero, true);
        Vector2 vTarget1 = avTargetPoints[0];
        Vector2 vTarget2 = avTargetPoints[1];
        Vector2 vTarget3 = avTargetPoints[2];

        float fMult;
        // An overridden accuracy is used as it is; otherwise it is combined with owner and target.
        if (_oOnHitSkillAction.m_bOverrideAccuracy)
        {
            fMult = _oOnHitSkillAction.m_fAccuracy;    
        }
        else
        {
            fMult = GameUtils.getTotalAccuracy(_oOnHitSkillAction.m_fAccuracy, getOwnerIfProjectile(), _oTarget);
        }
        
        if(!_oTarget.isZone())
        {
            // Three origins are spaced 1.2 owner radii apart across the line of fire. The loop
            // visits offsets 1, 0 and 2 from vNewOrigin, which means the centre first, then one
            // side, then the other. With radius 0.5, the side origins sit 0.6 to each side.
            float fDistanceBetweenCenters = getOwnerIfProjectile().getRadius(false) * 2 * RAYS_SHOT_EXTRA_RADIUS_100 / 2;
            Vector2 vDir = vTarget2 - _vOrigin;
            vDir = Vector2.Perpendicular(vDir.normalized).normalized;
            
            Vector2 vNewOrigin = _vOrigin - vDir * fDistanceBetweenCenters;
            int iStartX = 1;
            for (int i = 0; i < RAYS_SHOT; i++)
            {
                int iValue;
                if (i % 2 == 0)
                {
                    iValue = iStartX + i / 2;
                }
                else
                {
                    iValue = iStartX - (i / 2 + 1);
                }
                
                aoObstacles.Clear();
                Vector2 vDirectionToUse = vNewOrigin + vDir * fDistanceBetweenCenters * iValue;
                SceneSingleton<Deb>.Instance.drawCircle(vDirectionToUse, 0.1f, 3, Color.blue, 0f);
                // Each origin collects its obstacles and applies cover and near-miss adjustments
                // before the chances are computed for the hits needed at that distance.
                GameUtils.checkTargetHits(vDirectionToUse, (getOwnerIfProjectile(), m_oPerformer), _oTarget, aoObstacles);
                GameUtils.checkCovered(_oTarget, aoObstacles);
                GameUtils.setAroundCollisionedLessHit(_oTarget, aoObstacles);

                var data = GameUtils.calculateRangedProbabilities(
                    GameUtils.getSuccesfulHitPointsNeeded(Utils.distance(vDirectionToUse, vTarget2), _oTarget.m_oCollidable.m_vRangedHitsRequired), fMult, 
                    _oTarget, aoObstacles, isUndodgeable());
                fHitChanceTarget = data.Item1;
                fHitChanceTargetForCritic = data.Item2;
                // Only a strictly better chance replaces the stored result and moves the shot
                // origin there, so ties keep the earlier, more central origin.
                if (fHitChanceTarget > m_fHitChanceTarget)
                {
                    m_fHitChanceTarget = fHitChanceTarget;
                    m_fHitChanceTargetForCritic = fHitChanceTargetForCritic;
                    m_aoObstaclesHit.Clear();
                    m_aoObstaclesHit.AddRange(aoObstacles);
                    _vOrigin = vDirectionToUse;
                }
            }
        }
        else
        {
            /// Targeting to the point where the zone is
            float fArea = GameUtils.checkRayHits(_vOrigin, vTarget2, getOwnerIfProjectile(), _oTarget, 
                                                m_aoObstaclesHit, .4f, Color.red);
        
            // Zones are aimed at directly with three rays weighted 0.4 for the main point and 0.3
            // for each side point, summed into the area that the probabilities use.
            fArea += GameUtils.checkRayHits(_vOrigin, vTarget1, getOwnerIfProjectile(), _oTarget, 
                                                m_aoObstaclesHit, .3f, Color.green);
        
            fArea += GameUtils.checkRayHits(_vOrigin, vTarget3, getOwnerIfProjectile(), _oTarget, 
                                                m_aoObstaclesHit, .3f, Color.blue);

            var data = GameUtils.calculate3RaysProbabilities(fMult, _oTarget, m_aoObstaclesHit, fArea, isUndodgeable());
            m_fHitChanceTarget = data.Item1;
            m_fHitChanceTargetForCritic = data.Item2;
        }

        checkAddedPerksToProjectile(_vOrigin, vTarget2, true);
        
        
        m_avPathPoints.Add(_vOrigin);
        m_avPathPoints.Add(vTarget2);

        // An overridden accuracy replaces the computed hit chance outright.
        if (_oOnHitSkillAction.m_bOverrideAccuracy)
        {
            m_fHitChanceTarget = _oOnHitSkillAction.m_fAccuracy;
        }
        
        // While the AI is evaluating skills, shots with no chance are not previewed.
        if(!AIManager.CALCULATING_SKILL || m_fHitChanceTarget > 0)
        {
            m_aoSkillActions[m_aoSkillActions.Count - 1].calculateTarget(getOwnerIfProjectile(), _oTarget, m_fHitChanceTarget, m_fHitChanceTargetForCritic);
        }
        
        m_oPerformer.setPreviewPosition(vTarget2);
        // Polygon-shaped targets are also moved to the aim point in preview.
        if (_oTarget.m_oShapeC.m_oShape is ShapePolygon)
        {
            _oTarget.setPreviewPosition(vTarget2);
        }
            
        if (m_oPerformer.isProjectile())
        {
            getOwnerIfProjectile().m_oModifiers.deleteAllProjectileModifiers();
        }
    }

    public void cleanPreviousCalculations(bool _bRecursevely, bool _bDeleteCollided)
    {
        // Drops path, targets and censored entities, and empties the censor lists of enabled
        // moving trigger skills, which undoes what startMove added to them.
        m_aoCollisionedTargets.Clear();
        m_avPathPoints.Clear();
        m_aoCensored.Clear();
        if (m_oPerformer.m_oSkills != null)
        {
            for(int i = 0; i < m_oPerformer.m_oSkills.m_aoAllSkills.Count; i++)
            {
                if(m_oPerformer.m_oSkills.m_aoAllSkills[i].enabled && m_oPerformer.m_oSkills.m_aoAllSkills[i].isTriggerSkillWhenMoving())
                {
                    m_oPerformer.m_oSkills.m_aoAllSkills[i].getStepTrigger().m_aoCensoredEntities.Clear();
                }   
            }
        }
    }

    public void previewMove(bool _bForbidClick, List<GameObject> _aoTempUIElements, GameEntity _oOwner, bool _bPassThrough, float _fSphereCastRadius, float fHeight, bool _bDontCollide = false)
    {
        /// NOTICE: If there is no move, Preview does not exist either
        if (hasMoveCalculated())
        {
            if (!AIManager.CALCULATING_SKILL)
            {
                if (!m_oPerformer.isProjectile())
                {
                    // Walking performers show a circle at the end position. When they collide,
                    // they also show a flat path line, or a parabola from the first to the last
                    // point when there is a height.
                    _aoTempUIElements.Add(SceneSingleton<CombatUI>.Instance.getCircleFromPool());
                    GameUtils.setCircle(_aoTempUIElements[_aoTempUIElements.Count - 1].GetComponent<UICircle>(), 
                                                                                     m_oPerformer.getPosition(false), m_oPerformer.getRadius(false), _bForbidClick);
                    if(!_bDontCollide)
                    {
                        if(fHeight == 0)
                        {
                            _aoTempUIElements.Add(SceneSingleton<CombatUI>.Instance.getLineFromPool(false));
                            GameUtils.setLinePath(_aoTempUIElements[_aoTempUIElements.Count - 1].GetComponent<PathLine>(), 
                                m_avPathPoints[0], m_oPerformer.getRadius(true));

                            // Pass-through shows only the straight line from the first to the last
                            // point, not every bend.
                            if (_bPassThrough)
                            {
                                GameUtils.updateLinePath(_aoTempUIElements[_aoTempUIElements.Count - 1].GetComponent<PathLine>(),
                                    m_avPathPoints[0],
                                    m_oPerformer.getRadius(true),
                                    new List<Vector2> {
                                        m_avPathPoints[0],
                                        m_avPathPoints[^1]
                                    }, 300f, 0, true);
                            }
                            else
                            {
                                GameUtils.updateLinePath(_aoTempUIElements[_aoTempUIElements.Count - 1].GetComponent<PathLine>(),
                                    m_avPathPoints[0],
                                    m_oPerformer.getRadius(true),
                                    m_avPathPoints, 300f, 0, true);
                            }
                        }
                        else
                        {
                            _aoTempUIElements.Add(SceneSingleton<CombatUI>.Instance.getParabolaFromPool());
                            _aoTempUIElements[_aoTempUIElements.Count - 1].GetComponent<UIParabola>().showParabola(m_avPathPoints[0], m_avPathPoints[m_avPathPoints.Count - 1], m_oPerformer.getRadius(true));
                        }
                    }
                }
                else
                {
                    // Projectiles always draw the full path with its bends.
                    _aoTempUIElements.Add(SceneSingleton<CombatUI>.Instance.getProjectileLineFromPool());
                    GameUtils.setLinePath(_aoTempUIElements[_aoTempUIElements.Count - 1].GetComponent<PathLine>(), m_avPathPoints[0], m_oPerformer.getRadius(true));
                    GameUtils.updateLinePath(_aoTempUIElements[_aoTempUIElements.Count - 1].GetComponent<PathLine>(), 
                        m_avPathPoints[0], m_oPerformer.getRadius(true), m_avPathPoints, 300f, 0, false);
                }
            }

            if (_bForbidClick && m_oPerformer.m_oTracesRoot != null)
            {
                m_oPerformer.showTrace(false);
            }
            
            // The performer previews its own contact damage when its last step touched something.
            if (m_bReceiveDamageOnHit && m_aoCollisionedTargets.Count > 0 && !m_oPerformer.isProjectile())
            {
                m_oOnReceiveDamageSkillAction.m_oSkillActionOnPerformerReceiveDamage.previewTarget(m_oPerformer, m_oPerformer, isUndodgeable());
            }
            
            //If the performer is a projectile, it wont be in straight line (use transform.up)
            if (m_oPerformer.isProjectile())
            {
                for (int i = 0; i < m_aoCollisionedTargets.Count; i++)
                {
                    if (m_aoCollisionedTargets[i].m_oEntity != null)
                    {
                        m_oPerformer.setPreviewPosition(m_aoCollisionedTargets[i].m_vCollisionedPosition);
                        m_aoSkillActions[i].previewTarget(getOwnerIfProjectile(), m_aoCollisionedTargets[i].m_oEntity, isUndodgeable());
                    }
                }
            }
            else
            {
                // When triggers or zones exist, previewMovingBySteps handles the targets along the
                // path; otherwise each target entry is previewed with the action at the same
                // index.
                bool bPreviewedBySteps = false;
                if (!_bDontCollide)
                {
                    if (StateMachineSingleton<CombatManager>.Instance.m_aoActiveTriggersCount.Count > 0 ||
                        SceneSingleton<ZoneManager>.Instance.m_aoZones.Count > 0)
                    {
                        GameUtils.previewMovingBySteps(m_oPerformer, m_avPathPoints, m_aoCollisionedTargets,
                            m_aoSkillActions, isUndodgeable(), _aoTempUIElements);
                        bPreviewedBySteps = true;
                    }   
                }

                if (!bPreviewedBySteps)
                {
                    for (int i = 0; i < m_aoCollisionedTargets.Count; i++)
                    {
                        if (m_aoCollisionedTargets[i].m_oEntity != null)
                        {
                            // The index check skips entries with no matching or non-null action.
                            if (i < m_aoSkillActions.Count && m_aoSkillActions[i] != null)
                                m_aoSkillActions[i].previewTarget(m_oPerformer, m_aoCollisionedTargets[i].m_oEntity, isUndodgeable());    
                        }
                    }
                }
            }

            // Every contact gets a hit marker; a wall marker has no entity position.
            for (int i = 0; i < m_aoCollisionedTargets.Count; i++)
            {
                if (m_aoCollisionedTargets[i].m_oEntity != null)
                {
                    _aoTempUIElements.Add(SceneSingleton<CombatUI>.Instance.getHitPointFromPool(
                        m_aoCollisionedTargets[i].m_vCollisionedPosition,  m_aoCollisionedTargets[i].m_oEntity.getPosition(false),
                        m_aoCollisionedTargets[i].m_oEntity.m_oShapeC.m_oShape is ShapeRadius));
                }
                else
                {
                    _aoTempUIElements.Add(SceneSingleton<CombatUI>.Instance.getHitPointFromPool(
                        m_aoCollisionedTargets[i].m_vCollisionedPosition, default, false));
                }
            }
            
            // A radius above -1 means a sphere cast was used, and it is shown as a capsule along
            // the path.
            if(_fSphereCastRadius > -1)
            {
                _aoTempUIElements.Add(SceneSingleton<CombatUI>.Instance.getCapsuleFromPool());
                GameUtils.setCapsule(_aoTempUIElements[^1].GetComponent<UICapsule>(), 
                    m_avPathPoints[0], m_avPathPoints[^1], _fSphereCastRadius);
            }
        }

        // For walking performers, the trace is shown at the last path point.
        if (!m_oPerformer.isProjectile())
        {
            m_oPerformer.showTrace(true);
            m_oPerformer.moveTraces(m_avPathPoints[m_avPathPoints.Count - 1]);
        }
    }

    public void preview3Rays(List<GameObject> _aoUIinstances, GameEntity _oTarget, GameEntity _oOwner, GameObject _oPerksContainer)
    {
        if (hasMoveCalculated())
        {
            // Previews the ranged action with the stored hit chance, snaps the target's UI to the
            // aim point, and draws the shot with its obstacles when the AI is not calculating.
            m_aoSkillActions[m_aoSkillActions.Count - 1].previewTarget(getOwnerIfProjectile(), _oTarget, m_fHitChanceTarget);

            _oTarget.setUISnapPosition(m_avPathPoints[^1]);
            if(_oTarget.m_oCollidable != null)
            {
                _oTarget.m_oCollidable.paintHitPoints();
            }

            if (!AIManager.CALCULATING_SKILL)
            {
                GameUtils.preview3RaysHit(m_oSkill, m_avPathPoints[0], m_avPathPoints[^1], _oTarget.getPosition(false),
                    _oTarget && _oTarget.m_oShapeC.m_oShape is ShapeRadius, m_aoObstaclesHit);
            }
        }
    }

    public void readyToMove3Rays(GameEntity _oTarget, SkillAction _oSkillAction, GameEntity _oOwner)
    {
        // Settles a ranged shot with one random value against consecutive bands: the hit chance,
        // then dodge, then each obstacle's chance in order; passing all of them is a miss. For
        // example, with 0.6 hit and 0.1 dodge, a value of 0.75 leaves 0.05, which falls on a first
        // obstacle whose chance is 0.1.
        float fResult = RandomUtils.value("NODE", "[Move] Hit check");
        Deb.log("Random: " + fResult, eLogFlags.ALSAVIO, null);
        m_aoCollisionedTargets.Clear();

        if (fResult <= m_fHitChanceTarget)
        {
            Deb.log("Hit target", eLogFlags.ALSAVIO, null);
            m_aoSkillActions[m_aoSkillActions.Count - 1].setHit();
        }
        else if(fResult < (m_fHitChanceTarget + m_fDodge))
        {
            Deb.log("Dodge!", eLogFlags.ALSAVIO, null);
            m_aoSkillActions[m_aoSkillActions.Count - 1].setDodge();
        }
        else
        {
            m_bDodgedOrMiss = true;
            bool hit = false;
            fResult -= (m_fHitChanceTarget + m_fDodge);
            for (int i = 0; i < m_aoObstaclesHit.Count; i++)
            {
                if(fResult < m_aoObstaclesHit[i].m_fHitChance)
                {
                    Deb.log("Hit: " + m_aoObstaclesHit[i].m_oTransform.name, eLogFlags.ALSAVIO, null);
                    hit = true;
                    // The shot now ends on the obstacle; an obstacle without an entity only moves
                    // the end point.
                    m_avPathPoints[1] = m_aoObstaclesHit[i].m_vHitPoint;
                    _oTarget = m_aoObstaclesHit[i].m_oTransform.GetComponentInParent<GameEntity>();

                    if (_oTarget != null)
                    {
                        // An obstacle that is a source takes the shot and leaves no target.
                        if(_oTarget.isSource())
                        {
                            _oTarget = null;
                            break;
                        }

                        m_oObstacleHit = _oTarget;
                        m_aoSkillActions[m_aoSkillActions.Count - 1].setHit();    
                    }
                    break;
                }
                else
                {
                    fResult -= m_aoObstaclesHit[i].m_fHitChance;
                }
            }

            if (!hit)
            {
                m_aoSkillActions[m_aoSkillActions.Count - 1].setMiss();
            }
        }

        // This single collision entry drives the action in updateMove; a null entity means no
        // target is affected.
        GameUtils.add(m_aoCollisionedTargets, _oTarget, m_avPathPoints.Last());
    }
    
    public void startMove(float _fSpeed, GameObject _oOnStartEvents, GameObject _oOnBounceEvents, GameObject _oOnFinishEvents, ActionEvents _oActionEvents,
        bool _bDontFace, bool _bDontCalculateCovers)
    {
        // Prepares execution of the calculated path. It stores the events, builds the interpolator
        // from a copy of the path, places the navmesh at the final point, records speed and
        // overall direction, and plays the start events. The step index and the perk censor are
        // reset so that updateMove resolves from step 0 and perks are granted again during
        // execution.
        m_oOnStartEvents = _oOnStartEvents;
        m_oOnBounceEvents = _oOnBounceEvents;
        m_oOnFinishEvents = _oOnFinishEvents;
        m_oActionEvents = _oActionEvents;
        m_oPathInterpolator = new PathInterpolator();
        m_fSpeed = _fSpeed;
        m_iMoveCalculations = 0;
        m_aoCensoredC.Clear();
        if (!m_avPathPoints.isNullOrEmpty())
        {
            m_oPathInterpolator.SetPath(new List<Vector2>(m_avPathPoints));
            m_oPathInterpolator.distance = 0;
            m_iLastNextIndexToCheck = 0;
            // The navmesh position is set to the destination before the performer moves.
            m_oPerformer.m_oCombat?.setNavmeshPosition(m_avPathPoints.Last());
            m_oPerformer.m_fLastVelocity = _fSpeed;
            m_oPerformer.m_fLastDirection = (m_avPathPoints[m_avPathPoints.Count - 1] - m_avPathPoints[0]).normalized; //This is to give a direction to any other thing that is moved (like a charging skillAction)   
        }
        
        /// Play Event
        HOCUtils.playHOCEvents(m_oOnStartEvents);

        if(!m_oPerformer.isProjectile())
            m_oPerformer.showTrace(false);
        m_bDontFace = _bDontFace;
        m_bDontCalculateCovers = _bDontCalculateCovers;
        m_bEndedMove = false;
        m_bRepelExecuted = false;
        if (m_oPerformer.m_oSkills != null)
        {
            for(int i = 0; i < m_oPerformer.m_oSkills.m_aoAllSkills.Count; i++)
            {
                if(m_oPerformer.m_oSkills.m_aoAllSkills[i].enabled && m_oPerformer.m_oSkills.m_aoAllSkills[i].isTriggerSkillWhenMoving())
                {
                    // Already-hit entities are hidden from moving trigger skills for the whole
                    // execution; cleanPreviousCalculations clears them again.
                    m_oPerformer.m_oSkills.m_aoAllSkills[i].getStepTrigger().m_aoCensoredEntities.AddRange(m_aoCensored);
                }   
            }
        }
    }

    private void checkCollidersAlongPath(Vector2 _vPreviousPosition, Vector2 _vNextPosition, int _iMaskLayer, List<Collider> _aoCollidersFound,
        bool _bPreview)
    {
        /// Check Collision with performer
        float fRadius = m_oPerformer.getRadius(true);
        
        Vector3 v3 = Utils.toVector3xz(_vPreviousPosition);
        Vector2 vDirection = (_vNextPosition - _vPreviousPosition).normalized;
        float fDistance = Utils.distance(_vPreviousPosition, _vNextPosition);

        RaycastHit[] aHits = Physics.SphereCastAll(v3, fRadius, Utils.toVector3xz(vDirection),
            fDistance,
            _iMaskLayer);

        for (int i = 0; i < aHits.Length; i++)
        {
            _aoCollidersFound.addIfNotContains(aHits[i].collider);
        }

        Collider[] aColliders = Physics.OverlapSphere(v3, fRadius,
            _iMaskLayer);

        _aoCollidersFound.AddRange(aColliders);
    }
    
    private void checkAddedPerksToProjectile(Vector2 _vPreviousPosition, Vector2 _vNextPosition, bool _bPreview)
    {
        // Grants the owner modifiers from same-team triggers or colliders the path passes. Each
        // granting entity has the collider found, its main collider and its ranged collider put
        // into m_aoCensoredC, so it grants once per calculation or execution.
        int iMask = (int)(m_oPerformer.isProjectile() ? Layers.ms_maskCombatCollidersProjectiles 
                                                        : Layers.ms_maskCombatCollidersWithTriggers);
        
        List<Collider> aoCollidersFound = new List<Collider>();
        
        checkCollidersAlongPath(_vPreviousPosition, _vNextPosition, iMask, aoCollidersFound, _bPreview);
        
        for (int j = 0; j < aoCollidersFound.Count; j++)
        {
            Collider oColliderFound = aoCollidersFound[j];
            GameEntity oTemp = oColliderFound.GetComponentInParent<GameEntity>();
            if (oTemp != null && !m_aoCensoredC.Contains(oColliderFound))
            {
                bool bAddPerk = false;

                if (GameUtils.isTriggerFromSameTeamForProjectiles(m_oPerformer, oColliderFound))
                {
                    bAddPerk = true;
                }
                else if (GameUtils.isAColliderFromSameTeamForProjectiles(m_oPerformer, oColliderFound, oTemp))
                {
                   bAddPerk = true;
                }

                if (bAddPerk)
                {
                    m_aoCensoredC.Add(oColliderFound);

                    if (oTemp.m_oCollidable != null)
                    {
                        m_aoCensoredC.addIfNotContains(oTemp.m_oCollidable.m_oColliderRanged);
                        m_aoCensoredC.addIfNotContains(oTemp.m_oCollider);
                    }
                    
                    getOwnerIfProjectile().m_oModifiers?.addModifiersFromProjectileCollider(oTemp, _bPreview);
                }
            }
        }
    }
    
    public void updateMove()
    {
        // Advances the move by one frame and resolves what that frame reached. The order is: repel
        // on the first segment, then position, then the per-frame world checks, then sphere-cast
        // targets by distance, then the collisions at every segment end passed since the last
        // call. The end-of-move work runs once m_bEndedMove is set.
        if (!m_bEndedMove)
        {
            // Do not show the trace during the movement
            if (m_oPerformer.m_oTracesRoot != null)
                m_oPerformer.showTrace(false);

            // The repel runs once, while the performer is still on the first segment.
            if (!m_bRepelExecuted && m_oPathInterpolator.segmentIndex == 0 && isRepelValid())
            {
                m_bRepelExecuted = true;
                executeRepel(false);
            }
            
            Vector2 vPreviousPosition = m_oPathInterpolator.position; 
            // The distance advanced is speed times frame time; for example 6 units/s over 0.02 s
            // moves 0.12 along the path.
            float fDistance = m_fSpeed * Time.deltaTime;
            m_oPathInterpolator.distance += fDistance;
            Vector2 vNextPosition = m_oPathInterpolator.position; 

            // The move ends when less than 0.0001 remains, and the final setPosition call receives
            // that flag.
            m_bEndedMove = m_oPathInterpolator.remainingDistance < .0001f;
            
            if (!m_bDontFace)
            {
                m_oPerformer.m_vFacingTo = vNextPosition;
                GameUtils.setCalculatedFacing(m_oPerformer, false);
            }
            
            m_oPerformer.setPosition(vNextPosition, m_bEndedMove);

            SceneSingleton<Deb>.Instance.drawCircle(vNextPosition, Color.red, 10f);

            if (m_oPerformer.isProjectile())
            {
                // Projectiles grant perks along this frame's sweep and, when they carry a fire
                // action, ignite nearby zones.
                checkAddedPerksToProjectile(vPreviousPosition, vNextPosition, false);
                
                //Burning from Cocktail
                for (int i = 0; i < m_aoSkillActions.Count; i++)
                {
                    if (m_aoSkillActions[i] != null && m_aoSkillActions[i].isFireAction())
                    {
                        List<Zone> aoZonesNearProjectile = SceneSingleton<ZoneManager>.Instance.getZonesFromCircle(m_oPerformer.getPosition(false),
                            m_oPerformer.getRadius(false));
                        for (int j = 0; j < aoZonesNearProjectile.Count; j++)
                        {
                            aoZonesNearProjectile[j].propagateFire();
                            if (aoZonesNearProjectile[j].isVegetation())
                            {
                                aoZonesNearProjectile[j].setIgnitedPointByArea(m_oPerformer.getPosition(false),
                                    m_oPerformer.getRadius(false),
                                    false);
                            }
                        }
                    }
                }
            }
            else
            {
                if (!m_bDontCalculateCovers)
                {
                    StateMachineSingleton<CombatManager>.Instance.reCalculateCovers(false);
                }
                
                SceneSingleton<ZoneManager>.Instance.checkZonesPropagating(m_oPerformer, false);
                
                // Triggers and zones are checked over this frame's sweep; falling or standing in
                // quicksand ends the move.
                if (!m_bDontCollision || m_bTeleport || m_bMoveAround)
                {
                    GameUtils.checkTriggersOrZonesNew(m_oPerformer, vPreviousPosition, vNextPosition, false, m_bEndedMove, m_bTeleport);
                    
                    if (m_oPerformer.m_oMachine?.isActive("falling") == true || 
                        SceneSingleton<ZoneManager>.Instance.isEntityInZoneType(m_oPerformer, eZoneType.QuickSand))
                    {
                        m_bEndedMove = true;
                    }
                }
                
                SceneSingleton<UIPositionerManager>.Instance.needsToRecalculatePositions();
            }

            // Distance already travelled inside the current segment: the total distance minus the
            // lengths of all completed segments. With segment lengths 3 and 4 and a distance of 5,
            // that is 2 into segment 1.
            int iPreviousSegment = m_oPathInterpolator.segmentIndex;
            float fPreviousSegmentDistance = m_oPathInterpolator.distance;
            for (int i = 0; i < iPreviousSegment; i++)
            {
                fPreviousSegmentDistance -= Utils.distance(m_oPathInterpolator.GetPath()[i], m_oPathInterpolator.GetPath()[i + 1]);
            }

            // A sphere-cast target fires once the performer has passed its segment or reached its
            // distance within the current one. With the numbers above, a target at 1.5 in segment
            // 1 fires, while one at 2.5 waits. Targets that fire are removed.
            for (int i = 0; i < m_aoSphereCastedTargets.Count; i++)
            {
                if(m_aoSphereCastedTargets[i].m_iSegment < iPreviousSegment || 
                   (m_aoSphereCastedTargets[i].m_iSegment == iPreviousSegment && fPreviousSegmentDistance >= m_aoSphereCastedTargets[i].m_fDistance))
                {
                    m_oSphereCast.m_oSkillActionOnSphereCast.applyToTarget(getOwnerIfProjectile(), 
                        m_aoSphereCastedTargets[i].m_oEntity, 
                        m_aoSphereCastedTargets[i].m_vCollisionedPosition, isUndodgeable());
                    m_aoSphereCastedTargets.RemoveAt(i);
                    i--;
                }
            }

            // When the move ends, the current segment counts as completed, so its end collision is
            // resolved too.
            iPreviousSegment += m_bEndedMove ? 1 : 0;
            
            // Each completed segment ends at collision entry i, and m_iMoveCalculations is set so
            // that getCurrentCollisioned returns that entry.
            for (int i = m_iLastNextIndexToCheck; i < iPreviousSegment; i++)
            {
                if (m_aoCollisionedTargets.Count > i)
                {
                    m_iMoveCalculations = i;
                    GameEntity oHitted = m_aoCollisionedTargets[i].m_oEntity;
                    Vector2 vCollisionPosition = m_aoCollisionedTargets[i].m_vCollisionedPosition;
                    
                    HOCUtils.playHOCEvents(m_oOnBounceEvents);

                    /// WALL Movement
                    if (m_bReceiveDamageOnHit && !m_oPerformer.isProjectile())
                    {   
                        SkillAction.m_bOnContactApplied = true;
                        // Contact damage to the performer falls back to a new GameEntity when the
                        // contact had no entity.
                        m_oOnReceiveDamageSkillAction.m_oSkillActionOnPerformerReceiveDamage.applyToTarget(oHitted ?? new GameEntity(), 
                                                                                                           m_oPerformer, vCollisionPosition, isUndodgeable());
                        SkillAction.m_bOnContactApplied = false;
                    }
                    
                    if (oHitted != null)
                    {
                        // Only living or combat-less entities that are not sources are affected.
                        if ((!oHitted.hasCombat() || oHitted.m_oCombat.isAlive()) && !oHitted.isSource())
                        {
                            eActionResult eActionResult = m_aoSkillActions[i].getActionResult();
                            // A result already decided, such as a ranged roll, is applied with the
                            // stored chances. Otherwise the action is applied first and its result
                            // read afterwards, with the target's dying wait taken from the move
                            // properties.
                            if (eActionResult != eActionResult.NONE)
                            {
                                m_oActionEvents?.setEntity(oHitted, eActionResult);
                                m_aoSkillActions[i].applyToTarget(getOwnerIfProjectile(), 
                                    oHitted, vCollisionPosition, m_fHitChanceTarget, m_fHitChanceTargetForCritic, isUndodgeable());
                                m_aoSkillActions[i].setNotCalculated();
                                
                                                            
                                if (oHitted.isZone() && m_aoSkillActions[i].isFireAction())
                                {
                                    oHitted.m_oZone.propagateFire();
                                    if (oHitted.m_oZone.isVegetation())
                                    {
                                        oHitted.m_oZone.setIgnitedPointByArea(m_oPerformer.getPosition(false), m_oPerformer.getRadius(false)
                                                                              , true, true);
                                    }
                                }
                            }
                            else
                            {
                                oHitted.m_oCombat.m_bWaitDying = m_oMoveProperties.m_bWaitTargetDying;
                                m_aoSkillActions[i].applyToTarget(getOwnerIfProjectile(), oHitted, vCollisionPosition, isUndodgeable());
                                eActionResult = m_aoSkillActions[i].getActionResult();
                                m_oActionEvents?.setEntity(oHitted, eActionResult);
                                m_aoSkillActions[i].setNotCalculated();
                            }
                            
                            // A hit may push the target; any other result ends the move and marks
                            // it dodged or missed.
                            if (eActionResult == eActionResult.HIT)
                            {
                                GameEntity oTarget = oHitted;
                                if (m_bStumbles && canStumble(getOwnerIfProjectile(), oTarget, m_aoSkillActions[i], false))
                                {
                                    Vector2 vDir = (oTarget.getPosition(false) - vCollisionPosition).normalized; 
                                    Vector2 vDestinityStumble = vCollisionPosition + vDir * m_aoSkillActions[i].getPushDistance(getOwnerIfProjectile(), oTarget);
                                    StateMachineSingleton<CombatManager>.Instance.executeStumble(oTarget, getOwnerIfProjectile(),
                                        vDestinityStumble, m_aoSkillActions[i].getPushDamage(getOwnerIfProjectile(), oTarget), 
                                        m_aoSkillActions[i].getStumbleStrength(getOwnerIfProjectile()));
                                }
                            }
                            else
                            {
                                m_bEndedMove = true;
                                m_bDodgedOrMiss = true;
                            }
                        }
                    }
                    else
                    {
                        // Wall contact plays the on-hit events and counts as a miss.
                        m_oActionEvents?.playOnHit();
                        m_bDodgedOrMiss = true;
                    }
                }

                // While it keeps moving, a walking performer faces the next path point.
                if (!m_oPerformer.isProjectile() && !m_bEndedMove)
                {
                    GameUtils.setFacing(m_oPerformer, m_oPathInterpolator.GetPath()[iPreviousSegment + 1]);
                }
            }
            
            // Saved so that the next frame starts after the segments just resolved.
            m_iLastNextIndexToCheck = iPreviousSegment;
        }

        // End of move: the position is snapped, the propellable is cleared, finish events play and
        // projectile modifiers are removed. This runs on every call after the move has ended.
        if (m_bEndedMove)
        {
            m_oPerformer.truncateLocalPosition();
            m_oPerformer.m_oPropellable?.setMovingLocationToNone();
            if (m_oOnFinishEvents is not null)
                HOCUtils.playHOCEvents(m_oOnFinishEvents);
            
            
            if (m_oPerformer.isProjectile())
            {
                getOwnerIfProjectile().m_oModifiers.deleteAllProjectileModifiers();
            }
        }
    }

    /// <summary>
    /// Collision entry of the step currently being calculated or resolved.
    /// </summary>
    public CollisionedTarget getCurrentCollisioned() => m_aoCollisionedTargets[m_iMoveCalculations];

    /// <summary>
    /// Contact of one step: the entity hit, or null for a wall, and the contact point in xz.
    /// </summary>
    [System.Serializable]
    public class CollisionedTarget
    {
        public GameEntity m_oEntity;
        public Vector2 m_vCollisionedPosition;
    }

    /// <summary>
    /// Entity found by the sphere cast, with the step index and the distance from that step's
    /// origin at which updateMove applies its action.
    /// </summary>
    [System.Serializable]
    public class SphereCastTarget
    {
        public GameEntity m_oEntity;
        public int m_iSegment;
        public float m_fDistance;
        public Vector2 m_vCollisionedPosition;

        public SphereCastTarget(GameEntity oEntity, int iSegment, float fDistance, Vector2 vCollisionedPosition)
        {
            m_oEntity = oEntity;
            m_iSegment = iSegment;
            m_fDistance = fDistance;
            m_vCollisionedPosition = vCollisionedPosition;
        }
    }

    //This function doest NOT check if the combat stats are activated, because it have already been check before the preview and other stuff
    public static bool canStumble(GameEntity _oStumbler, GameEntity _oTargetToStumble, SkillAction _oS, bool _bPreview)
    {
        // A target can be pushed only if it exists, can be propelled, is within the stumbler's
        // push strength, is not UNSTUMBLEABLE, and the push distance is positive. The target's own
        // rule then decides. In preview, damage that reaches current life uses canStumbleIfDead
        // and anything less uses canStumbleIfHit; at run time a dead target uses canStumbleIfDead.
        // For example, 10 life against 12 damage previews as a lethal push.
        if (_oTargetToStumble == null) // Poison case (testing)
            return false;
        if (_oTargetToStumble.m_oPropellable == null)
            return false;
        if (!_oStumbler.canPush(_oTargetToStumble, _oS.getStumbleStrength(_oStumbler)) ||
            _oTargetToStumble.m_eEntityAttributes.HasFlag(eEntityAttributes.UNSTUMBLEABLE))
            return false;
        
        bool bValidPushDistance = _oS.getPushDistance(_oStumbler, _oTargetToStumble) > 0;
        if(_bPreview)
        {
            if (bValidPushDistance && _oTargetToStumble.m_oCombat.m_fCurrentLife <= _oS.getDamage(_oTargetToStumble))
            {
                bValidPushDistance = _oTargetToStumble.canStumbleIfDead();
            }
            else if (bValidPushDistance)
            {
                bValidPushDistance = _oTargetToStumble.canStumbleIfHit();
            }
        }
        else if (bValidPushDistance && !_oTargetToStumble.m_oCombat.isAlive())
        {
            bValidPushDistance = _oTargetToStumble.canStumbleIfDead();
        }
        else if (bValidPushDistance)
        {
            bValidPushDistance = _oTargetToStumble.canStumbleIfHit();
        }
        
        return bValidPushDistance;
    }

    /// <summary>
    /// A move counts as calculated only once the path has at least one segment.
    /// </summary>
    public bool hasMoveCalculated() => m_avPathPoints.Count > 1;

    /// <summary>
    /// This function has to be update if both 3ray functions checkCovers are updated too
    /// </summary>
    /// <returns></returns>
    public bool isHittingObstacle()
    {
        // True when any stored obstacle has a positive chance of taking the shot.
        for (int i = 0; i < m_aoObstaclesHit.Count; i++)
        {
            if (m_aoObstaclesHit[i].m_fHitChance > 0)
            {
                return true;
            }
        }
        
        return false;
    }

    public void setCensored(params GameEntity[] _aoCensored)
    {
        // Replaces the entity censor that moveCast uses.
        m_aoCensored.Clear();
        for (int i = 0; i < _aoCensored.Length; i++)
        {
            m_aoCensored.Add(_aoCensored[i]);
        }
    }

    public void addCensored(params GameEntity[] _aoCensored)
    {
        // Adds to the censor, skipping entities already in it.
        for (int i = 0; i < _aoCensored.Length; i++)
        {
            m_aoCensored.addIfNotContains(_aoCensored[i]);
        }
    }

    public GameEntity getOwnerIfProjectile()
    {
        // Projectiles act for their spawner; other performers act for themselves.
        if (m_oPerformer.isProjectile())
            return m_oPerformer.m_oOwnerSpawner;
        else return m_oPerformer;
    }

    public bool isDestinyOnOwnersPosition(GameEntity _oOwner)
    {
        // True when the performer's preview ends on the owner's preview position (distance under
        // Mathf.Epsilon); the owner itself never counts.
        if (_oOwner == m_oPerformer) return false;
        
        return GameUtils.previewDistance(_oOwner, m_oPerformer) < Mathf.Epsilon;
    }

    public static bool areEntitiesPreviewPositionsOverlapping()
    {
        // Checks whether two living entities with enabled combat-layer colliders share a preview
        // position. The i != j term in the inner loop condition stops that loop when j reaches i,
        // so only pairs with j < i are compared, each pair once.
        List<GameEntity> aoGameEntities = StateMachineSingleton<CombatManager>.Instance.getAllEntities();

        for (int i = 0; i < aoGameEntities.Count; i++)
        {
            GameEntity oFirst = aoGameEntities[i];

            if (oFirst.m_oCollidable != null && oFirst.m_oCollidable.GameEntity.m_oCollider.enabled && !oFirst.m_oCombat.isDead(true))
            {
                if (Layers.isInMask(oFirst.m_oCollidable.GameEntity.m_oCollider.gameObject.layer, Layers.ms_maskCombatColliders))
                {
                    for (int j = 0; j < aoGameEntities.Count && i != j; j++)
                    {
                        GameEntity oSecond = aoGameEntities[j];

                        if (oSecond.m_oCollidable != null && 
                            oSecond.m_oCollidable.GameEntity.m_oCollider.enabled && 
                            !oSecond.m_oCombat.isDead(true))
                        {
                            if (Layers.isInMask(oSecond.m_oCollidable.GameEntity.m_oCollider.gameObject.layer, Layers.ms_maskCombatColliders))
                            {
                                if (GameUtils.previewDistance(oFirst, oSecond) < Mathf.Epsilon)
                                {
                                    return true;
                                }
                            }   
                        }
                    }   
                }
            }
        }

        return false;
    }

    private bool checkAngleFromShortMoves(Vector2 _vDestiny, float _fMaxAngle)
    {
        // With at least three path points, returns true when the last segment is no longer than
        // the combat manager's short-move distance and the turn toward _vDestiny exceeds
        // _fMaxAngle. For example, a 0.3 segment under a 0.5 limit followed by a 70° turn against
        // a 45° limit is refused.
        if(m_avPathPoints.Count < 3)
            return false;
        if(Utils.distance(m_avPathPoints[^1], m_avPathPoints[^2])
           <= StateMachineSingleton<CombatManager>.Instance.m_fDistanceForShortMoves)
        {
            if(Utils.abs(Utils.signedAngle(m_avPathPoints[^2] - m_avPathPoints[^3],
                   _vDestiny - m_avPathPoints[^1])) > _fMaxAngle)
            {
                return true;
            }
        }

        return false;
    }

    public void setSkill(Skill _oSkill) => m_oSkill = _oSkill;

    private bool isUndodgeable()
    {
        // Reads the skill's undodgeable flag, so m_oSkill must be set.
        return m_oSkill.m_bUndodgeable;
    }

    private float checkProjectileDistance(Vector2 _vOrigin, Vector2 _vDirection, float _fDistance)
    {
        // Returns how far the performer can go along _vDirection before an obstacle, at most
        // _fDistance. It ignores censored entities and, with pass-through, every entity except
        // sources. Distances are measured in the xz plane from _vOrigin.
        int iMask = (int)(m_oPerformer.isProjectile() ? Layers.ms_maskCombatCollidersProjectiles 
                                                        : Layers.ms_maskCombatCollidersWithTriggers);
        Vector3 v3Origin = Utils.toVector3xz(_vOrigin) + Vector3.up * m_oPerformer.getShootingHeight();
        float fNearest = _fDistance;

        // If the initial origin is already touching a collider, move it towards the front to detect it
        if (Physics.OverlapSphere(Utils.toVector3xz(_vOrigin), m_oPerformer.getRadius(true), iMask).Length > 0)
        {
            // When the origin already touches something, short 0.03 sphere casts toward points on
            // a small circle around it measure contact points for those colliders.
            float fRadius = .03f;
            List<Vector2> aoPoints = GameUtils.getCircularPoints(_vOrigin, fRadius, 0, 1, 3);
            for (int i = 0; i < aoPoints.Count; i++)
            {
                Vector2 vDirectionToUse = (aoPoints[i] - _vOrigin).normalized;
                RaycastHit[] aoHits = Physics.SphereCastAll(Utils.toVector3xz(_vOrigin), m_oPerformer.getRadius(false), Utils.toVector3xz(vDirectionToUse),
                                            fRadius, iMask);
                
                for (int j = 0; j < aoHits.Length; j++)
                {
                    Collider oCollider = aoHits[j].collider;
                    GameEntity oEntityCollided = oCollider.GetComponentInParent<GameEntity>();
                    if (oEntityCollided == null || !m_aoCensored.Contains(oEntityCollided))
                    {
                        if (!m_bPassThrough || oEntityCollided == null || oEntityCollided.isSource())
                        {
                            if (checkIfHitAnObstacle(oCollider, oEntityCollided))
                            {
                                float fDistance = Utils.distance(aoHits[j].point.xz(), _vOrigin);
                                if (fDistance < fNearest)
                                {
                                    fNearest = fDistance;
                                }
                            }   
                        }
                    }
                }
            }
        }
        
        // The main sweep runs at shooting height over the full distance; the nearest obstacle
        // point lowers the result.
        aoRaycastHits = Physics.SphereCastAll(v3Origin, m_oPerformer.getRadius(true), Utils.toVector3xz(_vDirection), _fDistance, 
                                                    iMask);
        for (int i = 0; i < aoRaycastHits.Length; i++)
        {
            Collider oCollider = aoRaycastHits[i].collider;
            GameEntity oEntityCollided = oCollider.GetComponentInParent<GameEntity>();
            if (oEntityCollided == null || !m_aoCensored.Contains(oEntityCollided))
            {
                if (!m_bPassThrough || oEntityCollided == null || oEntityCollided.isSource())
                {
                    if (checkIfHitAnObstacle(oCollider, oEntityCollided))
                    {
                        float fDistance = Utils.distance(aoRaycastHits[i].point.xz(), _vOrigin);
                        if (fDistance < fNearest)
                        {
                            fNearest = fDistance;
                        }
                    }   
                }
            }
        }
        
        return fNearest;
    }

    private List<Collider> checkCollidersFromHeightHit(Vector2 _vOrigin, Vector2 _vDirection, float _fDistance, 
        float _fHeight)
    {
        // Lists the colliders a cast at the launch height would meet; moveCast uses the list to
        // accept blockers when the performer is launched. The origin is raised to the shooting
        // height for projectiles, or to the launch height plus the radius for others. A 0.01 cast
        // catches what touches the start and the full cast catches the rest.
        Vector3 v3Origin = Utils.toVector3xz(_vOrigin);
        if (m_oPerformer.isProjectile())
        {
            v3Origin += Vector3.up * m_oPerformer.getShootingHeight();
        }
        else
        {
            v3Origin += Vector3.up * (_fHeight + m_oPerformer.getRadius(false));
            Debug.DrawLine(v3Origin, v3Origin + Utils.toVector3xz(_vDirection) * _fDistance);
        }

        List<Collider> aoColliders = new List<Collider>();
        int iMask = (int)(m_oPerformer.isProjectile() ? Layers.ms_maskCombatCollidersProjectiles : Layers.ms_maskCombatCollidersWithTriggers);
        
        RaycastHit[] aoHits = Physics.SphereCastAll(v3Origin, m_oPerformer.getRadius(false), Utils.toVector3xz(_vDirection), .01f,
            iMask);

        for (int i = 0; i < aoHits.Length; i++)
        {
            Collider oCollider = aoHits[i].collider;
            GameEntity oEntityCollided = oCollider.GetComponentInParent<GameEntity>();
            if ((oEntityCollided == null || !m_aoCensored.Contains(oEntityCollided)))
            {
                if (checkIfHitAnObstacle(oCollider, oEntityCollided))
                {
                    // The entity's main and ranged colliders are added as well, so whichever of
                    // its colliders the capsule hit will match.
                    aoColliders.Add(oCollider);

                    if (oEntityCollided != null)
                    {
                        if (oCollider != oEntityCollided.m_oCollider)
                            aoColliders.addIfNotContains(oEntityCollided.m_oCollider);
                        
                        if(oEntityCollided.m_oCollidable != null && oCollider != oEntityCollided.m_oCollidable.m_oColliderRanged)
                            aoColliders.addIfNotContains(oEntityCollided.m_oCollidable.m_oColliderRanged);
                    }
                }   
            }
        }
        
        aoHits = Physics.SphereCastAll(v3Origin, m_oPerformer.getRadius(true), 
                                    Utils.toVector3xz(_vDirection), _fDistance,
                                    iMask);
        for (int i = 0; i < aoHits.Length; i++)
        {
            Collider oCollider = aoHits[i].collider;
            GameEntity oEntityCollided = oCollider.GetComponentInParent<GameEntity>();
            if (oEntityCollided == null || !m_aoCensored.Contains(oEntityCollided))
            {
                // Walking performers pass over entities whose size is no greater than the launch
                // height.
                if (!m_oPerformer.isProjectile() && oEntityCollided != null && (oEntityCollided.m_oCollidable?.getSize() <= _fHeight))
                    continue;
                
                if (checkIfHitAnObstacle(oCollider, oEntityCollided))
                {
                    aoColliders.Add(oCollider);

                    if (oEntityCollided != null)
                    {
                        if (oCollider != oEntityCollided.m_oCollider)
                            aoColliders.addIfNotContains(oEntityCollided.m_oCollider);
                        
                        if(oEntityCollided.m_oCollidable != null && oCollider != oEntityCollided.m_oCollidable.m_oColliderRanged)
                            aoColliders.addIfNotContains(oEntityCollided.m_oCollidable.m_oColliderRanged);
                    }
                }   
            }
        }

        return aoColliders;
    }
}
