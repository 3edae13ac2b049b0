using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;


public class ThisEntityDistanceFromAnyEntity : GameEntityCondition
{
    public CompareFunction m_eComparison = CompareFunction.LessEqual;
    public float m_fMinDistance;
    public GameEntity m_oEntityPrefab;

    public override bool isMet(ICondition oEvent)
    {
        if (getGameEntity() != null)
        {
            List<GameEntity> enemiesTarget = GameUtils.checkListWithLambda(StateMachineSingleton<CombatManager>.Instance.getAllAliveTargets(), t => t.ID == m_oEntityPrefab.ID);
            for (int i = 0; i < enemiesTarget.Count; i++)
            {
                float distance = GameUtils.distance(getGameEntity(), enemiesTarget[i]);

                switch (m_eComparison)
                {
                    case CompareFunction.GreaterEqual:
                        return distance >= m_fMinDistance;
                    case CompareFunction.Greater:
                        return distance > m_fMinDistance;
                    case CompareFunction.Less:
                        return distance < m_fMinDistance;
                    case CompareFunction.LessEqual:
                        return distance <= m_fMinDistance;
                    case CompareFunction.Equal:
                        return distance == m_fMinDistance;
                    case CompareFunction.NotEqual:
                        return distance != m_fMinDistance;
                }
            }
        }
        return false;
    }

    public override object Clone()
    {
        return new ThisEntityDistanceFromAnyEntity
        {
            m_eComparison = m_eComparison,
            m_fMinDistance = m_fMinDistance,
            m_oEntityPrefab = m_oEntityPrefab
        };
    }
}
