/*
 * Handles the short reaction after an entity is hit. The non-serialized fields hold the skill
 * performer and the multiturn actions to apply to the performer and the owner, chosen by whether
 * each is alive. update acts at once when an action is imminent; otherwise it waits m_fTime
 * seconds. checkAnyAction then applies the actions and clean resets them. EXECUTE moves an entity
 * into the "skill" state, CANCEL deactivates its multiturn skill and NONE shows its trace.
 * Afterwards the owner returns to the previous state, or dies unless a when-dies event skill can
 * still fire.
 */
using System;
using UnityEngine;

[Serializable]
public class EntityStateOnHit : EntityBehavior
{
    public float m_fTime = 0.5f;

    [NonSerialized] public State m_oPreviouState;

    [NonSerialized] public eMultiturnAction m_eOnOwnerHitAction;
    [NonSerialized] public eMultiturnAction m_eOnOwnerDieAction;

    [NonSerialized] public GameEntity m_oSkillPerformer;
    [NonSerialized] public eMultiturnAction m_eOnPerformerHitAction;
    [NonSerialized] public eMultiturnAction m_eOnPerformerDieAction;

    private bool m_bDontCheckMultiturn;
    [SerializeField] private bool m_bIsHitOnMove;

    public override void activate()
    {
        base.activate();
        // Each activation resets the return state to idle, whatever state was active before the
        // hit.
        m_oPreviouState = Entity.m_oMachine.getState("idle");
        // When the hit comes from a status, the configured actions are bypassed and clean leaves
        // the fields alone until deactivate clears this flag.
        m_bDontCheckMultiturn = GameEntity.ATTACKS_FROM_STATUS;
        // The hit animation is skipped when a skill is about to take over or when the hit happened
        // during movement.
        if (!actionsAreImminent(Entity) && !m_bIsHitOnMove)
            Entity.m_oVisual.playAnimation(Entity.m_oVisual.m_sAnimationReceiveHit);
    }

    public override void deactivate()
    {
        base.deactivate();
        m_bDontCheckMultiturn = false;
    }

    private void checkAnyAction()
    {
        // Status hits only decide the outcome. A living entity goes back to the previous state,
        // and a dead one does so only if a when-dies event skill is available; otherwise it dies.
        if (m_bDontCheckMultiturn)
        {
            if (Entity.m_oCombat.isAlive())
            {
                m_oPreviouState.changeToMe(false);
                return;
            }
            else
            {
                if (Entity.hasSkills() && Entity.m_oSkills.hasAnyAvailableEventWhenDies())
                    m_oPreviouState.changeToMe(false);
                else
                    Entity.die(false);
                return;
            }
        }

        // Performer actions run first and only while the performer is alive. Which action applies
        // depends on whether the hit entity survived.
        if (m_oSkillPerformer != null && m_oSkillPerformer.m_oCombat.isAlive())
        {
            if (Entity.m_oCombat.isAlive())
            {
                switch (m_eOnPerformerHitAction)
                {
                    case eMultiturnAction.NONE:
                        m_oSkillPerformer.showTrace(true);
                        break;
                    case eMultiturnAction.CANCEL:
                        m_oSkillPerformer.m_oSkills.deactivateMultiturnSkill();
                        break;
                    case eMultiturnAction.EXECUTE:
                        executeMultiturn(m_oSkillPerformer);
                        break;
                }
            }
            else
            {
                switch (m_eOnPerformerDieAction)
                {
                    case eMultiturnAction.NONE:
                        m_oSkillPerformer.showTrace(true);
                        break;
                    case eMultiturnAction.CANCEL:
                        m_oSkillPerformer.m_oSkills.deactivateMultiturnSkill();
                        break;
                    case eMultiturnAction.EXECUTE:
                        executeMultiturn(m_oSkillPerformer);
                        break;
                }
            }
        }

        if (Entity.m_oCombat.isAlive())
        {
            switch (m_eOnOwnerHitAction)
            {
                case eMultiturnAction.NONE:
                    Entity.showTrace(true);
                    break;
                case eMultiturnAction.CANCEL:
                    Entity.m_oSkills.deactivateMultiturnSkill();
                    break;
                // EXECUTE returns early because executeMultiturn has already switched to the skill
                // state, and changing to the previous state would override it.
                case eMultiturnAction.EXECUTE:
                    executeMultiturn(Entity);
                    return;
            }
            m_oPreviouState.changeToMe(false);
        }
        else
        {
            switch (m_eOnOwnerDieAction)
            {
                case eMultiturnAction.NONE:
                    Entity.showTrace(true);
                    break;
                case eMultiturnAction.CANCEL:
                    // A dead owner's multiturn skill is cancelled only while the skill state is
                    // not active.
                    if(!Entity.m_oMachine.isActive("skill"))
                        Entity.m_oSkills.deactivateMultiturnSkill();
                    break;
                case eMultiturnAction.EXECUTE:
                    executeMultiturn(Entity);
                    return;
            }

            // A dead entity is kept in the previous state so a pending when-dies event skill can
            // still trigger; otherwise it dies now.
            if (Entity.hasSkills() && Entity.m_oSkills.hasAnyAvailableEventWhenDies())
                m_oPreviouState.changeToMe(false);
            else
                Entity.die(false);
        }
    }

