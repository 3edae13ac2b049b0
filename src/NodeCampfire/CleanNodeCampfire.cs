/*
 * Timed event that closes the campfire node in order: it zeroes the run's extra action points,
 * cleans the combat node, hides the campfire info and plays the exit events.
 */
using UnityEngine.SceneManagement;

public class CleanNodeCampfire : TimedEvent
{
    #region Functions
    public override void play()
    {
        base.play();
        DataManager.SaveDataRun.m_iExtraAPs = 0;
        StateMachineSingleton<CombatManager>.Instance.cleanNode(false);
        SceneSingleton<CombatUI>.Instance.hideCampfireInfo();
        HOCUtils.playHOCEvents(SceneSingleton<Campfire>.Instance.m_oOnExitCampfire);
    }
    #endregion
}
