/*
 * Clicking this target asks the compendium's navigation buttons manager to exit the compendium.
 */
using UnityEngine;

public class CompendiumExitButton : MonoBehaviour, SelectableTarget {
	public virtual void mouseClick() {
		SceneSingleton<CompendiumManager>.Instance.NavigationButtonsManager.exitCompendium();
	}
}
