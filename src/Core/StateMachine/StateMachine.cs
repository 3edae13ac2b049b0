/*
 * A root state machine activates itself at Start and is ticked by the engine once a frame until
 * other code calls update on it. From then on only that caller drives it, and a frame-count guard
 * allows at most one tick per frame.
 */
using UnityEngine;

public class StateMachine : State
{
    private bool m_bDrivenByOwner;
    private bool m_bEngineUpdate;
    private int m_iUpdatedFrame = -1;

    private void Start()
    {
        if (m_oParentState == null && enabled && !m_bActivated)
        {
            activate(true);
        }
    }

    // The engine drives a root machine once a frame, unless other code drives it (DialogueCombat drives CombatManager).
    private void Update()
    {
        if (m_oParentState == null && m_bActivated && enabled && !m_bDrivenByOwner)
        {
            m_bEngineUpdate = true;
            update();
            m_bEngineUpdate = false;
        }
    }

    public override void update()
    {
        // Any call that does not come through Update marks a root machine as owner-driven for
        // good, because the flag is only ever OR-ed, so Update stops ticking it.
        m_bDrivenByOwner |= !m_bEngineUpdate && m_oParentState == null;
        // A second call in the same frame returns without ticking, whether it comes from the
        // engine or the owner. The initial -1 lets the very first frame run.
        if (m_iUpdatedFrame == Time.frameCount)
        {
            return;
        }
        m_iUpdatedFrame = Time.frameCount;
        base.update();
    }
}
