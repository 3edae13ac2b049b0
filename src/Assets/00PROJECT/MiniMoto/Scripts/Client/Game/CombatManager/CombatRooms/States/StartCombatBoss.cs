/// <summary>
/// On activation, shows the boss life bar, starts combat music and finishes at once.
/// </summary>
public class StartCombatBoss : Behavior
{
    public override void activate()
    {
        GameUtils.setActive(SceneSingleton<ManagementUI>.Instance.m_oBossLifeBar.gameObject, true);
        SceneSingleton<SoundManager>.Instance.playCombatMusic();
        m_bFinished = true;
    }
}
