/*
 * Clicking calls GameplayManager.toMap with no availability or input-lock check; hovering does
 * nothing.
 */
using UnityEngine;

public class MapButton : MonoBehaviour, SelectableTarget
{
    public void mouseClick()
    {
        SceneSingleton<GameplayManager>.Instance.toMap();
    }
    public void mouseEnter()
    {
        
    }
    public void mouseExit()
    {
        
    }
}
