// Stand-in for I2.Loc.LanguageSourceData / LanguageData / TermData (I2 Localization): languages and terms held in memory.
using System.Collections.Generic;

namespace I2.Loc
{
    public class LanguageData
    {
        public string Name;
        public string Code;
        public bool Enabled = true;
    }

    public class TermData
    {
        public string Term;
        public string Description;
        public string[] Languages = new string[0];

        public string GetTranslation(int _iIndex)
        {
            return _iIndex >= 0 && _iIndex < Languages.Length ? Languages[_iIndex] : null;
        }

        public void SetTranslation(int _iIndex, string _sTranslation)
        {
            if (_iIndex < 0)
                return;
            if (_iIndex >= Languages.Length)
                System.Array.Resize(ref Languages, _iIndex + 1);
            Languages[_iIndex] = _sTranslation;
        }
    }

    public class LanguageSourceData
    {
        public List<LanguageData> mLanguages = new List<LanguageData>();
        public List<TermData> mTerms = new List<TermData>();
        private Dictionary<string, TermData> m_dTerms = new Dictionary<string, TermData>();

        public void AddLanguage(string _sName, string _sCode = null)
        {
            if (GetLanguageIndex(_sName) >= 0)
                return;
            mLanguages.Add(new LanguageData { Name = _sName, Code = _sCode });
            foreach (TermData l_oTerm in mTerms)
                System.Array.Resize(ref l_oTerm.Languages, mLanguages.Count);
        }

        public int GetLanguageIndex(string _sName, bool _bAllowDiscartingRegion = true, bool _bSkipDisabled = true)
        {
            for (int i = 0; i < mLanguages.Count; i++)
                if (mLanguages[i].Name == _sName && (!_bSkipDisabled || mLanguages[i].Enabled))
                    return i;
            return -1;
        }

        public TermData AddTerm(string _sTerm)
        {
            TermData l_oTerm = GetTermData(_sTerm);
            if (l_oTerm != null)
                return l_oTerm;
            l_oTerm = new TermData { Term = _sTerm, Languages = new string[mLanguages.Count] };
            mTerms.Add(l_oTerm);
            m_dTerms[_sTerm] = l_oTerm;
            return l_oTerm;
        }

        public TermData GetTermData(string _sTerm, bool _bAllowCategoryMistmatch = false)
        {
            TermData l_oTerm;
            if (string.IsNullOrEmpty(_sTerm) || !m_dTerms.TryGetValue(_sTerm, out l_oTerm))
                return null;
            return l_oTerm;
        }

        public bool TryGetTranslation(string _sTerm, out string _sTranslation, string _sOverrideLanguage = null)
        {
            _sTranslation = null;
            TermData l_oTerm = GetTermData(_sTerm);
            if (l_oTerm == null)
                return false;
            _sTranslation = l_oTerm.GetTranslation(GetLanguageIndex(_sOverrideLanguage ?? LocalizationManager.CurrentLanguage));
            return !string.IsNullOrEmpty(_sTranslation);
        }
    }
}
