/*
 * Shows a page arrow as enabled or disabled by switching to the matching state. It remembers the
 * last requested state, so a repeated request for that same state does nothing.
 */
using UnityEngine;

public class CompendiumNavigationArrowComponent : MonoBehaviour {
	[SerializeField]
	private State m_oEnabledState;
	[SerializeField]
	private State m_oDisabledState;

	/// <summary>
	/// Null until the first setState, so the first call always applies its state.
	/// </summary>
	private ArrowState? m_eCurrentState;

	public enum ArrowState {
		Enabled = 0,
		Disabled = 1
	}

	public void setState(ArrowState _eArrowState) {
		if (m_eCurrentState == _eArrowState) {
			return;
		}

		m_eCurrentState = _eArrowState;
		State oState = null;
		switch (_eArrowState) {
		case ArrowState.Enabled:
			oState = m_oEnabledState;
			break;
		case ArrowState.Disabled:
			oState = m_oDisabledState;
			break;
		}

		StateMachine sm = oState.m_oStateMachine;
		// Activate state machine if needed.
		if (!sm.enabled) {
			sm.activate();
		}
		oState.changeToMe();
	}
}
