/// <summary>
/// Returns the combat manager's crystal as the only entry of a one-element entity array.
/// </summary>
public class CrystalFromCombat : IGameEntity
{
    public GameEntity[] getGameEntities()
    {
        return new GameEntity[] { StateMachineSingleton<CombatManager>.Instance.getCrystal() };
    }
}
