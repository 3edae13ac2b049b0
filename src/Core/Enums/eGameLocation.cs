public enum eGameLocation
{
    Loading
}
