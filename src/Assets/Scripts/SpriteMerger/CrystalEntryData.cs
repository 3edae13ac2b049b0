/*
 * Records a crystal entity's current visual level and counts it as in the party when that level
 * equals the level of the ContentManager's crystal.
 */
namespace SpriteMerger
{
	public readonly struct CrystalEntryData
	{
		private readonly int m_iCrystalVisualIndex;

		public CrystalEntryData(ECrystal _oCrystal)
		{
			m_iCrystalVisualIndex = _oCrystal.getCurrentCrystalVisualLevel();
		}

		/// <summary>
		/// Returns null for entities without a crystal or with a different level; this check runs
		/// whether or not a run has started.
		/// </summary>
		public static CrystalEntryData? createIfPartyCrystal(GameEntity _oGameEntity)
		{
			ECrystal l_oCrystal = _oGameEntity.m_oCrystal;
			if (l_oCrystal is not null)
			{
				CrystalEntryData l_oCrystalEntryData = new(l_oCrystal);
				if (!l_oCrystalEntryData.isInParty())
				{
					return null;
				}

				return l_oCrystalEntryData;
			}

			return null;
		}

		public bool isInParty()
		{
			return m_iCrystalVisualIndex == SceneSingleton<ContentManager>.Instance.m_oCrystal.m_oCrystal.getCurrentCrystalVisualLevel();
		}
	}
}
