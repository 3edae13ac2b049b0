/// <summary>
/// Four knowledge levels in rising order, Apprentice zero to Master three.
/// </summary>
public enum eKnowledge
{
    Apprentice,
    Proficient,
    Expert,
    Master
}
