/// <summary>
/// Illness states rising from OK zero through DELIRIUM three.
/// </summary>
public enum eStatusIllness
{
    OK,
    SICK,
    ILL,
    DELIRIUM
}
