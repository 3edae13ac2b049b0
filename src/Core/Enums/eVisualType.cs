/// <summary>
/// Visual types: Hero is zero, Monster one, Xander two.
/// </summary>
public enum eVisualType
{
    Hero,
    Monster,
    Xander
}
