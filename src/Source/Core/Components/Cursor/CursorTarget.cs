/*
 * Marks an object the cursor manager can hover and click. It forwards enter, exit, click and
 * mouse-up to a SelectableTarget on a linked object and plays configured HOC event objects. An
 * enabled flag gates every callback, and isEnabled combines it with the component's own enabled
 * state when the manager picks targets. An ID, random unless preset, lets the manager treat
 * components sharing an ID as one target. The component also registers with an
 * AddOnlyClickableCursorTargetChilds above it and keeps a BoxCollider sized to its TMP text.
 */
using UnityEngine;
using TMPro;

public class CursorTarget : MonoBehaviour
{
	public GameObject m_goSelectableTarget;
	/// <summary>
	/// Lower values win in the manager's sphere-cast selection.
	/// </summary>
	public int m_iPriority = 0;
	/// <summary>
	/// When true, the manager's only-clickable lists never hide this target.
	/// </summary>
	public bool m_bAlwaysAccessible = false;

	[Header("if enabled")]
	public GameObject m_oOnCursorEnter;
	public GameObject m_oOnCursorExit;
	public GameObject m_oOnCursorClick;
	public GameObject m_oOnCursorDisable;

	[Header("if disabled")]
	public GameObject m_oOnCursorEnterDisabled;

	protected SelectableTarget m_oSelectableTarget = null;

	private bool m_bEnabled = true;

	private int m_iID = -1;

	private BoxCollider m_oBoxCollider = null;
	private TMP_Text m_oText = null;

	public int ID
	{
		get => m_iID;
		set => m_iID = value;
	}

	public void setID(int i)
	{
		ID = i;
	}

	/// <summary>
	/// A random ID is drawn only when none was set, so an ID given through setID before Awake is
	/// kept.
	/// </summary>
	protected virtual void Awake()
	{
		// Set ID
		if (ID == -1)
		{
			setID(RandomUtils.getInt(message: "[CursorTarget] ID"));
		}

		// Set Selectable Target
		if (m_goSelectableTarget != null)
		{
			m_oSelectableTarget = m_goSelectableTarget.GetComponent<SelectableTarget>();
		}

		m_oBoxCollider = GetComponent<BoxCollider>();
		m_oText = GetComponent<TMP_Text>();
		if (m_oBoxCollider != null && m_oText != null)
		{
			// Subscribes only when both a collider and text exist, since onTextChanged resizes one
			// from the other.
			TMPro_EventManager.TEXT_CHANGED_EVENT.Add(onTextChanged);
		}
	}

	private void OnDestroy()
	{
		TMPro_EventManager.TEXT_CHANGED_EVENT.Remove(onTextChanged);
	}

	public void setSelectableTarget(GameObject _oTarget)
	{
		m_goSelectableTarget = _oTarget;
		if (_oTarget == null)
		{
			m_oSelectableTarget = null;
			return;
		}

		m_oSelectableTarget = m_goSelectableTarget.GetComponent<SelectableTarget>();
	}

	public void disableWithoutPlayingEvents()
	{
		m_bEnabled = false;
	}

	public void enableWithoutPlayingEvents()
	{
		m_bEnabled = true;
	}

	public virtual void disable()
	{
		if (m_oOnCursorDisable != null)
		{
			HOCUtils.playHOCEvents(m_oOnCursorDisable);
		}

		m_bEnabled = false;
	}

	/// <summary>
	/// If this is the hovered target it replays enter events; otherwise it plays exit events unless
	/// told not to, so visuals match the hover state on re-enable.
	/// </summary>
	public virtual void enable(bool _bIgnoreOnCursorExit = false)
	{
		if (CursorManager.TargetCurrent == this)
		{
			if (m_oOnCursorEnter != null)
			{
				HOCUtils.playHOCEvents(m_oOnCursorEnter);
			}
		}
		else if (!_bIgnoreOnCursorExit)
		{
			if (m_oOnCursorExit != null)
			{
				HOCUtils.playHOCEvents(m_oOnCursorExit);
			}
		}

		m_bEnabled = true;
	}

