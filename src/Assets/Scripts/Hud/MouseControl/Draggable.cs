/*
 * Base for objects the mouse can drag. A click starts a drag and registers the object with the
 * cursor manager, and mouse up ends it and clears that registration. Subclasses react through the
 * start and end hooks.
 */
using UnityEngine;

public abstract class Draggable : MonoBehaviour, SelectableTarget {
	protected bool m_bIsDragging;

	public bool IsBeingDragged {
		get {
			return m_bIsDragging;
		}
	}

	void SelectableTarget.mouseClick() {
		// While a gamepad is in use a click starts no drag.
		if (!RewiredManager.USING_GAMEPAD) {
			m_bIsDragging = true;
			SceneSingleton<CursorManager>.Instance.TargetBeingDragged = this;
			onStartDrag();
		}
	}

	void SelectableTarget.mouseEnter() {
		onMouseEnter();
	}

	void SelectableTarget.mouseExit() {
		onMouseExit();
	}

	void SelectableTarget.resetHitPoints() {
		reset();
	}

	void SelectableTarget.mouseUp() {
		endDrag();
	}

	protected virtual void onMouseEnter() {
	}

	protected virtual void onMouseExit() {
	}

	public virtual void reset() {
		m_bIsDragging = false;
		SceneSingleton<CursorManager>.Instance.TargetBeingDragged = null;
	}

	public void endDrag() {
		m_bIsDragging = false;
		
		// Checked because OnDestroy also ends the drag, when the cursor manager may already be
		// gone.
		if(!SceneSingleton<CursorManager>.isNull()) {
			SceneSingleton<CursorManager>.Instance.TargetBeingDragged = null;
		}

		onEndDrag();
	}

	public abstract void onDrag();

	public abstract void onStartDrag();

	public abstract void onEndDrag();

	void OnDestroy() {
		endDrag();
	}

	protected virtual void OnDisable() {
		if (m_bIsDragging) {
			m_bIsDragging = false;
			onEndDrag();
		}
	}
}
