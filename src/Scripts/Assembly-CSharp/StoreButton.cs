/*
 * Satisfies SelectableTarget, but clicks and hovers have no effect.
 */
using UnityEngine;

public class StoreButton : MonoBehaviour, SelectableTarget
{
    public void mouseClick()
    {

    }
    public void mouseEnter()
    {
        
    }
    public void mouseExit()
    {
        
    }
}
