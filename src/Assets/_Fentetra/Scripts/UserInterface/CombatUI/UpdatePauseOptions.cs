/*
 * Backs the pause options screen. Activation loads the saved music and effects volumes into the
 * two ManagementUI sliders and subscribes handlers that send each change to GameOptionsManager as
 * it happens. Deactivation writes the slider values back into the saved options and unsubscribes.
 * Update returns to the previous state when back or the pause button is pressed, then saves the
 * game.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpdatePauseOptions : Behavior
{
    #region Variables
    [SerializeField] private State m_oPreviousState;
    private Slider MusicSlider => SceneSingleton<ManagementUI>.Instance.m_oPauseOptionsMusicSlider;
    private Slider SFXSlider => SceneSingleton<ManagementUI>.Instance.m_oPauseOptionsSFXSlider;
    #endregion

    #region Main Methods
    public override void activate()
	{
		base.activate();

        Slider oMusicSlider = MusicSlider;
        // The slider shows ten times the stored volume, so a stored 0.7 appears as 7.
        // SetValueWithoutNotify loads it without raising onValueChanged.
        oMusicSlider.SetValueWithoutNotify(DataManager.SaveDataOptions.m_fMusicVolume * 10);
        oMusicSlider.onValueChanged.AddListener(onMusicLevelChanged);

        Slider oSFXSlider = SFXSlider;
        oSFXSlider.SetValueWithoutNotify(DataManager.SaveDataOptions.m_fFXVolume * 10);
        oSFXSlider.onValueChanged.AddListener(onSFXLevelChanged);        
    }
    
    public override void deactivate()
	{
		base.deactivate();

        Slider oMusicSlider = MusicSlider;
        // This reverses the activation scale, so slider 7 is stored as 0.7. Removing the handler
        // pairs with AddListener in activate, so repeated activations do not stack handlers.
        DataManager.SaveDataOptions.m_fMusicVolume = oMusicSlider.value * 0.1f;
        oMusicSlider.onValueChanged.RemoveListener(onMusicLevelChanged);

        Slider oSFXSlider = SFXSlider;
        DataManager.SaveDataOptions.m_fFXVolume = oSFXSlider.value * 0.1f;
        oSFXSlider.onValueChanged.RemoveListener(onSFXLevelChanged);
    }
    
    public override void update()
	{
		base.update();

        if (SceneSingleton<ManagementUI>.Instance.isPauseOptionsBackPressed() || GameUtils.pauseButton(true))
        {
            m_oPreviousState.changeToMe();

            SceneSingleton<DataManager>.Instance.saveGame();
        }
    }

    private void onMusicLevelChanged(float _fValue)
    {
        // The same ×0.1 scale turns the slider value into the volume passed on live, before
        // anything is saved.
        SceneSingleton<GameOptionsManager>.Instance.setMusicVolume(_fValue * 0.1f);
    }

    private void onSFXLevelChanged(float _fValue)
    {
        SceneSingleton<GameOptionsManager>.Instance.setSoundVolume(_fValue * 0.1f);
    }
    #endregion
}
