/*
 * Places an area trigger for a skill and applies its modifiers (statuses, effects and on-event
 * skills) to entities found inside that area. activate resets the counters and stamps a fresh
 * random ID on every modifier. update runs the step's timeline and then calls doStep, which builds
 * the colliders in setTrigger and runs a forced checkTargetsEntering. Each later
 * checkTargetsEntering refreshes entities still inside, strips modifiers from those that left and
 * applies them to newcomers. Limits on times, turns and uses treat -1 as unlimited, with preview
 * counters kept beside the real ones and realigned by resetPreviews.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class StepTrigger : Step
{
    /// <summary>
    /// Pairs a timeline with a flag. addTriggerTurns activates one entry per counted turn, at index
    /// turns - 1, and update plays the active entry before anything else.
    /// </summary>
    [Serializable]
    public class SkillTimelines
    {
        public State m_oTimeline;
        public bool m_Activated;

        /// <summary>
        /// Clears only the flag; the timeline itself is deactivated separately in deactivate.
        /// </summary>
        public void reset()
        {
            m_Activated = false;
        }
    }

    /// <summary>
    /// STOP and PROJECTILES both get a 3D collider as well as the 2D one. STOP also halts entities
    /// as they are triggered, and PROJECTILES duplicates the modifiers onto that 3D collider.
    /// </summary>
    public enum eTriggerReaction
    {
        NONE,
        STOP,
        PROJECTILES
    }

    public List<SkillTimelines> m_aoTimelines = new List<SkillTimelines>();

    /// <summary>
    /// Limits where -1 means unlimited. m_iTimes counts entity applications, m_iTurns counts
    /// addTriggerTurns calls and m_iUsedBy counts addTimesUsedBy calls.
    /// </summary>
    public int m_iTimes = -1;
	public int m_iTurns = -1;
    public int m_iUsedBy = -1;

    [Header("Params")]
    public eTriggerReaction m_eTriggerReaction;
    public bool m_bTriggerOnMove;
    /// <summary>
    /// When false, removeEntitiesFromTrigger does nothing, so modifiers already applied stay on the
    /// entities.
    /// </summary>
    public bool m_bDeletePerksWhenCancelled = true;
    /// <summary>
    /// When true, colliders and traces are parented under CombatManager's triggers root rather than
    /// under this step or its holder.
    /// </summary>
    public bool m_bFixed = false;

    [Header("Other")]
    public string m_sOrigin = "a1";
    /// <summary>
    /// Real counters, zeroed in activate.
    /// </summary>
    int m_iTriggeredTimes;
    int m_iTriggeredTurns;
    int m_iTriggeredUsedBy;
	/// <summary>
	/// Entities currently holding this trigger's modifiers. Censored entities are filtered out of
	/// every target check.
	/// </summary>
	public List<GameEntity> m_aoTriggeredEntities = new List<GameEntity>();
	public List<GameEntity> m_aoCensoredEntities = new List<GameEntity>();

    /// <summary>
    /// Preview copy of the triggered list, rebuilt from the real list in resetPreviews.
    /// </summary>
    [NonSerialized]
    public List<GameEntity> m_aoTriggeredPreviewEntities = new List<GameEntity>();

    /// <summary>
    /// Scratch lists reused on every check to avoid reallocating.
    /// </summary>
    List<GameEntity> m_aoThisFrameTargetsInContact = new List<GameEntity>();
    List<GameEntity> m_aoMissing = new List<GameEntity>();
    List<ImpassModifier> m_aoTempModifiers = new List<ImpassModifier>();
    /// <summary>
    /// On-event skills created during preview, cleared in resetPreviews.
    /// </summary>
    List<(GameEntity, ImpassOnEventSkill)> m_aoToPreviewSkills = new List<(GameEntity, ImpassOnEventSkill)>();

    [NonSerialized]
    public Area m_oArea;

    /// <summary>
    /// Preview counters, copied from the real ones in resetPreviews so each preview pass starts
    /// from the real state.
    /// </summary>
    int m_iTempTriggeredTimes;
    int m_iTempTriggeredUsedBy;

    [SerializeReference]
    public List<ImpassModifier> m_aoModifiers = new List<ImpassModifier>();

    /// <summary>
    /// Regenerated on each activate and stamped on the modifiers through setID. hasTheSameID and
    /// hasFinishedItsTriggers use it to tell this trigger's modifiers and skills apart from any
    /// others.
    /// </summary>
    [NonSerialized]
    public string m_sTriggerID;

    /// <summary>
    /// Created in setTrigger and destroyed in deactivate.
    /// </summary>
    StepTriggerMarker m_oMarker;
    Transform m_oCollider2DTransform;
    Transform m_oCollider3DTransform;

    //-----------------------------------------------------------------------------
    public override bool checkIfStepValid()
    {
        // Valid only once checkStrings has resolved the area.
        if (m_oArea != null)
            return true;
        else
            return false;
    }
    //-----------------------------------------------------------------------------
    public override void checkStrings()
    {
        base.checkStrings();

        if (!Utils.isNullOrEmpty(m_sOrigin))
            m_oArea = m_oSkill.getArea(m_sOrigin);
        else
            Deb.logError("STEP TRIGGER in " + m_oSkill.name + " needs an Area");
    }
    //-----------------------------------------------------------------------------
    public override void activate()
    {
        if (!checkIfStepValid())
            return;
        
        base.activate();

        // A new ID per activation means modifiers tagged by an earlier activation no longer match.
        m_sTriggerID = RandomUtils.getInt(logReason: "[StepTrigger] Trigger ID").ToString();
        m_iTriggeredTimes = 0;
        m_iTriggeredTurns = 0;
        m_iTriggeredUsedBy = 0;

        // Each modifier is bound to this GameObject and tagged. On-event skill modifiers also get
        // a back-reference to this step and the owner's skills and effects.
        for (int i = 0; i < m_aoModifiers.Count; i++)
        {
            m_aoModifiers[i].initialize(gameObject);
            m_aoModifiers[i].setID(m_sTriggerID);

            if (m_aoModifiers[i] is ImpassOnEventSkill)
            {
                (m_aoModifiers[i] as ImpassOnEventSkill).m_oStepTrigger = this;
                (m_aoModifiers[i] as ImpassOnEventSkill).setSkillsAndEffects(m_oOwner, m_oOwner, false, transform);
            }
        }

        for (int i = 0; i < m_aoTimelines.Count; i++)
            m_aoTimelines[i].reset();
    }
    //-----------------------------------------------------------------------------
    public override void preview()
    {
        if (!checkIfStepValid())
            return;

        base.preview();
        // Preview only positions the area's UI; no colliders exist until doStep.
        m_oArea.setUIPosition();
    }
    //-----------------------------------------------------------------------------
    public override void update()
    {
        // Runs before the validity check so the 2D collider follows the area origin every frame,
        // in the xy plane.
        if (m_oCollider2DTransform)
            m_oCollider2DTransform.position = m_oArea.m_oOrigin.getPosition().toVector3xy();

        if (!checkIfStepValid())
        {
            // A step whose area is missing ends at once instead of waiting on timelines.
            m_bFinished = true;
            return;
        }

        base.update();

        // m_iTriggeredTurns is 1-based once addTriggerTurns has run, so after the first call it is
        // 1 and entry 0 plays. While that timeline has timed events left, update returns early and
        // skips both doStep and the finish check.
        int iCurrentTLIdx = m_iTriggeredTurns - 1;

        if (iCurrentTLIdx >= 0 && iCurrentTLIdx < m_aoTimelines.Count && m_aoTimelines[iCurrentTLIdx] != null)
        {
            if (m_aoTimelines[iCurrentTLIdx].m_oTimeline != null && m_aoTimelines[iCurrentTLIdx].m_Activated)
            {
                m_aoTimelines[iCurrentTLIdx].m_oTimeline.update();
                if (m_aoTimelines[iCurrentTLIdx].m_oTimeline.m_iTimedEventsLeft > 0)
                    return;
            }
        }

        // Without a timeline the step fires at once. With one, it fires only after the timeline's
        // timed events are used up, and only if the timeline object has no PlayStep component.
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
                    doStep();
            }
            
        }
        else
        {
			// After firing, the step ends once a times or turns limit is reached and no triggered
			// entity is still running a skill that carries this trigger's ID.
			if (hasReachedMaxTriggeredTimes() || hasReachedMaxTurnsActive())
			{
                if (hasFinishedItsTriggers())
                {
					removeEntitiesFromTrigger(false);
					m_bFinished = true;
				}
			}
        }
    }

    //-----------------------------------------------------------------------------
    public override void trace()
    {
        base.trace();

		if (!checkIfStepValid())
			return;

		// An infinite radius has no finite shape to draw, so no trace is made.
		if (m_oArea.m_oTargetFilter.isRadiusInfinite())
            return;

        GameObject oTracing = m_oArea.getPoolUI(true).gameObject;
        if (m_bFixed)
            oTracing.transform.SetParent(CombatManager.Instance.m_oTriggersRoot);
        else
            oTracing.transform.SetParent(m_oHolder.m_oTracesRoot);

        // Registered with the skill so the trace instance is tracked along with its other UI
        // traces.
        m_oSkill.m_aoUIInstancesTrace.Add(oTracing);

        GameUtils.addTrace(oTracing.gameObject, m_bFixed, m_oArea.m_oOrigin.getPosition());
    }
    //-----------------------------------------------------------------------------
    public override void doStep()
    {
        // Guarded by m_bDoStepDone, so a repeated call does nothing.
        if (!m_bDoStepDone)
        {
            base.doStep();
            // Releases the owner's active skill and stops the combat manager updating it. If the
            // owner has no active skills left under these flags, it is unselected and set idle.
            m_oHolder.m_oSkills.resetActiveSkill();
            CombatManager.Instance.removeSkillToUpdate(m_oSkill);

            if (m_oHolder.m_oSkills.getEntityActiveSkills(true, false, false, true).Count == 0)
            {
                if (m_oHolder.m_oCombat.m_oTeam != null)
                    m_oHolder.m_oCombat.m_oTeam.setCharacterUnselected();
                m_oHolder.m_oMachine.toIdle();
            }

            // Colliders are built first. The forced check then applies modifiers to entities
            // already inside, whatever the acting state.
            setTrigger();
            checkTargetsEntering(true);

            // Add to pending triggers
            if (GetComponentInParent<TeamScreenNS>(true) == null)
                CombatManager.Instance.m_aoActiveTriggersCount.Add(this);
         }
    }
    //-----------------------------------------------------------------------------
    public override void deactivate()
    {
        // Every per-turn timeline is shut down before the base deactivation.
        for (int i = 0; i < m_aoTimelines.Count; i++)
        {
            m_aoTimelines[i].reset();
            if (m_aoTimelines[i].m_oTimeline != null)
                m_aoTimelines[i].m_oTimeline.deactivate();
        }

        base.deactivate();

        if (m_oMarker != null)
            GameUtils.destroy(m_oMarker);

        if (m_oCollider3DTransform != null)
            Utils.destroy(m_oCollider3DTransform, 0, false);

        if (m_oCollider2DTransform != null)
            Utils.destroy(m_oCollider2DTransform, 0, false);

        // Remove from pending triggers
        CombatManager.Instance.m_aoActiveTriggersCount.Remove(this);
    }
    //-----------------------------------------------------------------------------
    void setTrigger()
    {
        Transform oTriggerTransform;
        // A fixed trigger gets its own new child under the triggers root, named after the skill,
        // so it stays put after the caster moves.
        if (m_bFixed)
            oTriggerTransform = Utils.createChild(CombatManager.Instance.m_oTriggersRoot, m_oSkill.name + " trigger");
        else
            oTriggerTransform = transform;

        if (m_eTriggerReaction == eTriggerReaction.STOP || m_eTriggerReaction == eTriggerReaction.PROJECTILES)
        {
            m_oCollider3DTransform = Utils.createChild(oTriggerTransform, "collider3D", false);

            // A cone becomes a fan-shaped mesh collider with the area's last radius, height 2, the
            // cone angle and 64 segments. It is turned on the xz plane to face from origin to
            // destiny.
            if (m_oArea.isCone())
            {
                m_oCollider3DTransform.gameObject.AddComponent<MeshCollider>();
                m_oCollider3DTransform.gameObject.AddComponent<CustomPrimitiveColliders.FanCylinderCollider>().ReCreate(m_oArea.m_oTargetFilter.m_oRadius.getLastRadius(), 2f, m_oArea.m_fConeAngle, 64);

                Vector2 faceDirection = (m_oArea.m_oDestiny.getPosition() - m_oArea.m_oOrigin.getPosition()).normalized;

                m_oCollider3DTransform.transform.rotation = Quaternion.LookRotation(faceDirection.toVector3xz(), Vector3.up);
            }
            else
            {
                m_oCollider3DTransform.gameObject.AddComponent<SphereCollider>().radius = m_oArea.m_oTargetFilter.m_oRadius.getLastRadius();
            }

            m_oCollider3DTransform.gameObject.layer = Layers.ms_iLayerTrigger;
            // 3D colliders live in the xz plane and 2D ones in xy, hence the two different vector
            // conversions.
            m_oCollider3DTransform.transform.position = m_oArea.m_oOrigin.getPosition().toVector3xz();

            if (m_eTriggerReaction == eTriggerReaction.PROJECTILES)
            {
                    // The duplicated modifiers sit on the 3D collider object itself.
                    addEffectsToCollider(m_oCollider3DTransform.gameObject);
            }
        }

        //-------------- Trigger collider (entering checks)
        m_oCollider2DTransform = Utils.createChild(oTriggerTransform, "collider2D", false);
        if (m_oArea.isCone())
        {
            m_oCollider2DTransform.gameObject.AddComponent<PolygonCollider2D>();
            m_oCollider2DTransform.gameObject.AddComponent<CustomPrimitiveColliders.FanCollider2D>().ReCreate(m_oArea.m_oTargetFilter.m_oRadius.getLastRadius(), m_oArea.m_fConeAngle, 64);

            Vector2 faceDirection = (m_oArea.m_oDestiny.getPosition() - m_oArea.m_oOrigin.getPosition()).normalized;
            // Fans are drawn pointing up, hence the -90. A direction of (0,1) gives atan2 = 90 and
            // so a rotation of 0, while (1,0) gives 0 and so -90, turning the fan to face right.
            float angle = Mathf.Atan2(faceDirection.y, faceDirection.x) * Mathf.Rad2Deg;
            m_oCollider2DTransform.rotation = Quaternion.Euler(0, 0, angle - 90);        // -90 because fans are drew upwards
        }
        else
        {
            m_oCollider2DTransform.gameObject.AddComponent<CircleCollider2D>().radius = m_oArea.m_oTargetFilter.m_oRadius.getLastRadius();
        }

        m_oCollider2DTransform.gameObject.layer = Layers.ms_iLayer2DColliders;
        m_oCollider2DTransform.position = m_oArea.m_oOrigin.getPosition().toVector3xy();
        // The marker links the trigger transform back to this step.
        m_oMarker = oTriggerTransform.gameObject.AddComponent<StepTriggerMarker>();
        m_oMarker.m_oSteptrigger = this;
    }
    //-----------------------------------------------------------------------------
    bool hasFinishedItsTriggers()
    {
		// Returns false as soon as any triggered entity has an active skill whose ID equals this
		// trigger's ID, and true when the list is empty.
		for (int j = 0; j < m_aoTriggeredEntities.Count; j++)
		{
            List<Skill> entityTriggers = CombatManager.Instance.getActiveSkills(m_aoTriggeredEntities[j], true);
		    for (int i = 0; i < entityTriggers.Count; i++)
		    {
                if (entityTriggers[i].ID == m_sTriggerID)
                    return false;
            }
        }

        return true;
    }
    //-----------------------------------------------------------------------------
    public void checkTargetsEntering(bool _bForce = false)
    {
        // The non-short-circuit | still gives a plain OR. The check runs while acting is
        // unfinished or when forced.
        if (!CombatManager.Instance.isActingFinished(false, false) | _bForce)
        {
            // Targets are filtered from the area origin's first target, with censored entities
            // dropped. All contacts are copied before the list is pruned below.
            m_oArea.m_oTargetFilter.filterTargets(m_oOwner, m_oArea.m_oOrigin.getFirstTargetFromList());

            GameUtils.checkListWithLambda(m_oArea.m_oTargetFilter.m_aoTargetsAvailable, (t) =>
            {
                return !m_aoCensoredEntities.Contains(t);
            });

            m_oArea.calculateTargets();
            m_aoThisFrameTargetsInContact.Clear();
            m_aoThisFrameTargetsInContact.AddRange(m_oArea.m_oTargetFilter.m_aoTargets);

            for (int i = 0; i < m_oArea.m_oTargetFilter.m_aoTargets.Count; i++)
            {
                // Entities already triggered get the durations of this trigger's modifiers
                // refreshed. They are then taken out of the targets so nothing is applied twice,
                // and i-- makes up for the removal. Only newcomers remain.
                if (m_aoTriggeredEntities.Contains(m_oArea.m_oTargetFilter.m_aoTargets[i]))
                {
                    m_aoTempModifiers.Clear();
                    m_aoTempModifiers.AddRange(m_oArea.m_oTargetFilter.m_aoTargets[i].m_oModifiers.getAllModifiers());
                    for (int imod = 0; imod < m_aoTempModifiers.Count; imod++)
                    {
                        if (m_aoTempModifiers[imod].hasTheSameID(m_sTriggerID))
                        {
                            m_aoTempModifiers[imod].resetDuration();
                        }
                    }
                    m_oArea.m_oTargetFilter.m_aoTargets.Remove(m_oArea.m_oTargetFilter.m_aoTargets[i]);
                    i--;
                }
            }

            // Triggered entities absent from this frame's contacts lose this trigger's modifiers
            // and are dropped from the triggered list.
            m_aoMissing.Clear();
            Utils.getMissingElements(m_aoMissing, m_aoTriggeredEntities, m_aoThisFrameTargetsInContact);

            removeEntityFromTrigger(m_aoMissing, false);

            // Only newcomers reach this call, which adds each one to the triggered list.
            if (m_oArea.m_oTargetFilter.m_aoTargets.Count > 0)
                applyTriggerEffectsOnInside(m_oArea.m_oTargetFilter.m_aoTargets);
        }
    }
    //-----------------------------------------------------------------------------
    public void calculateOrPreviewTriggerEffects(GameEntity _oTarget, bool _bCalculateOrPreview)
    {
        if (_bCalculateOrPreview)
        {
            // With the flag set, the preview counter is checked against the limit; once it is
            // reached, the call returns before the next steps are previewed.
            if (hasReachedMaxTriggeredTimes(true))
                return;

            _oTarget.addTriggerCalculation(this);

            for (int i = 0; i < m_aoModifiers.Count; i++)
            {
                if (m_aoModifiers[i].conditionsMet())
                {
                    if (m_aoModifiers[i] is ImpassStatus)
                    {
                        // Modifiers are added with preview flags, so they do not take real effect.
                        _oTarget.m_oModifiers.addStatus(m_aoModifiers[i] as ImpassStatus, true, false);
                    }
                    else if (m_aoModifiers[i] is ImpassEffect)
                    {
                        _oTarget.m_oModifiers.addEffect(m_aoModifiers[i] as ImpassEffect, true, true);
                    }
                    else if (m_aoModifiers[i] is ImpassOnEventSkill)
                    {
                        ImpassOnEventSkill toPreview = m_aoModifiers[i] as ImpassOnEventSkill;
                        // The created skill is tracked both here and in the combat manager's
                        // preview list. Its outcome is calculated unless it is marked not to be
                        // previewed.
                        ImpassOnEventSkill previewed = toPreview.createEventSkill(_oTarget, m_oOwner, false);
                        m_aoToPreviewSkills.Add((_oTarget, previewed));
                        CombatManager.Instance.m_aoPreviewedOnEventSkills.Add((_oTarget, previewed));
                        if (!previewed.m_bDontPreviewSkill)
                            previewed.calculateOnEventSkill();
                    }
                }
            }

            // Advances only the preview counter, so the real limit is untouched.
            addTimesTriggered(true);
        }

        // With the flag clear, the call only forwards to the skill's next steps.
        m_oSkill.calculateOrPreviewNextSteps(this, _bCalculateOrPreview);
    }
    //-----------------------------------------------------------------------------
    public bool checkPointInTrigger(Vector2 _vPos, float _fRadius)
    {
        if (m_oArea.isPointIn(_vPos, _fRadius))
            return true;

        return false;
    }
    //-----------------------------------------------------------------------------
    void applyTriggerEffectsOnInside(List<GameEntity> _aoEntities)
    {
        for (int i = 0; i < _aoEntities.Count; i++)
        {
            applyTriggerEffectsOnInside(_aoEntities[i]);
        }
    }
    //-----------------------------------------------------------------------------
    public void applyTriggerEffectsOnInside(GameEntity _oEntity)
    {
        // Stops once the limit is reached. Each entity counts once, so with m_iTimes = 2 a third
        // entity entering gets nothing.
        if (hasReachedMaxTriggeredTimes())
            return;

        // The entity is recorded before any modifiers are applied.
        m_aoTriggeredEntities.Add(_oEntity);

        if (m_eTriggerReaction == eTriggerReaction.STOP)
            _oEntity.stopMoveAndSkills(true, true, true);

        for (int i = 0; i < m_aoModifiers.Count; i++)
        {
            if (m_aoModifiers[i].conditionsMet())
            {
                if (m_aoModifiers[i] is ImpassStatus)
                {
                    _oEntity.m_oModifiers.addStatus(m_aoModifiers[i] as ImpassStatus, false, false);
                }
                else if (m_aoModifiers[i] is ImpassEffect)
                {
                    // Damage numbers are set on the effect before it is added.
                    SceneSingleton<DamageManager>.Instance.setModifiersNumbers(m_aoModifiers[i] as ImpassEffect, _oEntity, true);
                    _oEntity.m_oModifiers.addEffect(m_aoModifiers[i] as ImpassEffect, false, true);
                }
                else if (m_aoModifiers[i] is ImpassOnEventSkill)
                {
                    ImpassOnEventSkill toExecute = m_aoModifiers[i] as ImpassOnEventSkill;
                    ImpassOnEventSkill executed = toExecute.createEventSkill(_oEntity, m_oOwner, false);

                    // Only OnTriggerEvent skills run at once. Skills of other types are only
                    // created.
                    if (executed.m_eOnEventSkillType == eOnEventSkillType.OnTriggerEvent)
                        executed.executeSkill(_oEntity);
                }
            }
        }

        addTimesTriggered(false);
    }
    //-----------------------------------------------------------------------------
    public void removeEntitiesFromTrigger(bool _bPreview = false, bool _bForce = false, GameEntity _oExcept = null)
    {
        // A copy is passed because each removal takes the entity out of m_aoTriggeredEntities
        // during the loop.
        if (m_bDeletePerksWhenCancelled)
            removeEntityFromTrigger(new List<GameEntity>(m_aoTriggeredEntities), _bPreview, _bForce, _oExcept);
    }
    //-----------------------------------------------------------------------------
    public void removeEntityFromTrigger(List<GameEntity> _aoEntities, bool _bPreview, bool _bForce = false, GameEntity _oExcept = null)
    {
        for (int i = 0; i < _aoEntities.Count; i++)
        {
            // _oExcept, when given, keeps that one entity's modifiers in place.
            if (_oExcept == null || _oExcept != _aoEntities[i])
                removeEntityFromTrigger(_aoEntities[i], _bPreview, _bForce);
        }
    }
    //-----------------------------------------------------------------------------
    public void removeEntityFromTrigger(GameEntity _oEntity, bool _bPreview, bool _bForce = false)
    {
        m_aoTempModifiers.Clear();
        // A snapshot is taken because deleting changes the entity's own collection.
        m_aoTempModifiers.AddRange(_oEntity.m_oModifiers.getAllModifiers(_bPreview));
        for (int i = 0; i < m_aoTempModifiers.Count; i++)
        {
            // | binds tighter than &&, so the ID must always match. Forcing only skips the check
            // for a zero team-turn duration.
            if (m_aoTempModifiers[i].hasTheSameID(m_sTriggerID) && m_aoTempModifiers[i].isTeamTurnDurationZero() | _bForce)
            {
                if (m_aoTempModifiers[i] is ImpassStatus)
                {
                    _oEntity.m_oModifiers.deleteStatus(m_aoTempModifiers[i] as ImpassStatus, _bPreview);
                }
                else if (m_aoTempModifiers[i] is ImpassEffect)
                {
                    // Damage numbers are reversed only on the real path.
                    if (!_bPreview)
                        SceneSingleton<DamageManager>.Instance.setModifiersNumbers(m_aoTempModifiers[i] as ImpassEffect, _oEntity, false);
                    
                    _oEntity.m_oModifiers.deleteEffect(m_aoTempModifiers[i] as ImpassEffect, _bPreview);
                }
                else if (m_aoTempModifiers[i] is ImpassOnEventSkill)
                {
                    _oEntity.m_oSkills.deleteOnEventSkill(m_aoTempModifiers[i] as ImpassOnEventSkill, _bPreview);
                }
            }
        }
        // The entity leaves only the list matching the mode.
        if (_bPreview)
            m_aoTriggeredPreviewEntities.Remove(_oEntity);
        else
            m_aoTriggeredEntities.Remove(_oEntity);
    }
    //-----------------------------------------------------------------------------
    public bool isIDInTrigger(string _sID, GameEntity _oE)
    {
        // True only for an entity currently triggered and an ID equal to this trigger's.
        if (m_aoTriggeredEntities.Contains(_oE) && m_sTriggerID == _sID)
            return true;   
        return false;
    }
    //-----------------------------------------------------------------------------
	public bool isEntityATargetFromTrigger(GameEntity oTarget, bool _bFilter = true, bool _bCheckArea = true)
	{
		// Filtering here is relative to the holder, not the area origin used in
		// checkTargetsEntering. Passing _bFilter false reuses the last filter result.
		if (_bFilter)
			m_oArea.m_oTargetFilter.filterTargets(m_oOwner, m_oHolder);

		// With _bCheckArea false, only the filter and censor lists decide.
		if (m_oArea.m_oTargetFilter.m_aoTargetsAvailable.Contains(oTarget) && !m_aoCensoredEntities.Contains(oTarget) && (!_bCheckArea || m_oArea.isEntityInArea(oTarget)))
			return true;

		return false;
	}
    //-----------------------------------------------------------------------------
    public void deleteAddedPerksPreviewFromEntity(GameEntity oTarget)
    {
        // Preview counterpart of removeEntityFromTrigger with no force. It drops only modifiers
        // with this ID and a zero team-turn duration.
        List<ImpassModifier> aoModifiers = oTarget.m_oModifiers.getAllModifiers(true);
        for (int i = 0; i < aoModifiers.Count; i++)
        {
            if (aoModifiers[i].hasTheSameID(m_sTriggerID) && aoModifiers[i].isTeamTurnDurationZero())
            {
                if (aoModifiers[i] is ImpassStatus)
                {
                    oTarget.m_oModifiers.deleteStatus(aoModifiers[i] as ImpassStatus, true);
                }
                else if (aoModifiers[i] is ImpassEffect)
                {
                    oTarget.m_oModifiers.deleteEffect(aoModifiers[i] as ImpassEffect, true);
                }
                else if (aoModifiers[i] is ImpassOnEventSkill)
                {
                    oTarget.m_oSkills.deleteOnEventSkill(aoModifiers[i] as ImpassOnEventSkill);
                }
            }
        }

        m_aoTriggeredPreviewEntities.Remove(oTarget);
    }

    /// <summary>
    /// True only for the STOP reaction.
    /// </summary>
    public bool hasStop() {return m_eTriggerReaction == eTriggerReaction.STOP;}

    //-----------------------------------------------------------------------------
    bool hasReachedMaxTriggeredTimes(bool _bPreview = false)
    {
        // -1 never limits. Otherwise the preview or real count is compared, e.g. m_iTimes = 3 is
        // reached at a count of 3.
        if (m_iTimes == -1)
            return false;

        if (_bPreview)
            return m_iTempTriggeredTimes >= m_iTimes;

        return m_iTriggeredTimes >= m_iTimes;
    }

	//-----------------------------------------------------------------------------
	bool hasReachedMaxTurnsActive()
	{
		// Reached once addTriggerTurns has been called m_iTurns times.
		if (m_iTurns == -1)
			return false;

        return m_iTriggeredTurns >= m_iTurns;
	}
    //-----------------------------------------------------------------------------
    void addTimesTriggered(bool _bPreview)
    {
        // Nothing is counted when unlimited.
        if (m_iTimes == -1)
            return;

        if (_bPreview)
            m_iTempTriggeredTimes++;
        else
            m_iTriggeredTimes++;
    }
    //-----------------------------------------------------------------------------
    public void addTimesUsedBy(bool _bPreview, GameEntity _oExcept = null)
    {
        // The test is equality, so it acts only on the call that reaches the limit.
        if (m_iUsedBy == -1)
            return; 

        if (_bPreview)
        {
            m_iTempTriggeredUsedBy++;

            // Preview mode force-strips preview modifiers from every triggered entity except
            // _oExcept.
            if (m_iTempTriggeredUsedBy == m_iUsedBy)
                removeEntitiesFromTrigger(true, true, _oExcept);
        }
        else
        {
            m_iTriggeredUsedBy++;

            // On the real path, the forced removal and finish happen only if no triggered entity
            // still runs a skill with this ID at that moment.
            if (m_iTriggeredUsedBy == m_iUsedBy && hasFinishedItsTriggers())
            {
				removeEntitiesFromTrigger(false, true);
				m_bFinished = true;
            }
        }
    }
    //-----------------------------------------------------------------------------
    public void addTriggerTurns()
    {
        // The loop only activates entry turns - 1. When turns exceed the number of timelines,
        // nothing is activated.
        m_iTriggeredTurns++;
        for (int i = 0; i < m_aoTimelines.Count; i++)
        {
            if (i == m_iTriggeredTurns - 1)
            {
                if (m_aoTimelines[i].m_oTimeline != null)
                    m_aoTimelines[i].m_oTimeline.activate();
                m_aoTimelines[i].m_Activated = true;
                break;
            }
        }
    }

    //-----------------------------------------------------------------------------
    public void resetPreviews()
    {
        // Realigns all preview state with the real state before a new preview pass.
        m_iTempTriggeredTimes = m_iTriggeredTimes;
        m_iTempTriggeredUsedBy = m_iTriggeredUsedBy;
        m_aoToPreviewSkills.Clear();

        m_aoTriggeredPreviewEntities.Clear();
        m_aoTriggeredPreviewEntities.AddRange(m_aoTriggeredEntities);
    }
    //-----------------------------------------------------------------------------
    void addEffectsToCollider(GameObject _oToDuplicate)
    {
        // Each modifier is duplicated onto the given object.
        for (int i = 0; i < m_aoModifiers.Count; i++)
        {
            m_aoModifiers[i].duplicate(_oToDuplicate);
        }
    }
    //-----------------------------------------------------------------------------
    bool hasOnEventSkill()
    {
        // True as soon as any modifier is an ImpassOnEventSkill, and false for an empty list.
        for (int i = 0; i < m_aoModifiers.Count; i++)
        {
            if (m_aoModifiers[i] is ImpassOnEventSkill)
                return true;
        }

        return false;
    }
}
