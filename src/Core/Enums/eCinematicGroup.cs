/// <summary>
/// Cinematic groups: None is 0, Intro is 1 and StartRun is 2.
/// </summary>
public enum eCinematicGroup
{
    None,
    Intro,
    StartRun
}
