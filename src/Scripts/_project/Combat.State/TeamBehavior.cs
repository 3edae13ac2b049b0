/*
 * Runs one team's combat turn as a chain of steps and controls scene weather. Each TeamBehavior
 * subclass here is one state of a team's turn: ticking team-turn durations of on-event skills,
 * applying and counting down statuses, resolving zone fire propagation, picking characters to act,
 * and continuing or cancelling multiturn skills, each calling toNextState once its work is done.
 * Most of them wait on CombatManager.isActingFinished so they never start new work while an entity
 * is still acting, and for non-human teams the scene's OBJECT entities are handled alongside team
 * members. WeatherManager switches per-biome FX objects, terrain shader flags, UI icons and
 * modifier lists for the current weather, and while it rains it drives LightningStormEffect, which
 * flashes the sun light along a curve and then restores it.
 */
using System.Collections.Generic;
using UnityEngine;



public class TeamCheckOnEventsSkill : TeamBehavior
{
    /// <summary>
    /// Pairs an entity with one of its on-event skills, so that every pair is gathered first and
    /// the duration pass below iterates only this class's own list.
    /// </summary>
    public class ActorModifier
    {
        public GameEntity m_oActor;
        public ImpassOnEventSkill m_oOnEvent;


        public ActorModifier(GameEntity _oActor, ImpassOnEventSkill _oModifier)
        {
            m_oActor = _oActor;
            m_oOnEvent = _oModifier;
        }
    }
    /// <summary>
    /// Does all its work in one call and transitions before returning, so this state never needs an
    /// update.
    /// </summary>
    public override void activate()
    {
        base.activate();

        m_aoActorModifiers.Clear();
        List<GameEntity> aoEntityMembers = m_oTeam.getMembers();
        // Scene objects are treated as members of a non-human team, and one already in the list is
        // not added twice.
        if (!m_oTeam.m_bHumanTeam)
        {
            var sceneObjects = StateMachineSingleton<CombatManager>.Instance.getAllTypeTargets(eEntityType.OBJECT);
            for (int i = 0; i < sceneObjects.Count; i++)
            {
                if (!aoEntityMembers.Contains(sceneObjects[i]))
                {
                    aoEntityMembers.Add(sceneObjects[i]);
                }
            }
        }

        for (int i = 0; i < aoEntityMembers.Count; i++)
        {
            GameEntity oCurrentTurnEntity = aoEntityMembers[i];
            if (oCurrentTurnEntity.m_oSkills != null)
            {
                // Cleared for each entity so that only this entity's skills are paired with it.
                m_aoTempModifiers.Clear();
                m_aoTempModifiers.AddRange(oCurrentTurnEntity.m_oSkills.getTeamTurnedOnEventSkills());

                for (int j = 0; j < m_aoTempModifiers.Count; j++)
                {
                    m_aoActorModifiers.Add(new ActorModifier(oCurrentTurnEntity, m_aoTempModifiers[j]));
                }
            }
        }

        // Set whenever any duration is decreased, not only when one ends. For example, skills at 3
        // and 1 become 2 and 0, the second is deleted, and the UI refresh runs once for both.
        bool bHasModifierEnded = false;
        for (int i = 0; i < m_aoActorModifiers.Count; i++)
        {
            ActorModifier oActorModifier = m_aoActorModifiers[i];
            GameEntity oCurrentTurnEntity = oActorModifier.m_oActor;

            // Null or dead actors are skipped, and canDecreaseTeamTurn decides whether this skill
            // counts down on this team turn.
            if (oCurrentTurnEntity != null && oCurrentTurnEntity.m_oCombat.isAlive() && oActorModifier.m_oOnEvent.canDecreaseTeamTurn(oCurrentTurnEntity))
            {
                oActorModifier.m_oOnEvent.m_iCurrentDuration--;

                if (oActorModifier.m_oOnEvent.isTeamTurnDurationZero())
                {
                    // The skill is removed from its owner as soon as its team-turn duration
                    // reaches zero.
                    oCurrentTurnEntity.m_oSkills.deleteOnEventSkill(oActorModifier.m_oOnEvent, false, true);
                }
                bHasModifierEnded = true;
            }
        }

        if (bHasModifierEnded)
        {
            GameUtils.updateStatusModifiersUIEntities(true);
        }

        toNextState();
    }


    List<ActorModifier> m_aoActorModifiers = new List<ActorModifier>();
    List<ImpassOnEventSkill> m_aoTempModifiers = new List<ImpassOnEventSkill>();
}

public class TeamCheckStatus : TeamBehavior
{
    /// <summary>
    /// Actor and status pair captured when statuses are collected, then checked again when
    /// processed, because the actor or status may have changed in between.
    /// </summary>
    private class StatusToProcess
    {
        public GameEntity Actor;
        public ImpassStatus Status;

        public StatusToProcess(GameEntity actor, ImpassStatus status)
        {
            Actor = actor;
            Status = status;
        }
    }

    /// <summary>
    /// Runs ApplyingStatuses, then DecreasingDurations, then Complete; deactivate returns it to
    /// Idle.
    /// </summary>
    private enum Phase
    {
        Idle,
        ApplyingStatuses,
        DecreasingDurations,
        Complete
    }

