/*
 * Sequential step that plays the dawn transition and advances the day counter once per activation.
 * On activation, unless the campfire already reports dawn done, it starts a timer and the day-time
 * module, plays a biome-specific dawn animation, switches off every CampfireLight, clears sounds
 * and hides the campfire UI. update drives the time module from the timer and moves on when dawn
 * is done or the timer finishes. m_bHasDayBeenChanged makes update and deactivate share a single
 * setDayPlusOne call.
 */
using UnityEngine;

public class UpdateCampfireDawn : SequentialBehavior
{
    #region STATE_VARIABLES
    public float m_fWaitTime = 1f;
    public string m_sDawnAnimationName = "dawn";
    private bool m_bHasDayBeenChanged = false;
    private Timer m_oTimer = null;

    #endregion

    #region State
    public override void activate()
    {
        base.activate();

        // The flag is reset each activation so every pass through this step can advance the day
        // again.
        this.m_bHasDayBeenChanged = false;

        if (SceneSingleton<Campfire>.Instance.m_bDawnDone == false)
        {
            this.m_oTimer = new Timer(this.m_fWaitTime, eType.StopWhenPaused);
            this.m_oTimer.start();
            SceneSingleton<ManagementUI>.Instance.startMovingDayTimeModule();
            // The state name is the base name, an underscore, and the lower-cased biome name.
            string animName = this.m_sDawnAnimationName + "_" + NodeInfo.NodeInfoMap.m_oBiome.ToString().ToLower();
            SceneSingleton<Campfire>.Instance.m_oSubScene.m_oLightConfiguration.enabled = true;
            Utils.play(SceneSingleton<Campfire>.Instance.m_oSubScene.m_oLightConfiguration.GetComponent<Animator>(), animName);

            Utils.toList(GameObject.FindObjectsByType<CampfireLight>(FindObjectsSortMode.None)).ForEach(oCampfireLight =>
            {
                oCampfireLight.switchOff();
            });

            SceneSingleton<Campfire>.Instance.clearSounds();
            SceneSingleton<CombatUI>.Instance.hideCampfire();
        }
    }

    public override void deactivate()
    {
        base.deactivate();

        this.m_oTimer = null;

        // If the step ends before update has advanced the day, the day is advanced here, and the
        // time module is first set to its end value of 1.
        if (this.m_bHasDayBeenChanged == false)
        {
            this.m_bHasDayBeenChanged = true;
            SceneSingleton<ManagementUI>.Instance.updateTimeModule(false, 1f);
            SceneSingleton<ManagementUI>.Instance.setDayPlusOne();
        }
    }

    public override void update()
    {
        base.update();

        // When dawn was already done there is no timer, so the module is held at 1.
        SceneSingleton<ManagementUI>.Instance.updateTimeModule(false, this.m_oTimer != null ? this.m_oTimer.getElapsedTime() : 1f);

        // With no timer the day advances on the first update; otherwise it advances once the
        // elapsed time reaches 1.
        if (this.m_bHasDayBeenChanged == false && (this.m_oTimer == null || this.m_oTimer.getElapsedTime() >= 1f))
        {
            this.m_bHasDayBeenChanged = true;
            SceneSingleton<ManagementUI>.Instance.setDayPlusOne();
        }

        if (SceneSingleton<Campfire>.Instance.m_bDawnDone == true)
        {
            this.toNextState();
        }
        else
        {
            if (this.m_oTimer == null || this.m_oTimer.isFinished())
            {
                this.toNextState();
            }
        }
    }
    #endregion
}
