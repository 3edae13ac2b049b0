/*
 * A replay step that sets the target list of a skill's StepTarget to a single entity. The
 * performer and the target are stored as indices into the combat manager's entity list and are
 * matched by InstanceID, not by reference.
 */
using UnityEngine;

namespace RiftAnalytics {
  [System.Serializable]
	public class SelectGameEntityTargetAction : Action {
		[SerializeField]
		private int m_iPerformerIndex;
		[SerializeField]
		private int m_iEntityIndex;
		[SerializeField]
		private int m_iStepTargetIndex;

    public SelectGameEntityTargetAction(Skill _oSkill, GameEntity _oTarget, StepTarget _oStepTarget) {
			GameEntity[] asEntities = CombatManager.Instance.getAllEntities().ToArray();
			for (int i = 0; i < asEntities.Length; ++i) {
				if (this.m_iPerformerIndex != -1 && _oSkill.Owner.InstanceID == asEntities[i].InstanceID) {
					this.m_iPerformerIndex = i;
					break;
				}
			}

			// If the target's InstanceID matches no entity, its index keeps the default 0.
			for(int i = 0; i < asEntities.Length; ++i) {
				if(_oTarget.InstanceID == asEntities[i].InstanceID) {
					m_iEntityIndex = i;
					break;
				}
			} // for

			this.m_iStepTargetIndex = Utils.indexOf(_oStepTarget.m_oSkill.GetComponentsInChildren<StepTarget>(), _oStepTarget);
    } // constructor

		public SelectGameEntityTargetAction() { }

		public override bool doAction() {
			base.doAction();

			GameEntity oPerformer = CombatManager.Instance.getAllEntities()[this.m_iPerformerIndex];
			GameEntity oTarget = CombatManager.Instance.getAllEntities()[this.m_iEntityIndex];
			StepTarget oStepTarget = null;
			// In a campfire, real or simulated, the StepTarget comes from the campfire's current
			// skill, and the performer is looked up but not used for it. Otherwise the StepTarget
			// comes from the performer's active skill.
			if (isSimulatingCampfire() || Campfire.Instance.isInCampfire()) {
				oStepTarget = Campfire.Instance.CurrentSkill.GetComponentsInChildren<StepTarget>()[this.m_iStepTargetIndex];
			} else {
				oStepTarget = oPerformer.m_oSkills.m_oActiveSkill.GetComponentsInChildren<StepTarget>()[this.m_iStepTargetIndex];
			}
			oStepTarget.getIndividualTarget().setTargetsList(oTarget);

			return true;
		}

		private bool isSimulatingCampfire() {
			return CombatReplayManager.Instance.IsSimulatingCampfire;
		}
	}
}
