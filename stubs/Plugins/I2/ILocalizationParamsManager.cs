// Stand-in for I2.Loc.ILocalizationParamsManager and LocalizationParamsManager (I2 Localization): named values for {[PARAM]} tags.
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    public interface ILocalizationParamsManager
    {
        string GetParameterValue(string _sParam);
        void SetParameterValue(string _sParam, string _sValue, bool _bLocalize = true);
    }

    public class LocalizationParamsManager : MonoBehaviour, ILocalizationParamsManager
    {
        public bool _IsGlobalManager;
        private Dictionary<string, string> m_dParams = new Dictionary<string, string>();

        public string GetParameterValue(string _sParam)
        {
            string l_sValue;
            return m_dParams.TryGetValue(_sParam, out l_sValue) ? l_sValue : null;
        }

        public void SetParameterValue(string _sParam, string _sValue, bool _bLocalize = true)
        {
            m_dParams[_sParam] = _sValue;
            if (_bLocalize)
                LocalizationManager.LocalizeAll(true);
        }

        private void OnEnable()
        {
            if (_IsGlobalManager && !LocalizationManager.ParamManagers.Contains(this))
                LocalizationManager.ParamManagers.Add(this);
        }

        private void OnDisable()
        {
            LocalizationManager.ParamManagers.Remove(this);
        }
    }
}
