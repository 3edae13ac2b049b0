/// <summary>
/// Main-menu sequence step that prepares the current jewel screen when activated, then advances to
/// the next state once its back button is clicked.
/// </summary>
public class UpdateJewelScreen : SequentialBehavior
{
	private JewelScreenController m_oJewelScreen;

	public override void initialize()
	{
		base.initialize();
	}

	public override void activate()
	{
		base.activate();
		m_oJewelScreen = SceneSingleton<MainMenuManager>.Instance.CurrentJewelScreenController;
		m_oJewelScreen.prepareJewelScreen();
	}

	public override void update()
	{
		base.update();

		if(m_oJewelScreen.checkBackButtonClicked()) {
			toNextState();
		}
	}
}
