/*
 * When played, activates the true state if the condition is unset or met, and otherwise the false
 * state.
 */
using UnityEngine;

public class DialogueChooseEventCondition : TimedEvent
{
    [SerializeReference]
    public Condition m_oCondition;
    public SequencedState m_oTrue;
    public SequencedState m_oFalse;

    public override void play()
    {
        base.play();
        
        if (m_oCondition == null || m_oCondition.isMet())
        {
            m_oTrue.activate(true);
        }
        else
        {
            m_oFalse.activate(true);
        }
    }
}
