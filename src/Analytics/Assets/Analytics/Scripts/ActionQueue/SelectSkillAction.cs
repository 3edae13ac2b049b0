/*
 * Records a skill selection as two indices, the performer's position in the combat manager's
 * entity list and the skill's position in that performer's skill list, then replays it through the
 * campfire or combat flow. The constructor resolves both indices by ID matching. doAction rebuilds
 * the objects from the list that matches the current mode, and outside the campfire it first
 * switches the selected actor when needed. isValid reports whether both lookups succeeded.
 */
using System;
using UnityEngine;

namespace RiftAnalytics
{

	[Serializable]
	public class SelectSkillAction : Action
	{
		[SerializeField] int m_iPerformerIndex;
		[SerializeField] int m_iSkillIndex;

		public SelectSkillAction(GameEntity _oPerformer, Skill _oSkill) : base()
		{
			try
			{
				identifyPerformer(_oPerformer);
				identifySkill(_oPerformer, _oSkill);
			}
			catch (Exception l_oException)
			{
				Debug.LogError("[Analytics] Error when trying to identify selected skill. [Error, " + l_oException.Message + "]" + string.Format("[GameLocation, {0}] ", SceneSingleton<GameplayManager>.Instance.getGameLocation()));
			}

		}

		/// <summary>
		/// Linear search by InstanceID in which the first match wins; the index stays -1 when the
		/// performer is not among the combat manager's entities.
		/// </summary>
		private void identifyPerformer(GameEntity _oPerformer)
		{
			m_iPerformerIndex = -1;

			GameEntity[] l_aoGameEntities = StateMachineSingleton<CombatManager>.Instance.getAllEntities().ToArray();
			for (int i = 0; i < l_aoGameEntities.Length; i++)
			{
				if (_oPerformer.InstanceID == l_aoGameEntities[i].InstanceID)
				{
					m_iPerformerIndex = i;
					return;
				}
			}
		}

		private void identifySkill(GameEntity _oPerformer, Skill _oSkill)
		{
			m_iSkillIndex = -1;

			Skill[] l_aoSkills;

			// A crystal in the campfire picks from the campfire's generic skills instead of its
			// own, so the stored index refers to that list.
			if (SceneSingleton<Campfire>.Instance.isInCampfire() && _oPerformer.isCrystal())
			{
				l_aoSkills = SceneSingleton<Campfire>.Instance.m_aoGenericSkills.ToArray();
			}
			else
			{
				l_aoSkills = _oPerformer.m_oSkills.getSkills().ToArray();
			}

			for (int i = 0; i < l_aoSkills.Length; i++)
			{
				if (_oSkill.ID == l_aoSkills[i].ID)
				{
					m_iSkillIndex = i;
					return;
				}
			}
		}

		public SelectSkillAction() { }

		private bool isSimulatingCampfire()
		{
			return SceneSingleton<CombatReplayManager>.Instance.IsSimulatingCampfire;
		}

		public override bool doAction()
		{
			base.doAction();

			// An unresolved skill makes the replay do nothing while still returning true.
			if (m_iSkillIndex == -1)
				return true;

			GameEntity performer;

			if (SceneSingleton<Campfire>.Instance.isInCampfire() && !isSimulatingCampfire())
			{
				performer = SceneSingleton<Campfire>.Instance.m_aoMembers[m_iPerformerIndex];
			}
			else
			{
				performer = StateMachineSingleton<CombatManager>.Instance.getAllEntities()[m_iPerformerIndex];
			}

			// Outside the campfire, a performer that isn't the selected actor is selected first
			// and the previous actor's previews are reset; returning false means no skill was
			// selected on this call.
			if (!SceneSingleton<Campfire>.Instance.isInCampfire() && performer != StateMachineSingleton<CombatManager>.Instance.getCurrentTeam().getSelectedActor())
			{
				GameEntity l_oPreviouslySelectedGameEntity = StateMachineSingleton<CombatManager>.Instance.getCurrentTeam().getSelectedActor();
				new SelectEntity(performer).doAction();
				if (l_oPreviouslySelectedGameEntity != null)
				{
					l_oPreviouslySelectedGameEntity.resetPreviews(true);
				}

				return false;
			}

			Skill l_oSkill;

			if (SceneSingleton<Campfire>.Instance.isInCampfire() && !isSimulatingCampfire())
			{
				l_oSkill = SceneSingleton<Campfire>.Instance.getCampfireSkills()[m_iSkillIndex];
			}
			else
			{
				l_oSkill = performer.m_oSkills.getSkills()[m_iSkillIndex];
			}

			// There are three modes. A simulated campfire sets and activates the skill directly,
			// and a live campfire goes through the matching campfire UI action. In combat the
			// skill goes to the plan state only when it is available; otherwise nothing happens.
			if (isSimulatingCampfire())
			{
				SceneSingleton<Campfire>.Instance.CurrentSkill = l_oSkill;

				StateMachineSingleton<CombatManager>.Instance.getCurrentTeam().setSelectedActor(performer);

				SceneSingleton<Campfire>.Instance.CurrentSkill.Performer.m_oSkills.activateSkill(l_oSkill);
			}
			else if (SceneSingleton<Campfire>.Instance.isInCampfire())
			{
				CampfireActionUI l_oCampfireActionUI = SceneSingleton<CombatUI>.Instance.m_aoCampfireActionsContainer[SceneSingleton<Campfire>.Instance.getHeroCampfireActionsIndex(performer)].m_aoCampfireActions[m_iSkillIndex];
				SceneSingleton<Campfire>.Instance.selectCampfireUIAction(l_oCampfireActionUI);
			}
			else if (l_oSkill.m_bAvailable)
			{
				performer.m_oMachine.getState("plan").GetComponent<EntityStatePlanHuman>().setSkill(l_oSkill);
			}

			return true;
		}

		public bool isValid()
		{
			return m_iPerformerIndex != -1 && m_iSkillIndex != -1;
		}
	}
}