    private Timer m_oTimer;
    private Phase m_eCurrentPhase;

    /// <summary>
    /// Applied one entry per timer interval, while the decrease list is handled all at once in a
    /// single update.
    /// </summary>
    private Queue<StatusToProcess> m_qoStatusesToApply = new Queue<StatusToProcess>();
    private List<StatusToProcess> m_aoStatusesToDecrease = new List<StatusToProcess>();

    private const string DEBUG_PREFIX = "[TeamCheckStatus]";
    /// <summary>
    /// Seconds between two status applications, also used as the timer length set in Awake.
    /// </summary>
    [SerializeField] private float m_fTimeBetweenApply = 0.5f;
    /// <summary>
    /// When true, only statuses that CommonStats marks as applied in the first turn are applied and
    /// no durations are decreased; when false, the other statuses are applied and durations are
    /// counted down as well.
    /// </summary>
    [SerializeField] private bool m_bStartTurnOrEnd = true;

    private const float DEFAULT_TIME_BETWEEN_APPLY = 0.5f;

    protected override void Awake()
    {
        base.Awake();

        // Created in Awake so that update can rely on it; the eType.StopWhenPaused argument is
        // passed to the timer.
        m_oTimer = new Timer(m_fTimeBetweenApply, eType.StopWhenPaused);
    }

    public override void activate()
    {
        base.activate();

        // Static flag that stays raised from here until deactivate, and it is set before any
        // status damage is dealt.
        GameEntity.ATTACKS_FROM_STATUS = true;
        m_eCurrentPhase = Phase.ApplyingStatuses;
        collectAllStatuses();

        // With nothing to apply or decrease, the state finishes within activate itself.
        if (m_qoStatusesToApply.Count == 0 && m_aoStatusesToDecrease.Count == 0)
        {
            completeAndTransition();
            return;
        }

        // The first application is tried at once instead of after a timer wait.
        processNextStatusApplication();
    }

    public override void deactivate()
    {
        base.deactivate();

        GameEntity.ATTACKS_FROM_STATUS = false;
        m_qoStatusesToApply.Clear();
        m_aoStatusesToDecrease.Clear();
        m_eCurrentPhase = Phase.Idle;
    }

    public override void update()
    {
        base.update();

        // Returns only while a started timer is still running. A timer that was never started lets
        // each update through, so a blocked application is retried every frame.
        if (m_oTimer == null || (m_oTimer.isActive() && !m_oTimer.isFinished()))
        {
            return;
        }

        switch (m_eCurrentPhase)
        {
            case Phase.ApplyingStatuses:
                processNextStatusApplication();
                break;

            // Durations are decreased and the state left in the same update, after the queue has
            // emptied.
            case Phase.DecreasingDurations:
                decreaseAllStatusDurations();
                completeAndTransition();
                break;
        }
    }
    #region Status Collection

    private void collectAllStatuses()
    {
        m_qoStatusesToApply.Clear();
        m_aoStatusesToDecrease.Clear();

        // Copies the member list so that adding scene objects does not change the list the team
        // returns.
        List<GameEntity> aoAllActors = new List<GameEntity>(m_oTeam.getMembers());

        if (!m_oTeam.m_bHumanTeam)
        {
            List<GameEntity> sceneObjects = StateMachineSingleton<CombatManager>.Instance.getAllTypeTargets(eEntityType.OBJECT);
            foreach (var obj in sceneObjects)
            {
                if (!aoAllActors.Contains(obj))
                {
                    aoAllActors.Add(obj);
                }
            }
        }

        foreach (GameEntity oCurrentTurnEntity in aoAllActors)
        {
            // Actors that are null, have no combat component or are dead contribute nothing.
            if (oCurrentTurnEntity == null || !oCurrentTurnEntity.hasCombat() || !oCurrentTurnEntity.m_oCombat.isAlive())
            {
                continue;
            }


            foreach (var oStatus in oCurrentTurnEntity.m_oModifiers.getAllStatus())
            {
                // For example, with m_bStartTurnOrEnd true, a Burning status that CommonStats
                // reports as applied in the first turn is queued, while one it reports as not
                // applied is skipped. Kinds that doesApplyStatus does not list are never queued.
                if (m_bStartTurnOrEnd == SceneSingleton<CommonStats>.Instance.isStatusAppliedInFirstTurn(oStatus.m_eStatus) && doesApplyStatus(oStatus))
                {
                    m_qoStatusesToApply.Enqueue(new StatusToProcess(oCurrentTurnEntity, oStatus));
                }

                // Countdowns are collected for every status kind, not only the applied ones, and
                // only when m_bStartTurnOrEnd is false.
                if (!m_bStartTurnOrEnd && oStatus.canDecreaseTeamTurn(oCurrentTurnEntity))
                {
                    m_aoStatusesToDecrease.Add(new StatusToProcess(oCurrentTurnEntity, oStatus));
                }
            }
        }
    }

    #endregion

    #region Status Application

