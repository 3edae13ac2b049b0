/*
 * A skill step that puts its performer into a multiturn wait and later finishes the skill once
 * that wait ends. update drives it in phases: the optional timeline runs, then doStep sets the
 * performer's hit and death reactions, resets the entity and starts the after-timeline. Once that
 * after-timeline has no timed events left, or there is none, waitMultiturn clears m_bWait,
 * registers the skill as multiturn on the performer and changes its state. A later update then
 * calls afterMultiturn, which recalculates, cleans up and marks the step finished.
 */
using UnityEngine;

public class StepMultiturn : Step
{
    public State m_oAfterTracedTimeline;

    public bool m_bStumbleIfDies = true;
    public bool m_bStumbleIfHit = true;

    public bool m_bTraceNextSteps = true;

    [Header("Owner")]
    public eMultiturnAction m_eOnOwnerHitAction;
    public eMultiturnAction m_eOnOwnerDieAction;

    [Header("Performer")]
    public eMultiturnAction m_eOnPerformerHitAction;
    public eMultiturnAction m_eOnPerformerDieAction;

    public bool m_bExecuteMultiturnIfGrabbing = false;

    public string m_sPerformer = "self";
    public string m_sStateToGo;

    public string m_sAnimationMultiturn = "shake";

    private GameEntity m_oCurrentPerformer;

    private bool m_bWait = true;

    public override void checkStrings()
    {
        base.checkStrings();

        // The performer is resolved here from m_sPerformer against skill, holder and owner, and
        // this cached entity is used by doStep, waitMultiturn and afterMultiturn.
        m_oCurrentPerformer = GameUtils.parseEntity(m_sPerformer, m_oSkill, m_oHolder, m_oOwner);
    }

    public override void activate()
    {
        base.activate();
        // Resetting m_bWait makes a reactivated step go through the wait phase again before
        // finishing.
        m_bWait = true;
    }

    public override void deactivate()
    {
        base.deactivate();

        // doStep activates the after-timeline, so it is deactivated together with this step.
        if(m_oAfterTracedTimeline != null)
        {
            m_oAfterTracedTimeline.deactivate();
        }
    }
           
    public override void update()
    {        
        base.update();
        
        if (!m_bDoStepDone)
        {
            if (m_oTimeline == null)
            {
                doStep();
            }
            else
            {
                m_oTimeline.update();
                // doStep runs only once the timeline has no timed events left and carries no
                // PlayStep component.
                if (m_oTimeline.m_iTimedEventsLeft <= 0 && m_oTimeline.GetComponent<PlayStep>() == null)
                {
                    doStep();
                }
            }
        }

        if(m_bDoStepDone)
        {
            // While m_bWait is true, waitMultiturn has not run yet; it sets m_bWait to false, so
            // the next update goes to afterMultiturn.
            if(m_bWait)
            {
                if(m_oAfterTracedTimeline == null)
                {
                    waitMultiturn();
                }
                else
                {
                    m_oAfterTracedTimeline.update();
                    if(m_oAfterTracedTimeline.m_iTimedEventsLeft <= 0)
                    {
                        waitMultiturn();
                    }
                }                
            }
            else
            {
                afterMultiturn();
            }
        }
    }

    public override void doStep()
    {
        base.doStep();

        if (m_bTraceNextSteps)
        {
            m_oSkill.traceNextSteps(this);
        }

        m_oCurrentPerformer.setActionsOnHitStateAsOwner(m_eOnOwnerHitAction, m_eOnOwnerDieAction);

        // Performer hit and death actions are set only when the performer is not the owner; when
        // it is the owner and its team's selected actor, it is deselected instead.
        if (m_oCurrentPerformer != m_oOwner)
        {
            m_oCurrentPerformer.setActionsOnHitStateAsPerformer(m_eOnPerformerHitAction, m_eOnPerformerDieAction, m_oOwner);
        }
        else if(m_oCurrentPerformer.m_oCombat.m_oTeam != null && m_oCurrentPerformer.m_oCombat.m_oTeam.getSelectedActor() == m_oCurrentPerformer)
        {
            m_oCurrentPerformer.m_oCombat.m_oTeam.setCharacterUnselected();
        }

        GameUtils.resetEntity(m_oCurrentPerformer);

        if (m_oAfterTracedTimeline != null)
        {
            m_oAfterTracedTimeline.activate(true);
        }
    }

    private void waitMultiturn()
    {
        m_bWait = false;
        if (!Utils.isNullOrEmpty(m_sAnimationMultiturn))
        {
            m_oCurrentPerformer.m_oVisual.m_sAnimationMultiturn = m_sAnimationMultiturn;
        }
        m_oCurrentPerformer.m_oSkills.setMultiturn(m_oSkill);
        // An empty m_sStateToGo sends the performer to idle rather than to a named state.
        if (Utils.isNullOrEmpty(m_sStateToGo))
        {
            m_oCurrentPerformer.m_oMachine.toIdle();
        }
        else
        {
            m_oCurrentPerformer.m_oMachine.setState(m_sStateToGo);
        }
    }

    private void afterMultiturn()
    {
        m_oSkill.calculateAfterMultiturn();           
        m_oCurrentPerformer.m_vFacingTo = m_oCurrentPerformer.getPosition(false);
        m_oSkill.resetStepsAndPreviews(false);
        GameUtils.setCalculatedFacing(m_oCurrentPerformer, false);
        m_oSkill.cleanUIs();
        m_bWait = true;
        m_bFinished = true;
        // Cleared last, after the skill's cleanup, undoing the multiturn registration made in
        // waitMultiturn.
        m_oCurrentPerformer.m_oSkills.setMultiturn(null);
    }
}
