/*
 * When played as a compendium page, it gathers the crystal's description, avatar body, skills,
 * knowledge and the shared jewels-and-runes switcher into one setup record. It then hands that
 * record to the page UI, so the page is rebuilt from current data on every play.
 */
using UnityEngine;

public class CompendiumCrystalPageComponent : CompendiumPageComponent {
    [SerializeField]
    private CompendiumCrystalPageUIComponent m_oUI;

    [SerializeField]
    private CompendiumCrystalJewelesAndRunesComponent m_oJewelsAndRunesComponent = new CompendiumCrystalJewelesAndRunesComponent();

	public override void play() {
		base.play();

        // Runs after the base play, so the data is rebuilt each time the page plays.
        setup();
    }

    private void setup() {
		GameEntity kCrystal = SceneSingleton<ContentManager>.Instance.m_oCrystal;
        // The true argument lets GetComponentInChildren also find the crystal body on an inactive
        // child of the current visual.
        CompendiumCrystalPageUIComponent.SetupData kSetupData = new CompendiumCrystalPageUIComponent.SetupData() {
			m_sDescription = kCrystal.getDescription(),
			m_oAvatarPrefab = kCrystal.m_oCrystal.CurrentCrystalVisual.GetComponentInChildren<CrystalBody>(true),
			m_oSkillsData = new CompendiumCrystalSkillsSetupData(),
            m_oKnowledgeData = new CompendiumCrystalKnowledgeSetupData(kCrystal),
            m_oJewelesAndRunesComponent = m_oJewelsAndRunesComponent
        };
        m_oUI.setup(kSetupData);
    }
}
