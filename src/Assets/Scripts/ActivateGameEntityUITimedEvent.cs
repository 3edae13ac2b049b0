/*
 * A timed event that, when played, shows or hides the characters of every game entity returned by
 * m_oEntity, as m_eState says; entities without m_oVisual are skipped.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class ActivateGameEntityUITimedEvent : TimedEvent
{
    public enum State
    {
        Show,
        Hide
    }

    [SerializeReference] private IGameEntity m_oEntity;
    [SerializeField] private State m_eState;

    public override void play()
    {
        base.play();

        bool bActivate = m_eState == State.Show;

        foreach (GameEntity oGameEntity in m_oEntity.getGameEntities())
            oGameEntity.m_oVisual?.showOrHideAllCharacter(bActivate);
    }
}
