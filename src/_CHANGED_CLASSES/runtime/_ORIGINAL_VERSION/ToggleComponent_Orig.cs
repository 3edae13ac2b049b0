/*
 * A two-way switch that shows an on or off state. Unlike the arrow component, it reapplies the
 * state on every call. It records the requested value in m_eCurrentState, which starts as Off.
 */
using UnityEngine;

public class ToggleComponent : MonoBehaviour {
	[SerializeField]
	private State m_oOnState;
	[SerializeField]
	private State m_oOffState;

	public enum ToggleState {
		On,
		Off
	}

	public void setState(ToggleComponent.ToggleState _eToggleState) {
		m_eCurrentState = _eToggleState;
		State oState = null;
		switch (_eToggleState) {
		case ToggleComponent.ToggleState.On:
			oState = m_oOnState;
			break;
		case ToggleComponent.ToggleState.Off:
			oState = m_oOffState;
			break;
		}
		StateMachine sm = oState.m_oStateMachine;
		// Activate state machine if needed.
		if (!sm.enabled) {
			sm.activate();
		}
		oState.changeToMe();
	}
    protected ToggleState m_eCurrentState = ToggleState.Off;


}
