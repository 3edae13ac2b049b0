/*
 * Forwards a key unchanged to global::Utils.getTranslation and returns its result.
 */
namespace GeneralConsts.Translations
{
    public static class Utils
    {
        public static string getTranslation(string _sKey)
        {
            return global::Utils.getTranslation(_sKey);
        }
    }
}
