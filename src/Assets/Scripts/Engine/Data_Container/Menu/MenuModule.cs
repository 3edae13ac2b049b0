/*
 * Handles gamepad navigation over the MenuButtons that belong directly to this module, laid out as
 * a grid. startModule picks the button to select and resetModule forgets the selection while
 * remembering it for later. When no sub-module is active and the module is not locked, update
 * moves the selection by one row or column per input, then updates the selected button. A current
 * sub-module takes over update entirely, and resetModule clears sub-modules recursively.
 */
using System.Collections.Generic;
using UnityEngine;

public class MenuModule : MonoBehaviour
{
    public bool m_bIsSubModule;
    public bool m_bSetModuleIfInactive;
    public bool m_bSetThisModuleFirst;
    public bool m_bForceFocus;
    public bool m_bHorizontal;
    public int m_iColumns = 1;
    public MenuModule m_oOnRightModule;
    public MenuModule m_oOnLeftModule;
    [System.NonSerialized] public MenuModule m_oCurrentSubModule;
    [System.NonSerialized] public MenuButton m_oCurrentButton;

    private MenuButton m_oFirstSelected;
    private MenuButton m_oPreviousButton;
    private bool m_bLocked;
    private bool m_bStarted;

    public List<MenuButton> getButtons()
    {
        List<MenuButton> l_aoButtons = new List<MenuButton>();
        // Only active buttons are listed, in hierarchy order, and that order defines the grid
        // indices.
        foreach (MenuButton l_oButton in GetComponentsInChildren<MenuButton>(false))
        {
            // A button whose nearest MenuModule is a nested one belongs to that module and is
            // skipped here.
            if (l_oButton.GetComponentInParent<MenuModule>(true) == this)
                l_aoButtons.Add(l_oButton);
        }
        return l_aoButtons;
    }

    public void startModule(bool _bFromEnd = false, int _iXposition = -1, bool _bSelectPreviousButton = false)
    {
        m_bStarted = true;
        List<MenuButton> l_aoButtons = getButtons();
        MenuButton l_oButton = null;
        // The priority is: the previous button if requested and still listed, then the assigned
        // first button, then a button flagged to be selected first, and finally a position-based
        // pick.
        if (_bSelectPreviousButton && m_oPreviousButton != null && l_aoButtons.Contains(m_oPreviousButton))
            l_oButton = m_oPreviousButton;
        else if (m_oFirstSelected != null && l_aoButtons.Contains(m_oFirstSelected))
            l_oButton = m_oFirstSelected;
        else
            l_oButton = l_aoButtons.Find(_o => _o.m_bSelectThisButtonFirst);
        if (l_oButton == null && l_aoButtons.Count > 0)
        {
            int l_iIndex = _bFromEnd ? l_aoButtons.Count - 1 : 0;
            // Example: with 7 buttons, 3 columns and _iXposition 1, starting from the end gives 7
            // − 3 + 1 = 5; starting from the front gives 1. Results are clamped into the list.
            if (_iXposition >= 0)
                l_iIndex = Mathf.Clamp(_bFromEnd ? l_aoButtons.Count - Mathf.Max(1, m_iColumns) + _iXposition : _iXposition, 0, l_aoButtons.Count - 1);
            l_oButton = l_aoButtons[l_iIndex];
        }
        selectButton(l_oButton);
    }

    public void resetModule()
    {
        m_bStarted = false;
        // The previous button is updated only when there was a current one, so a second reset
        // keeps the earlier choice.
        if (m_oCurrentButton != null)
            m_oPreviousButton = m_oCurrentButton;
        m_oCurrentButton = null;
        if (m_oCurrentSubModule != null)
            m_oCurrentSubModule.resetModule();
        m_oCurrentSubModule = null;
    }

    public void setLock(bool _bLock)
    {
        m_bLocked = _bLock;
    }

    public void setThisButtonAsFirstSelected(MenuButton _oButton)
    {
        m_oFirstSelected = _oButton;
        // Before the module has started, the button is only remembered for the next startModule.
        if (m_bStarted)
            selectButton(_oButton);
    }

    public void selectButton(MenuButton _oButton)
    {
        m_oCurrentButton = _oButton;
        if (_oButton != null)
            CursorManager.TargetCurrent = _oButton.getCursorTarget();
    }

    public void update()
    {
        if (m_oCurrentSubModule != null)
        {
            m_oCurrentSubModule.update();
            return;
        }
        if (m_bLocked)
            return;
        List<MenuButton> l_aoButtons = getButtons();
        if (l_aoButtons.Count == 0)
            return;
        // A current button that is not listed, or null, gives IndexOf −1, which becomes index 0.
        int l_iIndex = Mathf.Max(0, l_aoButtons.IndexOf(m_oCurrentButton));
        // In a horizontal module the column count equals the button count, so up and down step out
        // of range and are ignored, while left and right move by one.
        int l_iColumns = m_bHorizontal ? l_aoButtons.Count : Mathf.Max(1, m_iColumns);
        RewiredManager l_oInput = SceneSingleton<RewiredManager>.Instance;
        int l_iNext = l_iIndex;
        if (l_oInput != null)
        {
            // Only one direction is taken per frame, checked in the order down, up, right, left;
            // left and right need more than one column.
            if (l_oInput.GetActionDownAnyPlayer("UIDown")) l_iNext += l_iColumns;
            else if (l_oInput.GetActionDownAnyPlayer("UIUp")) l_iNext -= l_iColumns;
            else if (l_iColumns > 1 && l_oInput.GetActionDownAnyPlayer("UIRight")) l_iNext += 1;
            else if (l_iColumns > 1 && l_oInput.GetActionDownAnyPlayer("UILeft")) l_iNext -= 1;
        }
        // Moves that leave the list are ignored rather than wrapped. Example: 5 buttons in 3
        // columns, at index 4, down gives 7, so the selection stays at 4.
        if (l_iNext != l_iIndex && l_iNext >= 0 && l_iNext < l_aoButtons.Count)
            l_iIndex = l_iNext;
        // This also selects index 0 when the current button was missing.
        if (l_aoButtons[l_iIndex] != m_oCurrentButton)
            selectButton(l_aoButtons[l_iIndex]);
        m_oCurrentButton?.update();
    }
}
