/*
 * Lets a tower adventurer follow the cursor in world space while it is dragged, then returns it to
 * where the drag began.
 */
using UnityEngine;


public class AdventurerTowerDraggable : Draggable
{
	Vector3 m_vInitialPosition = new Vector3();

	//------------------------------------------------------------------------/
	public override void onDrag()
	{
		this.transform.position = Camera.main.ScreenToWorldPoint(SceneSingleton<CursorManager>.Instance.getScreenCursorPosition());
	}

	//------------------------------------------------------------------------/
	public override void onEndDrag()
	{
		this.transform.position = this.m_vInitialPosition;
	}

	//------------------------------------------------------------------------/
	public override void onStartDrag()
	{
		// onEndDrag restores this stored position, so onStartDrag must run first; otherwise the
		// object goes to the zero vector.
		this.m_vInitialPosition = this.transform.position;
	}
}
