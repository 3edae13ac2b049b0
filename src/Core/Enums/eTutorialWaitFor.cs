/// <summary>
/// Five tutorial wait conditions, EntityDeath zero through StateActive four.
/// </summary>
public enum eTutorialWaitFor
{
    EntityDeath,
    NotActingNorCalculatingPathfinding,
    Pathfinding,
    SkillsCalculated,
    StateActive
}
