/*
 * Spawns the mid-path icon through the party's arc-node event and plays the configured animation
 * state on the last object queued for removal on new-map generation.
 */
using UnityEngine;

public class MapArcNodeAppearNode : Behavior
{
    [SerializeField]
    private Animator m_oAnimator;

    public string m_sAnimationState;

    public override void activate()
    {
        base.activate();
        (StateMachineSingleton<MapManager>.Instance.m_oMapParty.m_oEvent as ArcNodeMapPartyEvent).instantiateIconMiddlePath();

        // This flag is read by MapArcNodeCheckIfDisappear and cleared by MapArcNodeDisappearNode.
        StateMachineSingleton<MapManager>.Instance.m_oMapParty.m_bArcNodeNeedsToDisapear = true;
        var l_list = StateMachineSingleton<MapManager>.Instance.m_aoObjectsToRemoveOnGenerateNewMap;
        Utils.play(l_list[l_list.Count - 1].GetComponent<Animator>(), m_sAnimationState);
        m_bFinished = true;
    }
}
