/*
 * Defines a quest asset with an objective condition, a destination node asset, a spawn range of
 * two fractions from 0 to 1, and a string ID. isCompleted asks the objective whether it is met.
 * getFinalReward does nothing here but can be overridden by subclasses.
 */
using UnityEngine;

public class QuestSO : ScriptableObject
{

    [SerializeReference]
    private Condition m_oObjective;

    [SerializeField]
    private NodeInfoSO m_oDestinyNode;

    [SerializeField]
    [Range(0,1)]
    private float m_fMinSpawnRange;

    [SerializeField]
    [Range(0,1)]
    private float m_fMaxSpawnRange;

    [SerializeField]
    private string m_sID;

    #region PublicMethods
    public virtual void getFinalReward() { }
    #endregion

    #region PropertyMethods
    public string ID { get => m_sID; }
    public bool isCompleted()
    {
        return m_oObjective.isMet();
    }
    public NodeInfoSO DestinyNodeSO { get => m_oDestinyNode; }
    public Vector2 SpawnRange { get => new Vector2(m_fMinSpawnRange,m_fMaxSpawnRange); }
    #endregion
}
