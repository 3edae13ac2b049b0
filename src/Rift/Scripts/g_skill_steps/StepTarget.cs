/*
 * Runs the target-selection step of a skill: a performer picks one or more entities or free
 * positions, the step previews the outcome, and, when pathfinding is on, walks the performer along
 * a path while spending action points as distance is covered. checkStrings and choosePerformer
 * resolve the configured strings, then setup copies the template m_oTarget into one Target per
 * selection slot and computes what each slot may pick. Each frame, update first runs doStep
 * (directly or after the timeline); until a selection is confirmed, onNotHasClicked handles input,
 * AI or auto-targeting and recalculates and previews the skill's following steps. After
 * confirmation, onPathfindingNeeded drives the start timeline, the movement and the end timeline,
 * and onHasClicked spends the APs and finishes the step. State is shared with the owning skill's
 * current step list and path cost, and with the PathfindingManager singleton's path, attack
 * direction and intermediate point.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using StateChangeCollapse;
using RiftAnalytics;

public class StepTarget : Step
{
    /// <summary>
    /// Strategy handed to Target.calculateAvailableTargets through setNewTarget; anyTargetAvailable
    /// ignores the configured value and always passes ANY.
    /// </summary>
    public enum eDefaultTargetMethod
    {
        AUTOMATIC, ENEMIESFIRST, ALLIESFIRST, ANY, OBJECTSFIRST
    }

    public GameEntity m_oOverrideEntity;
    public bool m_bCannotCancel;
    public bool m_bDontFace;
    public bool m_bConsumeAPs;
    public bool m_bCountSkillExecutedByTarget;
    public bool m_bCancelSkillIfInvalid;
    public bool m_bChained;
    public bool m_bRequiresAllTargets;
    public bool m_bCanSelectSameTargets;
    public bool m_bAutoTarget;
    public bool m_bRandomPointsAroundRangesOrOpponents;
    public bool m_bJustGetCenteredPoints;
    public bool m_bShowPointPreview;
    public bool m_bShowSnapPreview;
    public eDefaultTargetMethod m_eDefaultTargetMethod;

    public bool m_bPathfinding;
    public bool m_bForcePathfinding;
    public bool m_bFixedCost;
    public bool m_bFreeMove;
    public float m_fFixedCost;
    public bool m_bFreeCost;
    public float m_fExtraMovePerAP;

    /// <summary>
    /// Size of m_aoIndividualTargets. Clicks advance m_iCurrentIndividualTargetIndex through the
    /// slots; with 3 the slots are 0, 1 and 2, and hasConfirmedTarget accepts as soon as the index
    /// plus one equals 3.
    /// </summary>
    public int m_iTargetsNumber = 1;
    /// <summary>
    /// Template target: each individual slot is built as a copy of it, and anyTargetAvailable,
    /// isThisTargetAvailable and areTargetsStillAvailable work on it directly.
    /// </summary>
    public Target m_oTarget = new Target();
    public bool m_bChangeHitPosition = true;
    public string m_sArea;
    /// <summary>
    /// A first character of 't' names an earlier skill target whose first entity becomes the
    /// performer; any other text goes to GameUtils.parseEntity. The first character is read
    /// unconditionally, so the string must not be empty.
    /// </summary>
    public string m_sPerformer = "self";
    public string m_sTargetEntity = "";
    /// <summary>
    /// Follows the same 't' rule in checkStrings. Once set, checkIfStepValid fails until it
    /// resolves to a non-empty Target.
    /// </summary>
    public string m_sCustomOrigin = "";

    [NonSerialized]
    public Target[] m_aoIndividualTargets = new Target[0];
    [NonSerialized]
    public bool m_bHasClicked;
    [NonSerialized]
    public float m_fPerformerVelocity;
    [NonSerialized]
    public PathInterpolator m_oPathInterpolator;

    private bool m_bValid = true;
    /// <summary>
    /// Set when moveWithPathfinding reaches the end or stopStep interrupts a move; it switches
    /// onPathfindingNeeded to its end-timeline branch.
    /// </summary>
    private bool m_bReachedEndPath = false;
    /// <summary>
    /// Together with the next flag, makes the OnStartMove and OnEndMove event skills hold the step
    /// at most once per activation; activate clears both.
    /// </summary>
    private bool m_bOnStartMoveActivated = false;
    private bool m_bOnFinishedMoveActivated = false;
    private int m_iCurrentIndividualTargetIndex;
    /// <summary>
    /// AP budget for the walk, copied from the skill's pathfinding cost at confirmation; the next
    /// field counts how many of them moveWithPathfinding has charged so far.
    /// </summary>
    private int m_iAPsToConsume;
    private int m_iAPsConsumed;
    /// <summary>
    /// Path length that one AP pays for, captured in checkClick from getAPsPerMove.
    /// </summary>
    private float m_fPerformerDistancePerAP;
    /// <summary>
    /// Main target entity for which calculatePathfinding last rebuilt the path; the path is only
    /// rebuilt when slot 0's first entity differs from it.
    /// </summary>
    private GameEntity oLastTargetEntity;

    /// <summary>
    /// Fine-tuning state for the custom attack direction and intermediate point: the target it
    /// belongs to, a fallback interpolator and whether an intermediate point is being placed.
    /// resetFineTunningStuff clears all of it.
    /// </summary>
    private GameEntity m_oCustom_LastTarget;
    private PathInterpolator m_oCustom_LastValidPathInterpolator;
    private bool m_bCustom_IntermediatePoint = false;

    private bool m_bEditorMode;
    
    /// <summary>
    /// Clears the per-activation flags before base.activate. A chained step outside a StepCondition
    /// recomputes the skill's current steps from itself. The last line reads m_oPerformer, so a
    /// performer must exist by then.
    /// </summary>
    public override void activate()
    {
        m_bHasClicked = false;
        m_bReachedEndPath = false;
        m_oPathInterpolator = null;
        m_bOnStartMoveActivated = false;
        m_bOnFinishedMoveActivated = false;
        oLastTargetEntity = null;

        if (m_bChained && GetComponentInParent<StepCondition>() == null)
        {
            m_oSkill.calculateCurrentSteps(this);
        }

        base.activate();

        PathfindingManager.Instance.CurrentPathfinding = m_oPerformer.m_oPathfinding;
    }

    /// <summary>
    /// A configured custom origin makes the step invalid until checkStrings resolves it to a
    /// non-empty target. Otherwise the step needs a performer and m_bValid, which setNewTarget
    /// clears when auto-targeting finds no entity.
    /// </summary>
    public override bool checkIfStepValid()
    {
        if (!Utils.isNullOrEmpty(m_sCustomOrigin))
        {
            if (m_oTarget.m_oCustomOrigin == null || m_oTarget.m_oCustomOrigin.isEmpty())
            {
                return false;
            }
        }

        return m_oPerformer != null && m_bValid;
    }

    /// <summary>
    /// Turns the string settings into references on the template target: area by name, target
    /// entity by parse, custom origin by target name or entity parse.
    /// </summary>
    public override void checkStrings()
    {
        base.checkStrings();

        if (!Utils.isNullOrEmpty(m_sArea))
        {
            m_oTarget.m_oArea = m_oSkill.getArea(m_sArea);
        }

        if (!Utils.isNullOrEmpty(m_sTargetEntity))
        {
            m_oTarget.m_oTargetEntity = GameUtils.parseEntity(m_sTargetEntity, m_oSkill, m_oHolder, m_oOwner);
        }

        if (!Utils.isNullOrEmpty(m_sCustomOrigin))
        {
            // A 't' prefix reuses an earlier skill target; its first entity becomes the skill's
            // last origin only when that target is non-empty.
            if (m_sCustomOrigin[0] == 't')
            {
                m_oTarget.m_oCustomOrigin = m_oSkill.getTarget(m_sCustomOrigin);
                if (m_oTarget.m_oCustomOrigin != null && !m_oTarget.m_oCustomOrigin.isEmpty())
                {
                    m_oSkill.m_oLastOrigin = m_oTarget.m_oCustomOrigin.getFirstTargetFromList();
                }
            }
            else
            {
                // Any other text is parsed as an entity and wrapped in a new Target whose list
                // holds just that entity, which also becomes the skill's last origin.
                GameEntity _oCustomOriginEntity = GameUtils.parseEntity(m_sCustomOrigin, m_oSkill, m_oHolder, m_oOwner);

                m_oTarget.m_oCustomOrigin = new Target();
                m_oTarget.m_oCustomOrigin.initialize(_oCustomOriginEntity, m_oSkill, null);
                m_oTarget.m_oCustomOrigin.setTargetsList(_oCustomOriginEntity);
                m_oSkill.m_oLastOrigin = _oCustomOriginEntity;
            }
        }
    }

    /// <summary>
    /// Resolves m_sPerformer with the same 't' rule as checkStrings and hands the result to
    /// setPerformer.
    /// </summary>
    public override void choosePerformer()
    {
        GameEntity _oPerformer = null;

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

    /// <summary>
    /// For the new performer, turns its navmesh obstacle off and rebuilds the navmesh, then
    /// recomputes the targets because availability depends on who performs.
    /// </summary>
    public override void onChangePerformer()
    {
        base.onChangePerformer();
        setNavmesh(false, true);

        setNewTarget();
    }

    /// <summary>
    /// Undoes onChangePerformer for the outgoing performer: fine-tuning cleared and obstacle turned
    /// back on before the base class releases it.
    /// </summary>
    public override void cleanCurrentPerformer()
    {
        resetFineTunningStuff(null);

        setNavmesh(true, false);

        base.cleanCurrentPerformer();
    }

    /// <summary>
    /// Runs once per m_bSetupDone. A non-chained step owns the chain: it recomputes the current
    /// steps, cleans their performers, pre-sets them up, and sets up the following steps only after
    /// its own targets exist. Slots are rebuilt only for players or while the AI is calculating, so
    /// an AI keeps the slots it has already filled.
    /// </summary>
    public override void setup()
    {
        if (m_bSetupDone)
        {
            return;
        }

        if (!m_bChained)
        {
            if (GetComponentInParent<StepCondition>() == null)
            {
                m_oSkill.calculateCurrentSteps(this);
            }
            m_oSkill.cleanCurrentStepsPerformer();

            preSetupNextSteps();
        }

        m_bValid = true;

        base.setup();

        setNavmesh(false, true);

        m_iCurrentIndividualTargetIndex = 0;

        if (!m_bIsAI || AIManager.CALCULATING_SKILL)
        {
            resetIndividualTargets();
        }

        // Registers each slot with the skill and adds its pooled UI to the previews; the area
        // preview is added only when its filter radius is finite.
        for (int i = 0; i < m_aoIndividualTargets.Length; i++)
        {
            m_oSkill.createTarget(m_aoIndividualTargets[i]);
            m_oSkill.m_aoUIInstancesPreviews.AddRange(m_aoIndividualTargets[i].getPoolUI(false));
            if (m_aoIndividualTargets[i].m_oArea != null && !m_aoIndividualTargets[i].m_oArea.m_oTargetFilter.isRadiusInfinite())
            {
                m_oSkill.m_aoUIInstancesPreviews.Add(m_aoIndividualTargets[i].m_oArea.getPoolUI(false));
            }
            resetFineTunningStuff(null);
        }

        setNewTarget();

        if (!m_bChained)
        {
            m_oSkill.setupNextSteps();
        }
    }

    /// <summary>
    /// A chained step refreshes its targets on every calculation, because its performer may come
    /// from an earlier step that just changed.
    /// </summary>
    public override void calculateStep()
    {
        if (m_bChained)
        {
            setNewTarget();
        }

        if (!checkIfStepValid())
        {
            return;
        }

        base.calculateStep();

        // Only the step that starts the skill raises the on-start events here, passing true;
        // onNotHasClicked raises them with false when a selection is confirmed.
        if (m_oSkill.isSkillInitialStepTarget(this))
        {
            m_oSkill.checkOnStartSkillEvents(true);
        }

        Target _oMainTarget = m_aoIndividualTargets[0];

        if (m_bPathfinding)
        {
            calculatePathfinding();
        }

        // Marks the entities in play as used in the preview: each slot's first entity, the
        // performer and the owner.
        for (int i = 0; i < m_aoIndividualTargets.Length; i++)
        {
            if (m_aoIndividualTargets[i].getFirstTargetFromList() != null)
            {
                m_aoIndividualTargets[i].getFirstTargetFromList().usedInPreview();
            }
        }
        m_oPerformer.usedInPreview();
        m_oOwner.usedInPreview();
    }

    /// <summary>
    /// Turns the performer and the owner toward slot 0's position when it holds a selection, unless
    /// m_bDontFace is set.
    /// </summary>
    public override void doStep()
    {
        base.doStep();

        if (!m_aoIndividualTargets[0].isEmpty())
        {
            if (!m_bDontFace)
            {
                m_oPerformer.m_vFacingTo = m_aoIndividualTargets[0].getPosition();
                m_oOwner.m_vFacingTo = m_aoIndividualTargets[0].getPosition();
                GameUtils.setCalculatedFacing(m_oPerformer, true);
                GameUtils.setCalculatedFacing(m_oOwner, true);
            }
        }
    }

    /// <summary>
    /// Builds the preview path and its AP cost for slot 0. An entity target gets a path only when
    /// the performer is not already touching it, or when the player is adjusting the attack
    /// direction or intermediate point. A free-position target gets an interpolator straight to the
    /// position, limited by getCost. The resulting path is copied into the performer's pathfinding,
    /// priced, and used to move the preview position, recompute covers and preview OnEndMove.
    /// </summary>
    private void calculatePathfinding()
    {
        Target _oMainTarget = m_aoIndividualTargets[0];
        // False when slot 0 holds no entity, so free-position targets never enter the rebuild
        // branch below.
        bool _bTargetChanged = _oMainTarget.m_aoTargets.Count > 0 && oLastTargetEntity != _oMainTarget.m_aoTargets[0];

        if (_bTargetChanged)
        {
            oLastTargetEntity = _oMainTarget.m_aoTargets[0];

            // The path is set to the current slot's first entity, and its last point becomes the
            // end point of the custom attack direction.
            if (m_oPerformer.m_oPathfinding.setPathTo(m_aoIndividualTargets[m_iCurrentIndividualTargetIndex].m_aoTargets[0]))
            {
                CustomAttackDirection _oCustomAttackDirection = PathfindingManager.Instance.CustomAttackDirection;

                List<Vector2> _avPath = m_oPerformer.m_oPathfinding.m_avPath;
                _oCustomAttackDirection.m_vCustom_AttackDirection_TargetPoint = _avPath[_avPath.Count - 1];
            }

            PathfindingManager.Instance.IntermediatePoint.reset();
        }

        PathfindingManager.Instance.getAgent(m_oPerformer, true);
        // Keeps the previous interpolator as a fallback in case this frame does not produce a
        // path.
        m_oCustom_LastValidPathInterpolator = m_oPathInterpolator;
        m_oPathInterpolator = null;

        bool m_bIsEntityInContactWithTarget = false;

        if (_oMainTarget.m_aoTargets.Count > 0)
        {
            // Contact without custom controls means no walk: fine-tuning is cleared and the path
            // cost drops to 0.
            if (!m_bCustom_IntermediatePoint && !GameUtils.isPressingAttackDirection()
                && GameUtils.isEntityInContactWith(m_oPerformer, _oMainTarget.m_aoTargets[0]))
            {
                m_bIsEntityInContactWithTarget = true;
                resetFineTunningStuff(null);
                m_oSkill.setPathfindingCost(0);
            }
            else
            {
                m_bIsEntityInContactWithTarget = GameUtils.isEntityInContactWith(m_oPerformer, _oMainTarget.m_aoTargets[0]);

                if (_bTargetChanged)
                {
                    bool m_bIsPerformerEntity = _oMainTarget.m_aoTargets[0] == m_oPerformer;
                    // A fresh path is built only on a target change, and only when the target is
                    // not the performer itself and is not in contact.
                    m_oPathInterpolator = !m_bIsPerformerEntity && !m_bIsEntityInContactWithTarget ? _oMainTarget.getPath(_oMainTarget.m_aoTargets[0]) : null;
                }

                m_oPerformer.m_oSkills.calculateOrPreviewEventSkill(eOnEventSkillType.OnStartMove);

                if (m_oCustom_LastTarget != _oMainTarget.m_aoTargets[0])
                {
                    // Anchors fine-tuning to the new target, or clears it when the performer is
                    // already in contact.
                    resetFineTunningStuff(m_bIsEntityInContactWithTarget ? null : _oMainTarget.m_aoTargets[0]);
                }

                calculateTargeted();
            }
        }
        else
        {
            m_oPathInterpolator = GameUtils.getPathInterpolator(_oMainTarget.getPosition(), m_oPerformer, getAPsPerMove(), getCost());
        }

        // If no path came out and the performer is not in contact, the last valid interpolator is
        // reused, so the preview does not flicker off for a frame.
        if (m_oPathInterpolator == null && !m_bIsEntityInContactWithTarget)
        {
            m_oPathInterpolator = m_oCustom_LastValidPathInterpolator;
        }

        if (m_oPathInterpolator != null && !Utils.isNullOrEmpty(m_oPathInterpolator.GetPath()))
        {
            m_aoIndividualTargets[0].setCursorPosition(m_oPathInterpolator.endPoint);
            m_oPerformer.m_oPathfinding.m_avPath = m_oPathInterpolator.GetPath();

            if (m_oPerformer.m_oPathfinding.isPathValid())
            {
                GameUtils.calculateMovingBySteps(m_oPerformer, m_oPerformer.m_oPathfinding.m_avPath);
            }

            if (m_bFreeCost)
            {
                m_oSkill.setPathfindingCost(0);
            }
            else
            {
                // The cost is rounded to whole APs and uses the combat courtesy distance;
                // m_bFreeCost forces it to 0 instead.
                m_oSkill.setPathfindingCost(GameUtils.getPathInterpolatorCostInt(m_oPathInterpolator, getAPsPerMove(), false, CombatManager.Instance.m_fCourtesyDistance));
            }

            m_oPerformer.setPreviewPosition(m_oPathInterpolator.endPoint);
            CombatManager.Instance.reCalculateCovers(true);

            m_oPerformer.m_oSkills.calculateOrPreviewEventSkill(eOnEventSkillType.OnEndMove);
        }
    }

    /// <summary>
    /// Draws the selection feedback: cursor state, current slot, area, range, snap point, path line
    /// or collider circle, target order numbers and the AP preview. All of it is skipped while the
    /// AI is calculating a skill.
    /// </summary>
    public override void preview()
    {
        if (!checkIfStepValid())
        {
            return;
        }

        base.preview();

        if (!AIManager.CALCULATING_SKILL)
        {
            if (Target.ForbiddenClick)
                CursorManager.Instance.setCursorForbid();
            else if (m_oPerformer.m_bCheckShadows && m_oPerformer.m_vPreviewPosition != Vector2.zero && GameUtils.isEntityInShadowInPreviewPos(m_oPerformer, m_oPerformer.getPosition()))
                CursorManager.Instance.setCursorShadow();

            m_aoIndividualTargets[m_iCurrentIndividualTargetIndex].preview();

            if (m_aoIndividualTargets[0].m_oArea != null)
            {
                m_aoIndividualTargets[0].m_oArea.setUIPosition();
            }

            if (!m_oSkill.m_bCampfireSkill && !m_bChained)
            {
                m_aoIndividualTargets[0].setRange();
            }

            // The snap marker shows when slot 0 can snap and has snapping enabled, or always when
            // m_bShowPointPreview is set.
            m_aoIndividualTargets[0].showSnapPreview((m_aoIndividualTargets[0].canSnap() && m_aoIndividualTargets[0].m_bShowSnap) || m_bShowPointPreview);

            // A pathfinding step shows the path line and footprint circle only for a valid path
            // and hides the path when there is no interpolator; other steps may show a collider
            // circle of non-zero radius.
            if (m_bPathfinding)
            {
                if (m_oPathInterpolator != null)
                {
                    if (m_oPerformer.m_oPathfinding.isPathValid())
                    {
                        m_aoIndividualTargets[0].updatePathLine(m_oPerformer.m_oPathfinding.m_avPath, CombatManager.Instance.m_fCourtesyDistance);
                        m_aoIndividualTargets[0].setCircle(m_oPerformer.getPosition(), m_oPerformer.getRadius());

                        GameUtils.previewMovingBySteps(m_oPerformer, m_oPerformer.m_oPathfinding.m_avPath);
                    }
                }
                else
                {
                    m_aoIndividualTargets[0].hidePath();
                }
            }
            else if (m_aoIndividualTargets[0].m_bDetectColliders && !m_aoIndividualTargets[0].m_bDontShowDetectCollidersPreview && !m_aoIndividualTargets[0].getRadius().approximately(0))
            {
                m_aoIndividualTargets[0].setCircle(m_aoIndividualTargets[0].getPosition(), m_aoIndividualTargets[0].getRadius());
            }

            setTargetOrder(m_aoIndividualTargets);

            // The snap point marker is only placed for entity targets, and is taken from the
            // combat UI pool into the skill's temporary previews.
            if (!m_oTarget.m_bFree)
            {
                if (m_bShowSnapPreview)
                {
                    m_oSkill.m_aoUITempInstancesPreviews.Add(CombatUI.Instance.getSnapPointFromPool());
                    m_oSkill.m_aoUITempInstancesPreviews[m_oSkill.m_aoUITempInstancesPreviews.Count - 1].transform.position = m_aoIndividualTargets[0].getPosition().toVector3xz();
                    m_oSkill.m_aoUITempInstancesPreviews[m_oSkill.m_aoUITempInstancesPreviews.Count - 1].setActiveDelayed(true);
                }
            }

            // Passes false as the first argument here, while onHasClicked and the auto-target
            // finish pass true, so preview and confirmation take different paths in the skill.
            if (m_oSkill.consumeAPsThisStep(this))
            {
                m_oSkill.consumeOwnerAPs(false, m_bFreeMove);
                m_oOwner.triggerConsumeAPIfAnyController();
            }
        }
    }

    /// <summary>
    /// Per-frame driver. An invalid step finishes at once, cancelling the skill if configured.
    /// doStep runs first, either immediately or once the timeline has no timed events left and
    /// carries no PlayStep; that frame returns early, so selection starts on the next update.
    /// </summary>
    public override void update()
    {
        if (!checkIfStepValid())
        {
            if (m_bCancelSkillIfInvalid)
            {
                m_oSkill.cancelSkill();
            }
            m_bFinished = true;

            return;
        }

        if (!m_bDoStepDone)
        {
            if (m_oTimeline == null)
            {
                doStep();
            }
            else
            {
                m_oTimeline.update();

                if (m_oTimeline.m_iTimedEventsLeft <= 0 && m_oTimeline.GetComponent<PlayStep>() == null)
                {
                    doStep();
                }
            }

            return;
        }

        if (!m_bHasClicked)
        {
            onNotHasClicked();

            // Records the confirmation in the combat replay only for manual selection;
            // auto-targeting is not recorded.
            if (m_bHasClicked && !m_bAutoTarget)
            {
                checkForAddActionToCombatReplay();
            }
        }

        // While the walk is in progress onPathfindingNeeded returns true, so onHasClicked, which
        // ends the step, waits until the path and the end timeline are done.
        if (m_oPathInterpolator != null && m_bHasClicked && m_bPathfinding)
        {
            if (onPathfindingNeeded())
            {
                return;
            }
        }

        if (m_bHasClicked)
            onHasClicked();
    }

    /// <summary>
    /// Records the confirmation in the replay in the campfire, or when the current team is team 0
    /// and its selected actor is controlling, is autonomous and controlled, or is non-autonomous
    /// and is the owner or has the owner among its added followers.
    /// </summary>
    private void checkForAddActionToCombatReplay()
    {
        bool _bAddAction = false;
        if (SceneSingleton<Campfire>.Instance.isInCampfire())
        {
            _bAddAction = true;
        }
        else if (CombatManager.Instance.getCurrentTeam() == CombatManager.Instance.m_aoTeams[0])
        {
            GameEntity _oEntity = CombatManager.Instance.getCurrentTeam().getSelectedActor();
            if (_oEntity != null)
            {
                if (_oEntity.isControlling())
                {
                    _bAddAction = true;
                }
                if (_oEntity.isAutonomous() && _oEntity.isControlled())
                {
                    _bAddAction = true;
                }
                else if (!_oEntity.isAutonomous())
                {
                    if (m_oOwner == _oEntity)
                    {
                        _bAddAction = true;
                    }
                    else if (_oEntity.m_aoCurrentFollowersAdded.Contains(m_oOwner))
                    {
                        _bAddAction = true;
                    }
                }
            }
        }

        if (_bAddAction)
        {
            CombatReplayManager.Instance.AddAction(new ConfirmSkillTargetAction(m_oOwner, this));
        }
    }

    /// <summary>
    /// Returns true to hold the step for this frame. In the end branch it waits for the end
    /// timeline, lets OnEndMove take one frame, then plays idle and returns false so the step can
    /// finish. The start branch always returns true: it waits for the start timeline, lets
    /// OnStartMove take one frame, starts the animation and footsteps once, then advances the walk.
    /// </summary>
    private bool onPathfindingNeeded()
    {
        if (m_bReachedEndPath)
        {
            PathfindingManager.Instance.cancel();

            if (GameUtils.updateAndCheckTimelineStateFinished(m_oPerformer.m_oPathfinding.m_oEndPathfndingTimeline))
            {
                if (!m_bOnFinishedMoveActivated && m_oPerformer.m_oSkills.checkOnEventSkill(eOnEventSkillType.OnEndMove))
                {
                    m_bOnFinishedMoveActivated = true;
                    return true;
                }

                m_oPerformer.m_oVisual.playAnimationIdle();
            }
            else
            {
                return true;
            }
        }
        else
        {
            m_oPerformer.m_oPathfinding.m_bMovingByPathfinding = true;

            if (GameUtils.updateAndCheckTimelineStateFinished(m_oPerformer.m_oPathfinding.m_oStartPathfndingTimeline))
            {
                if (!m_bOnStartMoveActivated && m_oPerformer.m_oSkills.checkOnEventSkill(eOnEventSkillType.OnStartMove))
                {
                    m_bOnStartMoveActivated = true;
                    return true;
                }

                // m_bThingsDoneOnce makes the move animation, the footstep loop and the team's
                // pathfinding request happen only on the first moving frame.
                if (!m_bThingsDoneOnce)
                {
                    m_bThingsDoneOnce = true;

                    if (!m_oPerformer.m_oPathfinding.m_bDontPlayMoveAnimation)
                    {
                        m_oPerformer.m_oVisual.playAnimation(m_oPerformer.m_oVisual.m_sAnimationPathfinding);
                    }

                    m_oPerformer.m_oPathfinding.playFootstepLoop();
                    m_oPerformer.getTeam().requestPathfindings();
                }

                moveWithPathfinding();
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Handles one frame before confirmation. A player with manual targeting can cancel, which
    /// steps back one slot and clears it, or on slot 0 cancels the whole skill if allowed. AI and
    /// auto-target steps skip input and rely on the selection already made for them.
    /// </summary>
    private void onNotHasClicked()
    {
        if (GameUtils.isUnpressingAttackDirection() || GameUtils.isUnpressingAddIntermediatePoint())
        {
            CursorManager.Instance.setGamepadCursorEnabled(false);
        }

        if (!m_bIsAI)
        {
            if (!m_bAutoTarget)
            {
                if (GameUtils.cancelButton())
                {
                    if (m_iCurrentIndividualTargetIndex != 0)
                    {
                        m_aoIndividualTargets[m_iCurrentIndividualTargetIndex].setTargetsList(null);
                        m_iCurrentIndividualTargetIndex--;
                    }
                    else if (m_oSkill.isStepTargetCancellable(this))
                    {
                        CombatReplayManager.Instance.AddAction(new CancelSkillAction(this));
                        m_oSkill.cancelSkill();
                        return;
                    }
                }

                // Picking an entity already in a slot counts as a click without updating the slot.
                // checkClick then decides: with 3 slots, A in slot 0 and A clicked again at slot
                // 1, hasConfirmedTarget finds A in slot 0 and confirms, unless every slot is
                // required.
                if (!m_bCanSelectSameTargets && isTargetAlreadySelected(CursorManager.getClickedGameEntity(), false))
                {
                    m_bHasClicked = true;
                }
                else
                {
                    m_bHasClicked = m_aoIndividualTargets[m_iCurrentIndividualTargetIndex].update();
                }
            }
            else
            {
                autoTarget();
            }
        }

        // Once any slot holds a selection, the whole chain is recalculated, then either confirmed
        // through checkClick or only previewed. AI and auto-targeting always confirm.
        if (checkAnyTargetSelected())
        {
            if (m_bIsAI || m_bAutoTarget || m_bHasClicked)
            {
                if (m_oSkill.isSkillInitialStepTarget(this))
                {
                    m_oSkill.checkOnStartSkillEvents(false);
                }
            }

            calculateNextSteps();

            if (m_bIsAI || m_bAutoTarget)
            {
                m_bHasClicked = true;
            }

            if (m_bHasClicked)
            {
                checkClick();
            }
            else
            {
                previewNextSteps();
            }
        }
        else if (m_bAutoTarget)
        {
            m_bHasClicked = true;

            m_aoIndividualTargets[0].hidePath();

            m_oSkill.resetStepsAndPreviews();

            m_iAPsToConsume = m_oSkill.m_iPathfindingCost;
            m_iAPsConsumed = 0;

            if (m_oSkill.consumeAPsThisStep(this))
            {
                m_oSkill.consumeOwnerAPs(true, m_bFreeMove);
            }

            stopStep();
            m_bFinished = true;

            if (m_bCountSkillExecutedByTarget)
            {
                DataManager.SaveDataRun.addSkillExecutedByEntity(m_oSkill, m_aoIndividualTargets[0].getFirstTargetFromList());
            }
        }
        else
        {
            preview();
        }

        // After confirming with a path, the performer's navmesh obstacle is turned back on and
        // placed at the path's end point before the walk begins.
        if (m_bHasClicked && m_oPathInterpolator != null && m_bPathfinding)
        {
            setNavmesh(true);
            
            m_oPerformer.m_oCombat.setNavmeshPosition(m_oPathInterpolator.endPoint, false, true);
        }
    }

    /// <summary>
    /// Final frame of the step: facing, AP source and spending, stop, finish and the optional
    /// per-target statistic. A free-position target uses the performer as the AP source, an entity
    /// target uses the first selected entity.
    /// </summary>
    private void onHasClicked()
    {
        if (!m_aoIndividualTargets[0].isEmpty())
        {
            if (!m_bDontFace)
            {
                m_oPerformer.m_vFacingTo = m_aoIndividualTargets[0].getPosition();
                m_oOwner.m_vFacingTo = m_aoIndividualTargets[0].getPosition();
                GameUtils.setCalculatedFacing(m_oPerformer, true);
                GameUtils.setCalculatedFacing(m_oOwner, true);
            }
        }

        if (m_oSkill.consumeAPsThisStep(this))
        {
            if (m_aoIndividualTargets[0].m_bFree)
            {
                m_oSkill.checkSource(m_oPerformer);
            }
            else
            {
                m_oSkill.checkSource(m_aoIndividualTargets[0].getFirstTargetFromList());
            }
            m_oSkill.consumeOwnerAPs(true, m_bFreeMove);
        }

        stopStep();
        m_bFinished = true;

        if (m_bCountSkillExecutedByTarget)
        {
            DataManager.SaveDataRun.addSkillExecutedByEntity(m_oSkill, m_aoIndividualTargets[0].getFirstTargetFromList());
        }
    }

    /// <summary>
    /// Returns each slot's pooled UI, deactivates the performer's start and end pathfinding
    /// timelines, and drops the custom origin so checkStrings resolves it again next time.
    /// </summary>
    public override void cleanStep()
    {
        base.cleanStep();

        for (int i = 0; i < m_aoIndividualTargets.Length; i++)
        {
            m_aoIndividualTargets[i].cleanPools();
        }

        if (m_oPerformer != null && m_oPerformer.hasPathfinding())
        {
            if (m_oPerformer.m_oPathfinding.m_oStartPathfndingTimeline != null)
            {
                m_oPerformer.m_oPathfinding.m_oStartPathfndingTimeline.deactivate();
            }

            if (m_oPerformer.m_oPathfinding.m_oEndPathfndingTimeline != null)
            {
                m_oPerformer.m_oPathfinding.m_oEndPathfndingTimeline.deactivate();
            }
        }

        m_oTarget.m_oCustomOrigin = null;
    }

    /// <summary>
    /// Decides whether the skill can start at all. The performer is resolved like choosePerformer
    /// but assigned directly. When the template is free or target "t1" has no available entities,
    /// only that performer is checked; otherwise each entity available in "t1" is tried as
    /// performer and the first one with any available target returns true.
    /// </summary>
    public override bool anyTargetAvailable()
    {
        base.anyTargetAvailable();

        List<GameEntity> _aoPerformers = m_oSkill.getTarget("t1")?.m_aoTargetsAvailable;

        if (m_sPerformer[0] == 't')
        {
            m_oPerformer = m_oSkill.getTarget(m_sPerformer).getFirstTargetFromList();
        }
        else
        {
            m_oPerformer = GameUtils.parseEntity(m_sPerformer, m_oSkill, m_oHolder, m_oOwner);
        }

        if (m_oPerformer == null)
        {
            return false;
        }

        m_oTarget.initialize(m_oPerformer, m_oSkill, this);

        if (m_oTarget.m_bFree || Utils.isNullOrEmpty(_aoPerformers))
        {
            m_oSkill.createTarget(m_oTarget);
            m_oTarget.filterTargets(m_oOwner, m_oPerformer);

            // Target entity strings starting with 's' or 'c', or containing "self", are not
            // re-parsed here.
            if (!Utils.isNullOrEmpty(m_sTargetEntity) && m_sTargetEntity[0] != 's' && m_sTargetEntity[0] != 'c' && !m_sTargetEntity.Contains("self"))
            {
                m_oTarget.m_oTargetEntity = GameUtils.parseEntity(m_sTargetEntity, m_oSkill, m_oHolder, m_oOwner);
            }

            if (m_oTarget.m_bFree)
            {
                // A free target around an entity whose first radius is 0 is available only if some
                // free position around that entity exists; a free pathfinding target needs a
                // performer that can move.
                if (m_oTarget.m_oTargetEntity != null && !Utils.isNullOrEmpty(m_oTarget.m_oRadius.m_afRadius) && m_oTarget.m_oRadius.m_afRadius[0] == 0)
                {
                    if (m_oTarget.anyPositionAroundTargetEntityAvailable(out Vector2 _vAnyPosition))
                    {
                        return true;
                    }
                    return false;
                }
                else if (m_bPathfinding)
                {
                    if (!m_oPerformer.canMove(false, false, true, m_bForcePathfinding))
                    {
                        return false;
                    }
                }

                return true;
            }

            m_oTarget.calculateAvailableTargets(m_oSkill.m_iActionPoints, m_bPathfinding, m_bFreeMove, eDefaultTargetMethod.ANY);
            return m_oTarget.m_aoTargetsAvailable.Count > 0;
        }

        // Each candidate performer re-initialises the shared template before its check, so
        // afterwards the template reflects the last performer tried.
        foreach (GameEntity _oPerformer in _aoPerformers)
        {
            m_oSkill.createTarget(m_oTarget);
            m_oTarget.m_oPerformer = _oPerformer;

            m_oTarget.filterTargets(m_oOwner, _oPerformer);

            if (!Utils.isNullOrEmpty(m_sTargetEntity) && m_sTargetEntity[0] != 's' && m_sTargetEntity[0] != 'c' && !m_sTargetEntity.Contains("self"))
            {
                m_oTarget.m_oTargetEntity = GameUtils.parseEntity(m_sTargetEntity, m_oSkill, _oPerformer, m_oOwner);
            }

            m_oTarget.calculateAvailableTargets(m_oSkill.m_iActionPoints, m_bPathfinding, m_bFreeMove, eDefaultTargetMethod.ANY);
            if (m_oTarget.m_aoTargetsAvailable.Count > 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A free-position template stays available; otherwise the answer depends on the template's
    /// first entity.
    /// </summary>
    public override bool areTargetsStillAvailable()
    {
        if (m_oTarget.m_bFree)
        {
            return true;
        }
        
        return !m_oTarget.m_aoTargets[0].Equals(null);
    }

    /// <summary>
    /// Picks the message by precedence: vital-link filter, follower filter, pathfinding, any
    /// configured radius, then the generic one.
    /// </summary>
    public override string getSkillNotActivatingReason()
    {
        if (GameUtils.hasFlag(m_oTarget.m_aoFilters, eSkillTargetFilter.VITAL_LINKED))
        {
            return Utils.getTranslation("target_noVitalLink", "combat", false);
        }
        else if (GameUtils.hasFlag(m_oTarget.m_aoFilters, eSkillTargetFilter.MY_FOLLOWER))
        {
            return Utils.getTranslation("target_noFollowers", "combat", false);
        }
        else if (m_bPathfinding)
        {
            return Utils.getTranslation("target_noReachable", "combat", false);
        }
        else if (m_oTarget.m_oRadius.m_afRadius.Length > 0)
        {
            return Utils.getTranslation("target_noInRadius", "combat", false);
        }

        return Utils.getTranslation("target_noAvailable", "combat", false);
    }

    public override bool isThinking()
    {
        return !m_bHasClicked;
    }

    /// <summary>
    /// True only between confirmation and the end of the path, and only for pathfinding steps.
    /// </summary>
    public bool isMoving()
    {
        return m_bHasClicked && m_bPathfinding && !m_bReachedEndPath;
    }

    /// <summary>
    /// Stopping in the middle of a walk closes it as if the end were reached: movement flag off,
    /// end flag set, end timeline started.
    /// </summary>
    public override void stopStep()
    {
        base.stopStep();

        if (m_oPerformer != null)
        {
            m_oPerformer.m_bPerformingAction = false;

            if (isMoving())
            {
                m_oPerformer.m_oPathfinding.m_bMovingByPathfinding = false;
                m_bReachedEndPath = true;

                if (m_oPerformer.m_oPathfinding.m_oEndPathfndingTimeline != null)
                {
                    m_oPerformer.m_oPathfinding.m_oEndPathfndingTimeline.activate(true);
                }
            }
        }
    }

    /// <summary>
    /// Hides slot 0's snap marker when slots exist and releases the performer from its action.
    /// </summary>
    public override void cancelStep()
    {
        base.cancelStep();

        if (m_aoIndividualTargets.Length > 0)
        {
            m_aoIndividualTargets[0].showSnapPreview(false);
        }

        if (m_oPerformer != null)
        {
            m_oPerformer.m_bPerformingAction = false;
        }
    }

    /// <summary>
    /// Does nothing without a performer, without pathfinding, or while the AI calculates. Enabling
    /// always applies; disabling only while the skill component is active and enabled. The navmesh
    /// is rebuilt only on request.
    /// </summary>
    public void setNavmesh(bool _bActive, bool _bBuildNavmesh = false)
    {
        if (m_oPerformer != null && m_bPathfinding && !AIManager.CALCULATING_SKILL)
        {
            if (_bActive || m_oSkill.isActiveAndEnabled)
            {
                m_oPerformer.m_oCombat.enableNavMeshObstacle(_bActive);
                if (_bBuildNavmesh)
                {
                    PathfindingManager.Instance.buildNavMesh();
                }
            }
        }
    }

    /// <summary>
    /// Order numbers appear only when at least two slots are filled; the count stops at two. The
    /// number is the slot index plus one, so slots A, empty, B show 1 and 3.
    /// </summary>
    public void setTargetOrder(Target[] _oTargets)
    {
        int _iTargets = 0;

        for (int i = 0; i < _oTargets.Length; i++)
        {
            if(!_oTargets[i].isEmpty())
            {
                _iTargets++;
                if (_iTargets > 1)
                    break;
           }
        }

        if (_iTargets > 1)
        {
            for(int i = 0; i < _oTargets.Length; i++)
            {
                if (!_oTargets[i].isEmpty())
                {
                    _oTargets[i].getFirstTargetFromList().m_oCombat.showTargetOrder(true, i + 1);
                }
            }
        }
    }

    /// <summary>
    /// Re-initialises the slots for the current performer (players, or AI during calculation) and
    /// recomputes what each slot may pick. Only slot 0 of a non-AI step is asked to set a target
    /// right away. An auto-target entity step becomes invalid when slot 0 ends up empty.
    /// </summary>
    private void setNewTarget()
    {
        if (!m_bIsAI || AIManager.CALCULATING_SKILL)
        {
            setIndividualTargets(m_oPerformer);
        }

        for (int i = 0; i < m_aoIndividualTargets.Length; i++)
        {
            calculateAvailableTargets(m_aoIndividualTargets[i], m_oOwner, m_oPerformer, !m_bIsAI && i < 1);
        }

        if (m_bAutoTarget && !m_oTarget.m_bFree)
        {
            m_bValid = m_aoIndividualTargets[0].m_aoTargets.Count > 0;
        }
    }

    /// <summary>
    /// Filters by owner and performer first, then computes the available targets within the skill's
    /// AP cost using the configured default method.
    /// </summary>
    public void calculateAvailableTargets(Target _oTarget, GameEntity _oOwner, GameEntity _oPerformer, bool _bSetTarget)
    {
        _oTarget.filterTargets(_oOwner, _oPerformer);

        _oTarget.calculateAvailableTargets(m_oSkill.m_iActionPoints, m_bPathfinding, m_bFreeMove, m_eDefaultTargetMethod, _bSetTarget);
    }

    private bool checkAnyTargetSelected()
    {
        for (int i = 0; i < m_aoIndividualTargets.Length; i++)
        {
            if (!m_aoIndividualTargets[i].isEmpty())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True for pathfinding steps as soon as any slot holds an entity.
    /// </summary>
    public bool needsToRecalculatePathfinding()
    {
        if (!m_bPathfinding)
        {
            return false;
        }

        for (int i = 0; i < m_aoIndividualTargets.Length; i++)
        {
            if (m_aoIndividualTargets[i].m_aoTargets.Count > 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Free targets and the last slot always confirm. With m_bRequiresAllTargets an earlier slot
    /// never does. Otherwise the click confirms early only when the entity already sits in another
    /// slot.
    /// </summary>
    private bool hasConfirmedTarget(GameEntity _oE)
    {
        if (m_oTarget.m_bFree)
        {
            return true;
        }

        if (m_iCurrentIndividualTargetIndex + 1 == m_iTargetsNumber)
        {
            return true;
        }

        if (m_bRequiresAllTargets && (m_iCurrentIndividualTargetIndex != m_iTargetsNumber - 1))
        {
            return false;
        }

        return isTargetAlreadySelected(_oE, true);
    }

    /// <summary>
    /// With _bCheckCurrent the current slot is left out, so only other slots count as already
    /// holding the entity.
    /// </summary>
    private bool isTargetAlreadySelected(GameEntity _oE, bool _bCheckCurrent)
    {
        for (int i = 0; i < m_aoIndividualTargets.Length; i++)
        {
            if (!_bCheckCurrent || i != m_iCurrentIndividualTargetIndex)
            {
                if (m_aoIndividualTargets[i].m_aoTargets.Contains(_oE))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Free templates accept anything. Otherwise the performer is re-chosen, the template is
    /// re-initialised and filtered with the given filter removed, and membership is tested.
    /// m_oPerformer is cleared before returning, so a performer must be chosen again afterwards.
    /// </summary>
    public bool isThisTargetAvailable(GameEntity _oTarget, eSkillTargetFilter _eFilterToRemove = eSkillTargetFilter.NONE)
    {
        if (m_oTarget.m_bFree)
        {
            return true;
        }

        choosePerformer();
        
        m_oTarget.initialize(m_oPerformer, m_oSkill, this);
        m_oTarget.filterTargets(m_oOwner, m_oPerformer, _eFilterToRemove);

        m_oPerformer = null;
        return m_oTarget.m_aoTargetsAvailable.Contains(_oTarget);
    }


    // ------------------------------------------------------------------------------------

    public void checkClick()
    {
        // A forbidden click undoes the selection and shows the slot's unavailable message. A
        // confirmed one hides the path, resets previews and snapshots the path cost; an
        // unconfirmed one moves to the next slot and keeps previewing.
        if (Target.ForbiddenClick)
        {
            m_bHasClicked = false;
            PopUpManager.Instance.setCursorPop(m_aoIndividualTargets[m_iCurrentIndividualTargetIndex].getUnavailableI2(), false);
        }
        else if (m_bIsAI || m_bAutoTarget || hasConfirmedTarget(CursorManager.getClickedGameEntity()))
        {
            m_aoIndividualTargets[0].hidePath();

            m_oSkill.resetStepsAndPreviews();

            // Snapshot of the cost that moveWithPathfinding spends AP by AP during the walk.
            m_iAPsToConsume = m_oSkill.m_iPathfindingCost;
            m_iAPsConsumed = 0;
        }
        else
        {
            m_bHasClicked = false;
            m_iCurrentIndividualTargetIndex++;
        }

        // On confirmation the performer is marked busy, the start timeline begins if there is a
        // path, and speed and distance per AP are captured for the walk.
        if (m_bHasClicked)
        {
            m_oPerformer.m_bPerformingAction = true;

            if (m_oPathInterpolator != null && m_bPathfinding && m_oPerformer.m_oPathfinding.m_oStartPathfndingTimeline != null)
            {
                m_oPerformer.m_oPathfinding.m_oStartPathfndingTimeline.activate(true);
            }

            if (m_oPerformer.hasPathfinding())
            {
                m_fPerformerVelocity = m_oPerformer.m_oPathfinding.getSpeed();
                m_fPerformerDistancePerAP = getAPsPerMove();
            }
        }
        else
        {
            previewNextSteps();
        }
    }

    /// <summary>
    /// Builds the interpolator for an entity target. The AI takes slot 0's own path. A player
    /// allowed to change the hit position can steer the attack direction or place an intermediate
    /// point with the gamepad cursor starting at the target's screen position. If the pathfinding
    /// path is still invalid, it is reset toward the current slot's entity before being wrapped.
    /// </summary>
    public void calculateTargeted()
    {
        if (m_bEditorMode && !GameUtils.isPressingAttackDirection() && !GameUtils.isPressingAddIntermediatePoint())
        {
            m_bEditorMode = false;
            m_bCustom_IntermediatePoint = false;
        }

        if (m_bIsAI)
        {
            m_oPathInterpolator = m_aoIndividualTargets[0].getPath(m_aoIndividualTargets[0].m_aoTargets[0]);
        }
        else if(m_bChangeHitPosition || m_oPerformer.hasLimit(StepControl.eControlLimits.FORCE_CHANGE_HIT_POSITION))
        {
            if (GameUtils.isPressingAttackDirection())
            {
                Vector3 _f3TargetPos = m_aoIndividualTargets[0].m_aoTargets[0].getPosition().toVector3xz();
                Vector3 _f3TargetScreenPos = GameplayManager.Instance.m_oCombatCamera.WorldToScreenPoint(_f3TargetPos);
                CursorManager.Instance.setGamepadCursorEnabled(true, _f3TargetScreenPos);

                PathfindingManager.Instance.CustomAttackDirection.handleCustomAttackDirection(CursorManager.Instance.getCursorInFloor(), m_aoIndividualTargets[0].m_aoTargets[0], new IsPathValid(this));

                // Accepting while steering the attack direction confirms the step and records the
                // chosen floor point for the replay.
                if (GameUtils.acceptButton())
                {
                    CombatReplayManager.Instance.AddAction(new SelectCustomAttackPosition(CursorManager.Instance.getCursorInFloor(), this));
                    m_bHasClicked = true;
                }
            }

            else if (GameUtils.isPressingAddIntermediatePoint())
            {
                Vector3 _f3TargetPos = m_aoIndividualTargets[0].m_aoTargets[0].getPosition().toVector3xz();
                Vector3 _f3TargetScreenPos = GameplayManager.Instance.m_oCombatCamera.WorldToScreenPoint(_f3TargetPos);
                CursorManager.Instance.setGamepadCursorEnabled(true, _f3TargetScreenPos);
                
                handleCustomIntermediatePoint(false);
            }

            if (GameUtils.isUnpressingAttackDirection())
            {
                CombatReplayManager.Instance.AddAction(new SelectCustomAttackPosition(CursorManager.Instance.getCursorInFloor(), this));
            }
            else if (m_bCustom_IntermediatePoint && GameUtils.isUnpressingAddIntermediatePoint())
            {
                m_bCustom_IntermediatePoint = false;
                PathfindingManager.Instance.IntermediatePoint.hidePreview();
                PathfindingManager.Instance.IntermediatePoint.restorePreviousPath();
            }
        }

        if (!m_oPerformer.m_oPathfinding.isPathValid())
        {
            m_oPerformer.m_oPathfinding.setPathTo(m_aoIndividualTargets[m_iCurrentIndividualTargetIndex].m_aoTargets[0]);
        }

        m_oPathInterpolator = new PathInterpolator();
        m_oPathInterpolator.SetPath(m_oPerformer.m_oPathfinding.m_avPath);
    }

    /// <summary>
    /// Two phases driven by accept presses. The first picks the closest path segment, only if the
    /// current path cost fits within the APs left plus the skill's conditioned APs. The second
    /// tracks the closest valid point each frame and commits it on accept, recording segment and
    /// point for the replay.
    /// </summary>
    public void handleCustomIntermediatePoint(bool _bForceAcceptButton)
    {
        Vector2 _vInPos = CursorManager.Instance.getCursorInFloor();

        if (!m_bCustom_IntermediatePoint && GameUtils.acceptButton())
        {
            if (getPathActionPoints() <= m_oPerformer.m_oCombat.getActionPointsLeft(false) + m_oPerformer.m_oCombat.getSkillConditionedAPs(m_oSkill))
            {
                PathfindingManager.Instance.IntermediatePoint.storePreviousPath();
                PathfindingManager.Instance.IntermediatePoint.showPreview();
                PathfindingManager.Instance.IntermediatePoint.getCustomIntermediatePointClosestSegment(_vInPos);
                CombatReplayManager.Instance.AddAction(new SelectSegmentAction(_vInPos, this));
                m_bCustom_IntermediatePoint = true;
            }
        }
        else if(m_bCustom_IntermediatePoint)
        {
            PathfindingManager.Instance.IntermediatePoint.getCustomIntermediatePointClosestPointOptimized(_vInPos, new IsPathValid(this));

            if (GameUtils.acceptButton())
            {
                PathfindingManager.Instance.IntermediatePoint.storePreviousPath();
                PathfindingManager.Instance.IntermediatePoint.showPath();
                CombatReplayManager.Instance.AddAction(new AddIntermediatePointAction(_vInPos, this, PathfindingManager.Instance.IntermediatePoint.ClosestSegmentIndex));
                m_bCustom_IntermediatePoint = false;
            }
        }
    }

    /// <summary>
    /// Returns 0 while steering the attack direction with no valid path to the target, or when no
    /// path exists. Otherwise it returns the interpolator's cost, rounded to whole APs by default.
    /// </summary>
    public float getPathActionPoints(bool _bRoundToInt = true)
    {
        if (!m_aoIndividualTargets[0].hasValidPath(m_aoIndividualTargets[0].m_aoTargets[0])
            && GameUtils.isPressingAttackDirection()
            && !m_aoIndividualTargets[0].checkPathToTarget(m_aoIndividualTargets[0].m_aoTargets[0]))
        {
            return 0;
        }

        if (m_oPathInterpolator == null || Utils.isNullOrEmpty(m_oPathInterpolator.GetPath()))
        {
            return 0;
        }
        
        if (_bRoundToInt)
        {
            return GameUtils.getPathInterpolatorCostInt(m_oPathInterpolator, getAPsPerMove(), false, CombatManager.Instance.m_fCourtesyDistance);
        }
        else
        {
            return GameUtils.getPathInterpolatorCost(m_oPathInterpolator, getAPsPerMove(), false, CombatManager.Instance.m_fCourtesyDistance);
        }
    }

    public float getPathAPPoints(List<Vector2> _avPath)
    {
        return GameUtils.getPathCost(_avPath, getAPsPerMove(), false, CombatManager.Instance.m_fCourtesyDistance);
    }

    /// <summary>
    /// Passing null clears the anchor target, so the next calculatePathfinding on an entity treats
    /// it as new and resets fine-tuning again.
    /// </summary>
    private void resetFineTunningStuff(GameEntity _oTarget)
    {
        m_oCustom_LastTarget = _oTarget;
        m_oCustom_LastValidPathInterpolator = null;
        m_bCustom_IntermediatePoint = false;

        m_bEditorMode = false;
    }
    // ---------------------------------------------------------------------------------------
    //   CALC STEPS
    // ---------------------------------------------------------------------------------------

    public void checkPerformerNextSteps()
    {
        // Entry 0 of the current step list is skipped here and in the three methods below; those
        // call this step's own method directly before the loop instead.
        for (int i = 1; i < m_oSkill.m_aoCurrentSteps.Count; i++)
        {
            m_oSkill.m_aoCurrentSteps[i].choosePerformer();
        }
    }

    public void preSetupNextSteps()
    {
        preSetup();

        for (int i = 1; i < m_oSkill.m_aoCurrentSteps.Count; i++)
        {
            m_oSkill.m_aoCurrentSteps[i].preSetup();
        }
    }

    public void calculateNextSteps()
    {
        calculateStep();

        for (int i = 1; i < m_oSkill.m_aoCurrentSteps.Count; i++)
        {
            m_oSkill.m_aoCurrentSteps[i].calculateStep();
        }

        // End-of-skill events are recalculated after every step in the chain has been
        // recalculated.
        m_oSkill.calculateOnEndSkillEvents(this);
    }

    public void previewNextSteps()
    {
        preview();

        for (int i = 1; i < m_oSkill.m_aoCurrentSteps.Count; i++)
        {
            m_oSkill.m_aoCurrentSteps[i].preview();
        }
    }
    
    /// <summary>
    /// Advances the walk by speed times frame time; with speed 4 and 0.02 s that is 0.08 per frame.
    /// The path counts as finished when under 0.0001 remains, which also sets the end flag and
    /// starts the end timeline.
    /// </summary>
    private void moveWithPathfinding()
    {
        Vector2 _vPosition = m_oPathInterpolator.position;
        m_oPathInterpolator.distance += m_fPerformerVelocity * Time.deltaTime;
        Vector2 _vNewPosition = m_oPathInterpolator.position;

        GameUtils.setFacing(m_oPerformer, _vNewPosition); 

        bool _bFinished = m_oPathInterpolator.remainingDistance < 0.0001f;

        m_oPerformer.setPosition(_vNewPosition, _bFinished);

        // Charges one AP whenever the truncated distance divided by distance per AP equals the APs
        // charged so far, up to the snapshot. With 2 per AP and a budget of 2, the first AP is
        // charged on the first frame (0.08 / 2 gives 0) and the second once distance reaches 2. A
        // fixed cost counts but does not charge.
        if (((int)(m_oPathInterpolator.distance / m_fPerformerDistancePerAP)) == m_iAPsConsumed && m_iAPsToConsume > m_iAPsConsumed)
        {
            m_iAPsConsumed++;

            if(!m_bFixedCost)
                m_oPerformer.m_oCombat.consumeAP(false, 1);
        }

        CombatManager.Instance.reCalculateCovers(false);

        ZoneManager.Instance.checkZonesPropagating(m_oPerformer, false);

        GameUtils.checkTriggersOrZonesNew(m_oPerformer, _vPosition, _vNewPosition, false, _bFinished);
        UIPositionerManager.Instance.needsToRecalculatePositions();

        if (_bFinished)
        {
            m_bReachedEndPath = true;

            if (m_oPerformer != null)
            {
                m_oPerformer.m_oPathfinding.m_bMovingByPathfinding = false;

                if (m_oPerformer.m_oPathfinding.m_oEndPathfndingTimeline != null)
                {
                    m_oPerformer.m_oPathfinding.m_oEndPathfndingTimeline.activate(true);
                }
            }
        }
    }

    /// <summary>
    /// Entity overload: puts the entity into the given slot, slot 0 by default.
    /// </summary>
    public void setIndividualTarget(GameEntity _oAvailableEntity, int _iTargetIndex = 0)
    {
        m_aoIndividualTargets[_iTargetIndex].setTarget(_oAvailableEntity);
    }

    /// <summary>
    /// Position overload; _bCheckPosition is false when autoTarget places already-validated
    /// positions.
    /// </summary>
    public void setIndividualTarget(Vector2 _vPos, int _iTargetIndex = 0, bool _bCheckPosition = true)
    {
        m_aoIndividualTargets[_iTargetIndex].setTarget(null, _vPos, _bCheckPosition);
    }

    public Target getIndividualTarget(int _iTargetIndex = 0)
    {
        return m_aoIndividualTargets[_iTargetIndex];
    }

    /// <summary>
    /// Chooses targets without input. Free targets draw candidate positions, keep only those slot 0
    /// does not forbid and replace each with the position slot 0 resolved, optionally sort them
    /// away from opponents, then pick randomly. Entity targets take the first N available entities,
    /// or one at random for a single slot.
    /// </summary>
    private void autoTarget()
    {
        if (m_oTarget.m_bFree)
        {
            Target _oTarget = getIndividualTarget();
            List<Vector2> _avTargetsAvailable = null;

            if (m_bRandomPointsAroundRangesOrOpponents)
            {
                _avTargetsAvailable = new List<Vector2>(GameUtils.getRandomPositionsFromFreePosition(this, m_oPerformer));
            }
            else
            {
                Dictionary<GameEntity, List<Vector2>> _aoEntityAndPositions = GameUtils.getRandomPositionsFromOpponentsOf(m_oPerformer, _oTarget, m_oSkill);
                _avTargetsAvailable = new List<Vector2>();

                foreach (var _oEntityAndPosition in _aoEntityAndPositions)
                {
                    _avTargetsAvailable.AddRange(_oEntityAndPosition.Value);
                }
            }

            for (int i = 0; i < _avTargetsAvailable.Count; i++)
            {
                setIndividualTarget(_avTargetsAvailable[i]);

                // Setting a position can raise the global forbid flag; it is read and reset per
                // candidate so a rejected candidate does not affect the next one.
                bool _bPositionAvailable = !Target.ForbiddenClick;

                Target.resetForbid();

                if (_bPositionAvailable)
                {
                    _avTargetsAvailable[i] = getIndividualTarget().getPosition();
                }
                else
                {
                    // Decrementing i keeps the loop on the element that moved into the removed
                    // index.
                    _avTargetsAvailable.RemoveAt(i);
                    i--;
                }
            }

            if (m_oTarget.m_bFarthestFromOpponentsOrRandom)
            {
                _avTargetsAvailable = GameUtils.sortPositionsToFarthestOpponent(_avTargetsAvailable, m_oPerformer, _oTarget, m_oSkill);
            }

            if (_avTargetsAvailable.Count > 0)
            {
                if (m_iTargetsNumber > 1)
                {
                    // Picks distinct random positions for up to the smaller of candidate count and
                    // slot count, removing each pick so no two slots share one.
                    int _iMaxTargets = Mathf.Min(_avTargetsAvailable.Count, m_iTargetsNumber);
                    for (int i = 0; i < _iMaxTargets; i++)
                    {
                        int _iIndex = RandomUtils.getRandomIndex(_avTargetsAvailable, "NODE", "[StepTarget] Position around entity for multiple entities");
                        setIndividualTarget(_avTargetsAvailable[_iIndex], i, false);
                        _avTargetsAvailable.RemoveAt(_iIndex);
                    }
                }
                else
                {
                    // With the area set to sort by closeness to its origin, farther candidates are
                    // dropped before the random pick.
                    if (_oTarget.m_oArea != null && _oTarget.m_oArea.m_bSortByClosestPointsToOrigin == true)
                    {
                        GameUtils.removeFarthestPositionsFrom(_avTargetsAvailable, _oTarget.m_oArea.m_oOrigin.getPosition());
                    }
                    
                    setIndividualTarget(RandomUtils.getRandomElement(_avTargetsAvailable, "NODE", "[StepTarget] Position around entity"), 0, false);
                }
            }
        }
        else
        {
            if (m_iTargetsNumber > 1)
            {
                int _iMaxTargets = Mathf.Min(m_aoIndividualTargets[0].m_aoTargetsAvailable.Count, m_iTargetsNumber);
                for (int i = 0; i < _iMaxTargets; i++)
                {
                    setIndividualTarget(m_aoIndividualTargets[0].m_aoTargetsAvailable[i], i);
                }
            }
            else if (m_aoIndividualTargets[0].m_aoTargetsAvailable.Count > 0)
            {
                GameEntity _oTarget = RandomUtils.getRandomElement(m_aoIndividualTargets[0].m_aoTargetsAvailable, "NODE", "[StepTarget] Select target");
                setIndividualTarget(_oTarget);
            }
        }
    }

    public Target getIndividualTarget()
    {
        return m_aoIndividualTargets[0];
    }

    /// <summary>
    /// Move budget for free-position paths: a fixed cost when configured, otherwise APs left minus
    /// the skill's AP cost, plus one for a free move. Example: 6 left and a cost of 2 gives 4, or 5
    /// with m_bFreeMove.
    /// </summary>
    public float getCost()
    {
        if (m_bFixedCost)
        {
            return m_fFixedCost;
        }

        int _iAPCost = 0;
        _iAPCost = m_oPerformer.m_oCombat.getActionPointsLeft(true) - m_oSkill.m_iActionPoints;
        
        if (m_bFreeMove)
        {
            _iAPCost += 1;
        }

        return _iAPCost;
    }

    /// <summary>
    /// Returns zero when there are no slots; otherwise the stored position of slot 0.
    /// </summary>
    public Vector2 getMousePosition()
    {
        if (m_aoIndividualTargets.Length == 0)
        {
            return Vector2.zero;
        }

        return m_aoIndividualTargets[0].m_vPosition;
    }

    public void setMousePosition(Vector2 _vMousePosition)
    {
        if (m_aoIndividualTargets.Length > 0)
        {
            m_aoIndividualTargets[0].m_vPosition = _vMousePosition;
        }
    }

    /// <summary>
    /// Path length one AP pays for: the performer's base distance per AP plus this step's extra.
    /// </summary>
    public float getAPsPerMove()
    {
        return m_oPerformer.m_oPathfinding.getDistancePerAP() + m_fExtraMovePerAP;
    }

    /// <summary>
    /// Rebuilds the slots as m_iTargetsNumber copies of the template, discarding earlier
    /// selections.
    /// </summary>
    public void resetIndividualTargets()
    {
        m_aoIndividualTargets = new Target[m_iTargetsNumber];
        for (int i = 0; i < m_aoIndividualTargets.Length; i++)
        {
            m_aoIndividualTargets[i] = new Target(m_oTarget, false);
        }
    }

    /// <summary>
    /// Re-initialises every slot for the given performer without resizing the array.
    /// </summary>
    public void setIndividualTargets(GameEntity _oPerformer)
    {
        for (int i = 0; i < m_aoIndividualTargets.Length; i++)
        {
            m_aoIndividualTargets[i].initialize(_oPerformer, m_oSkill, this);
        }
    }
}
