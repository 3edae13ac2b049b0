/// <summary>
/// Base event that holds the jewels-and-runes component its subclasses switch; setup must run
/// before play.
/// </summary>
public class CompendiumJewelsAndRunesEvent : TimedEvent {
	protected CompendiumCrystalJewelesAndRunesComponent m_oJewelsAndRunesComponent;

    public void setup(CompendiumCrystalJewelesAndRunesComponent _oJewelsAndRunesComponent) {
		m_oJewelsAndRunesComponent = _oJewelsAndRunesComponent;
	}
}
