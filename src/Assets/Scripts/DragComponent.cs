using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Base Drag component that we should use for all objects that can be dragged.
/// </summary>
public abstract class DragComponent {
    //=============================================================================================================//
    //========== Atributes.
    //=============================================================================================================//
    protected bool m_bIsDragging = false;
    protected bool m_bCanBeDragged = true;    // Set to false when not currently playable, for example.

    //=============================================================================================================//
    //========== Drag and control logic.
    //=============================================================================================================//
    #region Drag.
    public abstract void onDrag();

    public abstract void onStartDrag();

    protected abstract void onEndDrag();

    /// <summary>
    /// Starts the drag mode for this component.
    /// </summary>
    public void mouseClick() {
        m_bIsDragging = true;
        this.onStartDrag();
    }

    /// <summary>
    /// The mouse is entering this component.
    /// </summary>
    public void mouseEnter() {
        this.onMouseEnter();
    }

    /// <summary>
    /// The mouse is exiting this component.
    /// </summary>
    public void mouseExit() {
        this.onMouseExit();
    }

    /// <summary>
    /// Stops dragging in case the player releases the mouse with the cursor on this component.
    /// Example, dragging an icon from the bottom of the screen that is no a valid drop zone.
    /// </summary>
    public void mouseUp() {
        this.endDrag();
    }

    protected virtual void onMouseEnter() { }
    protected virtual void onMouseExit() { }

    /// <summary>
    /// Resets the component to it's default state.
    /// </summary>
    public virtual void reset() {
        m_bIsDragging = false;
        SceneSingleton<CursorManager>.Instance.TargetBeingDragged = null;
    }

    /// <summary>
    /// Force the ending of the drag mode via code.
    /// Example, dragging an icon from the bottom of the screen that is no a valid drop zone.
    /// </summary>
    public void endDrag() {
        m_bIsDragging = false;
        SceneSingleton<CursorManager>.Instance.TargetBeingDragged = null;

        // Only end drag if we started it.
        if (SceneSingleton<CursorManager>.Instance.DragEnabled) {
            this.onEndDrag();
        }
    }

    /// <summary>
    /// Just in case the object that has this component disappears while dragging it, we need to reset states.
    /// </summary>
    public virtual void onDisable() {
        if (m_bIsDragging) {
            m_bIsDragging = false;
            onEndDrag();
        }
    }


    public virtual bool canBeDragged() {
        return m_bCanBeDragged && !RewiredManager.USING_GAMEPAD;
    }

    public void setCanBeDragged(bool _bValue) {
        m_bCanBeDragged = _bValue;
    }

    public bool isBeingDragged() {
        return m_bIsDragging;
    }
    #endregion
}
