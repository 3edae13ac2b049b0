/*
 * Finds saved party members for sprite merging. getSavedParty uses the running party once a run
 * has started. Otherwise it uses the initial characters from progression, or an empty list when
 * neither save exists. Both searches return the first matching entry, or null.
 */
using System.Collections.Generic;

namespace SpriteMerger
{
    public static class UtilsSpriteMerger
    {
        private static IEnumerable<PartyCharacterData> getSavedParty()
        {
            if (DataManager.SaveDataRun != null && DataManager.SaveDataRun.m_bRunStarted)
                return DataManager.SaveDataRun.m_aoCharacters;
            return DataManager.SaveDataProgression != null ? DataManager.SaveDataProgression.m_aoInitialCharactersChosen : new List<PartyCharacterData>();
        }

        public static PartyCharacterData getSavedAdventurerCharacterData(eAdventurerClass _eClass)
        {
            foreach (PartyCharacterData l_oCharacter in getSavedParty())
            {
                EHero l_oHero = l_oCharacter?.EntityPrefab != null ? l_oCharacter.EntityPrefab.m_oHero : null;
                // The class is compared by equality, so a hero whose flags combine classes matches
                // only that exact combination.
                if (l_oHero != null && l_oHero.m_eAdventurerClass == _eClass)
                    return l_oCharacter;
            }
            return null;
        }

        public static PartyCharacterData getSavedLeaderPartyData(string _sFollowerID)
        {
            foreach (PartyCharacterData l_oCharacter in getSavedParty())
            {
                if (l_oCharacter == null || l_oCharacter.m_aoSavedFollowers == null)
                    continue;
                // A match returns the character that owns the follower, not the follower entry
                // itself.
                foreach (PartyCharacterData l_oFollower in l_oCharacter.m_aoSavedFollowers)
                {
                    if (l_oFollower != null && l_oFollower.ID == _sFollowerID)
                        return l_oCharacter;
                }
            }
            return null;
        }
    }
}
