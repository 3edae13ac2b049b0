/// <summary>
/// Returns the campfire members while in the campfire, and otherwise every ally the combat manager
/// reports, as an array.
/// </summary>
public class IGameEntity_Allies : IGameEntity
{
    public GameEntity[] getGameEntities()
    {
        if (SceneSingleton<Campfire>.Instance.isInCampfire())
        {
            return SceneSingleton<Campfire>.Instance.m_aoMembers.ToArray();
        }
        else
        {
            return StateMachineSingleton<CombatManager>.Instance.getAllAllies().ToArray();
        }
    }
}
