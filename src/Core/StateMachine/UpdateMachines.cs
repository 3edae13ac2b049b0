/*
 * A Behavior that, on activate, calls activate(true) on each listed machine that is currently
 * disabled. On each update it first runs its own update, then ticks every listed machine that is
 * active and enabled; null entries are skipped.
 */
using System.Collections.Generic;
using UnityEngine;

public class UpdateMachines : Behavior
{
    public List<State> m_aoMachines = new List<State>();

    public override void activate()
    {
        base.activate();
        for (int i = 0; i < m_aoMachines.Count; ++i)
        {
            if (m_aoMachines[i] != null && !m_aoMachines[i].enabled)
            {
                m_aoMachines[i].activate(true);
            }
        }
    }

    public override void update()
    {
        base.update();
        for (int i = 0; i < m_aoMachines.Count; ++i)
        {
            if (m_aoMachines[i] != null && m_aoMachines[i].isActiveAndEnabled)
            {
                // For a root StateMachine this counts as an owner call, so the engine stops
                // ticking it and it advances only from here.
                m_aoMachines[i].update();
            }
        }
    }
}
