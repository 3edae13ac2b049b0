/*
 * Shows a title, a description and a portrait sprite for a pop-up; the texts are cleared on Awake,
 * and the description can be built up over several calls.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PopUpCurrentlyEquipped : MonoBehaviour
{
	public delegate string TranslationCallback();

	[SerializeField]
	private TextMeshProUGUI m_oTitle;

	[SerializeField]
	private TextMeshProUGUI m_oDescription;

	public Image m_oPortrait;

	private TranslationCallback m_oTitleTranslationCallback;

	private TranslationCallback m_oDescriptionTranslationCallback;

	private void Awake()
	{
		resetInfo();
	}

	public void setTitle(string _s)
	{
		m_oTitle.text = _s;
	}

	public void setDescription(string _s, bool _bReset = false)
	{
		// Without _bReset the text is appended, so a new description needs _bReset true or a prior
		// resetInfo.
		if (_bReset)
		{
			m_oDescription.text = _s;
		}
		else
		{
			m_oDescription.text += _s;
		}
	}

	public void resetInfo()
	{
		m_oTitle.text = "";
		m_oDescription.text = "";
	}

	public void setPortrait(Sprite _oSprite)
	{
		m_oPortrait.sprite = _oSprite;
	}
}
