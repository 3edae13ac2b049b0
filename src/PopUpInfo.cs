/*
 * Gives a pop-up source an integer ID, which is random unless it was set before Awake, and
 * resolves which PopUpInfo acts as its master.
 */
using System;
using UnityEngine;

public class PopUpInfo : MonoBehaviour
{
	public PopUpInfo m_oMasterPopUpInfo;

	[NonSerialized]
	public bool m_bEnabled = true;

	public float m_fTimeToShowPopUpMouse;

	public float m_fTimeToShowPopUpGamepad = 0.5f;

	public Vector2 m_vGamepadOffset;

	/// <summary>
	/// -1 means no ID yet; Awake then draws one from RandomUtils.
	/// </summary>
	private int m_sID = -1;

	public int ID
	{
		get
		{
			return m_sID;
		}
		set
		{
			m_sID = value;
		}
	}

	private void Awake()
	{
		if (ID == -1)
		{
			setID();
		}
	}

	public void setID()
	{
		ID = RandomUtils.getInt(null, "[PopUpInfo] ID");
	}

	public PopUpInfo getMasterPopUpInfo()
	{
		// Falls back to this instance, so callers always get a non-null master.
		if (m_oMasterPopUpInfo != null)
		{
			return m_oMasterPopUpInfo;
		}
		return this;
	}
}
