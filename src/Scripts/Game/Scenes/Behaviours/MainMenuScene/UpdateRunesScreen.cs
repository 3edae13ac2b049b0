// The Mirror of Night's state, as UpdateJewelScreen is the jewel screen's: its input each frame, its back button to the next state
public class UpdateRunesScreen : SequentialBehavior
{
    public override void update()
    {
        base.update();

        MirrorOfNight oMirrorOfNight = SceneSingleton<MainMenuManager>.Instance.CurrentMirrorOfNight;
        oMirrorOfNight.updateRunesScreen();

        if (oMirrorOfNight.checkBackButtonClicked())
        {
            toNextState();
        }
    }
}
