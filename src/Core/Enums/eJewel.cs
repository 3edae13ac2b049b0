/// <summary>
/// Declares no named values, so a default eJewel is zero.
/// </summary>
public enum eJewel
{

}
