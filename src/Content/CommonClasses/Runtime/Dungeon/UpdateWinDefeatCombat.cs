/// <summary>
/// State that only forwards activation to its base, adding no behavior.
/// </summary>
public class UpdateWinDefeatCombat : State
{	
	public override void activate(bool _bActivateChildren=true)
	{
		base.activate(_bActivateChildren);
	}
}
