/*
 * Lets a gamepad action press a menu button. While enabled, the component registers with the menu
 * manager, and it unregisters when disabled. Its lowercase update method, which Unity does not
 * call by itself, checks whether any player pressed m_sAction this frame. On a press, it clicks
 * the linked cursor target if that target is enabled and records it as the clicked target, then
 * invokes m_oOnPressed.
 */
using UnityEngine;
using UnityEngine.Events;

public class GamepadButtonAction : MonoBehaviour
{
    public string m_sAction = "UISubmit";
    public CursorTarget m_oCursorTarget;
    public UnityEvent m_oOnPressed = new UnityEvent();

    private void OnEnable()
    {
        if (!SceneSingleton<MenuManager>.isNull())
            SceneSingleton<MenuManager>.Instance.addGamepadActionButton(this);
    }

    private void OnDisable()
    {
        if (!SceneSingleton<MenuManager>.isNull())
            SceneSingleton<MenuManager>.Instance.removeGamepadActionButton(this);
    }

    public void update()
    {
        // Nothing happens while the object is inactive in the hierarchy or when no RewiredManager
        // exists.
        if (!gameObject.activeInHierarchy || SceneSingleton<RewiredManager>.isNull())
            return;
        if (!SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer(m_sAction))
            return;
        if (m_oCursorTarget != null && m_oCursorTarget.isEnabled())
        {
            m_oCursorTarget.onMouseClick();
            CursorManager.TargetClicked = m_oCursorTarget;
        }
        m_oOnPressed?.Invoke();
    }
}
