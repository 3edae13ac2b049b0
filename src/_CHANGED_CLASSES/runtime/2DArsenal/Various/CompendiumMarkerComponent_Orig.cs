/*
 * A clickable bookmark tab. A click opens the page registered for its marker ID through the
 * markers manager. It shows one of three looks (invisible, current or other) by switching to the
 * matching serialized state. The marker strip sets these looks when the current page changes.
 */
using UnityEngine;

public class CompendiumMarkerComponent : MonoBehaviour, SelectableTarget {
	[SerializeField]
	private CompendiumMarkerEnum m_eMarkerID;
	public CompendiumMarkerEnum MarkerID => m_eMarkerID;

	[SerializeField]
	private State m_oInvisibleState;
	[SerializeField]
	private State m_oCurrentState;
	[SerializeField]
	private State m_oOtherState;

	public virtual void mouseClick() {
		SceneSingleton<CompendiumManager>.Instance.MarkersManager.openMarkerPage(this.MarkerID);
	}

	public enum MarkerState {
		Invisible = 0,
		Current = 1,
		Other = 2
	}

	/// <summary>
	/// Picks the state for the requested look and activates its state machine if that machine is
	/// disabled. Only then does it switch to the state.
	/// </summary>
	public void setState(MarkerState _eMarkerState) {
		State oState = null;
		switch (_eMarkerState) {
		case MarkerState.Invisible:
			oState = m_oInvisibleState;
			break;
		case MarkerState.Current:
			oState = m_oCurrentState;
			break;
		case MarkerState.Other:
			oState = m_oOtherState;
			break;
		}


		StateMachine sm = oState.m_oStateMachine;
		// Activate state machine if needed.
		if (!sm.enabled) {
			sm.activate();
		}
		// Change StateMachine to state.
		oState.changeToMe();
	}
}
