/// <summary>
/// When played, runs the base event, then switches to the jewel screen.
/// </summary>
public class CompendiumOpenJewelsScreenEvent : CompendiumJewelsAndRunesEvent {
    public override void play() {
        base.play();
        m_oJewelsAndRunesComponent.openJewelScreen();
    }
}
