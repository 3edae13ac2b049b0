/*
 * One page's row of bookmark tabs. Awake maps each marker ID to its array index. setMarker then
 * sets every tab's look from the current index and from which page the strip is on. On the left
 * page, earlier tabs show as other, the current tab as current, and later tabs are hidden. On the
 * right page, later tabs show as other, while the current tab and all earlier ones are hidden.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CompendiumMarkerStripComponent : MonoBehaviour {
	[SerializeField]
	private CompendiumMarkerComponent[] m_aoMarkers;
	[SerializeField]
	private bool m_bIsLeftPage;

	private readonly Dictionary<CompendiumMarkerEnum, int> m_diMarkerIndexByID = new Dictionary<CompendiumMarkerEnum, int>();

	public ReadOnlySpan<CompendiumMarkerComponent> Markers => m_aoMarkers;

	public void Awake() {
		int iMarkerCount = m_aoMarkers.Length;
		for (int i = 0; i < iMarkerCount; i++) {
			CompendiumMarkerComponent oMarker = m_aoMarkers[i];
			// If an ID appears twice, the later index wins.
			m_diMarkerIndexByID[oMarker.MarkerID] = i;
		}
	}


	public void setMarker(CompendiumMarkerEnum _eMarkerID) {
		// An ID that is not in the strip throws KeyNotFoundException.
		setMarker(m_diMarkerIndexByID[_eMarkerID]);
	}

	private void setMarker(int _iCurrentMarkerIndex) {
		if (m_bIsLeftPage) {
			m_aoMarkers[_iCurrentMarkerIndex].setState(CompendiumMarkerComponent.MarkerState.Current);
		}

		setOtherMarkers(_iCurrentMarkerIndex);
		setHiddenMarkers(_iCurrentMarkerIndex);
	}

	private void setOtherMarkers(int _iCurrentMarkerIndex) {
		int iLastMarkerIndex = m_aoMarkers.Length - 1;

		// With 5 markers and current index 2, the left page marks indices 0–1 as other, and the
		// right page marks indices 3–4 as other. When the current tab is the last one, the right
		// page's length is 0 and the span is empty.
		int iOtherMarkersStart = Mathf.Clamp(m_bIsLeftPage ? 0 : _iCurrentMarkerIndex + 1, 0, iLastMarkerIndex);
		int iOtherMarkersLength = m_bIsLeftPage ? _iCurrentMarkerIndex : iLastMarkerIndex - _iCurrentMarkerIndex;

		Span<CompendiumMarkerComponent> aoOtherMarkers = m_aoMarkers.AsSpan(iOtherMarkersStart, iOtherMarkersLength);
		int iOtherMarkersCount = aoOtherMarkers.Length;
		for (int i = 0; i < iOtherMarkersCount; i++) {
			aoOtherMarkers[i].setState(CompendiumMarkerComponent.MarkerState.Other);
		}
	}

	private void setHiddenMarkers(int _iCurrentMarkerIndex) {
		int iLastMarkerIndex = m_aoMarkers.Length - 1;
		// With 5 markers and current index 2, the left page hides indices 3–4 and the right page
		// hides indices 0–2. Clamp keeps the start inside the array when the current tab is the
		// last one.
		int iHiddenMarkersStart = Mathf.Clamp(m_bIsLeftPage ? _iCurrentMarkerIndex + 1 : 0, 0, iLastMarkerIndex);
		int iHiddenMarkersLength = m_bIsLeftPage ? iLastMarkerIndex - _iCurrentMarkerIndex : _iCurrentMarkerIndex + 1;

		Span<CompendiumMarkerComponent> aoHiddenMarkers = m_aoMarkers.AsSpan(iHiddenMarkersStart, iHiddenMarkersLength);
		int iHiddenMarkersCount = aoHiddenMarkers.Length;
		for (int i = 0; i < iHiddenMarkersCount; i++) {
			aoHiddenMarkers[i].setState(CompendiumMarkerComponent.MarkerState.Invisible);
		}
	}
}
