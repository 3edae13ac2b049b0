/*
 * A replay step that records a mouse position and which StepTarget of a skill was used. On replay
 * it applies that point again as a custom intermediate point on the selected actor's active skill.
 */
using UnityEngine;

namespace RiftAnalytics {
	public class AddIntermediatePointAction : Action {
		[SerializeField]
		private Vector2 m_vMousePosition;
		[SerializeField]
		private int m_iClosestSegmentIndex;
		[SerializeField]
		private int m_iStepTargetIndex;

		public AddIntermediatePointAction(Vector2 _vMousePosition, StepTarget _oStepTarget, int _iClosestSegmentIndex) {
			this.m_vMousePosition = _vMousePosition;
			this.m_iClosestSegmentIndex = _iClosestSegmentIndex;
			// The target is stored as its position among the skill's StepTarget children, so
			// replay needs the same child order.
			this.m_iStepTargetIndex = Utils.indexOf(_oStepTarget.m_oSkill.GetComponentsInChildren<StepTarget>(), _oStepTarget);
		}

		public override bool doAction() {
			base.doAction();

			StepTarget o = CombatManager.Instance.getCurrentTeam().getSelectedActor().m_oSkills.m_oActiveSkill.GetComponentsInChildren<StepTarget>()[this.m_iStepTargetIndex];
			o.setMousePosition(this.m_vMousePosition);
			o.handleCustomIntermediatePoint(true);

			return true;
		}
	}
}
