/*
 * Unlock card on the end-run screen: initialize binds an unlockable, makes a popup container once,
 * shows the icon, resets the saved runs-since-adventurer counter for hero unlocks, enables any
 * PopUpInfo and plays init events.
 */
using UnityEngine;

public class EndRunUnlock : ItemVisual {
	private Unlockable m_oUnlock;

	[Header("Rarity Events")]
	[SerializeField]
	private GameObject[] m_aoOnCreateEvents;
	[SerializeField]
	private GameObject m_oOnInit;

	private bool m_bIsOpen;

	public bool isOpened() {
		return m_bIsOpen;
	}

	public void open() {
		if(!m_bIsOpen) {
			gameObject.SetActive(true);
			// The rarity's enum value indexes the events array, so the array needs one entry per
			// rarity in enum order.
			HOCUtils.playHOCEvents(m_aoOnCreateEvents[(int) m_oUnlock.Rarity]);
			m_bIsOpen = true;
		}
	}

	public void initialize(Unlockable _oUnlockable) {
		if(m_oPopupContainer == null) {
			m_oPopupContainer = Instantiate(SceneSingleton<PopUpManager>.Instance.m_oPopupContainerTemplate, transform);
		}
		m_bIsOpen = false;
		m_oUnlock = _oUnlockable;
		m_oImage.sprite = m_oUnlock.getIcon();
		m_oImage.gameObject.SetActive(true);
		gameObject.SetActive(true);

		if(_oUnlockable.m_eUnlock == eUnlock.HERO) {
			DataManager.SaveDataProgression.m_iRunsPlayedSinceLastAdventurerUnlocked = 0;
        }

        if(GetComponent<PopUpInfo>() != null) {
			GetComponent<PopUpInfo>().m_bEnabled = true;
        }
		HOCUtils.playHOCEvents(m_oOnInit);
	}

	public Unlockable Unlock {
		get { return m_oUnlock; }
	}
}