	/// <summary>
	/// Registers with the nearest AddOnlyClickableCursorTargetChilds, including inactive ones, and
	/// replays disable events if the flag was off while inactive.
	/// </summary>
	private void OnEnable()
	{
		AddOnlyClickableCursorTargetChilds oTargets = GetComponentInParent<AddOnlyClickableCursorTargetChilds>(true);

		if (oTargets != null)
		{
			oTargets.addCursorTarget(this);
		}

		if (!m_bEnabled)
		{
			disable();
		}
	}

	private void OnDisable()
	{
		AddOnlyClickableCursorTargetChilds oTargets = GetComponentInParent<AddOnlyClickableCursorTargetChilds>(true);

		if (oTargets != null)
		{
			oTargets.removeCursorTarget(this);
		}
	}

	/// <summary>
	/// Registers with the new parent's collector; no removal from the old one happens here.
	/// </summary>
	private void OnTransformParentChanged()
	{
		AddOnlyClickableCursorTargetChilds oTargets = GetComponentInParent<AddOnlyClickableCursorTargetChilds>(true);

		if (oTargets != null)
		{
			oTargets.addCursorTarget(this);
		}
	}

	public virtual bool onMouseEnter()
    {
		if (m_bEnabled == false) return false;

        if (m_bEnabled)
		{
			if (m_oOnCursorEnter != null)
			{
				HOCUtils.playHOCEvents(m_oOnCursorEnter);
			}

            if (m_oSelectableTarget!=null)
            {
				m_oSelectableTarget.mouseEnter();
			}
			
		}
		else
		{
			if (m_oOnCursorEnterDisabled != null)
			{
				HOCUtils.playHOCEvents(m_oOnCursorEnterDisabled);
			}
		}

		return m_bEnabled;
	}

	public virtual bool onMouseExit()
	{
		if (m_bEnabled == false) return false;

		if (m_bEnabled)
		{
			if (m_oOnCursorExit != null)
			{
				HOCUtils.playHOCEvents(m_oOnCursorExit);
			}

			if (m_oSelectableTarget != null)
			{
				m_oSelectableTarget.mouseExit();
			}
		
		}
		return m_bEnabled;
	}

	public virtual bool onMouseClick()
	{
		if (m_bEnabled == false) return false;

		if (m_bEnabled)
		{
			if (m_oOnCursorClick != null)
			{
				HOCUtils.playHOCEvents(m_oOnCursorClick);
			}

			if (m_oSelectableTarget != null)
			{
				m_oSelectableTarget.mouseClick();
			}
			
		}
		return m_bEnabled;
	}

	/// <summary>
	/// Plays no HOC events, only forwards the release.
	/// </summary>
	public virtual bool onMouseUp()
    {
		if (m_bEnabled == false) return false;

		if (m_oSelectableTarget != null)
		{
			m_oSelectableTarget.mouseUp();
		}

		return true;
    }
	private bool IsSelectableTarget(GameObject _oGo)
	{
		if (_oGo == null)
		{
			return true;
		}

		return _oGo.GetComponent<SelectableTarget>() != null;
	}

	/// <summary>
	/// Every text change event fires this, so it checks that the sender is this text before fitting
	/// the collider to the text bounds.
	/// </summary>
	private void onTextChanged(object _o)
	{
		if (_o == (object)m_oText)
		{
			m_oBoxCollider.center = m_oText.bounds.center;
			m_oBoxCollider.size = m_oText.bounds.size;
		}
	}

	public bool isEnabled()
	{
		return m_bEnabled && enabled;
	}

	/// <summary>
	/// True only in the frame of the click, because the manager clears TargetClicked each
	/// mouse-mode update.
	/// </summary>
	public bool isClickedThisFrame()
    {
		return CursorManager.TargetClicked == this;
    }
}
