/*
 * Shows or hides a marker that previews an interruption being stopped, starting hidden on Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using StateChangeCollapse;

public class UIInterruptionAttack : MonoBehaviour
{
	public TextMeshPro m_oTurns;
	public GameObject m_oWillStopInterruption;

	void Awake()
	{
		reset();
	}

	public void reset()
	{
		// The marker is optional, so both methods do nothing when it is unassigned.
		if(m_oWillStopInterruption != null)
		{
			m_oWillStopInterruption.gameObject.setActiveDelayed(false);
		}
	}

	public void showCancelPreview()
	{
		if(m_oWillStopInterruption != null)
		{
			m_oWillStopInterruption.gameObject.setActiveDelayed(true);
		}
	}
}
