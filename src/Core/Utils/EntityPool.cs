/// <summary>
/// A Pool subclass that adds nothing of its own and behaves as Pool does.
/// </summary>
public class EntityPool : Pool
{
}
