/// <summary>
/// Holds the main menu's current mirror and jewel screen controller for other code.
/// </summary>
public class MainMenuManager : SceneSingleton<MainMenuManager>
{
    public MirrorOfNight CurrentMirrorOfNight { get; set; }
    public JewelScreenController CurrentJewelScreenController { get; set; }
}
