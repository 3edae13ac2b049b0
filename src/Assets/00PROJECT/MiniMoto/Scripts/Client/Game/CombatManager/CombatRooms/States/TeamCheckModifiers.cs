/*
 * Ticks down team-turn effect durations when a team's behavior activates. It gathers the team's
 * members, plus every OBJECT-type combat target when the team is not human. It then records each
 * actor's turned effects as actor/effect pairs. Next it decrements each eligible effect on a
 * living actor and deletes the effect once its team-turn duration is zero. The status UI is
 * refreshed once if anything changed, and control then moves to the next state.
 */
using System.Collections.Generic;

public class TeamCheckModifiers : TeamBehavior
{
    /// <summary>
    /// Pairs are rebuilt on every activation; the list is a member so it can be reused.
    /// </summary>
    private List<ActorEffects> m_aoActorEffects = new List<ActorEffects>();

    public override void activate()
    {
        base.activate();
        // Dropping last activation's pairs so effects are not decremented twice.
        m_aoActorEffects.Clear();

        var _aoActors = m_oTeam.getMembers();

        //if we're the AI team we have to add the ennemy teams too
        if (!m_oTeam.m_bHumanTeam)
        {
            // Any OBJECT-type target not already among the members is added once; duplicates are
            // skipped by the Contains check.
            var ennemyTeam = StateMachineSingleton<CombatManager>.Instance.getAllTypeTargets(eEntityType.OBJECT);
            for (int i = 0; i < ennemyTeam.Count; i++)
            {
                if (!_aoActors.Contains(ennemyTeam[i]))
                {
                    _aoActors.Add(ennemyTeam[i]);
                }
            }
        }

        for (int i = 0; i < _aoActors.Count; i++)
        {
            var _oActor = _aoActors[i];
            // The scratch list holds one actor's effects at a time.
            m_aoTempEffects.Clear();
            m_aoTempEffects.AddRange(_oActor.m_oModifiers.getTurnedEffects());

            for (int j = 0; j < m_aoTempEffects.Count; j++)
            {
                // All pairs are collected before any effect is decremented or deleted, so
                // deleteEffect below never edits a list this loop is walking.
                m_aoActorEffects.Add(new ActorEffects(_oActor, m_aoTempEffects[j]));
            }
        }

        bool _bUpdateUI = false;

        for (int i = 0; i < m_aoActorEffects.Count; i++)
        {
            var _oActorEffect = m_aoActorEffects[i];
            var _oActor = _oActorEffect.m_oActor;

            // Pairs whose actor is null or no longer alive are skipped, and their effects keep
            // their duration.
            if (_oActor != null && _oActor.m_oCombat.isAlive())
            {
                if (_oActorEffect.m_oEffect.canDecreaseTeamTurn(_oActor))
                {
                    // The decrement happens before the zero check, so the check sees the reduced
                    // value; e.g. an effect at 1 drops to 0 and is removed this pass.
                    _oActorEffect.m_oEffect.m_iCurrentDuration--;
                    if (_oActorEffect.m_oEffect.isTeamTurnDurationZero())
                    {
                        _oActor.m_oModifiers.deleteEffect(_oActorEffect.m_oEffect);
                    }

                    _bUpdateUI = true;

                }
            }
        }
        // A single refresh covers every decremented or deleted effect.
        if (_bUpdateUI)
            GameUtils.updateStatusModifiersUIEntities();

        toNextState();
    }

    /// <summary>
    /// Scratch buffer reused per actor in the gathering loop above.
    /// </summary>
    private List<ImpassEffect> m_aoTempEffects = new List<ImpassEffect>();

    /// <summary>
    /// Pairs an effect with the actor that carries it, so deletion targets the right modifiers.
    /// </summary>
    public class ActorEffects
    {
        public GameEntity m_oActor;
        public ImpassEffect m_oEffect;

        public ActorEffects(GameEntity _oActor, ImpassEffect _oModifier)
        {
            m_oActor = _oActor;
            m_oEffect = _oModifier;
        }
    }
}
