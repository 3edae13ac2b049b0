/*
 * Tests whether this condition's entity meets a chosen distance comparison against at least one
 * living combat target whose ID matches a prefab's. isMet filters the combat manager's alive
 * targets by that ID and measures the distance from the owning entity to each of them. It returns
 * true on the first target that satisfies the configured comparison. Clone copies the three
 * settings into a new instance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;


public class ThisEntityDistanceFromAnyEntity : GameEntityCondition
{
    /// <summary>
    /// Applied as distance, operator, then m_fMinDistance; CompareFunction values other than the
    /// six handled below fall through the switch and match no target.
    /// </summary>
    public CompareFunction m_eComparison = CompareFunction.LessEqual;
    public float m_fMinDistance;
    /// <summary>
    /// Only its ID is read, and a target qualifies when its ID equals this one.
    /// </summary>
    public GameEntity m_oEntityPrefab;

    public override bool isMet(ICondition oEvent)
    {
        // Without an owning entity no distance can be measured, so the condition is false.
        if (getGameEntity() != null)
        {
            List<GameEntity> enemiesTarget = GameUtils.checkListWithLambda(StateMachineSingleton<CombatManager>.Instance.getAllAliveTargets(), t => t.ID == m_oEntityPrefab.ID);
            for (int i = 0; i < enemiesTarget.Count; i++)
            {
                float distance = GameUtils.distance(getGameEntity(), enemiesTarget[i]);

                switch (m_eComparison)
                {
                    case CompareFunction.GreaterEqual:
                        if (distance >= m_fMinDistance)
                        {
                            return true;
                        }
                        break;
                    case CompareFunction.Greater:
                        if (distance > m_fMinDistance)
                        {
                            return true;
                        }
                        break;
                    case CompareFunction.Less:
                        if (distance < m_fMinDistance)
                        {
                            return true;
                        }
                        break;
                    case CompareFunction.LessEqual:
                        if (distance <= m_fMinDistance)
                        {
                            return true;
                        }
                        break;
                    case CompareFunction.Equal:
                        if (distance == m_fMinDistance)
                        {
                            return true;
                        }
                        break;
                    case CompareFunction.NotEqual:
                        if (distance != m_fMinDistance)
                        {
                            return true;
                        }
                        break;
                }
            }
        }
        // Reached when no target has the ID, the filtered list is empty, or no distance passes the
        // comparison.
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
