/// <summary>
/// Contract for anything that can return an array of game entities.
/// </summary>
public interface IGameEntity
{
    GameEntity[] getGameEntities();
}
