/// <summary>
/// Ways to leave the game: AbandonRun at 0 or SaveAndExit at 1.
/// </summary>
public enum eExitGame
{
    AbandonRun,
    SaveAndExit
}
