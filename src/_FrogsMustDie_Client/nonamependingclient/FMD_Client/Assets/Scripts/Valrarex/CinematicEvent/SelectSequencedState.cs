using UnityEngine;

public class SelectSequencedState : Behavior
{
    [SerializeField] private SequencedStateOption[] m_aoOptions = null;

    [System.Serializable]
    private struct SequencedStateOption
    {
        [SerializeField] private SequencedState m_oSequencedState;
        [SerializeReference] private Condition m_oCondition;

        public SequencedState getSequencedState() { return m_oSequencedState; }
        public Condition getCondition() { return m_oCondition; }
    }

    public override void activate()
    {
        base.activate();

        // This stays -1 when no option qualifies, which deactivates every option's state and skips
        // the reordering below.
        int iOptionActive = -1;

        for (int i = 0; i < m_aoOptions.Length; i++)
        {
            SequencedStateOption currentOption = m_aoOptions[i];

            // A null condition counts as met, so an option without one acts as a fallback, and
            // array order sets priority because the loop stops at the first match.
            if (currentOption.getCondition() == null || currentOption.getCondition().isMet(null))
            {
                iOptionActive = i;
                break;
            }
        }

        // Ensure the active state SetActive(true)
        for (int i = 0; i < m_aoOptions.Length; i++)
        {
            SequencedStateOption currentOption = m_aoOptions[i];
            bool bActive = i == iOptionActive;
            currentOption.getSequencedState().gameObject.SetActive(bActive);
        }

        // Put the GameObject first on the children list so it's processed first by the state machine
        if (iOptionActive >= 0)
        {
            SequencedState oState = m_aoOptions[iOptionActive].getSequencedState();
            oState.transform.SetAsFirstSibling();

            oState.m_oParentState.recalculateStates();
        }

        // The step finishes inside activate, so it never needs an update.
        m_bFinished = true;
    }
}
