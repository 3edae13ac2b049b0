/*
 * Keeps one Adventurer component per scene entity that has both a hero and a character, returning
 * the cached one while its saved character still matches the entity's.
 */
using System.Collections.Generic;
using UnityEngine;

public class RunStateMachine : StateMachineSingleton<RunStateMachine>
{
    private readonly Dictionary<GameEntity, Adventurer> m_dAdventurers = new Dictionary<GameEntity, Adventurer>();

    public Adventurer getAdventurerFromEntity(GameEntity _oEntity)
    {
        if (_oEntity == null || _oEntity.m_oHero == null || _oEntity.m_oCharacter == null)
        {
            return null;
        }
        Adventurer l_oAdventurer;
        if (m_dAdventurers.TryGetValue(_oEntity, out l_oAdventurer) && l_oAdventurer != null && l_oAdventurer.m_oSavedChar == _oEntity.m_oCharacter)
        {
            return l_oAdventurer;
        }
        // A stale cached Adventurer is refreshed in place; a new child object is created only when
        // none is cached for this entity.
        if (l_oAdventurer == null)
        {
            GameObject l_oObject = new GameObject("Adventurer_" + _oEntity.name);
            l_oObject.transform.SetParent(transform, false);
            l_oAdventurer = l_oObject.AddComponent<Adventurer>();
        }
        l_oAdventurer.copyFromScene(_oEntity);
        m_dAdventurers[_oEntity] = l_oAdventurer;
        return l_oAdventurer;
    }
}
