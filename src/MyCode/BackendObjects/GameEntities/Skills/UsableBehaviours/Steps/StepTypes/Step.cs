/*
 * Base for one step of a skill. activate runs setup once until that flag is reset, clears the
 * per-run flags and starts the optional timeline, and deactivate stops it. The many empty virtual
 * hooks (preview, calculate, trace, doStep, target checks, reasons, score) give subclasses
 * defaults, so a step that overrides nothing is never valid and scores zero. setup calls
 * checkStrings, which chooses the performer, so subclasses that parse their data in checkStrings
 * should call the base first.
 */
using UnityEngine;

[RequireComponent(typeof(SequencedState))]
public abstract class Step : Behavior
{
    [System.NonSerialized] public Skill             m_oSkill;
    [System.NonSerialized] public GameEntity        m_oOwner;
    [System.NonSerialized] public GameEntity        m_oHolder;
    [System.NonSerialized] public GameEntity        m_oPerformer;
    public State                                    m_oTimeline;

    /// <summary>
    /// Set by setup and cleared by cancelStep or resetSetupStep; while it is true, activate skips
    /// setup.
    /// </summary>
    [System.NonSerialized] public bool              m_bSetupDone                        = false;
    protected              bool                     m_bThingsDoneOnce                   = false;

    [System.NonSerialized] public bool              m_bIsAI                             = false; 
    [System.NonSerialized] public bool              m_bInThisStep                       = false;
    [System.NonSerialized] public bool              m_bDoStepDone = false;

    public override void activate()
    {
        if (!m_bSetupDone)
        {
            setup();
        }

        m_bThingsDoneOnce = false;
        m_bInThisStep = true;
        m_bDoStepDone = false;

        if (m_oTimeline != null)
        {
            // The counter is zeroed before the timeline activates, then lowered by one for each
            // disabled timed event on top of whatever the timeline's activation leaves in it.
            m_oTimeline.m_iTimedEventsLeft = 0;
            m_oTimeline.activate(true);
            for (int i = 0; i < m_oTimeline.m_aoTimedEvents.Length; i++)
            {
                if (!m_oTimeline.m_aoTimedEvents[i].enabled)
                    m_oTimeline.m_iTimedEventsLeft--;
            }
        }
        base.activate();
    }

    public virtual void checkStrings()
    {
        choosePerformer();
    }

    //Preview
    public virtual void preview()
    {

    }

    //Trace
    public virtual void trace()
    {
        
    }

    //Calculate
    public virtual void calculateStep()
    {

    }

    //Setup
    public virtual void setup()
    {
        m_bSetupDone = true;
        checkStrings();
    }

    public virtual void preSetup()
    {

    }

    public override void deactivate()
    {
        base.deactivate();
        if (m_oTimeline != null)
        {
            m_oTimeline.deactivate();
        }

        m_bInThisStep = false;
    }

    //Skills can have no target available for him.
    public virtual bool anyTargetAvailable()
    {
        return true;
    }

    public virtual void cancelStep()
    {
        m_bSetupDone = false;
        // This null check guards the whole foreach: with no timeline no sounds are touched;
        // otherwise each PlaySoundUnit that has a source fades out over 0.1 seconds.
        if(m_oTimeline!=null)
        foreach (PlaySoundUnit psu in m_oTimeline.GetComponents<PlaySoundUnit>())
        {
            if (psu.m_oSource != null)
            {
                    SceneSingleton<AudioManager>.Instance.fadeOutAndStop(psu.m_oSource, 0.1f);
            }
        }
    }

    public virtual void resetSetupStep()
    {
        m_bSetupDone = false;
    }

    //Clean
    public virtual void cleanStep()
    {

    }

    //Stop
    public virtual void stopStep()
    {

    }

    public virtual bool isThinking()
    {
        return false;
    }

    //DOSTEP
    public virtual void doStep()
    {
        m_bDoStepDone = true;
    }

    public void setPerformer(GameEntity _oPerformer)
    {
        // Passing the current performer does nothing. onChangePerformer fires only when an earlier
        // performer is replaced, not on the first assignment, and cleanCurrentPerformer runs
        // before the new performer is stored.
        if (_oPerformer == m_oPerformer)
            return;

        bool firstTime = m_oPerformer == null;
        cleanCurrentPerformer();
        m_oPerformer = _oPerformer;
        if (!firstTime)
        {
            onChangePerformer();
        }
    }

    public virtual void cleanCurrentPerformer()
    {
        m_oPerformer = null;
    }

    public virtual void onChangePerformer()
    {

    }

    public virtual void choosePerformer()
    {

    }

    public virtual bool areTargetsStillAvailable()
    {
        return true;
    }

    public virtual string getSkillNotActivatingReason()
    {
        return "";
    }

    public virtual string getForbidKeyReason()
    {
        return "";
    }


    public virtual bool checkIfStepValid()
    {
        // Defaults to false, so a subclass that does not override this is treated as invalid.
        return false;
    }
    public virtual float calculateScore()
    {
        return 0f;
    }

    public virtual float getDamage()
    {
        return 0f;
    }
}
