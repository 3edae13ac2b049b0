/// <summary>
/// Five ground kinds for foot steps, valued zero through four.
/// </summary>
public enum eFootStepType
{
    Dirt,
    Grass,
    Rock,
    Sand,
    Water
}
