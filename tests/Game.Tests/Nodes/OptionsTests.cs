/*
 * Drives the pause options screen from start to finish. The test boots the managers and wires a UI
 * with music and SFX sliders and a back button. It enters the options state, moves the sliders and
 * clicks back, then resets the engine and boots again to check that the volumes come back. boot
 * creates the managers and runs two frames so their start-up work has happened. Its second call
 * follows EngineLoop.reset and a fresh SaveDataOptions, so the reloaded volumes can only come from
 * what the back click saved.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static NodeScene;

public class OptionsTests : GameTest
{
    private static void boot()
    {
        new GameObject("SystemManager").AddComponent<SystemManager>();
        new GameObject("GameOptionsManager").AddComponent<GameOptionsManager>();
        new GameObject("Managers").AddComponent<RiftAnalytics.AnalyticsManager>().gameObject.AddComponent<GameplayManager>();
        EngineLoop.runFrames(2);
    }

    private static float musicVolume()
    {
        // Plays a blank sound unit at volume 1 and returns the volume the audio manager gave it,
        // so the result follows the current music setting.
        return AudioManager.get().playSoundUnit(ScriptableObject.CreateInstance<SoundUnit>(), 1f, false, 0f, false).volume;
    }

    [Fact]
    public void optionsSlidersSetTheVolumesAndBackSavesThemForTheNextStart()
    {
        boot();
        cursor();
        inactive<CombatManager>();
        ManagementUI l_oUI = inactive<ManagementUI>();
        l_oUI.m_oPauseOptionsMusicSlider = child<Slider>(l_oUI, "Music");
        l_oUI.m_oPauseOptionsSFXSlider = child<Slider>(l_oUI, "SFX");
        // Both sliders top out at 10, so a slider value of 3 is expected to give a volume of 0.3,
        // and 6 to give 0.6.
        l_oUI.m_oPauseOptionsMusicSlider.maxValue = l_oUI.m_oPauseOptionsSFXSlider.maxValue = 10f;
        l_oUI.m_oPauseOptionsBackButton = button(null, "Back");
        StateMachine l_oPause = inactive<StateMachine>();
        State l_oPaused = child<State>(l_oPause, "Paused");
        State l_oOptions = child<State>(l_oPause, "Options");
        set(l_oOptions.gameObject.AddComponent<UpdatePauseOptions>(), "m_oPreviousState", l_oPaused);
        l_oPause.gameObject.SetActive(true);
        EngineLoop.runFrame();

        l_oOptions.changeToMe();
        EngineLoop.runFrame();
        Assert.Equal(10f, l_oUI.m_oPauseOptionsMusicSlider.value);
        l_oUI.m_oPauseOptionsMusicSlider.value = 3f;
        l_oUI.m_oPauseOptionsSFXSlider.value = 6f;
        Assert.Equal(0.3f, musicVolume(), 3);
        // Moving the sliders alone writes no options file; only the back click is expected to
        // save.
        Assert.False(System.IO.File.Exists(DataManager.getSavePath(DataManager.OPTIONS_FILE)));

        click(l_oUI.m_oPauseOptionsBackButton);
        Assert.True(l_oPaused.enabled);
        Assert.False(l_oOptions.enabled);
        Assert.Empty(EngineLoop.exceptions);

        EngineLoop.reset();
        DataManager.SaveDataOptions = new SaveDataOptions();
        boot();
        Assert.Equal(0.3f, DataManager.SaveDataOptions.m_fMusicVolume, 3);
        Assert.Equal(0.6f, DataManager.SaveDataOptions.m_fFXVolume, 3);
        Assert.Equal(0.3f, musicVolume(), 3);
    }
}