    /// <summary>
    /// An empty queue only switches the phase, so the decrease happens on the next update. This is
    /// also what happens after activate when only decreases were collected.
    /// </summary>
    private void processNextStatusApplication()
    {
        if (m_qoStatusesToApply.Count == 0)
        {
            m_eCurrentPhase = Phase.DecreasingDurations;
            return;
        }

        // Nothing is dequeued while an entity is still acting, and the same entry is tried again
        // on a later update.
        if (!StateMachineSingleton<CombatManager>.Instance.isActingFinished())
        {
            return;
        }

        StatusToProcess oStatusToProcess = m_qoStatusesToApply.Dequeue();
        GameEntity oActor = oStatusToProcess.Actor;
        ImpassStatus oStatus = oStatusToProcess.Status;

        // An actor killed since collection, for example by an earlier status in this same pass, is
        // dropped without starting the timer, so the next entry is tried on the next update.
        if (oActor == null || !oActor.hasCombat() || !oActor.m_oCombat.isAlive())
        {
            return;
        }

        // The status must still be on the actor, matched by ID, because an earlier step may have
        // removed it.
        if (!oActor.hasModifiersComponent() || !oActor.m_oModifiers.getAllStatus()
            .Exists(t => t.hasTheSameID(oStatus.m_sID)))
        {
            return;
        }

        applyStatus(oActor, oStatus);
        // The timer restarts only after a real application, which spaces visible applications by
        // m_fTimeBetweenApply.
        m_oTimer.start(m_fTimeBetweenApply);
    }

    /// <summary>
    /// Its cases cover exactly the kinds that doesApplyStatus accepts.
    /// </summary>
    private void applyStatus(GameEntity oActor, ImpassStatus oStatus)
    {
        switch (oStatus.m_eStatus)
        {
            case eStatus.Burning:
            case eStatus.Poisoned:
            case eStatus.Bleeding:
                applyDamageStatus(oActor, oStatus);
                break;

            case eStatus.Fractured:
                applyFracturedStatus(oActor);
                break;
            
            case eStatus.Delirium:
                applyDeliriumStatus(oActor);
                break;

            case eStatus.Sinking:
                applySinkingStatus(oActor, oStatus);
                break;

            case eStatus.Doom:
                applyDoomStatus(oActor, oStatus);
                break;

            case eStatus.BlightRush:
                applyBlightRushStatus(oActor);
                break;
        }
    }

    private bool doesApplyStatus(ImpassStatus oStatus)
    {
        return oStatus != null
            && (oStatus.m_eStatus == eStatus.Burning
                || oStatus.m_eStatus == eStatus.Poisoned
                || oStatus.m_eStatus == eStatus.Bleeding
                || oStatus.m_eStatus == eStatus.Sinking
                || oStatus.m_eStatus == eStatus.Doom
                || oStatus.m_eStatus == eStatus.BlightRush
                || oStatus.m_eStatus == eStatus.Fractured
                || oStatus.m_eStatus == eStatus.Delirium);
    }

    private void applyDamageStatus(GameEntity oActor, ImpassStatus oStatus)
    {
        // Base damage per kind comes from CommonStats and is scaled by the status level. For
        // example, m_fDamageBurn of 2 with level 3 gives a Damage of 6.
        float fDamage = oStatus.m_eStatus switch
        {
            eStatus.Burning => SceneSingleton<CommonStats>.Instance.m_fDamageBurn,
            eStatus.Poisoned => SceneSingleton<CommonStats>.Instance.m_fDamagePoison,
            eStatus.Bleeding => SceneSingleton<CommonStats>.Instance.m_fDamageBleed,
            _ => 0f,
        };

        Attack oAttack = new Attack(null, oActor, new Damage(fDamage * oStatus.getLevel(), eDamageType.NORMAL));
        oAttack.doAttack(oActor.getDefaultAttackDirection(), true, false);
        // DamageManager receives the damage value read back from the attack after doAttack, as an
        // int, together with the status kind and level.
        SceneSingleton<DamageManager>.Instance.doStatus(oActor, oAttack.m_oDamage.getValueAsInt(), oStatus.m_eStatus, oStatus.getLevel());
    }

    private void applyFracturedStatus(GameEntity oActor)
    {
        // The confusion roll comes first, and crystal frenzy is rolled with a second draw only
        // when it fails. For example, with probabilities 0.3 and 0.5, draws of 0.6 and then 0.4
        // give crystal frenzy.
        if (RandomUtils.value("NODE", "[TeamCheckStatus] Fractured/Confusion") <= SceneSingleton<CommonStats>.Instance.m_fInsaneConfusionProb)
        {
            oActor.m_oModifiers.addStatus(SceneSingleton<CommonStats>.Instance.m_oStatusConfusedFromCorruptionStatus);
        }
        else if (RandomUtils.value("NODE", "[TeamCheckStatus] Fractured/CrystalFrenzy") <= SceneSingleton<CommonStats>.Instance.m_fInsaneCrystalFrenzyProb)
        {
            oActor.m_oModifiers.addStatus(SceneSingleton<CommonStats>.Instance.m_oStatusCrystalFrenzyFromCorruptionStatus);
        }
    }

