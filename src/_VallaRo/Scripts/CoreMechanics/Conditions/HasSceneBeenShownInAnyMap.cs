/*
 * Met when any listed node info asset has the same name as a scene already assigned to a map node
 * in this run.
 */
using UnityEngine;
using static SystemManager;

public class HasSceneBeenShownInAnyMap : Condition
{
    [SerializeField]
    private NodeInfoSO[] m_aoNodeInfo;

    public override bool isMet(ICondition iC = null)
    {
        for (var i = 0; i < m_aoNodeInfo.Length; i++)
        {
            for (var j = 0; j < DataManager.SaveDataRun.m_asAssignedScenesMapNode.Count; j++)
            {
                // The comparison uses the asset's object name, so renaming the asset changes which
                // saved scene it matches.
                if (m_aoNodeInfo[i].name == DataManager.SaveDataRun.m_asAssignedScenesMapNode[j].m_sSceneName)
                {
                    return true;
                }
            }
        }
        return false;
    }
}
