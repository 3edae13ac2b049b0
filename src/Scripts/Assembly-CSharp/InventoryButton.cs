/*
 * Clicking calls GameplayManager.toInventory only when isInventoryButtonAvailable returns true;
 * otherwise the click is ignored, and hovering does nothing.
 */
using UnityEngine;

public class InventoryButton : MonoBehaviour, SelectableTarget
{
    public void mouseClick()
    {
        if (SceneSingleton<GameplayManager>.Instance.isInventoryButtonAvailable())
        {
            SceneSingleton<GameplayManager>.Instance.toInventory();
        }
    }
    public void mouseEnter()
    {
        
    }
    public void mouseExit()
    {
        
    }
}
