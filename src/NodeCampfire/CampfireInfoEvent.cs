/// <summary>
/// Timed event that, after base play, shows the campfire info panel with its title, mission title
/// and mission text, but only when m_bShow is set.
/// </summary>
public class CampfireInfoEvent : TimedEvent
{
    public bool m_bShow = false;
    public string m_sTitle = null;
    public string m_sMissionTitle = null;
    public string m_sMissionText = null;

    public override void play()
    {
        base.play();

        if (this.m_bShow)
        {
          SceneSingleton<CombatUI>.Instance.showCampfireInfo(this.m_sTitle, this.m_sMissionTitle, this.m_sMissionText);
        }
    }
}
