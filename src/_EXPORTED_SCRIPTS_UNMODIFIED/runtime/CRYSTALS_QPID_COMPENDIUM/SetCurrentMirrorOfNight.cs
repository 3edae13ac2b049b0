/*
 * When played, registers its serialized mirror as the main menu manager's current one.
 */
using UnityEngine;

public class SetCurrentMirrorOfNight : TimedEvent {
    [SerializeField]
    private MirrorOfNight m_oMirrorOfNight;

    public override void play() {
        base.play();
        SceneSingleton<MainMenuManager>.Instance.CurrentMirrorOfNight = m_oMirrorOfNight;
    }
}
