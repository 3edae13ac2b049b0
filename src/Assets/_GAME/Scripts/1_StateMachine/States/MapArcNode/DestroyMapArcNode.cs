/*
 * Destroys the last object in the map manager's list of objects to remove on new-map generation,
 * if that list has entries, then sets the finished flag.
 */
using UnityEngine;

public class DestroyMapArcNode : Behavior
{
    public override void activate()
    {
        base.activate();
        if (!Utils.isNullOrEmpty(StateMachineSingleton<MapManager>.Instance.m_aoObjectsToRemoveOnGenerateNewMap))
        {
            var l_list = StateMachineSingleton<MapManager>.Instance.m_aoObjectsToRemoveOnGenerateNewMap;
            Object.Destroy(l_list[l_list.Count - 1]);
        }
        m_bFinished = true;
    }
}
