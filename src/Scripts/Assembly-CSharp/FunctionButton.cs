using UnityEngine;
using UnityEngine.Events;

//button that should have other functions as final touches as well using the mouseanon script.
public class FunctionButton : MonoBehaviour, SelectableTarget
{
    public UnityEvent OtherFunctions;
    public void mouseClick()
    {
        OtherFunctions.Invoke();
    }
    public void mouseEnter()
    {
        
    }
    public void mouseExit()
    {
        
    }
}
