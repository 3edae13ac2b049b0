using UnityEngine;

public class TransitionToConditional : State
{
    [SerializeField] [Header("Target states")]
    private State m_oTransitionToMap;

    [SerializeField] private State m_oTransitionToEndRun;

    public override void activate(bool _bActivateChildren = true)
    {
        base.activate(_bActivateChildren);

        if(!StateMachineSingleton<CombatManager>.Instance.m_oCombatData.m_bVictoryOrDefeat)
        {
            m_oTransitionToEndRun.changeToMe(false);
            return;
        }

        if (StateMachineSingleton<MapManager>.Instance.isRunLastNode())
        {
            m_oTransitionToEndRun.changeToMe(false);
            return;
        }

        m_oTransitionToMap.changeToMe(false);
    }
}
