/// <summary>
/// Cinematic id: None at 0 is the default and StartAct1 is 1.
/// </summary>
public enum eCinematic
{
    None,
    StartAct1
}
