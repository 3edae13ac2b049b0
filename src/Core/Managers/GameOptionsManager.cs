/*
 * Connects the volume sliders to the saved options and to AudioManager. The setters clamp a value
 * to 0 to 1 (so 1.3 becomes 1), store it in the options save when that exists, and pass it on.
 * Start applies the saved volumes.
 */
using UnityEngine;

public class GameOptionsManager : SceneSingleton<GameOptionsManager>
{
    private void Start()
    {
        if (DataManager.SaveDataOptions != null)
        {
            AudioManager.get().setMusicVolume(DataManager.SaveDataOptions.m_fMusicVolume);
            AudioManager.get().setSoundVolume(DataManager.SaveDataOptions.m_fFXVolume);
        }
    }

    public void setMusicVolume(float _fVolume)
    {
        _fVolume = Mathf.Clamp01(_fVolume);
        if (DataManager.SaveDataOptions != null)
        {
            DataManager.SaveDataOptions.m_fMusicVolume = _fVolume;
        }
        AudioManager.get().setMusicVolume(_fVolume);
    }

    public void setSoundVolume(float _fVolume)
    {
        _fVolume = Mathf.Clamp01(_fVolume);
        if (DataManager.SaveDataOptions != null)
        {
            DataManager.SaveDataOptions.m_fFXVolume = _fVolume;
        }
        AudioManager.get().setSoundVolume(_fVolume);
    }
}
