/*
 * Shows the crystal's skills by giving the copied skill list and its length to the skill grid.
 */
using UnityEngine;

[System.Serializable]
public class CompendiumCrystalSkillsUI {

    [SerializeField]
    private SkillGridComponent m_oSkillGridComponent;

	public void setup(in CompendiumCrystalSkillsSetupData _oSetupData) {
        var aoData = _oSetupData.m_aoSkills;
        m_oSkillGridComponent.setup(aoData, aoData.Count);
	}
}
