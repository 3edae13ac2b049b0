/*
 * Interface whose default members return null or do nothing unless implemented.
 */
using UnityEngine.Events;

public interface IActionSelectable
{
    public UnityEngine.GameObject getGO() { return null; }
    public CursorTarget getCT() { return null; }
    public void resetActionUI() { }
}
