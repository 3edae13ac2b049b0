/*
 * Keeps a pop-up inside a camera's viewport. Each unpaused LateUpdate first places it at the
 * cursor or at a stored initial position. It then projects the corners of a rect sized by
 * m_oMainRect.sizeDelta into viewport space and shifts the pop-up so those corners stay within the
 * margins from PopUpManager.m_vOffsetScreenSpace. setInitialPos sets the target position and
 * delays the next clamp by one frame.
 */
using UnityEngine;

public class PopUpCheckScreenSpace : MonoBehaviour
{
	public Vector3 m_vOffset = Vector3.zero;
	public RectTransform m_oMainRect;
	private Vector3 m_vInitialPosition;
	public bool m_bLockX;

	public bool m_bLockY;

	public bool m_bUseMousePosition;

	private bool m_bBaseUseMousePosition;

	public Camera m_oCameraUsed;

	public bool m_bMidRect;

	/// <summary>
	/// When true, the next unpaused LateUpdate only clears this flag, so repositioning resumes one
	/// frame after setInitialPos.
	/// </summary>
	private bool m_bWait = true;

	private void Awake()
	{
		if (m_oCameraUsed == null)
		{
			m_oCameraUsed = SceneSingleton<GameplayManager>.Instance.m_oManagementCamera;
		}
		// Remembers the configured cursor mode, because the second setInitialPos overload can
		// change m_bUseMousePosition only when this original value was true.
		m_bBaseUseMousePosition = m_bUseMousePosition;
		setInitialPos(_bMoveFar: false);
	}

	private void LateUpdate()
	{
		if (StateMachineSingleton<GameStateManager>.Instance.isPaused)
		{
			return;
		}
		if (m_bWait)
		{
			m_bWait = false;
			return;
		}
		if (base.transform.childCount <= 0)
		{
			return;
		}
		if (m_bUseMousePosition)
		{
			Vector3 vector = SceneSingleton<GameplayManager>.Instance.m_oManagementCamera.ScreenToWorldPoint(SceneSingleton<CursorManager>.Instance.getScreenCursorPosition().xy());
			// Only x and y come from the cursor; z keeps the pop-up's current depth.
			base.transform.position = vector.xy().toVector3xy() + m_vOffset + Vector3.forward * base.transform.position.z;
		}
		else
		{
			base.transform.position = m_vInitialPosition;
		}
		float x = m_oMainRect.sizeDelta.x;
		float y = m_oMainRect.sizeDelta.y;
		Vector3 vector2;
		Vector2 vector3;
		if (m_bMidRect)
		{
			// With m_bMidRect the rect is vertically centred on the pivot: the lower-left corner
			// is half the height below it, and the upper-right corner is x across and half the
			// height above.
			vector2 = m_oCameraUsed.WorldToViewportPoint(base.transform.position - GameUtils.getVectorRotated(m_oCameraUsed, new Vector3(0f, y / 2f, 0f)));
			vector3 = m_oCameraUsed.WorldToViewportPoint(base.transform.position + GameUtils.getVectorRotated(m_oCameraUsed, new Vector3(x, y / 2f, 0f))).xy();
		}
		else
		{
			vector2 = m_oCameraUsed.WorldToViewportPoint(base.transform.position);
			vector3 = m_oCameraUsed.WorldToViewportPoint(base.transform.position + GameUtils.getVectorRotated(m_oCameraUsed, new Vector3(x, y, 0f))).xy();
		}
		Vector2 vector4 = vector2.xy();
		Debug.DrawRay(base.transform.position - GameUtils.getVectorRotated(m_oCameraUsed, new Vector3(0f, y / 2f, 0f)), (-m_oCameraUsed.transform.forward) * 1000f, Color.white);
		Debug.DrawRay(base.transform.position + GameUtils.getVectorRotated(m_oCameraUsed, new Vector3(x, y / 2f, 0f)), (-m_oCameraUsed.transform.forward) * 1000f, Color.white);
		if (!m_bLockX)
		{
			if (vector4.x < SceneSingleton<PopUpManager>.Instance.m_vOffsetScreenSpace.x)
			{
				vector2.x = SceneSingleton<PopUpManager>.Instance.m_vOffsetScreenSpace.x;
			}
			else if (vector3.x > 1f - SceneSingleton<PopUpManager>.Instance.m_vOffsetScreenSpace.x)
			{
				// Slides the pop-up left so its right edge sits on the margin and its width is
				// kept. For example, with margin 0.05, left 0.9 and right 1.1, the width is 0.2
				// and the new left is 0.75.
				float num = vector3.x - vector4.x;
				vector2.x = 1f - SceneSingleton<PopUpManager>.Instance.m_vOffsetScreenSpace.x - num;
			}
		}
		if (!m_bLockY)
		{
			if (vector4.y < SceneSingleton<PopUpManager>.Instance.m_vOffsetScreenSpace.y)
			{
				vector2.y = SceneSingleton<PopUpManager>.Instance.m_vOffsetScreenSpace.y;
			}
			if (vector3.y > 1f - SceneSingleton<PopUpManager>.Instance.m_vOffsetScreenSpace.y)
			{
				float num2 = vector3.y - vector4.y;
				float num3 = ((!(vector2.y > 1f)) ? 0f : (vector2.y - 1f));
				vector2.y = 1f - SceneSingleton<PopUpManager>.Instance.m_vOffsetScreenSpace.y - num2 - num3;
			}
		}
		Vector3 vector5;
		// The viewport point kept its depth from WorldToViewportPoint, so this difference is a
		// shift in the camera's view plane. Outside cursor mode, half the rect height is added
		// back along the camera's rotated up axis.
		if (m_bBaseUseMousePosition)
		{
			vector5 = m_oCameraUsed.ViewportToWorldPoint(vector2) - base.transform.position;
		}
		else
		{
			vector5 = m_oCameraUsed.ViewportToWorldPoint(vector2) - base.transform.position + GameUtils.getVectorRotated(m_oCameraUsed, new Vector3(0f, y / 2f, 0f));
		}
		base.transform.position += vector5;
	}

	public void setInitialPos(bool _bMoveFar = false)
	{
		base.transform.localPosition = new Vector3(base.transform.localPosition.x, 0f, base.transform.localPosition.z);
		m_vInitialPosition = base.transform.position + m_vOffset;
		if (_bMoveFar)
		{
			// Parks the pop-up far to the side, where it stays until a LateUpdate that has
			// children and no pending wait moves it back.
			base.transform.position += Vector3.right * 10000f;
		}
		m_bWait = true;
	}

	public void setInitialPos(Vector3 _vPos, bool _bMoveAlongCursor = true)
	{
		base.transform.localPosition = new Vector3(base.transform.localPosition.x, 0f, base.transform.localPosition.z);
		m_vInitialPosition = _vPos;
		if (m_bBaseUseMousePosition)
		{
			m_bUseMousePosition = _bMoveAlongCursor;
		}
		m_bWait = true;
	}
}