    private void applyDeliriumStatus(GameEntity oActor)
    {
        // Unlike Fractured, there is a single roll and no second outcome.
        if (RandomUtils.value("NODE", "[TeamCheckStatus] Delirium/Confusion") <= SceneSingleton<CommonStats>.Instance.m_fDeliriumConfusionProb)
        {
            oActor.m_oModifiers.addStatus(SceneSingleton<CommonStats>.Instance.m_oStatusConfusedFromCorruptionStatus);
        }
    }

    private void applySinkingStatus(GameEntity oActor, ImpassStatus oStatus)
    {
        // Acts only on the turn when the remaining duration is exactly 1; on every other turn
        // applying the status does nothing.
        if (oStatus.m_iCurrentDuration != 1)
        {
            return;
        }

        // Prefers a quicksand zone the actor stands in whose contact or enter modifiers carry this
        // status's ID, and falls into that zone's shape.
        List<Zone> aoZones = GameUtils.checkListWithLambda(SceneSingleton<ZoneManager>.Instance.getZonesFromEntity(oActor), zone => zone.m_eZoneType == eZoneType.QuickSand);
        var oFalling = oActor.m_oMachine.getState("falling").GetComponent<EntityStateFalling>();

        foreach (Zone oZone in aoZones)
        {
            bool bFromContact = oZone.m_aoModifiersOnContact.Exists(t => t.hasTheSameID(oStatus.m_sID));
            bool bFromEnter = oZone.m_aoModifiersOnEnter.Exists(t => t.hasTheSameID(oStatus.m_sID));

            if (bFromContact || bFromEnter)
            {
                oFalling.setupFallState(oZone.m_oShape, eZoneType.QuickSand);
                oActor.m_oMachine.setState("falling");
                return;
            }
        }

        // With no such zone, the actor falls in place.
        oFalling.setupFallStateInSelf(eZoneType.QuickSand);
        oActor.m_oMachine.setState("falling");
    }

    private void applyDoomStatus(GameEntity oActor, ImpassStatus oStatus)
    {
        // Like Sinking, it fires only when one turn of duration remains.
        if (oStatus.m_iCurrentDuration != 1)
        {
            return;
        }

        // Damage equals the status level, with no CommonStats multiplier. For example, level 5
        // deals a Damage of 5.
        Attack oAttack = new Attack(null, oActor, new Damage(oStatus.getLevel(), eDamageType.NORMAL));
        oAttack.doAttack(oActor.getDefaultAttackDirection(), true, false);
        SceneSingleton<DamageManager>.Instance.doStatus(oActor, oAttack.m_oDamage.getValueAsInt(), oStatus.m_eStatus, oStatus.getLevel());
    }

    private void applyBlightRushStatus(GameEntity oActor)
    {
        // Entities without m_oHero receive nothing.
        oActor.m_oHero?.addBlight(SceneSingleton<CommonStats>.Instance.m_fCorruptionFromBlightRush);
    }
    #endregion
    #region Duration Decrease

    /// <summary>
    /// Runs once, after the whole application queue has been processed.
    /// </summary>
    private void decreaseAllStatusDurations()
    {
        foreach (var statusData in m_aoStatusesToDecrease)
        {
            GameEntity oActor = statusData.Actor;
            ImpassStatus oStatus = statusData.Status;

            if (oActor == null || oStatus == null || !oActor.hasCombat() || !oActor.m_oCombat.isAlive())
            {
                continue;
            }

            // Checked again because the application phase may have changed what
            // canDecreaseTeamTurn reports.
            if (!oStatus.canDecreaseTeamTurn(oActor))
            {
                continue;
            }

            oStatus.m_iCurrentDuration--;
            // The UI is updated before any deletion, so it receives the decreased value.
            oActor.m_oElementUI.setStatus(oStatus, true);

            if (oStatus.isTeamTurnDurationZero())
            {
                // Removed once its team-turn duration reaches zero.
                oActor.m_oModifiers.deleteStatus(oStatus, false, false);
            }
        }
    }

    #endregion

    #region Completion

    /// <summary>
    /// Setting Complete makes update's switch do nothing until the next activate, and clearing the
    /// lists means each activation starts from a fresh collection.
    /// </summary>
    private void completeAndTransition()
    {
        m_eCurrentPhase = Phase.Complete;
        m_qoStatusesToApply.Clear();
        m_aoStatusesToDecrease.Clear();
        toNextState();
    }

    #endregion
}



public class TeamCheckZones : TeamBehavior
{
    /// <summary>
    /// Starts visual propagation on every zone whose state differs, and finishes at once if there
    /// are none.
    /// </summary>
    public override void activate()
    {
        base.activate();

        m_aoZones.Clear();
        m_aoZones.AddRange(SceneSingleton<ZoneManager>.Instance.getZonesWithDifferentStates());

        for (int i = 0; i < m_aoZones.Count; i++)
        {
            m_aoZones[i].startVisualPropagation();
        }

        if (m_aoZones.Count == 0)
        {
            toNextState();
        }
    }

