/*
 * Waits until LevelUpManager has no process running, then rebuilds the parent team screen's
 * formation and character info and switches to m_oTransitionTo.
 */
using UnityEngine;
using TMPro;

public class UpdateWaitingForLevelUpUpgrade : Behavior
{
    #region Variables
    [SerializeField] private State m_oTransitionTo;
    private TeamScreenNS m_oTeamScreen;
    #endregion

    protected override void Awake()
    {
        base.Awake();
        // Looked up once in Awake, so this behavior must sit under a TeamScreenNS in the
        // hierarchy.
        m_oTeamScreen = GetComponentInParent<TeamScreenNS>();
    }

    #region Main Methods
    public override void update()
    {
        base.update();

        if (!SceneSingleton<LevelUpManager>.Instance.isAnyProcessRunning())
        {
            m_oTeamScreen.FormationComponent.initFormation();
            m_oTeamScreen.CharacterInfoComponent.updateComponent();
            m_oTransitionTo.changeToMe();
        }
    }
    #endregion
}
