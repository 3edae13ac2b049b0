/*
 * Sets the type and scene of a map node from the assigned NodeInfoSO. It changes only the first
 * node in MapManager whose column matches the configured index (1–7), and the loop stops after
 * that node.
 */
using UnityEngine;

public class MapNodeModificationTutorialComponent : MonoBehaviour
{
    [SerializeField]
    [Range(1, 7)]
    private int m_iColumnIndex = 1;

    [SerializeField]
    private NodeInfoSO m_oNodeInfo;

    #region PublicMethods
    public void apply()
    {
        foreach (MapNode node in StateMachineSingleton<MapManager>.Instance.MapNodes)
        {
            if (node.m_iColumn == m_iColumnIndex)
            {
                node.MapNodeType = m_oNodeInfo.m_eMapNodeType;
                node.SceneName = m_oNodeInfo.getSceneName();
                return;
            }
        }
    }
    #endregion
}
