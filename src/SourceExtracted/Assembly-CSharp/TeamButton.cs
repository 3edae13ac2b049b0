/*
 * A SelectableTarget whose click and hover handlers do nothing.
 */
using UnityEngine;

public class TeamButton : MonoBehaviour, SelectableTarget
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
