/*
 * Links bookmark markers to page navigation components. initialize builds a lookup from the
 * serialized pairs. The double marker strip supplies each marker's neighbours, and this manager
 * turns them into the neighbouring pages' navigation components. Pages use these lookups to decide
 * whether the previous and next arrows are enabled and where they lead. initialize must run before
 * any lookup or page opening.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CompendiumMarkersManager {

	[Serializable]
	public struct MarkerPageNavigationPair {
		public CompendiumMarkerEnum m_eMarker;
		public CompendiumPageNavigationComponent m_oPageNavigationComponent;
	}

	[SerializeField]
	private MarkerPageNavigationPair[] m_aoMarkerPages;

	[SerializeField]
	private CompendiumMarkerDoubleStripComponent m_oMarkersStrip;

	private readonly Dictionary<CompendiumMarkerEnum, CompendiumPageNavigationComponent> m_doMarkerPageNavigations = new Dictionary<CompendiumMarkerEnum, CompendiumPageNavigationComponent>();
	private CompendiumMarkerEnum? m_eCurrentMarker = null;

    public void initialize() {
        // Initialize Marker - Page Navigation component lookup table
        foreach (MarkerPageNavigationPair kPair in m_aoMarkerPages) {
    		// If a marker appears in two pairs, the later pair's component is kept.
    		m_doMarkerPageNavigations[kPair.m_eMarker] = kPair.m_oPageNavigationComponent;
    	}
    }

	public CompendiumPageNavigationComponent getPreviousNavigationComponent(CompendiumMarkerEnum _eMarkerID) {
		CompendiumMarkerEnum? ePreviousMarkerID = m_oMarkersStrip.getPreviousMarker(_eMarkerID);

		// A null result means there is no neighbour on that side, and hasPreviousPage and
		// hasNextPage turn that into a disabled arrow. A neighbour marker missing from the lookup
		// throws KeyNotFoundException.
		return ePreviousMarkerID.HasValue ? m_doMarkerPageNavigations[ePreviousMarkerID.Value] : null;
	}

	public CompendiumPageNavigationComponent getNextNavigationComponent(CompendiumMarkerEnum _eMarkerID) {
		CompendiumMarkerEnum? eNextMarkerID = m_oMarkersStrip.getNextMarker(_eMarkerID);
		return eNextMarkerID.HasValue ? m_doMarkerPageNavigations[eNextMarkerID.Value] : null;
	}

	public void setMarker(CompendiumMarkerEnum _eMarker) {
		// Activates the strip's game object on every call, then updates the tabs on both pages.
		m_oMarkersStrip.gameObject.SetActive(true);
		m_oMarkersStrip.setMarker(_eMarker);
	}

	public void openMarkerPage(CompendiumMarkerEnum _eMarker) {
		// Comparing a marker with a null nullable gives false, so with no current marker the page
		// opens.
		if (_eMarker == m_eCurrentMarker) {
			return;
		}

		// Opens the target page as not arriving from the next page, and asks it to reset its
		// internal state.
		m_doMarkerPageNavigations[_eMarker].open(false, true);
	}
}