    /// <summary>
    /// Advances the visuals of every remaining zone each frame. Once all have finished and nothing
    /// is acting, it handles one zone per update from the head of the list. For example, three
    /// zones take three such updates (more if propagateFire starts an action), and the call after
    /// that leaves the state.
    /// </summary>
    public override void update()
    {
        base.update();

        bool bAllFinished = true;
        for (int i = 0; i < m_aoZones.Count; i++)
        {
            m_aoZones[i].updateVisualPropagation();

            if (!m_aoZones[i].hasVegetationFinishedPropagating())
            {
                bAllFinished = false;
            }
        }

        if (bAllFinished && StateMachineSingleton<CombatManager>.Instance.isActingFinished())
        {
            if (m_aoZones.Count > 0)
            {
                if (StateMachineSingleton<CombatManager>.Instance.isActingFinished())
                {
                    Zone oZone = m_aoZones[0];

                    if (oZone.m_eZoneState == eZoneState.Ignited)
                    {
                        oZone.propagateFire(null, false, true);
                    }
                    else if (oZone.m_eZoneState == eZoneState.Burning)
                    {
                        oZone.propagateFire(null, false, true);
                    }

                    // The zone is removed whatever its state, so zones that are neither Ignited
                    // nor Burning are only dropped.
                    m_aoZones.RemoveAt(0);
                }
            }
            else
            {
                toNextState();
            }
        }
    }


    private List<Zone> m_aoZones = new List<Zone>();
}

public class TeamEvent : TimedEvent
{
    /// <summary>
    /// Found at runtime in initialize, never serialized.
    /// </summary>
    [System.NonSerialized]
    public Team m_oTeam;

    public override void initialize()
    {
        base.initialize();

        // The team is looked up in this object or its parents.
        m_oTeam = GetComponentInParent<Team>();
    }
}

public class TeamEvent_FinishTeamTurn : TeamEvent
{
    /// <summary>
    /// Ends the owning team's turn when the timed event plays.
    /// </summary>
    public override void play()
    {
        base.play();

        m_oTeam.finishTurn();
    }
}

public class TeamSelectCharacters : TeamBehavior
{
    public TeamCheckInterruptionAttacks m_oInterruptionAttacksState;
    /// <summary>
    /// Forces one idle update to pass before acting. For example, busy on frame 1 sets it, frame 2
    /// is idle and only clears it, and frame 3 acts.
    /// </summary>
    private bool m_bWait;


    public override void update()
    {
        base.update();

        if (StateMachineSingleton<CombatManager>.Instance.isActingFinished() && !SceneSingleton<PathfindingManager>.Instance.isAnyEntityCalculatingPaths())
        {
            #region wait

            if (m_bWait)
            {
                m_bWait = !m_bWait;
                return;
            }

            #endregion

            #region human turn

            // Checks the combat manager's current team, not m_oTeam. Once end turn has been
            // pressed, or the current team is not human, the logic below runs.
            if (!m_oTeam.hasPressedEndTurn() && StateMachineSingleton<CombatManager>.Instance.getCurrentTeam().m_bHumanTeam)
            {
                m_oTeam.updateHumanTeamSelecting();
                return;
            }

            #endregion

            #region ai turn

            //AI TURN
            #region no members can play

            if (!m_oTeam.anyTeamMemberCanPlay())
            {
                #region still has active interruptionattacks

                // While interruption attacks are still running, that state is forced and this one
                // keeps waiting, retrying on each idle update.
                if (m_oInterruptionAttacksState != null && m_oInterruptionAttacksState.isEnabledAndRunning())
                {
                    m_oInterruptionAttacksState.m_bForce = true;
                    return;
                }
                #endregion

                // Team obstacles are set before the state is left.
                m_oTeam.setTeamObstacles();

                toNextState();
                return;
            }
            #endregion
            #region has node to play

            // At most one AI character is selected per update, and only when no entity is planning
            // or computing paths.
            if (!StateMachineSingleton<CombatManager>.Instance.isAnyEntityPlanning() && !SceneSingleton<PathfindingManager>.Instance.isAnyEntityCalculatingPaths())
            {
                m_oTeam.selectNextAvailableCharacterAI();
                return;
            }
            #endregion
            #endregion
        }
        else
        {
            #region block until finished

            m_bWait = true;
            // Runs on every busy frame, together with re-arming the wait.
            m_oTeam.resetTeamCheck();
            #endregion
        }
    }
}

public class TeamUpdateMultiturn : TeamBehavior
{
    /// <summary>
    /// Waits until nothing is acting, resolves every member's multiturn skill, and leaves the state
    /// in the same update.
    /// </summary>
    public override void update()
    {
        base.update();

        List<GameEntity> aoEntityMembers = m_oTeam.getMembers();

        if (!StateMachineSingleton<CombatManager>.Instance.isActingFinished())
        {
            return;
        }

        for (int i = 0; i < aoEntityMembers.Count; i++)
        {
            GameEntity oCurrentTurnEntity = aoEntityMembers[i];

            if (!oCurrentTurnEntity.hasSkills())
            {
                continue;
            }

            bool inMultiturn = false;

            // Members that are dead or have no combat component are left with their multiturn
            // setting untouched.
            if (oCurrentTurnEntity.hasCombat() && oCurrentTurnEntity.m_oCombat.isAlive() && oCurrentTurnEntity.m_oSkills?.inMultiturn() == true)
            {
                inMultiturn = true;

                if (oCurrentTurnEntity.m_oSkills.m_oActiveSkill != null
                    && !oCurrentTurnEntity.m_oModifiers.hasStatus(eStatus.Stunned)
                    && oCurrentTurnEntity.m_oSkills.m_oActiveSkill.isMultiturnAvailable()
                    && oCurrentTurnEntity.m_oSkills.m_oActiveSkill.areTargetsStillAvailable()
                )
                {
                    // The skill continues only if the active skill exists, the entity is not
                    // Stunned, multiturn is still available and its targets remain; the entity
                    // then switches to its "skill" state.
                    oCurrentTurnEntity.m_oMachine.getState("skill").changeToMe();
                    inMultiturn = false;
                }
            }

            // Any other multiturn is cancelled by deactivating the active skill and clearing the
            // multiturn skill.
            if (inMultiturn)
            {
                if (oCurrentTurnEntity.m_oSkills.m_oActiveSkill != null)
                {
                    oCurrentTurnEntity.m_oSkills.m_oActiveSkill.deactivate();
                }
                oCurrentTurnEntity.m_oSkills.setMultiturn(null);
            }
        }

        toNextState();
    }
}

