/*
 * On Awake, activates the GameObject of the first option whose condition is absent or met, and
 * deactivates every other option's object, so at most one stays active.
 * getSequencedStateOptionCondition returns the condition paired with a given object.
 */
using UnityEngine;

public class GameObjectSelectorOnAwake : MonoBehaviour
{
    [SerializeField] private SequencedStateOption[] m_aoOptions = null;

    [System.Serializable]
    private struct SequencedStateOption
    {
        [SerializeField] private GameObject m_oSequencedState;
        [SerializeReference] private Condition m_oCondition;

        public GameObject getSequencedState() { return m_oSequencedState; }
        public Condition getCondition() { return m_oCondition; }
    }

    private void Awake()
    {
        // Stays -1 when no option qualifies, which deactivates every object. For example, options
        // [unmet, no condition, met] activate only the second.
        int iOptionActive = -1;

        for (int i = 0; i < m_aoOptions.Length; i++)
        {
            SequencedStateOption currentOption = m_aoOptions[i];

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
            currentOption.getSequencedState().SetActive(bActive);
        }
    }

    public Condition getSequencedStateOptionCondition(GameObject _oSequencedState)
    {
        foreach (SequencedStateOption option in m_aoOptions)
        {
            // Objects are matched by reference. An unknown object and an option without a
            // condition both give null.
            if (option.getSequencedState() == _oSequencedState)
            {
                return option.getCondition();
            }
        }
        return null;
    }
}
