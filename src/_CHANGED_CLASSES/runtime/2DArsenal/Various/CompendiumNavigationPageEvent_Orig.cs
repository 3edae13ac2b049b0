/*
 * Event that moves the current compendium page one step back or forward, depending on its
 * serialized direction. A current page must be set on the navigation buttons manager before it
 * plays.
 */
using UnityEngine;

public class CompendiumNavigationPageEvent : TimedEvent {
    private enum NavigationDiretion {
        Previous,
        Next
    }

    [SerializeField]
    private NavigationDiretion m_eNavigationDirection;

    public override void play() {
        base.play();

        switch (m_eNavigationDirection) {
            case NavigationDiretion.Previous:
                SceneSingleton<CompendiumManager>.Instance.NavigationButtonsManager.CurrentPageNavigationComponent.goToPreviousPage();
                break;
            case NavigationDiretion.Next:
                SceneSingleton<CompendiumManager>.Instance.NavigationButtonsManager.CurrentPageNavigationComponent.goToNextPage();
                break;
        }
    }
}
