public enum eMapPart
{
    First,
    Second,
    Third
}
