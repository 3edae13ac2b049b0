/*
 * Timed event that, after its base play, starts the named state on the chosen animator layer when
 * both animator and name are set.
 */
using UnityEngine;

public class PlayAnimationState : TimedEvent
{
    public Animator m_oAnimator;
    public string m_sState = "";
    public int m_iLayer;
    public bool m_bDontPlayIfAlreadyPlaying;

    public override void play()
    {
        base.play();
        if (m_oAnimator != null && !string.IsNullOrEmpty(m_sState))
            Utils.play(m_oAnimator, m_sState, m_bDontPlayIfAlreadyPlaying, m_iLayer);
    }
}
