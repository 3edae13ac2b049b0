/*
 * Plays the configured animation state on the last queued removal object when the list is
 * non-empty, and clears the party's arc-node flag.
 */
using UnityEngine;

public class MapArcNodeDisappearNode : Behavior
{
    [SerializeField]
    private Animator m_oAnimator;

    public string m_sAnimationState;

    public override void activate()
    {
        base.activate();
        // The flag is cleared and the finished flag is set even when nothing is queued.
        if (StateMachineSingleton<MapManager>.Instance.m_aoObjectsToRemoveOnGenerateNewMap.Count > 0)
        {
            var l_list = StateMachineSingleton<MapManager>.Instance.m_aoObjectsToRemoveOnGenerateNewMap;
            Utils.play(l_list[l_list.Count - 1].GetComponent<Animator>(), m_sAnimationState);
        }
        StateMachineSingleton<MapManager>.Instance.m_oMapParty.m_bArcNodeNeedsToDisapear = false;
        m_bFinished = true;
    }
}
