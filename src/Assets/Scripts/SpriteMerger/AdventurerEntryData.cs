/*
 * Captures an adventurer's class and the IDs of its equipped weapon and robes, then decides
 * whether a game entity matches the party adventurer saved for that class.
 */
namespace SpriteMerger
{
	public readonly struct AdventurerEntryData
	{
		private readonly eAdventurerClass m_eAdventurerClass;
		private readonly string m_sWeaponID;
		private readonly string m_sRobesID;

		public AdventurerEntryData(PartyCharacterData _oAdventurerCharacterData, EHero _oHero)
		{
			m_eAdventurerClass = _oHero.m_eAdventurerClass;
			Item weapon = _oAdventurerCharacterData.getEquipedItem(emItem.Weapon);
			Item robes = _oAdventurerCharacterData.getEquipedItem(emItem.Robes);
			m_sWeaponID = (weapon != null) ? weapon.ID : null;
			m_sRobesID = (robes != null) ? robes.ID : null;
		}

		/// <summary>
		/// Returns null when the entity has no character data or no hero. When a run save exists
		/// and the run has started, it also returns null unless the equipment matches the saved
		/// party; without a started run, no party check is made.
		/// </summary>
		public static AdventurerEntryData? createIfPartyAdventurer(GameEntity _oGameEntity)
		{
			PartyCharacterData l_oAdventurerCharacterData = _oGameEntity.m_oCharacter;
			if (l_oAdventurerCharacterData != null)
			{
				EHero l_oHero = _oGameEntity.m_oHero;
				if (l_oHero is not null)
				{
					AdventurerEntryData l_oAdventurerEntryData = new(l_oAdventurerCharacterData, l_oHero);
					if (DataManager.SaveDataRun is not null && DataManager.SaveDataRun.m_bRunStarted && !l_oAdventurerEntryData.isInParty())
					{
						return null;
					}

					return l_oAdventurerEntryData;
				}
			}

			return null;
		}

		public bool isInParty()
		{
			// A class with no saved character data never counts as in the party.
			PartyCharacterData adventurerCharacterData = UtilsSpriteMerger.getSavedAdventurerCharacterData(m_eAdventurerClass);
			if (adventurerCharacterData == null)
			{
				return false;
			}

			return isInParty(adventurerCharacterData);
		}

		private bool isInParty(PartyCharacterData _oAdventurerCharacterData)
		{
			Item partyAdventurerWeapon = _oAdventurerCharacterData.getEquipedItem(emItem.Weapon);
			Item partyAdventurerRobes = _oAdventurerCharacterData.getEquipedItem(emItem.Robes);
			// An item slot matches when both sides have nothing equipped, or when both have items
			// with the same ID.
			bool l_bWeaponOK = (partyAdventurerWeapon == null && m_sWeaponID == null) || (partyAdventurerWeapon != null && partyAdventurerWeapon.ID == m_sWeaponID);
			bool l_bRobesOK = (partyAdventurerRobes == null && m_sRobesID == null) || (partyAdventurerRobes != null && partyAdventurerRobes.ID == m_sRobesID);

			return l_bWeaponOK && l_bRobesOK;
		}
	}
}
