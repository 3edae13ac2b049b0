/// <summary>
/// Single footstep size, Small, which equals 0.
/// </summary>
public enum eFootStepSize
{
    Small
}
