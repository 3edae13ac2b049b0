/*
 * Decides each frame which CursorTarget the pointer is over and sends it hover enter/exit, click
 * and mouse-up events. It also chooses the hardware cursor texture and the gamepad cursor object
 * to show. update() first clears the cursor-state flags, then for the mouse finds a target through
 * getCurrentTarget and checkTarget, and compares it with last frame's target. LateUpdate() applies
 * the visuals, so setCursorForbid/Warning/Height/Shadow calls made after update() in the same
 * frame are the ones drawn. The screen position comes from the mouse, or from a stored position
 * while locked or using a gamepad. A stack of allow-lists can restrict which targets the sphere
 * cast may return.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using Rewired;

public class CursorManager : SceneSingleton<CursorManager>
{
	/// <summary>
	/// Radius of the sphere cast in checkTarget, so targets slightly off the exact pointer ray can
	/// still be hit; lockMousePosition also uses it for its debug circle.
	/// </summary>
	public float m_fCursorRadius = 0.1f;
	
	[SerializeField] public CursorMode m_oCursorMode = CursorMode.Auto;

	public bool m_bAlwaysDebug = false;

	[System.Serializable]
	public class Cursors
	{
		public Texture2D m_oCursorTxt = null;
		public Vector2 m_vMousePointOffset = new Vector2(0, 0);

		public void setCursor() 
		{
			Instance.setCursor(m_oCursorTxt, m_vMousePointOffset);
		}
	}

	public Cursors m_oCursorDefault;
	public Cursors m_oCursorForbid;
	public Cursors m_oCursorWarning;
	public Cursors m_oCursorShadow;
	public Cursors m_oCursorHeight;
	public Cursors m_oCursorInfo;

	[Header("Gamepad")]
	public GameObject m_oGamepadCursorParent = null;
	public GameObject m_oGamepadCursorDefault = null;
	public GameObject m_oGamepadCursorWarning = null;
	public GameObject m_oGamepadCursorForbid = null;
	public GameObject m_oGamepadCursorShadow = null;
	public GameObject m_oGamepadCursorHeight = null;
	public GameObject m_oGamepadCursorInfo = null;
	
	private bool m_bCursorEnabled = true;
	private bool m_bForbidded = false;	//if active it wont allow any cursor to be active
	private bool m_bWarning = false;
	private bool m_bShadow = false;
	private bool m_bHeight = false;	// height sign

	/// <summary>
	/// While true in gamepad mode, update() moves the stored screen position through GameUtils
	/// every frame and keeps the gamepad cursor shown.
	/// </summary>
	private bool m_bGamepadNeedsFreeMouse = false;

	/// <summary>
	/// Hover target found this frame; m_oLastTarget holds last frame's, and comparing the two
	/// drives enter/exit events.
	/// </summary>
	[SerializeField] private CursorTarget m_oCurrentTarget = null;
	[SerializeField] private CursorTarget m_oLastTarget = null;
	[SerializeField] private CursorTarget m_oTargetClicked = null;
	/// <summary>
	/// Target under the pointer when accept was last pressed; mouse-up is only sent if the release
	/// happens over this same target.
	/// </summary>
	[SerializeField] private CursorTarget m_oLastTargetClicked = null;
	[SerializeField] private CursorTarget m_oTargetMouseUp = null;

	private bool m_bDragEnabled=true;
	private SelectableTarget m_oTargetBeingDragged = null;

	// locked position
	private Vector3 m_vCurrentScreenPosition = Vector3.zero;
	private bool m_bLocked = false;
	/// <summary>
	/// Time.time of the last lockMousePosition call; updateLocks compares it with the current
	/// frame's time, so a lock lasts only for the frame it was set in.
	/// </summary>
	private float m_lastLockedTimestamp = -1;

	private bool m_bDebug = false;
	private bool m_bLockedDebug = false;

	[SerializeField]
	private List<(int, List<CursorTarget>)> m_aoOnlyClickable = new List<(int, List<CursorTarget>)>();
	[SerializeField]
	private bool m_bOnlyAreAvailbleInListOnlyClickable = false;

	private bool IsForbidded { get { return m_bForbidded; } }
	public bool PreferOverlay { get; set; }
	public SelectableTarget TargetBeingDragged
	{
		get { return m_oTargetBeingDragged; }
		set { m_oTargetBeingDragged = value; }

	}

	public bool IsDragging
	{
		get { return m_oTargetBeingDragged != null; }
	}

	public static CursorTarget TargetCurrent { get => Instance.m_oCurrentTarget; set => Instance.m_oCurrentTarget = value; }
	public static CursorTarget TargetClicked { get => Instance.m_oTargetClicked; set => Instance.m_oTargetClicked = value; }
	public static CursorTarget getTargetMouseUp()
	{
		return Instance.m_oTargetMouseUp;
	}

	public bool isClicked(CursorTarget _oTarget)
	{
		// The null check makes isClicked(null) false even when nothing is clicked.
		return m_oTargetClicked != null && m_oTargetClicked == _oTarget;
	}

	public bool IsClicking => m_oTargetClicked != null;

	public bool DragEnabled
	{
		get => m_bDragEnabled;
		set => m_bDragEnabled = value;
	}

	List<(int, List<CursorTarget>)> get() => m_aoOnlyClickable;


	public void initialize()
	{
		Cursor.visible = true;
		Cursor.lockState = CursorLockMode.None;
		setDefaultCursor();
		setGamepadCursorVisibility(false);
		updateCursorVisuals();
	}

	private Texture2D m_oCursorLastTexture = null;
	/// <summary>
	/// Skips Cursor.SetCursor when the texture matches the last one set, so a new offset with the
	/// same texture is not applied.
	/// </summary>
	private void setCursor(Texture2D _oCursorTexture, Vector2 _vOffset)
	{
		if (_oCursorTexture == m_oCursorLastTexture)
		{
			return;
		}
		Cursor.SetCursor(_oCursorTexture, _vOffset, m_oCursorMode);
		m_oCursorLastTexture = _oCursorTexture;

	}
	public void debugCurrentTarget(bool _bSet)
	{
		Deb.log(Time.frameCount.ToString() + " CursorManager  " + DatabaseUtils.toString(_bSet));
		m_bDebug = _bSet;

	}
	/// <summary>
	/// Must be called each frame to keep the lock, because update() drops it once Time.time moves
	/// on.
	/// </summary>
	public void lockMousePosition(Vector3 _vScreenPosition)
	{
		m_bLocked = true;
		m_lastLockedTimestamp = Time.time;
		m_vCurrentScreenPosition = _vScreenPosition;
		SceneSingleton<Deb>.Instance.drawCircle(getCursorInFloor(), m_fCursorRadius, 8, Color.red, 5);
	}

	private void updateLocks()
	{ 
		// Time.time stays the same within a frame, so the lock holds only if lockMousePosition ran
		// in this frame before update().
		m_bLocked = m_lastLockedTimestamp == Time.time;
	}
	public override void update()
	{
		base.update();

		// Flags are cleared every frame; any cursor state has to be set again each frame to stay
		// visible.
		setDefaultCursor();

		updateLocks();

		if (m_bCursorEnabled == true)
        {
			// No raycasting happens in gamepad mode; targets there come from
			// setGamepadCursorTarget.
			if (RewiredManager.USING_GAMEPAD)
            {
				if(m_bGamepadNeedsFreeMouse)
                {
					GameUtils.setGamepadPosition(ref m_vCurrentScreenPosition);
					setGamepadCursorPosition(m_vCurrentScreenPosition);
				}

				setGamepadCursorVisibility(m_bGamepadNeedsFreeMouse);
            }
            else
            {
				if (m_bDragEnabled && m_oTargetBeingDragged != null)
				{

					((m_oTargetBeingDragged as Draggable))?.onDrag();
					((m_oTargetBeingDragged as ESelectable))?.drag();
				}

				// Clicked and mouse-up targets last one frame only, which lets other code read
				// them right after update().
				m_oTargetClicked = null;
				m_oTargetMouseUp = null;

				m_oCurrentTarget = getCurrentTarget();

				if (m_oCurrentTarget != null)
				{
					if (m_bDebug || m_bAlwaysDebug)
					{
						Deb.log(Time.frameCount.ToString() + " Cursor: Hover on target " + m_oCurrentTarget.gameObject.getParentNames());
					}
				}

				// Must run before m_oLastTarget is overwritten, or the exit/enter comparison would
				// see the same target twice.
				checkLastAndCurrentTarget(m_oCurrentTarget, m_oLastTarget);
				m_oLastTarget = m_oCurrentTarget;

				// Stored even when nothing is hovered, so pressing on empty space clears any
				// earlier press.
				if (GameUtils.acceptButton(true))
				{
					m_oLastTargetClicked = m_oCurrentTarget;
				}

				if (m_oCurrentTarget != null && GameUtils.acceptButton(true))
				{
					if (m_bDebug || m_bAlwaysDebug)
					{
						Deb.log(Time.frameCount.ToString() + " Cursor: Clicked on target " + m_oCurrentTarget.gameObject.getParentNames());
					}

					m_oTargetClicked = m_oCurrentTarget;

					m_oCurrentTarget.onMouseClick();
				}
				else if (Input.GetMouseButtonUp(0) ||
						 (!Input.GetMouseButton(0) && m_oTargetBeingDragged != null))
				{
					if (m_bDragEnabled && m_oTargetBeingDragged != null)
					{
						((m_oTargetBeingDragged as ESelectable))?.DragComponent.mouseUp();
					}

					if (m_oCurrentTarget != null && m_oLastTargetClicked == m_oCurrentTarget)
					{
						m_oTargetMouseUp = m_oCurrentTarget;
						m_oLastTargetClicked = null;
						m_oCurrentTarget.onMouseUp();
					}
				}
			}
		}

		// debugCurrentTarget(true) therefore logs for a single update, then switches itself off.
		if (m_bDebug)
		{
			debugCurrentTarget(false);
		}
	}

    /// <summary>
    /// Tries the management camera first. In combat, camping, store or the tower mode it then tries
    /// the combat camera, and finally a UI raycast.
    /// </summary>
    public CursorTarget getCurrentTarget()
    {
		CursorTarget oNew = null;

		Camera oCurrentCamera = SceneSingleton<GameplayManager>.Instance.m_oManagementCamera;
		oNew = checkTarget(oCurrentCamera);
		if (oNew == null)
        {
			if(StateMachineSingleton<CombatManager>.Instance.isInCombat()
				|| SceneSingleton<GameplayManager>.Instance.isCamping()
				|| SceneSingleton<GameplayManager>.Instance.isInStore()
				|| SceneSingleton<GameplayManager>.Instance.m_bInXanderTower)
            {
				Camera oCombatCamera = SceneSingleton<GameplayManager>.Instance.m_oCombatCamera;
				oNew = checkTarget(oCombatCamera);
			}
			
		}

		// With PreferOverlay an enabled UI target replaces a world target; if the UI raycast finds
		// none, the world target is kept.
		if(oNew == null || PreferOverlay)
        {
			PointerEventData currentPos = ScreenPosToPointerData(getScreenCursorPosition());
			List<RaycastResult> aResults = new List<RaycastResult>();
			EventSystem.current.RaycastAll(currentPos, aResults);

			// The first result with an enabled CursorTarget wins, in the order
			// EventSystem.RaycastAll sorts its results.
			foreach (RaycastResult oResult in aResults)
			{
				CursorTarget oOverlay = oResult.gameObject.GetComponent<CursorTarget>();
				if (oOverlay != null)
				{
					if(oOverlay.isEnabled())
                    {
						oNew = oOverlay;
						break;

					}
				}
			}
		}
		

		return oNew;

	}

	public void checkLastAndCurrentTarget(CursorTarget _oCurrent, CursorTarget _oLast)
    {

		if (_oCurrent != _oLast)
		{
			// Two different objects that share an ID count as the same target, so moving between
			// them sends no exit/enter events.
			if (_oCurrent == null || _oLast == null || _oCurrent.ID != _oLast.ID)
			{
				if (_oLast != null)
				{
					_oLast.onMouseExit();
				}

				if (_oCurrent != null)
				{
					_oCurrent.onMouseEnter();
				}
			}
		}
	}

	void LateUpdate()
	{
		updateCursorVisuals();
	}

	/// <summary>
	/// Gamepad code supplies the target directly, and the same enter/exit comparison runs as for
	/// the mouse.
	/// </summary>
	public void setGamepadCursorTarget(CursorTarget _oTarget)
    {
		m_oCurrentTarget = _oTarget;
		checkLastAndCurrentTarget(m_oCurrentTarget, m_oLastTarget);
		m_oLastTarget = _oTarget;

	}

	public PointerEventData ScreenPosToPointerData(Vector2 screenPos)
    {
		var item = new PointerEventData(EventSystem.current);
		item.position = screenPos;
		return item;
    }

	/// <summary>
	/// A lower m_iPriority wins, and ties go to the nearer hit. Example: priority 1 at distance 10
	/// beats priority 2 at distance 3. fClosest only changes when a candidate is accepted, so
	/// filtered hits do not affect later distance checks.
	/// </summary>
	public CursorTarget checkTarget(Camera _oCamera)
	{
		float fClosest = float.MaxValue;
		CursorTarget oRet = null;

		RaycastHit[] raycastHits = Physics.SphereCastAll(_oCamera.ScreenPointToRay(getScreenCursorPosition()), m_fCursorRadius,
												   float.MaxValue, Layers.ms_maskSelectable);

		for (int i = 0; i < raycastHits.Length; i++)
		{
			CursorTarget oTarget = raycastHits[i].collider.GetComponent<CursorTarget>();
			if (oTarget != null && oTarget.isEnabled())
			{
				if (oRet == null
						|| oTarget.m_iPriority < oRet.m_iPriority
						|| (oTarget.m_iPriority == oRet.m_iPriority
							 && raycastHits[i].distance < fClosest))
				{
					// Always-accessible targets bypass the allow-list entirely.
					if (!oTarget.m_bAlwaysAccessible)
					{
						if (!Utils.isNullOrEmpty(m_aoOnlyClickable) || m_bOnlyAreAvailbleInListOnlyClickable)
						{
							if (Utils.isNullOrEmpty(m_aoOnlyClickable))
							{
								continue;
							}
							else
							{
								List<CursorTarget> aCursorTargetAvailables = m_aoOnlyClickable[m_aoOnlyClickable.Count - 1].Item2;

								if (!aCursorTargetAvailables.Contains(oTarget))
								{
									// As we can't click this it will be invisable to us
									continue;
								}

							}

						}

					}
					fClosest = raycastHits[i].distance;
					oRet = oTarget;
				}
			}
		}

		return oRet;
	}

	/// <summary>
	/// Like getCurrentTarget but without the tower mode or the UI pass. The combat-camera fallback
	/// depends on the stored m_oCurrentTarget being null, and when taken it replaces the management
	/// result.
	/// </summary>
	public CursorTarget checkAndGetTarget()
	{
		
		CursorTarget oNew = null;

		
		Camera oCurrentCamera = SceneSingleton<GameplayManager>.Instance.m_oManagementCamera;		
		oNew = checkTarget(oCurrentCamera);
		
		if (m_oCurrentTarget == null)
		{
			if (StateMachineSingleton<CombatManager>.Instance.isInCombat()
				|| SceneSingleton<GameplayManager>.Instance.isCamping()
				|| SceneSingleton<GameplayManager>.Instance.isInStore())

            {
				Camera oCombatCamera = SceneSingleton<GameplayManager>.Instance.m_oCombatCamera;
				oNew = checkTarget(oCombatCamera);
			}
		}

		return oNew;
		
	}

	/// <summary>
	/// Forbid beats warning, warning beats height, height beats shadow, otherwise the default is
	/// shown.
	/// </summary>
	private void updateCursorVisuals()
	{
		if (IsForbidded)
		{
			setGamepadVisual(m_oGamepadCursorForbid);
			m_oCursorForbid.setCursor();
		}
		else if (m_bWarning)
		{
			setGamepadVisual(m_oGamepadCursorWarning);
			m_oCursorWarning.setCursor();
		}
		else if (m_bHeight)
		{
			setGamepadVisual(m_oGamepadCursorHeight);
			m_oCursorHeight.setCursor();
		}
		else if (m_bShadow)
		{
			setGamepadVisual(m_oGamepadCursorShadow);
			m_oCursorShadow.setCursor();
		}
		else
		{
			setGamepadVisual(m_oGamepadCursorDefault);
			m_oCursorDefault.setCursor();
		}
	}

	public void setDefaultCursor()
	{
		m_bForbidded = false;
		m_bWarning = false;
		m_bShadow = false;
		m_bHeight = false;
	}

	public void setCursorForbid()
	{

			// Set without checking other flags; since forbid is tested first in
			// updateCursorVisuals, it wins even if other states were set earlier.
			m_bForbidded = true;

	}

	/// <summary>
	/// Ignored once forbid is set in this frame.
	/// </summary>
	public void setCursorHeight()
	{
		if (!IsForbidded)
		{
			m_bHeight = true;

		}
	}

	public void setCursorShadow()
	{
		if (!IsForbidded)
		{
			m_bShadow = true;

		}
	}

	public void setCursorWarning()
	{
		if (!IsForbidded)
		{
			m_bWarning = true;

		}
	}

	public void setCursorEnabled(bool _bCursorEnabled, bool _bResetTargets = false)
	{
		m_bCursorEnabled = _bCursorEnabled;
		if (_bResetTargets)
		{
			resetTargets();
		}
	}

	/// <summary>
	/// Only the switch from off to on seeds the position from _vScreenPos and shows the cursor;
	/// outside gamepad mode nothing changes.
	/// </summary>
	public void setGamepadCursorEnabled(bool _bCursorEnabled, Vector3 _vScreenPos = new Vector3())
	{
		if(RewiredManager.USING_GAMEPAD)
        {
			if(!m_bGamepadNeedsFreeMouse & _bCursorEnabled)
            {
				m_vCurrentScreenPosition = _vScreenPos;
				GameUtils.setGamepadPosition(ref m_vCurrentScreenPosition);
				setGamepadCursorPosition(m_vCurrentScreenPosition);
				setGamepadCursorVisibility(true);

			}

			m_bGamepadNeedsFreeMouse = _bCursorEnabled;
		}

	}

	/// <summary>
	/// The clicked target also gets onMouseExit; m_oLastTarget is left as it was.
	/// </summary>
	public void resetTargets()
	{
		if (m_oCurrentTarget != null)
		{
			m_oCurrentTarget.onMouseExit();
		}

		if (m_oTargetClicked != null)
		{
			m_oTargetClicked.onMouseExit();
		}

		if (m_bDebug)
		{
			Deb.log(Time.frameCount.ToString() + " CursorManager clear targetClicked");
		}

		m_oCurrentTarget = null;
		m_oTargetClicked = null;

	}

	/// <summary>
	/// Casts from the combat camera against scene layers and returns the hit's x and z; with no hit
	/// it returns (0, 0).
	/// </summary>
	public Vector2 getCursorInFloor()
	{
		Vector3 vPosition = Vector3.zero;
		RaycastHit oHit;
		if (Physics.Raycast(SceneSingleton<GameplayManager>.Instance.m_oCombatCamera.ScreenPointToRay( getScreenCursorPosition()), out oHit, float.MaxValue, Layers.ms_maskScene))
		{
			vPosition = oHit.point;
		}

		return vPosition.xz();
	}

	public Vector3 getCameraCursorPosition(bool _bCombatCamera = false)
	{
		// The z of this position is used by ScreenToWorldPoint as the distance from the camera.
		Vector3 vScreenPosition = getScreenCursorPosition();
		if(_bCombatCamera)
        {
			return SceneSingleton<GameplayManager>.Instance.m_oCombatCamera.ScreenToWorldPoint(vScreenPosition);
		}
		return SceneSingleton<GameplayManager>.Instance.m_oManagementCamera.ScreenToWorldPoint(vScreenPosition);
	}

	public Vector3 getScreenCursorPosition()
	{
		Vector3 vRet;

		// Gamepad mode always reads the stored position, never the mouse.
		if (m_bLocked || m_bLockedDebug || RewiredManager.USING_GAMEPAD)
		{
			vRet = m_vCurrentScreenPosition;
		}
		else
		{
			vRet = Input.mousePosition;
		}

		return vRet;
	}

	/// <summary>
	/// Resolves the clicked target's selectable object to the GameEntity on it or on its parents;
	/// null when nothing is clicked.
	/// </summary>
	public static GameEntity getClickedGameEntity()
	{
		if(Instance.m_oTargetClicked!=null && 
			Instance.m_oTargetClicked.m_goSelectableTarget != null)
        {
			return Instance.m_oTargetClicked.m_goSelectableTarget.GetComponentInParent<GameEntity>();
		}
		return null;
	}
	public static GameEntity getCurrentHoveredGameEntity()
	{
		if (TargetCurrent != null && TargetCurrent.m_goSelectableTarget != null)
        {
			return TargetCurrent.m_goSelectableTarget.GetComponentInParent<GameEntity>();
		}
		return null;
	}
	/// <summary>
	/// Returns null when the clicked object has no ItemVisual or its item is not Equipment.
	/// </summary>
	public static Equipment getClickedEquipment()
	{
		if (Instance.m_oTargetClicked != null &&
			Instance.m_oTargetClicked.m_goSelectableTarget != null)
		{
			ItemVisual oItemVis = Instance.m_oTargetClicked.m_goSelectableTarget.GetComponent<ItemVisual>();
			if (oItemVis == null)
			{
				return null;
			}

			return oItemVis.m_oItem as Equipment;
		}
		return null;
	}

	public static GameEntity getLastHoveringEntity()
    {
		if (Instance.m_oLastTarget != null
			&& Instance.m_oLastTarget.m_goSelectableTarget != null)
        {
			return Instance.m_oLastTarget.m_goSelectableTarget.GetComponentInParent<GameEntity>();
		}

		return null;
    }
	public static GameEntity getCurrentHoveringEntity()
	{
		if (Instance.m_oCurrentTarget != null
			&& Instance.m_oCurrentTarget.m_goSelectableTarget != null)
		{
			return Instance.m_oCurrentTarget.m_goSelectableTarget.GetComponentInParent<GameEntity>();
		}

		return null;
	}

	/// <summary>
	/// Clears targets without sending exit events.
	/// </summary>
	public void unloadLevel()
	{
		m_oCurrentTarget = null;
		m_oLastTarget = null;
	}

	/// <summary>
	/// The hardware cursor is hidden while the gamepad is active, and targets are reset so no hover
	/// carries over between input modes.
	/// </summary>
	public void setGamepad(bool _bActive)
	{
		Cursor.visible = !_bActive;
		resetTargets();

		if (!_bActive)
		{
			setGamepadCursorVisibility(false);
		}
	}

	public void setGamepadVisual(GameObject _oObj)
	{
		// Exactly one listed object stays active when _oObj matches one of them; any other value
		// turns all five off.
		m_oGamepadCursorDefault.SetActive(_oObj == m_oGamepadCursorDefault);
		m_oGamepadCursorWarning.SetActive(_oObj == m_oGamepadCursorWarning);
		m_oGamepadCursorForbid.SetActive(_oObj == m_oGamepadCursorForbid);
		m_oGamepadCursorShadow.SetActive(_oObj == m_oGamepadCursorShadow);
		m_oGamepadCursorHeight.SetActive(_oObj == m_oGamepadCursorHeight);
	}

	private void setGamepadCursorVisibility(bool _bVisible)
	{
	}

	public void setGamepadCursorPosition(Vector2 _vWorldPositionXZ)
    {
		m_oGamepadCursorParent.transform.position = GameUtils.getPositionInCamera(_vWorldPositionXZ.toVector3xy(), true);
	}

	public void setUseOnlyClickable(bool _bActive)
    {
		m_bOnlyAreAvailbleInListOnlyClickable = _bActive;
    }
	/// <summary>
	/// Pushes a new allow-list; it becomes the one checkTarget uses until removed.
	/// </summary>
	public void addOnlyTargetAvailable(int _iID, List<CursorTarget> _aoTarget)
    {
		m_aoOnlyClickable.Add((_iID, _aoTarget));
	}

	public void removeOnlyTargetAvailable(int _iID)
	{
		// Searching from the end removes only the newest entry with this id, so an older entry
		// with the same id stays.
		for(int i = m_aoOnlyClickable.Count - 1; i>=0; --i)
        {
			if(m_aoOnlyClickable[i].Item1 == _iID)
            {
				m_aoOnlyClickable.RemoveAt(i);
				return;
            }
        }
     
	}
}
