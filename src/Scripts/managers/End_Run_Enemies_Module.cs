/*
 * Plays the end-of-run reveal of killed enemies. init builds one item per non-empty killed-enemy
 * ID in the run save data, and update, polled each frame, reveals the items one by one at even
 * intervals. Empty IDs in the save list split the reveal into groups. After a group's last item
 * appears, the module waits until setNextModule picks the next target and recomputes the spacing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EndRunEnemiesModule : MonoBehaviour {
	[SerializeField]
	private GameObject m_oDefaultPrefab;
	[SerializeField]
	private GameObject m_oFirstBossPrefab;
	[SerializeField]
	private GameObject m_oSecondBossPrefab;
	[SerializeField]
	private GameObject m_oThirdBossPrefab;

	[SerializeField]
	private Transform m_oParent;

	private List<EndRunEnemyItem> m_aoItems = new List<EndRunEnemyItem>();

	private float m_fDuration;

	[SerializeField]
	private GameEntity[] m_aoEntities;

	private float m_fDeltaDuration;
	private float m_fTimePassed;
	private int m_iCurrentIndex;
	private int m_iTargetIndex;

	private bool m_bIsUpdating;
	private bool m_bWaitingNextModule;
	private bool m_bIsFinished;

	/// <summary>
	/// Count of empty IDs passed so far; it is subtracted from list positions to turn them into
	/// item indices, since empty IDs create no items.
	/// </summary>
	private int m_iNumberOfEmptyEntriesFound;


	public void init(float _fDuration) {
		m_iNumberOfEmptyEntriesFound = 0;
		m_bIsUpdating = true;
		m_bIsFinished = false;
		m_bWaitingNextModule = false;
		m_fTimePassed = 0.0f;
		m_iCurrentIndex = 0;
		// Starting at -1 makes the first scan begin at list position 0.
		m_iTargetIndex = -1;
		
		setUpEnemies();

		setNextTargetIndex();
		setDuration(_fDuration);

		// With no items there is nothing to reveal, so the module reports finished and waiting at
		// once.
		if(m_aoItems.Count == 0) {
			m_bIsUpdating = false;
			m_bIsFinished = true;
			m_bWaitingNextModule = true;
		}
	}

	private void deleteEnemies() {
		for(int i = 0; i < m_aoItems.Count; i++) {
			Destroy(m_aoItems[i].gameObject);
		}

		m_aoItems.Clear();
	}

	private void setUpEnemies() {
		deleteEnemies();

		foreach(string sEnemyID in DataManager.SaveDataRun.m_asEnemiesKilled) {
			if(Utils.isNullOrEmpty(sEnemyID)) {
				continue;
			}

			GameEntity oEntity = SceneSingleton<ContentManager>.Instance.getEntity(sEnemyID);

			if(oEntity == null) {
				Debug.LogException(new Exception("Enemy ID: " + sEnemyID + " NOT found in Content Manager"));
				continue;
			}

			EndRunEnemyItem oEnemyItem = Instantiate(getPrefab(oEntity), m_oParent).GetComponent<EndRunEnemyItem>();
			oEnemyItem.init(oEntity);

			m_aoItems.Add(oEnemyItem);
		}
	}

	private bool setNextTargetIndex() {
		int iOldTargetIndex = m_iTargetIndex;
		// For killed IDs A, B, empty, C, the first scan starts at 0, meets the empty entry at 2
		// and sets the target to 2 - 0 = 2; the next scan starts at 2 + 1 = 3.
		for(int i = Math.Max(0, m_iTargetIndex + m_iNumberOfEmptyEntriesFound); i < DataManager.SaveDataRun.m_asEnemiesKilled.Count; i++) {
			if(Utils.isNullOrEmpty(DataManager.SaveDataRun.m_asEnemiesKilled[i])) {
				m_iTargetIndex = i - m_iNumberOfEmptyEntriesFound;
				m_iNumberOfEmptyEntriesFound++;
				return false;
			}
		}

		// No empty ID was found, so the last item becomes the target.
		if(iOldTargetIndex == m_iTargetIndex) {
			m_iTargetIndex = m_aoItems.Count - 1;
		}
		
		// True only when the reveal already stands on the last item, which ends the whole
		// sequence.
		if(m_iCurrentIndex == m_aoItems.Count - 1) {
			return true;
		}

		m_iTargetIndex = m_aoItems.Count - 1;
		return false;
	}

	public bool update() {
		if(m_bIsUpdating && m_bWaitingNextModule == false) {
			m_fTimePassed += Time.deltaTime;

			if(m_fTimePassed > m_fDeltaDuration) {
				if(appearEnemies()) {
					// -1 marks completion, so paintRemaining reveals nothing more.
					m_iCurrentIndex = -1;
					m_bIsUpdating = false;
					m_bIsFinished = true;
				}
			}
		}

		return m_bIsFinished;
	}

	private bool appearEnemies() {
		// Long frames can reveal several items in one call, and the leftover time is carried over.
		while(m_fTimePassed > m_fDeltaDuration) {
			if(m_iCurrentIndex >= m_aoItems.Count) {
				m_fTimePassed = 0.0f;
				return true;
            }

			// Reveals the group's last item, then pauses until setNextModule is called.
			if(m_iCurrentIndex == m_iTargetIndex) {
				m_fTimePassed -= m_fDeltaDuration;
				m_aoItems[m_iCurrentIndex].appear();
				m_iCurrentIndex++;
				m_bWaitingNextModule = true;
				break;
			}
			

			m_fTimePassed -= m_fDeltaDuration;
			m_aoItems[m_iCurrentIndex].appear();
			m_iCurrentIndex++;
		}
		return false;
	}

	public void setDuration(float _fDuration) {
		m_fDuration = _fDuration;
		if(m_bIsUpdating) {
			// Spreads the duration over the items before the target: 2 seconds with current 0 and
			// target 4 gives 0.5 seconds each. Equal indices use the full duration, which avoids
			// dividing by zero.
			m_fDeltaDuration = (m_iTargetIndex == m_iCurrentIndex) ? m_fDuration : m_fDuration / (m_iTargetIndex - m_iCurrentIndex);
		} else {
			m_fDeltaDuration = 0.0f;
		}
		
	}

	private GameObject getPrefab(GameEntity _oEntity) {
		if(_oEntity.m_sClassKey.ToLower() == "karantos") {
			return m_oFirstBossPrefab;
		} else if(_oEntity.m_sClassKey.ToLower() == "kaelith") {
			return m_oSecondBossPrefab;
		} else if(_oEntity.m_sClassKey.ToLower() == "korghul") {
			return m_oThirdBossPrefab;
		} else {
			return m_oDefaultPrefab;
		}		
	}

	public void setNextModule(float _fDuration) {
		// The finish flag comes straight from the target search, and clearing the wait flag
		// resumes reveals on the next update.
		m_bIsFinished = setNextTargetIndex();
		setDuration(_fDuration);
		m_bWaitingNextModule = false;
	}

	public void paintRemaining() {
		// Shows every unrevealed item at once, with no timing.
		for(int i = m_iCurrentIndex; i < m_aoItems.Count && m_iCurrentIndex >= 0; i ++) {
			m_aoItems[i].appear();
		}
	}

	public bool isWaitingNextModule() {
		return m_bWaitingNextModule;
	}

	public bool isFinished() {
		return m_bIsFinished;
	}
}
