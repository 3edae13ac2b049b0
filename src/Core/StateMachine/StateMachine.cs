using UnityEngine;

public class StateMachine : State
{
    private void Start()
    {
        if (m_oParentState == null && enabled && !m_bActivated)
        {
            activate(true);
        }
    }

    private void Update()
    {
        if (m_oParentState == null && m_bActivated && enabled)
        {
            update();
        }
    }
}
