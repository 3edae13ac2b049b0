/// <summary>
/// Four arc trigger events; onDefeatAdventurers is 0 and the default.
/// </summary>
public enum eArcTriggerEvent
{
    onDefeatAdventurers,
    onDefeatCrystal,
    onEnterNode,
    onWin
}
