using UnityEngine;

/// <summary>
/// This scirpt is made to be attacked to a TimedEvent event in the EndAdventureState
/// The only action it triggers its0 activate the normal state (hubScreen) or its corresponding screen if it is necessary
/// </summary>
public class EAEndScreen : TimedEvent
{
    [SerializeField] private State m_oTransitionUpdate;
    [SerializeField] private State m_oTransitionNext;

    public override void play()
    {
        base.play();

        if (!SceneSingleton<TutorialManager>.Instance.isTutorialInSaveData() && !SceneSingleton<GameplayManager>.Instance.m_bAbandonRun && SceneSingleton<GameplayManager>.Instance.isRunCompleted())
            m_oTransitionUpdate.activate();
        else m_oTransitionNext.changeToMe();
    }
}
