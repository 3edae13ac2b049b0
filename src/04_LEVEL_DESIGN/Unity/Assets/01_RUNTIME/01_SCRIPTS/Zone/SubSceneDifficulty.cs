/*
 * Spends a difficulty budget to decide which entities of a sub-scene are active. Each passed
 * entity that is in the mandatory list is switched on and charged against the budget, which can
 * drive the budget negative. The remaining entities are shuffled and then activated in turn while
 * the leftover budget still covers one more entity; the rest are deactivated.
 */
using System.Collections.Generic;
using UnityEngine;

public class SubSceneDifficulty : MonoBehaviour
{
    public List<GameEntity> m_aoMandatoryEntities = new List<GameEntity>();
    public float m_fDifficultyPerEntity = 1f;

    public void chooseEntities(GameEntity[] _aoEntities, float _fDifficulty)
    {
        List<GameEntity> l_aoOptional = new List<GameEntity>();
        float l_fBudget = _fDifficulty;
        for (int i = 0; i < _aoEntities.Length; ++i)
        {
            if (m_aoMandatoryEntities.Contains(_aoEntities[i]))
            {
                _aoEntities[i].gameObject.SetActive(true);
                l_fBudget -= m_fDifficultyPerEntity;
            }
            else
            {
                l_aoOptional.Add(_aoEntities[i]);
            }
        }
        l_aoOptional.shuffle("SCENE", "[SubSceneDifficulty] Choose entities");
        for (int i = 0; i < l_aoOptional.Count; ++i)
        {
            // Example: a difficulty of 3.5, a cost of 1 per entity and one mandatory entity leave
            // 2.5, so the first two shuffled optional entities are switched on and every later one
            // is switched off.
            bool l_bActive = l_fBudget >= m_fDifficultyPerEntity;
            if (l_bActive)
            {
                l_fBudget -= m_fDifficultyPerEntity;
            }
            l_aoOptional[i].gameObject.SetActive(l_bActive);
        }
    }
}
