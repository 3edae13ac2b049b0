/// <summary>
/// Two hit-direction choices: AttackDirection is zero and Zero is one.
/// </summary>
public enum eHitDirection
{
    AttackDirection,
    Zero
}
