/*
 * Behavior-graph node that hands a bark event to the BarkManager. It either sends the event from
 * the referenced entity or makes that entity the barker, and queues the event in both cases. It
 * then ends at once, or stays active until no bark popups are playing and may switch to a set
 * state.
 */
using UnityEngine;

public class BarkBehaviorComponent : Behavior
{
    [Header("Entity")]
    [SerializeReference] private IGameEntity m_oEntityReference;
    [Header("Bark")]
    [SerializeReference] public BarkEvent m_oBarkEvent;
    [Header("Parameters")]
    public bool m_bSendOrRceiveEvent = false;
    public bool m_bForce;
    [SerializeField] private bool m_bWaitForBarkGone;
    [SerializeField] private State m_oTransitionTo;

    public override void activate()
    {
        base.activate();

        if (m_bSendOrRceiveEvent)
        {
            // Takes the first entity from the reference, so the reference must be set and return
            // at least one entity, or this line throws.
            SceneSingleton<BarkManager>.Instance.sendEventFrom(m_oBarkEvent, m_oEntityReference.getGameEntities()[0], m_bForce);
        }
        else
        {
            setBarkerEntity();
        }

        SceneSingleton<BarkManager>.Instance.addEvent(m_oBarkEvent, m_bForce);

        if (!m_bWaitForBarkGone)
        {
            deactivate();
        }
    }

    public override void update()
    {
        base.update();

        // Counts every popup the manager is playing, not just this bark, so any other bark still
        // on screen keeps this node unfinished.
        if (SceneSingleton<BarkManager>.Instance.CurrentPopupsPlaying.Count == 0)
        {
            m_bFinished = true;

            if (m_oTransitionTo != null)
            {
                m_oTransitionTo.changeToMe(false);
            }
        }
    }

    private void setBarkerEntity()
    {
        if (m_oEntityReference != null)
        {
            m_oBarkEvent.m_oBarkerEntity = m_oEntityReference.getGameEntities()[0];
        }
        else
        {
            Deb.logWarning("m_oEntity does not implement IGameEntity or is null.");
        }
    }
}
