/// <summary>
/// Single footstep entity kind, Biped, which equals 0.
/// </summary>
public enum eFootStepEntity
{
    Biped
}
