/*
 * Clicking calls GameplayManager.toBack, and hovering does nothing.
 */
using UnityEngine;
using Rewired;

public class BackButton : MonoBehaviour, SelectableTarget
{
    public void mouseClick()
    {
        // A click made while RewiredManager reports inputs locked is dropped.
        if (!SceneSingleton<RewiredManager>.Instance.AreInputsLocked)
        {
            SceneSingleton<GameplayManager>.Instance.toBack();
        }
    }
    public void mouseEnter()
    {
    
    }
    public void mouseExit()
    {
    
    }
}
