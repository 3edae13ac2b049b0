/*
 * Fills slot containers with skill visuals for the team screen's selected entity, both on the
 * GameEntitySelected event and on activation when something is already selected. A crystal shows
 * the permanent and jewel roots, with equipped runes and obtained rewards. Any other entity shows
 * the combat and campfire roots. addRewards reuses the existing child slots in order and clones
 * the first child when it runs out. A shared ref index lets initial and obtained rewards fill one
 * combat container one after another.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class CharacterSkillDisplayComponent : Behavior
{
	[SerializeField] private Transform m_oCombatSkillsContainer = null;
	[SerializeField] private Transform m_oCampfireSkillsContainer = null;
	[SerializeField] private Transform m_oPermanentSkillsContainer = null;
	[SerializeField] private Transform m_oJewelsContainer = null;

	[SerializeField] private GameObject m_oSkillsCombat = null;
	[SerializeField] private GameObject m_oSkillsJewel = null;
	[SerializeField] private GameObject m_oCampingSkillsRoot = null;
	[SerializeField] private GameObject m_oPermanentSkillsRoot = null;

	//------------------------------------------------------------------------
	public override void activate()
    {
        base.activate();
		Singleton<EventManager>.Instance.StartListening("GameEntitySelected", onSelectCharacter);

		// Covers the case where an entity was selected before this component was activated and the
		// event was missed.
		if (SceneSingleton<ManagementUI>.Instance.m_oTeamScreen.getSelectedGameEntity() != null)
		{
			onSelectCharacter();
		}
	}

	public override void deactivate()
    {
        base.deactivate();
		Singleton<EventManager>.Instance.StopListening("GameEntitySelected", onSelectCharacter);
	}

	//------------------------------------------------------------------------/
	public void showSkills(GameEntity _oActor)
	{
		// Crystals are the only entities that use the permanent and jewel layout.
		bool bPermanent = _oActor.isCrystal();

		m_oPermanentSkillsRoot.SetActive(bPermanent);
		m_oCampingSkillsRoot.SetActive(!bPermanent);

		m_oSkillsCombat.SetActive(!bPermanent);
		m_oSkillsJewel.SetActive(bPermanent);

		//Hide all containers children
		hideSkills(m_oCombatSkillsContainer);
		hideSkills(m_oCampfireSkillsContainer);
		hideSkills(m_oPermanentSkillsContainer);

		//Initial skills
		int iSkillIndex = 0;
		// The index is not reset after this call for non-crystals, so obtained skills continue
		// after the initial ones in the same container.
		addRewards(_oActor.m_oCharacter.getInitialRewards(), ref iSkillIndex, m_oCombatSkillsContainer, _oActor);

		if (_oActor.isCrystal())
        {
			// Each crystal container gets its own count starting at slot 0.
			iSkillIndex = 0;
			addRewards(SceneSingleton<GameCommon>.Instance.getAllEquippedRunes().ToList<ILevelUpReward>(), ref iSkillIndex, m_oPermanentSkillsContainer, _oActor);
			iSkillIndex = 0;
			addRewards(_oActor.m_oCharacter.getObtainedRewards(), ref iSkillIndex, m_oJewelsContainer, _oActor);
		}
		else
        {
			//Obtained skills
			addRewards(_oActor.m_oCharacter.getObtainedRewards(), ref iSkillIndex, m_oCombatSkillsContainer, _oActor);
		}

		//Campfire skills
		iSkillIndex = 0;
		// Campfire skills are added for every entity, crystals included, though their root is
		// hidden for crystals.
		addRewards(_oActor.m_oSkills.m_aoInitialCampfireSkills.getRewards(), ref iSkillIndex, m_oCampfireSkillsContainer, _oActor);
	}

	//------------------------------------------------------------------------/
	private void hideSkills(Transform _oContainer)
	{
		for (int i = 0; i < _oContainer.childCount; i++)
		{
			_oContainer.GetChild(i).gameObject.SetActive(false);
		}
	}

	//------------------------------------------------------------------------/
	private void addRewards(List<ILevelUpReward> _aoRewards, ref int _iCurrentSkillIndex, Transform _oContainer, GameEntity _oE)
	{
		// Remembered so the trailing hide loop starts after this call's slots.
		int iInitialIndex = _iCurrentSkillIndex;
		for (int i = 0; i < _aoRewards.Count; i++)
		{
			ILevelUpReward oReward = _aoRewards[i];

			// ---------------------------------------------//
			//	No mostrar los skills y pasivas con bHideInManagament
			Skill oSkillReward = oReward as Skill;
			if (oSkillReward != null && oSkillReward.m_bHideInManagement) { continue; }

			PassiveSkill oPasiveReward = oReward as PassiveSkill;
			if (oPasiveReward != null && oPasiveReward.m_bHideInManagement) { continue; }

			// ---------------------------------------------//

			if (_iCurrentSkillIndex >= _oContainer.childCount)
			{
				// Clones child 0 as a template, so every container needs at least one child.
				Utils.clone(_oContainer.GetChild(0).gameObject, _oContainer, true);
			}

			Transform oSkillContainer = _oContainer.GetChild(_iCurrentSkillIndex++);

			// Adds LevelUpItem only when it is missing, so reused slots are not given a second
			// copy.
			if (oSkillContainer.GetComponent<LevelUpItem>() == null)
			{
				oSkillContainer.gameObject.AddComponent<LevelUpItem>();
			}

			oSkillContainer.gameObject.SetActive(true);
			oSkillContainer.GetComponent<SkillVisual>().initializeReward(oReward);
			GameUtils.setSkillOwner(oReward, _oE, _oE);

			oSkillContainer.GetComponent<LevelUpItem>().setInfo(oReward);
		}

		//Hide skills
		for (int i = iInitialIndex + _aoRewards.Count; i < _oContainer.childCount; i++)
		{
			_oContainer.GetChild(i).gameObject.SetActive(false);
		}
	}

	//------------------------------------------------------------------------/
	private void onSelectCharacter()
	{
		showSkills(SceneSingleton<ManagementUI>.Instance.m_oTeamScreen.getSelectedGameEntity());
	}
}
