/*
 * Both checks are stored in locals before the OR, so each one runs on every call to play. If
 * either returns true, the management UI's dark background is shown.
 */
using UnityEngine;

public class ActivateDarkBackgroundMap : TimedEvent
{
    [SerializeField]
    private UpdateCheckRecruit m_oCheckRecruit;
    [SerializeField]
    private CheckMapInfo m_oCheckMapInfos;

    public override void play()
    {
        bool bRecruitFound = this.m_oCheckRecruit.checkRecruitFound();
        bool bMapInfos = this.m_oCheckMapInfos.checkMapInfos();
        if (bRecruitFound || bMapInfos)
        {
            SceneSingleton<ManagementUI>.Instance.showDarkBackground(true, false);
        }
    }
}
