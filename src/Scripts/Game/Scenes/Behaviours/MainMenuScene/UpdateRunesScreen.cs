// The Mirror of Night's state, as UpdateJewelScreen is the jewel screen's: its input each frame, its back button to the next state
public class UpdateRunesScreen : SequentialBehavior
{
	public override void update()
	{
		base.update();

		MirrorOfNight l_oMirrorOfNight = SceneSingleton<MainMenuManager>.Instance.CurrentMirrorOfNight;
		l_oMirrorOfNight.updateRunesScreen();

		if (l_oMirrorOfNight.checkBackButtonClicked())
		{
			toNextState();
		}
	}
}
