/*
 * A replay step that applies a chosen custom attack position again for the selected actor's active
 * skill, finding its StepTarget by the index recorded at construction.
 */
using UnityEngine;

namespace RiftAnalytics {
  [System.Serializable]
	public class SelectCustomAttackPosition : Action {
		[SerializeField]
		private Vector2 m_vCursorPosition;

		[SerializeField]
		private int m_iStepTargetIndex;

		public SelectCustomAttackPosition(Vector2 _vCursorPosition, StepTarget _oStepTarget) {
			this.m_vCursorPosition = _vCursorPosition;
			this.m_iStepTargetIndex = Utils.indexOf(_oStepTarget.m_oSkill.GetComponentsInChildren<StepTarget>(), _oStepTarget);
		}

		public SelectCustomAttackPosition() { }

		public override bool doAction() {
			base.doAction();

			GameEntity oPerformer = CombatManager.Instance.getCurrentTeam().getSelectedActor();
			StepTarget oStepTarget = oPerformer.m_oSkills.m_oActiveSkill.GetComponentsInChildren<StepTarget>()[this.m_iStepTargetIndex];
			// The preview position is reset first. Then the attack direction is computed from the
			// cursor, the first target of the first individual target, and a path check built on
			// the StepTarget.
			oPerformer.resetPreviewPosition();
			PathfindingManager.Instance.CustomAttackDirection.handleCustomAttackDirection(this.m_vCursorPosition, oStepTarget.m_aoIndividualTargets[0].m_aoTargets[0], new IsPathValid(oStepTarget));
			return true;
		}
	}
}
