/*
 * Met when any scene assigned to a map node in this run resolves, through NodeInfoManager, to a
 * node of Quest type.
 */
using static SystemManager;

// ReSharper disable once CheckNamespace
public class HasAnyQuestBeenTriggeredThisRun : Condition
{
    public override bool isMet(ICondition iC = null)
    {
        for (var i = 0; i < DataManager.SaveDataRun.m_asAssignedScenesMapNode.Count; i++)
        {
            string sNodeInfo = DataManager.SaveDataRun.m_asAssignedScenesMapNode[i].m_sSceneName;
            // Each saved scene name is looked up by name; the first quest node ends the search,
            // and an empty list gives false.
            if (SceneSingleton<NodeInfoManager>.Instance.getNodeInfo(sNodeInfo).m_eMapNodeType == eMapNodeType.Quest)
            {
                return true;
            }
        }
        return false;
    }
}
