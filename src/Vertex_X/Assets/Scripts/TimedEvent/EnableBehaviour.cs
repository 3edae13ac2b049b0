/*
 * When played, sets the enabled state of one referenced Behaviour to m_bEnable.
 */
using UnityEngine;

[System.Serializable]
public class EnableBehaviour : TimedEvent
{
    public Behaviour m_oBehaviour;
    public bool m_bEnable = true;

    public override void play()
    {
        base.play();

        m_oBehaviour.enabled = m_bEnable;
    }
}