public class WeatherManager : SceneSingleton<WeatherManager>
{
    [Header("Modifiers")]
    [SerializeField] [SerializeReference] List<ImpassModifier> m_aoWindyModifiers = new List<ImpassModifier>();
    [SerializeField] [SerializeReference] List<ImpassModifier> m_aoRainyModifiers = new List<ImpassModifier>();
    [Header("State")]
    public eWeather m_eWeather;
    [Header("FXs")]
    [SerializeField] WeatherFromBiome[] m_oWindyTransforms;
    [SerializeField] WeatherFromBiome[] m_oRainyTransforms;
    [SerializeField] WeatherFromBiome[] m_oFoggyTransforms;
    [SerializeField] WeatherFromBiome[] m_oSnowyTransforms;
    /// <summary>
    /// Terrain materials whose shader float flags switch rain, wind and snow looks.
    /// </summary>
    [SerializeField] Material[] m_oTerrainInstancesMaterial;
    [Header("UI")]
    [SerializeField] GameObject m_oIconRain;
    [SerializeField] GameObject m_oIconFog;
    [SerializeField] GameObject m_oIconWindy;
    [Header("Effects")]
    [SerializeField] LightningStormEffect m_oLightningStormEffect;

    public bool isRainy() => m_eWeather == eWeather.Rainy;
    public bool isWindy() => m_eWeather == eWeather.Windy;
    public bool isFoggy() => m_eWeather == eWeather.Foggy;
    public bool isClear() => m_eWeather == eWeather.Clear;

    [System.Serializable]
    public class WeatherFromBiome
    {
        public eBiome m_eBiome;
        public GameObject[] m_aoWeatherFXs;

        /// <summary>
        /// Entries for other biomes ignore the call, so callers can pass every entry the same
        /// biome.
        /// </summary>
        public void setObjects(bool _bActive, eBiome _eBiome)
        {
            if (_eBiome == m_eBiome)
            {
                for (int i = 0; i < m_aoWeatherFXs.Length; i++)
                {
                    m_aoWeatherFXs[i].SetActive(_bActive);
                }
            }
        }
    }

