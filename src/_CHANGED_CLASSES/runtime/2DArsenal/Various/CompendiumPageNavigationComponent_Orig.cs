/*
 * A page's navigation entry. It knows its marker, asks the markers manager for the neighbouring
 * pages, and opens by switching states. When played, it shows its marker as current and registers
 * itself as the current page, which refreshes the arrows.
 */
using UnityEngine;

public class CompendiumPageNavigationComponent : TimedEvent {
    [SerializeField]
    protected CompendiumMarkerEnum m_eMarker;
    [SerializeField]
    protected CompendiumPageComponent m_oPageComponent;
	


    public virtual void clear() {}


    public virtual bool hasPreviousPage() {
		return SceneSingleton<CompendiumManager>.Instance.MarkersManager.getPreviousNavigationComponent(m_eMarker) != null;
	}

	public virtual bool hasNextPage() {
		return SceneSingleton<CompendiumManager>.Instance.MarkersManager.getNextNavigationComponent(m_eMarker) != null;
	}

	public virtual void goToPreviousPage() {
		// The previous page is opened with _bFromNext true, because it is reached from the page
		// after it.
		SceneSingleton<CompendiumManager>.Instance.MarkersManager.getPreviousNavigationComponent(m_eMarker).open(true, true);
	}

	public virtual void goToNextPage() {
		SceneSingleton<CompendiumManager>.Instance.MarkersManager.getNextNavigationComponent(m_eMarker).open(false, true);
	}

	public virtual void open(bool _bFromNext, bool _bResetInternalState = false) {
		// If the state has exactly one default-active child, that child is switched to directly;
		// otherwise the state itself is entered. Both arguments are unused here and are left for
		// overrides.
		if (m_oState.m_aoDefaultActive.Count == 1) {
			m_oState.m_aoDefaultActive[0].changeToMe();
		}
		else {
			m_oState.changeToMe();
		}
	}

	public override void play() {
		base.play();
		SceneSingleton<CompendiumManager>.Instance.MarkersManager.setMarker(m_eMarker);
		// Registering the current page comes last, so the arrows are refreshed after the strip has
		// been set to this page's marker.
		SceneSingleton<CompendiumManager>.Instance.NavigationButtonsManager.CurrentPageNavigationComponent = this;
	}


}
