/*
 * Exposes a character display, its cursor target and the displayed entity. setLife builds the
 * visual entity for the given party data, passing true as the second argument.
 */
using UnityEngine;

public class RemoveCharacter : MonoBehaviour
{
	[SerializeField]
	private CharacterInUI m_oCharacterUI;
	[SerializeField]
	private CursorTarget m_oCursorTarget;

	public void setLife(PartyCharacterData _oChar)
	{
		m_oCharacterUI.createVisualEntity(_oChar, true);
	}

	public GameEntity Entity
	{
		get { return m_oCharacterUI.Entity; }
	}

	public CharacterInUI CharacterUI
	{
		get { return m_oCharacterUI; }
	}

	public CursorTarget Target
	{
		get { return m_oCursorTarget; }
	}
}
