/*
 * Implements SelectableTarget; clicking and hovering change nothing.
 */
using UnityEngine;

public class LevelUpButton : MonoBehaviour, SelectableTarget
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
