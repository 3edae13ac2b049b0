// Stand-in for I2.Loc.LocalizationManager (I2 Localization): no language sources or parameter managers are loaded here, so a term reads as itself and a {[PARAM]} tag has no value to take.
namespace I2.Loc
{
    public static class LocalizationManager
    {
        public delegate void OnLocalizeCallback();

        // raised by I2 when the language changes; it never changes here
        public static event OnLocalizeCallback OnLocalizeEvent;

        public static string GetTranslation(string _sTerm, bool _bFixForRTL = true, int _iMaxLineLengthForRTL = 0, bool _bIgnoreRTLnumbers = true, bool _bApplyParameters = false)
        {
            return _sTerm;
        }

        public static void ApplyLocalizationParams(ref string _sTranslation, bool _bAllowLocalizedParameters = true)
        {
        }
    }
}
