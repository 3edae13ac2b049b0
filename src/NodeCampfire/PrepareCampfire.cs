/// <summary>
/// Behaviour that, on activation, prepares the campfire, plays its enter events and triggers
/// "enter_camp". Its update then changes to m_oNextState without any condition.
/// </summary>
public class PrepareCampfire : Behavior
{
    public State m_oNextState = null;

    #region State
    public override void activate()
    {
        base.activate();
        SceneSingleton<Campfire>.Instance.prepareCampfire();
        HOCUtils.playHOCEvents(SceneSingleton<Campfire>.Instance.m_oOnEnterCampfire);
        Singleton<EventManager>.Instance.TriggerEvent("enter_camp");
    }

    public override void update()
    {
        base.update();
        m_oNextState.changeToMe();
    }
    #endregion
}
