/*
 * State that routes the game after a node ends. A defeat or the run's last node leads to the
 * end-run state with pause disabled, and anything else returns to the map. Analytics events are
 * sent on the way.
 */
using RiftAnalytics;
using UnityEngine;

public class TransitionToConditional : State
{
    [SerializeField] [Header("Target states")]
    private State m_oTransitionToMap;

    [SerializeField] private State m_oTransitionToEndRun;

    public override void activate(bool _bActivateChildren = true)
    {
        base.activate(_bActivateChildren);

        // A node end is reported only when the combat has no objectives and the party is not
        // camping.
        if (Utils.isNullOrEmpty(StateMachineSingleton<CombatManager>.Instance.m_oCombatData.m_aoCombatObjectives) && !SceneSingleton<GameplayManager>.Instance.isCamping())
        {
            SceneSingleton<AnalyticsManager>.Instance.handleRiftEvent(new end_node(true));
        }

        // A false victory flag counts as a defeat: the run is reported lost and the map transition
        // is skipped.
        if(!StateMachineSingleton<CombatManager>.Instance.m_oCombatData.m_bVictoryOrDefeat)
        {
            SceneSingleton<AnalyticsManager>.Instance.handleRiftEvent(new end_run(false));
            m_oTransitionToEndRun.changeToMe(false);
            StateMachineSingleton<PauseManager>.Instance.disablePause();
            return;
        }

        // After a victory on the last node, the run is reported won and also goes to the end-run
        // state.
        if (StateMachineSingleton<MapManager>.Instance.isRunLastNode())
        {
            SceneSingleton<AnalyticsManager>.Instance.handleRiftEvent(new end_run(true));
            m_oTransitionToEndRun.changeToMe(false);
            StateMachineSingleton<PauseManager>.Instance.disablePause();
            return;
        }

        m_oTransitionToMap.changeToMe(false);
    }
}