    /// <summary>
    /// Calls setMultiturn with no skill, has the combat manager force an update of the entity's
    /// last multiturn skill, and then enters the skill state.
    /// </summary>
    private void executeMultiturn(GameEntity _oE)
    {
        _oE.m_oSkills.setMultiturn(null, true);
        StateMachineSingleton<CombatManager>.Instance.forceMultiturnEntitySkillToUpdate(_oE, _oE.m_oSkills.m_oLastMultiturnSkill);
        _oE.m_oMachine.setState("skill");
    }

    /// <summary>
    /// Follows the same branches as checkAnyAction. Returns true when any path would execute a
    /// multiturn skill, or when the entity has a continuous skill.
    /// </summary>
    public bool actionsAreImminent(GameEntity _oEntity)
    {
        if (m_bDontCheckMultiturn)
            return _oEntity.m_oSkills.hasAnyContinuousSkill();

        if (m_oSkillPerformer != null && m_oSkillPerformer.m_oCombat.isAlive())
        {
            if (_oEntity.m_oCombat.isAlive())
            {
                if (m_eOnPerformerHitAction == eMultiturnAction.EXECUTE)
                    return true;
            }
            else
            {
                if (m_eOnPerformerDieAction == eMultiturnAction.EXECUTE)
                    return true;
            }
        }

        if (_oEntity.m_oCombat.isAlive())
        {
            if (m_eOnOwnerHitAction == eMultiturnAction.EXECUTE)
                return true;
        }
        else
        {
            if (m_eOnOwnerDieAction == eMultiturnAction.EXECUTE)
                return true;
        }
        return _oEntity.hasSkills() && _oEntity.m_oSkills.hasAnyContinuousSkill();
    }

    public override void update()
    {
        // When a skill is about to take over, the actions run at once without waiting for the hit
        // timer or playing the idle animation.
        if (actionsAreImminent(Entity))
        {
            checkAnyAction();
            clean();
            return;
        }

        // m_oState.m_fTimer counts time spent in this state. With m_fTime at 0.5, the reaction
        // ends on the first update at or after half a second.
        if (m_oState.m_fTimer >= m_fTime)
        {
            if (Entity.m_oCombat.isAlive())
                Entity.m_oVisual.playAnimationIdle();

            checkAnyAction();
            clean();
        }
    }

    private void clean()
    {
        // Status hits keep their field values here; deactivate clears the flag, so the next normal
        // hit resets them.
        if (m_bDontCheckMultiturn)
            return;

        m_oSkillPerformer = null;

        m_eOnPerformerDieAction = eMultiturnAction.NONE;
        m_eOnPerformerHitAction = eMultiturnAction.NONE;

        m_eOnOwnerDieAction = eMultiturnAction.NONE;
        m_eOnOwnerHitAction = eMultiturnAction.NONE;
    }
}
