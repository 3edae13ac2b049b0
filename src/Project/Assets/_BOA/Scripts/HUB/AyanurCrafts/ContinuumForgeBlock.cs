/*
 * One unlock tier of the forge UI. It shows spent/cost progress while locked and plays the lock or
 * unlock events as the total strands spent changes.
 */
using TMPro;
using UnityEngine;

//----------------------------------------------------------------
public class ContinuumForgeBlock : MonoBehaviour
{
	private enum	State
	{
		None,
		Locked,
		Unlocked
	}

	[SerializeField] private TextMeshProUGUI m_oRequirementsText;
	[Header("Events")]
	[SerializeField] private GameObject m_oOnLock;
	[SerializeField] private GameObject m_oOnUnlock;

	private State m_eState		= State.None; 
	private int m_iUnlockCost	= 0;
	
	//----------------------------------------------------------------
	public void init(int _iUnlockCost)
	{
		m_iUnlockCost		= _iUnlockCost;
	}

	//----------------------------------------------------------------	
	public void setRequirement(int _iSpentValue)
	{
		if (_iSpentValue < m_iUnlockCost)
		{
			m_oRequirementsText.text		= string.Format("{0}/{1}", _iSpentValue, m_iUnlockCost);
		}

		// A tier unlocks once spent reaches its cost, or at once when its cost is 0. Unlock events
		// replay on every call while unlocked, but lock events play only when the tier enters the
		// locked state. Example: cost 50, spent 30 shows "30/50" and locks; spent 60 unlocks and
		// leaves the last text.
		if ((m_eState != State.Unlocked && m_iUnlockCost == 0) || _iSpentValue >= m_iUnlockCost)
		{
			m_eState	= State.Unlocked;
			HOCUtils.playHOCEvents(m_oOnUnlock);
			return;
		}
		else if (m_eState != State.Locked)
		{
			m_eState = State.Locked;
			HOCUtils.playHOCEvents(m_oOnLock);
		}
	}
}
