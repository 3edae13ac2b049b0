/*
 * Shows one jewel skill slot. init stores the skill array, one entry per rarity, and shows the
 * first entry's icon. It also lights the first-use marker when saved progression lists this
 * skill's ID.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class JewelSkillUIComponent : MonoBehaviour
{
	[SerializeField]
	private Image m_oIcon;

	[SerializeField]
	private GameObject m_bFirstUseIcon;

	[SerializeField]
	private CursorTarget m_oTarget;

	private ILevelUpReward[] m_aoSkills;

	public PopupContainers m_oPopupContainer;

	public void init(ILevelUpReward[] _aoSkill, bool _bIsEquipped)
	{
		if (m_oPopupContainer == null)
		{
			// The popup container is created once from the PopUpManager template and reused on
			// later init calls.
			m_oPopupContainer = GameObject.Instantiate<PopupContainers>(SceneSingleton<PopUpManager>.Instance.m_oPopupContainerTemplate, transform);
		}
		m_aoSkills = _aoSkill;
		m_oIcon.sprite = m_aoSkills[0].getIcon();
		bool l_bFirstUse = DataManager.SaveDataProgression.m_asJewelSkillForFirstUse.Contains(ID);
		m_bFirstUseIcon.SetActive(l_bFirstUse);
		gameObject.SetActive(value: true);
	}

	public void deactivateFirstIcon()
	{
		m_bFirstUseIcon.SetActive(value: false);
	}

	public ILevelUpReward BaseReward
	{
		get
		{
			if (!Utils.isNullOrEmpty(m_aoSkills))
			{
				return m_aoSkills[0];
			}
			return null;
		}
	}

	public ILevelUpReward getReward(eSkillRarity _eRarity)
	{
		// Rarity maps to index rarity minus one, so enum value 1 reads the first entry; rarities
		// past the array's end return null.
		int l_iIndex = (int)(_eRarity - 1);
		if (l_iIndex >= m_aoSkills.Length)
		{
			return null;
		}
		return m_aoSkills[l_iIndex];
	}

	public string ID
	{
		get
		{
			Skill l_oSkill = m_aoSkills[0] as Skill;
			if (l_oSkill != null)
			{
				return l_oSkill.ID;
			}
			PassiveSkill l_oPassiveSkill = m_aoSkills[0] as PassiveSkill;
			if (l_oPassiveSkill != null)
			{
				return l_oPassiveSkill.ID;
			}
			return "";
		}
	}
}
