/*
 * Floating status text for a combat entity. It stores a status, a word and an optional value, and
 * shows the value only when it is positive. When a keyword effect prefab exists for the status
 * name, it spawns that prefab under itself and plays the status sound.
 */
using UnityEngine;

public class StatusNumbersUI : NumbersUI
{
    public eStatus m_eStatus;
    public float m_fValue;
    public string m_sStatusWord;

    public void setStatus(eStatus _eStatus, string _sWord, float _fValue = 0)
    {
        m_eStatus = _eStatus;
        m_fValue = _fValue;
        m_sStatusWord = _sWord;
    }

    public override void showNumbers()
    {
        //Set the number in the numbers UI ?
        string _sValue = m_fValue > 0 ? m_fValue.ToString() : "";
        // Zero or negative values show the status word alone.
        setNumbers(_sValue, m_sStatusWord);

        base.showNumbers();

        // The lookup uses the enum's name, so the keyword effects must be keyed by it.
        GameObject _oFXPrefab = SceneSingleton<CombatUI>.Instance.getKeywordFXs(m_eStatus.ToString());

        if (_oFXPrefab != null)
        {
            Instantiate(_oFXPrefab, transform);

            SceneSingleton<SoundManager>.Instance.playStatus(m_eStatus);
        }
    }

    public void addValue(StatusNumbersUI _oD)
    {
        // Merging another popup into this one; values near zero are ignored so they cannot nudge
        // the total.
        if (!Utils.approximately(_oD.m_fValue, 0))
        {
            m_fValue += _oD.m_fValue;
        }
    }
}
