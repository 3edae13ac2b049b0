/*
 * Runs the pause menu as a sequential state. On activation it hides the combat pause controls.
 * Each update then polls the ManagementUI buttons in a fixed order: continue (or the pause
 * button), options, abandon and exit. Abandon and exit each log an analytics exit event, set a
 * GameplayManager flag and tear down the current context through quitNode before advancing.
 * quitNode picks its teardown from where the player is: on the map or in a node, in a non-camping
 * node scene (store or combat, then dialogue), or at the campfire.
 */
using RiftAnalytics;
using UnityEngine;

public class UpdatePause : SequentialBehavior
{
    #region Variables
    [SerializeField] private State m_oOptionsState;
    #endregion

    public override void activate()
    {
        base.activate();

        SceneSingleton<ManagementUI>.Instance.m_oPauseCombatControls.SetActive(false);
    }

    #region Main Methods
    public override void update()
    {
        base.update();

        // While the options sub-state is enabled, this menu ignores its own buttons, so input
        // reaches only the options screen.
        if(!isInteractable())
            return;

        // Each branch returns after acting, so at most one button is handled per frame, and
        // earlier checks win when several are pressed.
        if(SceneSingleton<ManagementUI>.Instance.isPauseContinuePressed() || GameUtils.pauseButton(true))
        {
            toNextState();
            return;
        }

        if (SceneSingleton<ManagementUI>.Instance.isPauseOptionsPressed())
        {
            toOptionsState();
            return;
        }

        if (SceneSingleton<ManagementUI>.Instance.isAbandonGamePressed())
        {
            handleOnAbandon();    
            toNextState();
            return;
        }

        if (SceneSingleton<ManagementUI>.Instance.isPauseExitPressed())
        {
            handleOnExit();
            toNextState();
            return;
        }
    }
    #endregion

    #region Auxiliar Methods

    private void handleOnAbandon()
    {
        SceneSingleton<AnalyticsManager>.Instance.m_eRunLostCause = AnalyticsManager.RunLostBy.Surrender;
        SceneSingleton<AnalyticsManager>.Instance.handleRiftEvent(new exit_game(eExitGame.AbandonRun));

        // This path does not set m_bExitRun, so in quitNode's map branch the run goes to
        // toEndRunState instead of being saved.
        SceneSingleton<GameplayManager>.Instance.m_bAbandonRun = true;
        quitNode();
    }
    public void handleOnExit()
    {
        SceneSingleton<AnalyticsManager>.Instance.handleRiftEvent(new exit_game(eExitGame.SaveAndExit));

        // This must be set before quitNode, whose map branch reads it to save the game and enter
        // the save-and-exit state instead of ending the run.
        SceneSingleton<GameplayManager>.Instance.m_bExitRun = true;
        quitNode();
    }

    private void quitNode()
    {
        // Path reset, the exit_run event and the forced tutorial quit happen on every abandon or
        // exit, before the context-specific teardown.
        SceneSingleton<PathfindingManager>.Instance.resetPaths();

        Singleton<EventManager>.Instance.TriggerEvent("exit_run");

        if (SceneSingleton<TutorialManager>.Instance.isInTutorialActiveInScene())
            SceneSingleton<TutorialManager>.Instance.forceQuit();

        // The three branches are exclusive. A non-camping node scene quits the store or the active
        // combat and then ends dialogue, while camping quits only the campfire.
        if (DataManager.SaveDataRun.m_bInMapOrNode)
        {
            if (SceneSingleton<GameplayManager>.Instance.m_bExitRun)
            {
                SceneSingleton<DataManager>.Instance.saveGame(false, false, true);
                StateMachineSingleton<MapManager>.Instance.toSaveAndExitState();
            }
            else
                StateMachineSingleton<MapManager>.Instance.toEndRunState();
        }
        else if (SceneSingleton<GameplayManager>.Instance.m_bInNodeScene && !SceneSingleton<GameplayManager>.Instance.isCamping())
        {
            if (SceneSingleton<GameplayManager>.Instance.isInStore())
            {
                Store.m_oCurrent.exit();
            }
            else if (StateMachineSingleton<CombatManager>.Instance.isActiveAndEnabled)
            {
                StateMachineSingleton<CombatManager>.Instance.quit();
            }

            SceneSingleton<DialogueManager>.Instance.endDialogue(false);
        }
        else if (SceneSingleton<GameplayManager>.Instance.isCamping())
        {
            SceneSingleton<Campfire>.Instance.quit();
        }

        // The team screen is closed whichever branch ran above.
        if (SceneSingleton<ManagementUI>.Instance.m_oTeamScreen.isActiveAndEnabled)
            SceneSingleton<ManagementUI>.Instance.m_oTeamScreen.deactivate();
    }

    private bool isInteractable()
    {
        if (m_oOptionsState.enabled)
            return false;

        return true;
    }

    private void toOptionsState()
    {
        m_oOptionsState.changeToMe();
    }
    #endregion
}
