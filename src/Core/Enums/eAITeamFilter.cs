/// <summary>
/// No members are declared, leaving only the default value 0.
/// </summary>
public enum eAITeamFilter
{

}
