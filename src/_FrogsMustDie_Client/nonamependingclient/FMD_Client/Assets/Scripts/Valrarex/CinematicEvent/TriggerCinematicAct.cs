/*
 * On its first play, records an arc trigger event. Instant adds one to the saved arc trigger
 * totals right away; any other mode queues the arc and event on the gameplay manager for the next
 * run start.
 */
using UnityEngine;

public class TriggerCinematicAct : TimedEvent
{
    [SerializeField] private eArc m_eArc = default;
    [SerializeField] private eArcTriggerEvent m_eArcTriggerEvent = default;

    [SerializeField] private Trigger m_eTrigger = default;

    private bool m_bHasBeenTriggered = false;

    public override void play()
    {
        base.play();

        // The flag is never cleared here, so later plays only run the base play.
        if (m_bHasBeenTriggered == false)
        {
            m_bHasBeenTriggered = true;

            switch (m_eTrigger)
            {
                case Trigger.Instant:
                    DataManager.SaveDataProgression.m_aoArcTriggersTotal.addArcTrigger(m_eArc, m_eArcTriggerEvent, 1);
                    break;

                default:
                    SceneSingleton<GameplayManager>.Instance.m_aoArcsToTriggerOnStartNewRun.Add((m_eArc, m_eArcTriggerEvent));
                    break;
            }
        }
    }

    public enum Trigger
    {
        Instant,
        OnStartNewRun
    }
}
