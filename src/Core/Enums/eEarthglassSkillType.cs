/// <summary>
/// Skill shape, either Circle at 0 or Square at 1.
/// </summary>
public enum eEarthglassSkillType
{
    Circle,
    Square
}
