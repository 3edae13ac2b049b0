/// <summary>
/// Lazily created shared counter of saves in progress: each beginSave should be matched by an
/// endSave, IsSaving is true while any remain, and extra endSave calls stop at zero.
/// </summary>
public class PlatformManager
{
    private static PlatformManager ms_oCurrent;
    private int m_iSavesInProgress;

    public static PlatformManager Current
    {
        get
        {
            if (ms_oCurrent == null)
            {
                ms_oCurrent = new PlatformManager();
            }
            return ms_oCurrent;
        }
    }

    public bool IsSaving()
    {
        return m_iSavesInProgress > 0;
    }

    public void beginSave()
    {
        m_iSavesInProgress++;
    }

    public void endSave()
    {
        if (m_iSavesInProgress > 0)
        {
            m_iSavesInProgress--;
        }
    }
}
