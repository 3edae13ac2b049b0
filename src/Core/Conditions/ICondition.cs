/// <summary>
/// Contract for an object that reports whether it is met, taking an optional ICondition.
/// </summary>
public interface ICondition
{
    bool isMet(ICondition iC = null);
}
