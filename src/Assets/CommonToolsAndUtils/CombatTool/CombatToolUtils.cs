namespace Rift.CombatTool
{
    using UnityEngine;
    using static Battle;

    public class CombatToolDragEntity : Behavior
    {
    }
}