    /// <summary>
    /// Starts with all icons hidden and all terrain flags off, and initializes each weather
    /// modifier with this object.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        resetIcons();
        resetMaterials();
        foreach (ImpassModifier oModifier in m_aoWindyModifiers)
        {
            oModifier.initialize(gameObject);
        }
        foreach (ImpassModifier oModifier in m_aoRainyModifiers)
        {
            oModifier.initialize(gameObject);
        }
    }

    /// <summary>
    /// The lightning effect advances only while it rains.
    /// </summary>
    public override void update()
    {
        if (isRainy())
        {
            m_oLightningStormEffect.update();
        }
    }

    public void changeWeatherCircular(bool _bNext, eBiome _eBiome)
    {
        // Read before the reset, because resetWeatherStuff sets the weather to Clear. For example,
        // Rainy is turned off, cleared, and then the value after Rainy is set.
        eWeather eActualWeather = m_eWeather;
        resetWeatherStuff(_eBiome);

        if (_bNext)
        {
            setNodeWeather(Utils.getNextCircular<eWeather>(eActualWeather), _eBiome);
        }
        else
        {
            setNodeWeather(Utils.getPreviousSafe<eWeather>(eActualWeather), _eBiome);
        }

        showIcons();
    }

    public void setNodeWeather(eWeather _ePossibleWeather, eBiome _eBiome)
    {
        // isFixed returns false, so the passed weather is always stored.
        if (!isFixed())
        {
            m_eWeather = _ePossibleWeather;
        }

        activateWeatherSceneStuff(_eBiome);
    }

    public void activateWeatherSceneStuff(eBiome _eBiome)
    {
        // Values without a case, Clear among them, activate nothing.
        switch (m_eWeather)
        {
            case eWeather.Rainy:
                setRain(true, _eBiome);
                break;
            case eWeather.Windy:
                setWind(true, _eBiome);
                break;
            case eWeather.Foggy:
                setFog(true, _eBiome);
                break;
        }
    }

    /// <summary>
    /// The current weather's FX are turned off before the field is cleared, because the switch
    /// reads the old value. The materials and icons are then reset for every kind.
    /// </summary>
    public void resetWeatherStuff(eBiome _eBiome)
    {
        switch (m_eWeather)
        {
            case eWeather.Rainy:
                setRain(false, _eBiome);
                break;
            case eWeather.Windy:
                setWind(false, _eBiome);
                break;
            case eWeather.Foggy:
                setFog(false, _eBiome);
                break;
        }

        if (!isFixed())
        {
            m_eWeather = eWeather.Clear;
        }

        resetMaterials();
        resetIcons();
    }

    public List<ImpassModifier> getWeatherEffects()
    {
        // Returns a new list, which is empty for any weather other than Rainy or Windy.
        List<ImpassModifier> aoResult = new List<ImpassModifier>();
        switch (m_eWeather)
        {
            case eWeather.Rainy:
                aoResult.AddRange(m_aoRainyModifiers);
                break;
            case eWeather.Windy:
                aoResult.AddRange(m_aoWindyModifiers);
                break;
        }
        return aoResult;
    }

    public void checkWeather(GameEntity _oEntity)
    {
        List<ImpassModifier> aoWeatherEffecs = getWeatherEffects();
        for (int j = 0; j < aoWeatherEffecs.Count; j++)
        {
            // Adds each modifier of the current weather to the entity.
            _oEntity.m_oModifiers.addModifier(aoWeatherEffecs[j], false, true, null);
        }
    }

    /// <summary>
    /// Removes by ID the modifiers of the current weather, so it has to run before the weather
    /// changes. Each match is deleted according to its runtime type: status, effect, or on-event
    /// skill through the skills component.
    /// </summary>
    public void unCheckWeather(GameEntity _oEntity)
    {
        List<ImpassModifier> aoWeatherEffecs = getWeatherEffects();
        for (int j = 0; j < aoWeatherEffecs.Count; j++)
        {
            List<ImpassModifier> aoModifiers = _oEntity.m_oModifiers.getAllModifiers();
            for (int i = 0; i < aoModifiers.Count; i++)
            {
                if (aoModifiers[i].hasTheSameID(aoWeatherEffecs[j].m_sID))
                {
                    ImpassStatus oStatus = aoModifiers[i] as ImpassStatus;
                    if (oStatus != null)
                    {
                        _oEntity.m_oModifiers.deleteStatus(oStatus, false, true);
                    }
                    else
                    {
                        ImpassEffect oEffect = aoModifiers[i] as ImpassEffect;
                        if (oEffect != null)
                        {
                            _oEntity.m_oModifiers.deleteEffect(oEffect, false, true);
                        }
                        else
                        {
                            ImpassOnEventSkill oOnEvent = aoModifiers[i] as ImpassOnEventSkill;
                            if (oOnEvent != null)
                            {
                                _oEntity.m_oSkills.deleteOnEventSkill(oOnEvent, false, false);
                            }
                        }
                    }
                }
            }
        }
    }

    public void setRain(bool _bActivate, eBiome _eBiome)
    {
        foreach (var material in m_oTerrainInstancesMaterial)
        {
            // Shader flag set to 1 or 0; turning rain off also stops any lightning strike in
            // progress.
            material.SetFloat("_Rain_ON_OFF", _bActivate ? 1 : 0);
        }

        for (int i = 0; i < m_oRainyTransforms.Length; i++)
        {
            m_oRainyTransforms[i].setObjects(_bActivate, _eBiome);
        }

        if (!_bActivate)
        {
            m_oLightningStormEffect.quit();
        }
    }

    public void setWind(bool _bActivate, eBiome _eBiome)
    {
        foreach (var material in m_oTerrainInstancesMaterial)
        {
            material.SetFloat("_HEAVY_WIND", _bActivate ? 1 : 0);
        }
        for (int i = 0; i < m_oWindyTransforms.Length; i++)
        {
            m_oWindyTransforms[i].setObjects(_bActivate, _eBiome);
        }
    }

    public void setFog(bool _bActivate, eBiome _eBiome)
    {
        for (int i = 0; i < m_oFoggyTransforms.Length; i++)
        {
            m_oFoggyTransforms[i].setObjects(_bActivate, _eBiome);
        }
    }

    public void showIcons()
    {
        m_oIconRain.SetActive(isRainy());
        m_oIconWindy.SetActive(isWindy());
        m_oIconFog.SetActive(isFoggy());
    }

    /// <summary>
    /// Returns false, so neither setNodeWeather nor resetWeatherStuff is ever blocked.
    /// </summary>
    bool isFixed()
    {
        return false;
    }

    /// <summary>
    /// Also clears the snow flag, which no setter in this class turns on.
    /// </summary>
    void resetMaterials()
    {
        foreach (var material in m_oTerrainInstancesMaterial)
        {
            material.SetFloat("_Rain_ON_OFF", 0f);
            material.SetFloat("_SNOW_ON_OFF", 0f);
            material.SetFloat("_HEAVY_WIND", 0f);
        }
    }

    void resetIcons()
    {
        m_oIconRain.SetActive(false);
        m_oIconWindy.SetActive(false);
        m_oIconFog.SetActive(false);
    }
}

