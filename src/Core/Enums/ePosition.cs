public enum ePosition
{
    FixedColumn,
    FixedRange,
    GameEntity,
    Reference
}
