/// <summary>
/// Declares no named values, so a default eReceivedHitType is zero.
/// </summary>
public enum eReceivedHitType
{

}
