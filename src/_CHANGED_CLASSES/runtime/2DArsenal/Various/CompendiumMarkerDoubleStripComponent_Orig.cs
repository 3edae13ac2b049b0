/*
 * Drives the bookmark tabs on both compendium pages together and answers which marker comes before
 * or after a given one. On Awake it walks the left page strip's markers in array order and stores
 * each marker's neighbours. The first marker has no previous one and the last has no next one.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CompendiumMarkerDoubleStripComponent : MonoBehaviour {
	[SerializeField]
	private CompendiumMarkerStripComponent m_oLeftPageStrip;
	[SerializeField]
	private CompendiumMarkerStripComponent m_oRightPageStrip;

	public void Awake() {
		ReadOnlySpan<CompendiumMarkerComponent> aoMarkers = this.m_oLeftPageStrip.Markers;
		int iMarkerCount = aoMarkers.Length;
		CompendiumMarkerEnum? ePrevMarker = null;

		for (int i = 0; i < iMarkerCount; i++) {
			CompendiumMarkerEnum eCurrentMarker = aoMarkers[i].MarkerID;
			// For markers A, B, C this stores A → (none, B), B → (A, C), C → (B, none). A
			// duplicate ID keeps the entry from its later position.
			m_doPrevNextMarkers[eCurrentMarker] = new PrevNextMarkers(ePrevMarker, i < aoMarkers.Length - 1 ? aoMarkers[i + 1].MarkerID : null);
			ePrevMarker = eCurrentMarker;
		}
	}

	public void setMarker(CompendiumMarkerEnum _eMarkerID) {
		m_oLeftPageStrip.setMarker(_eMarkerID);
		m_oRightPageStrip.setMarker(_eMarkerID);
	}

	/// <summary>
	/// Both lookups throw KeyNotFoundException for a marker that is not on the left strip.
	/// </summary>
	public CompendiumMarkerEnum? getPreviousMarker(CompendiumMarkerEnum _eMarkerID) {
		return m_doPrevNextMarkers[_eMarkerID].m_ePrevMarker;
	}

	public CompendiumMarkerEnum? getNextMarker(CompendiumMarkerEnum _eMarkerID) {
		return m_doPrevNextMarkers[_eMarkerID].m_eNextMarker;
	}

	private readonly struct PrevNextMarkers {
		public readonly CompendiumMarkerEnum? m_ePrevMarker;
		public readonly CompendiumMarkerEnum? m_eNextMarker;

		public PrevNextMarkers(CompendiumMarkerEnum? _ePrevMarkers, CompendiumMarkerEnum? _eNextMarkers) {
			m_ePrevMarker = _ePrevMarkers;
			m_eNextMarker = _eNextMarkers;
		}
	}

	private readonly Dictionary<CompendiumMarkerEnum, PrevNextMarkers> m_doPrevNextMarkers = new Dictionary<CompendiumMarkerEnum, PrevNextMarkers>();
}
