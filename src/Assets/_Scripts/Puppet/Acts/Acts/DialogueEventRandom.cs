/*
 * When played, picks one candidate state by weighted random choice, moves it to be the first
 * sibling, deactivates every other candidate and has the parent state recalculate its states.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class DialogueEventRandom : TimedEvent
{
    public List<ProbabilityPair<GameObject>> m_aoRandoms = new();

    public override void initialize()
    {
        base.initialize();
    }

    public override void play()
    {
        base.play();

        int iSelectedIndex = ProbabilityUtils.getRandomIndex<GameObject>(m_aoRandoms, "NODE", "[DialogueEventRandom] Select dialogue");
        SequencedState oSelectedState = m_aoRandoms[iSelectedIndex].value.GetComponent<SequencedState>();
        // The sibling order changes before recalculateStates runs, so the recalculation sees the
        // selected state first.
        oSelectedState.transform.SetAsFirstSibling();
        for (int i = 0; i < m_aoRandoms.Count; i++)
        {
            if(i != iSelectedIndex)
            {
                m_aoRandoms[i].value.gameObject.SetActive(false);
            }
        }

        oSelectedState.m_oParentState.recalculateStates();
    }
}
