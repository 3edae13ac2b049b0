/// <summary>
/// Two sizes: Small is zero and Big is one.
/// </summary>
public enum eSize
{
    Small,
    Big
}
