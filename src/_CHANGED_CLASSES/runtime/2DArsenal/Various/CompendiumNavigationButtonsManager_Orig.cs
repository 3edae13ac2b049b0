/*
 * Tracks the page currently shown and keeps the previous and next arrows in step with it.
 * Assigning CurrentPageNavigationComponent asks that page whether it has neighbours and enables or
 * disables each arrow to match. Exiting clears the whole compendium first, then switches to the
 * exit state. clear lets the current page clean up and then forgets it.
 */
using System;
using UnityEngine;

[Serializable]
public class CompendiumNavigationButtonsManager {
	[SerializeField]
	private State m_oExitState;
	[SerializeField]
	private CompendiumNavigationArrowComponent m_oPrevPageArrow;
	[SerializeField]
	private CompendiumNavigationArrowComponent m_oNextPageArrow;

	private CompendiumPageNavigationComponent m_oCurrentPageNavigationComponent;
	public CompendiumPageNavigationComponent CurrentPageNavigationComponent {
		get => m_oCurrentPageNavigationComponent;
		set {
			m_oCurrentPageNavigationComponent = value;
			// The setter queries the page straight away, so it needs a non-null value. clear
			// writes the backing field directly instead of going through this setter.
			setupPrevNextPage(m_oCurrentPageNavigationComponent.hasPreviousPage(), m_oCurrentPageNavigationComponent.hasNextPage());
		}
	}

	public void exitCompendium() {
		SceneSingleton<CompendiumManager>.Instance.clear();
		m_oExitState.changeToMe();
	}

	public void clear() {
		// Safe to call when no page is set, and calling it twice does nothing the second time.
		if (m_oCurrentPageNavigationComponent != null) {
			m_oCurrentPageNavigationComponent.clear();
			m_oCurrentPageNavigationComponent = null;
		}
	}

	private void setupPrevNextPage(bool _bHasPrevPage, bool _bHasNextPage) {
		m_oPrevPageArrow.setState(_bHasPrevPage ? CompendiumNavigationArrowComponent.ArrowState.Enabled : CompendiumNavigationArrowComponent.ArrowState.Disabled);
		m_oNextPageArrow.setState(_bHasNextPage ? CompendiumNavigationArrowComponent.ArrowState.Enabled : CompendiumNavigationArrowComponent.ArrowState.Disabled);
	}
}
