/*
 * When played, sets every Behaviour in the array to m_bEnable, in array order.
 */
using UnityEngine;

public class EnableBehaviourMultipleComponent : TimedEvent
{
    public Behaviour[] m_oBehaviour;
    public bool m_bEnable = true;

    public override void play()
    {
        base.play();

        for (int i = 0; i < m_oBehaviour.Length; i++)
        {
            m_oBehaviour[i].enabled = m_bEnable;
        }
    }
}
