/*
 * Records a follower's ID and treats the follower as in the party when saved leader party data
 * exists for that ID.
 */
namespace SpriteMerger
{
	public readonly struct FollowerEntryData
	{
		private readonly string m_sFollowerID;

		public FollowerEntryData(PartyCharacterData _oFollowerCharacterData)
		{
			m_sFollowerID = _oFollowerCharacterData.ID;
		}

		public static FollowerEntryData? createIfPartyFollower(GameEntity _oGameEntity)
		{
			PartyCharacterData l_oFollowerCharacterData = _oGameEntity.m_oCharacter;
			if (l_oFollowerCharacterData != null)
			{
				FollowerEntryData l_oFollowerEntryData = new(l_oFollowerCharacterData);
				// The party check applies only when a run save exists and the run has started;
				// otherwise any entity with character data yields an entry.
				if (DataManager.SaveDataRun is not null && DataManager.SaveDataRun.m_bRunStarted && !l_oFollowerEntryData.isInParty())
				{
					return null;
				}

				return l_oFollowerEntryData;
			}

			return null;
		}

		public bool isInParty()
		{
			return UtilsSpriteMerger.getSavedLeaderPartyData(m_sFollowerID) != null;
		}
	}
}
