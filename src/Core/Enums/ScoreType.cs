/// <summary>
/// Six score categories, from Damage at 0 to Extra at 5.
/// </summary>
public enum ScoreType
{
    Damage,
    Heal,
    Modifiers,
    Grabbing,
    Corruption,
    Extra
}
