/// <summary>
/// A State whose activation only defers to the base State and adds nothing.
/// </summary>
public class CampfireIdleState : State
{
    #region State
    public override void activate(bool _bActivateChildren = true)
    {
        base.activate(_bActivateChildren);
    }
    #endregion
}
