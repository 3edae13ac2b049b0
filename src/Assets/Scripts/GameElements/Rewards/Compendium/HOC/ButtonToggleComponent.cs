/*
 * A clickable ToggleComponent that flips between On and Off on each mouse click.
 */
using UnityEngine;

public class ButtonToggleComponent : ToggleComponent, SelectableTarget
{
    public virtual void mouseClick()
    {
        // Any other current state yields null, and eState.Value then throws.
        ToggleState? eState = m_eCurrentState switch
        {
            ToggleState.Off => ToggleState.On,
            ToggleState.On => ToggleState.Off,
            _ => null,
        };

        setState(eState.Value);
    }
}
