using System;

public struct GameVersion : IComparable<GameVersion>
{
    public int m_iMajor;
    public int m_iMinor;
    public int m_iPatch;

    public GameVersion(int _iMajor, int _iMinor = 0, int _iPatch = 0)
    {
        m_iMajor = _iMajor;
        m_iMinor = _iMinor;
        m_iPatch = _iPatch;
    }

    public GameVersion(string _sVersion)
    {
        string[] l_asParts = (_sVersion ?? "").Split('.');
        int.TryParse(l_asParts.Length > 0 ? l_asParts[0] : "0", out m_iMajor);
        int.TryParse(l_asParts.Length > 1 ? l_asParts[1] : "0", out m_iMinor);
        int.TryParse(l_asParts.Length > 2 ? l_asParts[2] : "0", out m_iPatch);
    }

    public int CompareTo(GameVersion _oOther)
    {
        int l_iResult = m_iMajor.CompareTo(_oOther.m_iMajor);
        if (l_iResult == 0)
        {
            l_iResult = m_iMinor.CompareTo(_oOther.m_iMinor);
        }
        return l_iResult != 0 ? l_iResult : m_iPatch.CompareTo(_oOther.m_iPatch);
    }

    public override string ToString()
    {
        return m_iMajor + "." + m_iMinor + "." + m_iPatch;
    }
}
