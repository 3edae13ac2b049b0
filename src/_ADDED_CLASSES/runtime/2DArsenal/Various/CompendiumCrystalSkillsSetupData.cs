/*
 * Copies the campfire's generic skills into a new list of level-up rewards, so later changes to
 * the source collection don't alter this list.
 */
using System.Collections.Generic;
using System.Linq;

public class CompendiumCrystalSkillsSetupData {
	public List<ILevelUpReward> m_aoSkills;

	public CompendiumCrystalSkillsSetupData() {
		m_aoSkills = getCampfireSkills();
	}

	private static List<ILevelUpReward> getCampfireSkills() {
		return SceneSingleton<Campfire>.Instance.m_aoGenericSkills.ToList<ILevelUpReward>();
	}

}
