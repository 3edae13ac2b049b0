/// <summary>
/// A major.minor.patch version, parsed from a dotted string and printed back the same way.
/// </summary>
public struct GameVersion
{
    public int m_iMajor;
    public int m_iMinor;
    public int m_iPatch;

    /// <summary>
    /// Missing or non-numeric parts become 0, so "1.2" gives 1.2.0 and "1.x.3" gives 1.0.3. Parts
    /// after the third are ignored, and a null string throws on Split.
    /// </summary>
    public GameVersion(string _sVersion)
    {
        string[] asParts = _sVersion.Split('.');
        int.TryParse(asParts[0], out m_iMajor);
        int.TryParse(asParts.Length > 1 ? asParts[1] : "0", out m_iMinor);
        int.TryParse(asParts.Length > 2 ? asParts[2] : "0", out m_iPatch);
    }

    public override string ToString()
    {
        return m_iMajor + "." + m_iMinor + "." + m_iPatch;
    }
}
