// Stand-in for I2.Loc.LocalizationManager (I2 Localization): terms from registered sources, current language, {[PARAM]} substitution.
using System;
using System.Collections.Generic;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        public delegate void OnLocalizeCallback();
        public static event OnLocalizeCallback OnLocalizeEvent;

        public static List<LanguageSourceData> Sources = new List<LanguageSourceData>();
        public static List<ILocalizationParamsManager> ParamManagers = new List<ILocalizationParamsManager>();

        private static string ms_sCurrentLanguage = "English";

        public static string CurrentLanguage
        {
            get { return ms_sCurrentLanguage; }
            set { SetLanguageAndCode(value, null); }
        }

        public static void SetLanguageAndCode(string _sLanguage, string _sCode, bool _bRemember = true, bool _bForce = false)
        {
            if (string.IsNullOrEmpty(_sLanguage) || (_sLanguage == ms_sCurrentLanguage && !_bForce))
                return;
            ms_sCurrentLanguage = _sLanguage;
            LocalizeAll(true);
        }

        public static void LocalizeAll(bool _bForce = false)
        {
            OnLocalizeEvent?.Invoke();
        }

        public static bool TryGetTranslation(string _sTerm, out string _sTranslation, bool _bFixForRTL = true, int _iMaxLineLengthForRTL = 0, bool _bIgnoreRTLnumbers = true, bool _bApplyParameters = false, string _sOverrideLanguage = null, bool _bAllowLocalizedParameters = true)
        {
            _sTranslation = null;
            if (string.IsNullOrEmpty(_sTerm))
                return false;
            string l_sLanguage = _sOverrideLanguage ?? ms_sCurrentLanguage;
            foreach (LanguageSourceData l_oSource in Sources)
            {
                if (l_oSource.TryGetTranslation(_sTerm, out _sTranslation, l_sLanguage))
                {
                    if (_bApplyParameters)
                        ApplyLocalizationParams(ref _sTranslation, _bAllowLocalizedParameters);
                    return true;
                }
            }
            return false;
        }

        public static string GetTranslation(string _sTerm, bool _bFixForRTL = true, int _iMaxLineLengthForRTL = 0, bool _bIgnoreRTLnumbers = true, bool _bApplyParameters = false, string _sOverrideLanguage = null, bool _bAllowLocalizedParameters = true)
        {
            string l_sTranslation;
            if (TryGetTranslation(_sTerm, out l_sTranslation, _bFixForRTL, _iMaxLineLengthForRTL, _bIgnoreRTLnumbers, _bApplyParameters, _sOverrideLanguage, _bAllowLocalizedParameters))
                return l_sTranslation;
            l_sTranslation = _sTerm;
            if (_bApplyParameters && l_sTranslation != null)
                ApplyLocalizationParams(ref l_sTranslation, _bAllowLocalizedParameters);
            return l_sTranslation;
        }

        public static object GetLocalizationParam(string _sParam)
        {
            foreach (ILocalizationParamsManager l_oManager in ParamManagers)
            {
                object l_oValue = l_oManager.GetParameterValue(_sParam);
                if (l_oValue != null)
                    return l_oValue;
            }
            return null;
        }

        public static void ApplyLocalizationParams(ref string _sTranslation, bool _bAllowLocalizedParameters = true)
        {
            ApplyLocalizationParams(ref _sTranslation, (string _sParam) => GetLocalizationParam(_sParam), _bAllowLocalizedParameters);
        }

        public delegate object _GetParam(string _sParam);

        public static void ApplyLocalizationParams(ref string _sTranslation, _GetParam _oGetParam, bool _bAllowLocalizedParameters = true)
        {
            if (_sTranslation == null)
                return;
            int l_iStart = 0;
            while (true)
            {
                int l_iOpen = _sTranslation.IndexOf("{[", l_iStart, StringComparison.Ordinal);
                if (l_iOpen < 0)
                    break;
                int l_iClose = _sTranslation.IndexOf("]}", l_iOpen + 2, StringComparison.Ordinal);
                if (l_iClose < 0)
                    break;
                string l_sParam = _sTranslation.Substring(l_iOpen + 2, l_iClose - l_iOpen - 2);
                object l_oValue = _oGetParam(l_sParam);
                if (l_oValue == null)
                {
                    l_iStart = l_iClose + 2;
                    continue;
                }
                string l_sValue = l_oValue.ToString();
                string l_sLocalized;
                if (_bAllowLocalizedParameters && TryGetTranslation(l_sValue, out l_sLocalized))
                    l_sValue = l_sLocalized;
                _sTranslation = _sTranslation.Substring(0, l_iOpen) + l_sValue + _sTranslation.Substring(l_iClose + 2);
                l_iStart = l_iOpen + l_sValue.Length;
            }
        }
    }
}
