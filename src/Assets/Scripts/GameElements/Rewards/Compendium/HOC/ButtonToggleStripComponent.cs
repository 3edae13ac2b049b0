/*
 * Keeps a set of toggle buttons mutually exclusive. onButtonToggled switches every button except
 * the given one Off, and clear switches the first button On.
 */
using UnityEngine;

public class ButtonToggleStripComponent : MonoBehaviour 
{
    [SerializeField]
    private ButtonToggleComponent[] m_aoButtons;

    public void clear()
    {
        if (m_aoButtons == null || m_aoButtons.Length == 0)
        {
            return;
        }
        // clear does not switch the other buttons Off itself; it does nothing when no buttons are
        // configured.
        m_aoButtons[0].setState(ToggleComponent.ToggleState.On);
    }

    public void onButtonToggled(ButtonToggleComponent _oButton)
    {
        foreach (ButtonToggleComponent oButton in m_aoButtons)
        {
            if (_oButton == oButton)
            {
                continue;
            }
            oButton.setState(ToggleComponent.ToggleState.Off);
        }
    }
}
