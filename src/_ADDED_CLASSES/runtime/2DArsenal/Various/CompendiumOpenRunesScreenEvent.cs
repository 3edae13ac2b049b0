/// <summary>
/// When played, runs the base event, then switches to the rune screen.
/// </summary>
public class CompendiumOpenRunesScreenEvent : CompendiumJewelsAndRunesEvent {
    public override void play() {
        base.play();
        m_oJewelsAndRunesComponent.openRunesScreen();
    }
}