[System.Serializable]
public class LightningStormEffect
{
    [Header("Timing")]
    [SerializeField] float m_fMinTimeBetweenStrikes = 4f;
    [SerializeField] float m_fMaxTimeBetweenStrikes = 10f;

    [Header("Lightning Patterns")]
    [SerializeField] LightningStrike[] m_aLightningStrikes;
    /// <summary>
    /// Sun color and intensity saved at each strike start and written back when it ends.
    /// </summary>
    UnityEngine.Color m_oOriginalColor;
    float m_fOriginalIntensity;

    bool m_bIsPlayingEffect = false;
    float m_fEffectTimer = 0f;
    /// <summary>
    /// Starts at zero, so the first update triggers a strike at once. quit does not reschedule it,
    /// so the countdown resumes from its remaining value.
    /// </summary>
    float m_fNextStrikeTime;
    LightningStrike m_oCurrentStrike;

    [System.Serializable]
    public class LightningStrike
    {
        [SerializeField] SoundUnit m_oSound;
        [SerializeField] AnimationCurve m_oCurve = AnimationCurve.Linear(0, 0, 1, 1);
        [SerializeField] float m_fDuration = 1f;
        [SerializeField] UnityEngine.Color m_oColor = UnityEngine.Color.white;
        [SerializeField] float m_fIntensity = 8f;

        UnityEngine.AudioSource m_oSource;

        public AnimationCurve Curve { get => m_oCurve; }
        public float Duration { get => m_fDuration; }
        public UnityEngine.Color Color { get => m_oColor; }
        public float Intensity { get => m_fIntensity; }

        /// <summary>
        /// Keeps the AudioSource so that stop can fade it out over 0.1 seconds.
        /// </summary>
        public void trigger()
        {
            m_oSource = m_oSound.play(1f, false, null, true);
        }

        public void stop()
        {
            if (m_oSource != null)
            {
                SceneSingleton<AudioManager>.Instance.fadeOutAndStop(m_oSource, 0.1f);
            }
        }
    }

    public void update()
    {
        if (m_bIsPlayingEffect)
        {
            m_fEffectTimer += Time.deltaTime;
            updateCurrentLightning();
        }
        else
        {
            m_fNextStrikeTime -= Time.deltaTime;
            if (m_fNextStrikeTime <= 0f)
            {
                triggerLightning();
            }
        }
    }

    public void quit()
    {
        if (m_bIsPlayingEffect)
        {
            if (m_oCurrentStrike != null)
            {
                m_oCurrentStrike.stop();
            }
            restoreOriginalState();
        }

        m_bIsPlayingEffect = false;
    }

    public void ManualTrigger()
    {
        // Ignored while a strike is already playing.
        if (!m_bIsPlayingEffect)
        {
            triggerLightning();
        }
    }

    void triggerLightning()
    {
        saveOriginalState();

        // With no strikes configured it returns while the countdown is still at or below zero, so
        // the next update tries again.
        if (Utils.isNullOrEmpty(m_aLightningStrikes))
        {
            Deb.logWarning("No lightning strikes configured!");
            return;
        }

        m_oCurrentStrike = RandomUtils.getRandomElement(m_aLightningStrikes, null, "[Weather] Lightning");
        m_oCurrentStrike.trigger();

        m_bIsPlayingEffect = true;
        m_fEffectTimer = 0f;
    }

    void updateCurrentLightning()
    {
        // For example, a strike of duration 0.5 at timer 0.25 gives progress 0.5. With the default
        // linear curve, intensity 8 and an original intensity of 1, the sun's intensity becomes 5
        // and its color is halfway to the strike color.
        float fLightningProgress = m_fEffectTimer / m_oCurrentStrike.Duration;

        if (fLightningProgress <= 1)
        {
            float fCurveValue = m_oCurrentStrike.Curve.Evaluate(fLightningProgress);
            SceneSingleton<GameplayManager>.Instance.getSun().intensity = m_fOriginalIntensity + m_oCurrentStrike.Intensity * fCurveValue;
            SceneSingleton<GameplayManager>.Instance.getSun().color = UnityEngine.Color.Lerp(m_oOriginalColor, m_oCurrentStrike.Color, fCurveValue);
            return;
        }

        // After the curve ends, the sun is restored and a new wait is drawn.
        restoreOriginalState();
        m_bIsPlayingEffect = false;
        scheduleNextStrike();
    }

    void scheduleNextStrike()
    {
        // Random wait in seconds between the configured minimum and maximum.
        m_fNextStrikeTime = RandomUtils.range(null, m_fMinTimeBetweenStrikes, m_fMaxTimeBetweenStrikes, "[WeatherManager] Time between strikes");
    }

    void saveOriginalState()
    {
        m_oOriginalColor = SceneSingleton<GameplayManager>.Instance.getSun().color;
        m_fOriginalIntensity = SceneSingleton<GameplayManager>.Instance.getSun().intensity;
    }

    void restoreOriginalState()
    {
        SceneSingleton<GameplayManager>.Instance.getSun().color = m_oOriginalColor;
        SceneSingleton<GameplayManager>.Instance.getSun().intensity = m_fOriginalIntensity;
    }
}
