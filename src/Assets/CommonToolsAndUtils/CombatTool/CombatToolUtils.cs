/*
 * Declares CombatToolDragEntity, an empty Behavior subclass that CombatTool holds as its drag
 * behaviour.
 */
namespace Rift.CombatTool
{
    using UnityEngine;

    public class CombatToolDragEntity : Behavior
    {
    }
}
