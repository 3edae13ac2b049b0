/*
 * Fills the crystal compendium page from one setup record built by the crystal page component. It
 * sets the description text, avatar, skills grid, knowledge grids and jewel/rune buttons in that
 * order, then calls clear.
 */
using TMPro;
using UnityEngine;

public class CompendiumCrystalPageUIComponent : MonoBehaviour {

	/// <summary>
	/// The page component rebuilds this record on every play. The skills data and the
	/// jewels-and-runes component are classes, so only their references are carried here.
	/// </summary>
	public struct SetupData {
		public string m_sDescription;
        public CrystalBody m_oAvatarPrefab;
        public CompendiumCrystalSkillsSetupData m_oSkillsData;
        public CompendiumCrystalKnowledgeSetupData m_oKnowledgeData;
		public CompendiumCrystalJewelesAndRunesComponent m_oJewelesAndRunesComponent;
    }

	[SerializeField]
    private TextMeshProUGUI m_oDescriptionField;
    
    [SerializeField]
    private CompendiumCrystalAvatar m_oAvatar;

    [SerializeField]
    private CompendiumCrystalSkillsUI m_oCrystalSkillsUI;

    [SerializeField]
    private CompendiumCrystalKnowledgeUI m_oCrystalKnowledgeUI;

	[SerializeField]
	private CompendiumCrystalJewelsAndRunesUI m_oJewelsAndRunesUI;

	public void setup(in SetupData _oSetupData) {
		m_oDescriptionField.text = _oSetupData.m_sDescription;

		m_oAvatar.setup(_oSetupData.m_oAvatarPrefab);

		m_oCrystalSkillsUI.setup(in _oSetupData.m_oSkillsData);

		m_oCrystalKnowledgeUI.setup(in _oSetupData.m_oKnowledgeData);

        m_oJewelsAndRunesUI.setup(_oSetupData.m_oJewelesAndRunesComponent);
		
        // clear runs after every part is set up and resets only the avatar.
        clear();
    }

    private void clear() {
        m_oAvatar.clear();
    }
}
