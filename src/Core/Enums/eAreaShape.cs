/// <summary>
/// Area shape, either CIRCLE at 0 or CONE at 1.
/// </summary>
public enum eAreaShape
{
    CIRCLE,
    CONE
}
