/*
 * A replay step that cancels a skill, finding it through the StepTarget index stored when the
 * action was recorded.
 */
using UnityEngine;

namespace RiftAnalytics {
	[System.Serializable]
	public class CancelSkillAction : Action {
		[SerializeField]
		private int m_iStepTargetIndex;

		public CancelSkillAction(StepTarget _oStepTarget) {
			this.m_iStepTargetIndex = Utils.indexOf(_oStepTarget.m_oSkill.GetComponentsInChildren<StepTarget>(), _oStepTarget);
		} // constructor

		/// <summary>
		/// Leaves m_iStepTargetIndex at 0, which selects the first StepTarget.
		/// </summary>
		public CancelSkillAction() {} // constructor

		public override bool doAction() {
			base.doAction();

			// In a campfire, real or simulated, the campfire's current skill is used. Otherwise
			// the first follower of the selected actor that has an active skill is used, and the
			// selected actor's own active skill is the fallback.
			Skill oSkill = null;
			if (isSimulatingCampfire() || Campfire.Instance.isInCampfire()) {
				oSkill = Campfire.Instance.CurrentSkill;
			} else {
				for (int i = 0; i < CombatManager.Instance.getCurrentTeam().getSelectedActor().m_aoCurrentFollowersAdded.Count; ++i) {
					GameEntity o = CombatManager.Instance.getCurrentTeam().getSelectedActor().m_aoCurrentFollowersAdded[i];
					if (Utils.isNull(oSkill) && o.m_oSkills.m_oActiveSkill != null) {
						oSkill = o.m_oSkills.m_oActiveSkill;
						break;
					}
				} // for

				if (Utils.isNull(oSkill)) {
					oSkill = CombatManager.Instance.getCurrentTeam().getSelectedActor().m_oSkills.m_oActiveSkill;
				}
			}

			oSkill.GetComponentsInChildren<StepTarget>()[this.m_iStepTargetIndex].m_oSkill.cancelSkill();
			return true;
		}

		private bool isSimulatingCampfire() {
			return CombatReplayManager.Instance.IsSimulatingCampfire;
		}
	}
}
