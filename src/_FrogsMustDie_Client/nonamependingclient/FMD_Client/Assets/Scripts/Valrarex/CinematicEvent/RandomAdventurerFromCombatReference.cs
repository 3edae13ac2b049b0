/*
 * Picks one random ally from combat and returns it as a one-element array. Only content-manager
 * adventurers that are alive and not listed as exceptions are eligible.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RandomAdventurerFromCombatReference : IGameEntity
{
    // Any adventurer with given values will not be considered in the selection
    [SerializeField] private Adventurer[] m_aeHeroExceptions = null;

    public GameEntity[] getGameEntities()
    {
        List<GameEntity> aoAliveHeroesFromPlayableTeam = Utils.copy(StateMachineSingleton<CombatManager>.Instance.getAllAllies());

        int i = 0;
        // Invalid allies are removed in place, and the index advances only past kept entries, so
        // the element shifted into slot i is checked next. For example, [invalid A, valid B]
        // removes A and then checks B at index 0.
        while (i < aoAliveHeroesFromPlayableTeam.Count)
        {
            GameEntity gAlly = aoAliveHeroesFromPlayableTeam[i];

            if (!isValid(gAlly))
            {
                aoAliveHeroesFromPlayableTeam.RemoveAt(i);
            }
            else
            {
                i++;
            }
        }

        return new GameEntity[] { RandomUtils.getRandomElement(aoAliveHeroesFromPlayableTeam, "NODE", "[RandomAdventurerReference] Select adventurer") };
    }

    private bool isValid(GameEntity _oEntity)
    {
        if (!_oEntity.isAdventurerFromContentManager())
        {
            return false;
        }

        // Zero or negative life counts as dead.
        if (_oEntity.m_oCombat.m_fCurrentLife <= 0)
        {
            return false;
        }

        if (m_aeHeroExceptions != null)
        {
            for (int i = 0; i < m_aeHeroExceptions.Length; i++)
            {
                Adventurer oHero = m_aeHeroExceptions[i];

                bool bClassMatching = (_oEntity.m_oHero.m_eAdventurerClass == oHero.getClass());
                bool bFromInitialPartyMatching = _oEntity.m_oCharacter.m_bIsFromInitialParty == oHero.getIsMainHero();

                // An exception excludes an entity only when both the class and the initial-party
                // flag match. So an exception marked as main hero leaves later recruits of the
                // same class eligible.
                if (bClassMatching && bFromInitialPartyMatching)
                {
                    return false;
                }
            }
        }

        return true;
    }

    [Serializable]
    private struct Adventurer
    {
        [SerializeField] private eAdventurerClass m_eClass;
        [SerializeField] private bool m_bIsMainHero;

        public eAdventurerClass getClass() { return m_eClass; }
        public bool getIsMainHero() { return m_bIsMainHero; }
    }
}
