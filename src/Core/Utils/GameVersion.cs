public struct GameVersion
{
    public int m_iMajor;
    public int m_iMinor;
    public int m_iPatch;

    public override string ToString()
    {
        return m_iMajor + "." + m_iMinor + "." + m_iPatch;
    }
}
