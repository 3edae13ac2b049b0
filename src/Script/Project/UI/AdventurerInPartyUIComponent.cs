/*
 * Holds one party slot's character visual and cursor target, and plays the configured HOC event
 * objects when the slot is added or removed.
 */
using UnityEngine;
using TMPro;

public class AdventurerInPartyUIComponent : MonoBehaviour
{
	[SerializeField]
	private CharacterInUI m_oCharacterInUI = null;
	[SerializeField]
	private CursorTarget m_oCursorTarget = null;

	[SerializeField]
	private GameObject m_oOnRemove = null;
	[SerializeField]
	private GameObject m_oOnAdd = null;


	public void onRemove()
    {
		HOCUtils.playHOCEvents(m_oOnRemove);
    }

	public void onAdd()
    {
		HOCUtils.playHOCEvents(m_oOnAdd);
    }

	public CharacterInUI CharacterInUI { get { return m_oCharacterInUI; } }
	public CursorTarget CursorTarget { get { return m_oCursorTarget; } }
	/// <summary>
	/// Reads activeSelf on the character visual, so a parent being inactive does not change the
	/// result.
	/// </summary>
	public bool IsActive { get { return m_oCharacterInUI.gameObject.activeSelf; } }
}
