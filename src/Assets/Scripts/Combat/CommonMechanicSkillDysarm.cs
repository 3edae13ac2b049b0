/// <summary>
/// Static class that declares no members, so it holds no state or behaviour.
/// </summary>
public static class CommonMechanicSkillDysarm
{
}
