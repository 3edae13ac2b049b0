/*
 * Chooses an adventurer to offer from the serialized m_aoEntities. It keeps those whose class is
 * unlocked and not held by any current run party member. If that set is empty, it falls back to
 * every unlocked candidate, and then picks one at random.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnlockedNotInPartyAdventurerItem : Item {

	[SerializeField]
	private Adventurer[] m_aoEntities;

	public Adventurer getAdventurer() {

		List<Adventurer> l_aoUnlockedAndNotInParty = new List<Adventurer>();

		foreach (Adventurer l_oAdventurer in m_aoEntities) {
			eAdventurerClass l_eAdventurerClass = l_oAdventurer.m_oEntity.m_oHero.m_eAdventurerClass;


			bool l_bIsUnlocked = SceneSingleton<GameCommon>.Instance.isClassUnlock(l_eAdventurerClass);
			bool l_bIsInParty = isInParty(l_eAdventurerClass);

			if(l_bIsUnlocked && !l_bIsInParty) {
				l_aoUnlockedAndNotInParty.Add(l_oAdventurer);
			}
		}

		if(l_aoUnlockedAndNotInParty.Count == 0) {
			foreach (Adventurer l_oAdventurer in m_aoEntities) {
				eAdventurerClass l_eAdventurerClass = l_oAdventurer.m_oEntity.m_oHero.m_eAdventurerClass;

				bool l_bIsUnlocked = SceneSingleton<GameCommon>.Instance.isClassUnlock(l_eAdventurerClass);

				if (l_bIsUnlocked) {
					l_aoUnlockedAndNotInParty.Add(l_oAdventurer);
				}
			}
		}

		return RandomUtils.getRandomElement<Adventurer>(l_aoUnlockedAndNotInParty, "NODE", "[UnlockedNotInPartyAdventurerItem] Select adventurer");
	}

	private bool isInParty(eAdventurerClass _eClass) {
		// Membership is judged by adventurer class, so two prefabs sharing a class count as the
		// same member; members whose prefab has no hero are skipped.
		foreach (PartyCharacterData l_oPartyMember in DataManager.SaveDataRun.m_aoCharacters) {
			EHero l_oHeroEntity = l_oPartyMember.EntityPrefab.m_oHero;
			if(l_oHeroEntity != null) {
				if(l_oHeroEntity.m_eAdventurerClass == _eClass) {
					return true;
				}
			}
		}

		return false;
	}
}
