/// <summary>
/// Seven status adding modes, None zero through StackIfEqualTurn six.
/// </summary>
public enum eStatusAddingType
{
    None,
    Add,
    Default,
    DontAddIfAny,
    Greater,
    IncreaseLevel,
    StackIfEqualTurn
}
