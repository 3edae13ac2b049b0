/// <summary>
/// Exposes a GameEntity that can be read and replaced from outside.
/// </summary>
public interface IEntityCondition
{
    GameEntity Entity { get; set; }
}
