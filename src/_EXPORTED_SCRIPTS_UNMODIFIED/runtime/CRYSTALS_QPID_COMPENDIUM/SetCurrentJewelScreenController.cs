/*
 * When played, makes its serialized jewel screen controller the main menu manager's current one.
 */
using UnityEngine;

public class SetCurrentJewelScreenController : TimedEvent {
    [SerializeField]
    private JewelScreenController m_oJewelScreenController;

    public override void play() {
        base.play();
        SceneSingleton<MainMenuManager>.Instance.CurrentJewelScreenController = m_oJewelScreenController;
    }
}
