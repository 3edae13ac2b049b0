/*
 * Behavior state that opens the end-run screen. It hides the continue button, fills the crystal
 * level and experience widgets from saved progression, shows the screen and plays the init events.
 * Then, for each crystal-skill unlock whose first requirement cost equals the saved crystal level,
 * it sets the jewel events' SetObjectLocalPosition percentage from that requirement's second cost
 * and plays them.
 */
using TMPro;
using UnityEngine;

public class EndRunShowScreen : Behavior {
	public State m_oNextState;
	public State m_oNextIfAnyPiecesState;

	[SerializeField]
	private GameObject m_oOnInitEvents;
	[SerializeField]
	private GameObject m_oOnCommonJewel;

	public override void activate() {
		ManagementUI ui = SceneSingleton<ManagementUI>.Instance;
		
		ui.m_oEndRunContinueButton.gameObject.SetActive(false);
		ui.updateEndrunCrystalExpBar(DataManager.SaveDataProgression.m_iCrystalExp);
		// The saved level is zero-based, so one is added for display: a stored 2 shows as 3.
		ui.m_oEndRunCrystalLevelText.text = (DataManager.SaveDataProgression.m_iCrystalLevel + 1).ToString();
		ui.updateEndRunCrystalExperienceBarText(DataManager.SaveDataProgression.m_iCrystalExp);
		ui.showEndRunScreen(true);
		
		HOCUtils.playHOCEvents(m_oOnInitEvents);
		updateJewelUnlocks();
		ui.updateCrystalJewelUnlockMarker();
		
		base.activate();
	}

	private void updateJewelUnlocks() {
		for(int i = 0; i < SceneSingleton<ContentManager>.Instance.m_aoAllUnlocks.Count; i++) {
			var oUnlock = SceneSingleton<ContentManager>.Instance.m_aoAllUnlocks[i];
			if((oUnlock.m_eUnlock == eUnlock.CRYSTAL_SKILL) && (oUnlock.m_aoRequirements[0].m_iCost == DataManager.SaveDataProgression.m_iCrystalLevel)) {
				m_oOnCommonJewel.GetComponent<SetObjectLocalPosition>().Percentage = oUnlock.m_aoRequirements[0].getSecondCost();
                HOCUtils.playHOCEvents(m_oOnCommonJewel);
            }
		}
	}
}
