/*
 * A replay step that confirms a skill target. When recorded, it stores the performer's position in
 * the combat manager's entity list, the StepTarget index, the StepTarget's mouse position and the
 * snap border of the first individual target. On replay it restores those values onto the live
 * StepTarget and runs the click and next-step logic again.
 */
using UnityEngine;

namespace RiftAnalytics {
	public class ConfirmSkillTargetAction : Action {
		[SerializeField]
		private int m_iPerformerIndex;
		[SerializeField]
		private int m_iStepTargetIndex;
		[SerializeField]
		private Vector2 m_vStepTargetMousePosition;
		[SerializeField]
		private Vector2 m_vSnapBorderPosition;

		public ConfirmSkillTargetAction(GameEntity _oPerformer, StepTarget _oStepTarget) {
			// The performer index follows getAllEntities order, and replay looks the performer up
			// by that same order.
			GameEntity[] asEntities = CombatManager.Instance.getAllEntities().ToArray();
			for (int i = 0; i < asEntities.Length; ++i) {
				if (m_iPerformerIndex != -1 && _oPerformer == asEntities[i]) {
					m_iPerformerIndex = i;
					break;
				}
			} // for

			this.m_iStepTargetIndex = Utils.indexOf(_oStepTarget.m_oSkill.transform.GetComponentsInChildren<StepTarget>(), _oStepTarget);
			this.m_vStepTargetMousePosition = _oStepTarget.getMousePosition();
			this.m_vSnapBorderPosition = _oStepTarget.m_aoIndividualTargets[0].getSnapBorderPosition();
		} // constructor

		public ConfirmSkillTargetAction() {} // constructor

		public override bool doAction() {
			base.doAction();

			Skill oSkill = null;
			GameEntity oPerformer = null;
			if (isSimulatingCampfire() || Campfire.Instance.isInCampfire()) {
				oSkill = Campfire.Instance.CurrentSkill;
				oPerformer = oSkill.Performer;
			} else {
				oPerformer = CombatManager.Instance.getAllEntities()[this.m_iPerformerIndex];
				oSkill = oPerformer.m_oSkills.m_oActiveSkill;
			}

			// If no skill can be found there is nothing to confirm, but the action still reports
			// success.
			if (Utils.isNull(oSkill)) {
				return true;
			}

			StepTarget oStepTarget = oSkill.GetComponentsInChildren<StepTarget>()[this.m_iStepTargetIndex];
			oStepTarget.m_bHasClicked = true;

			if (oPerformer.hasPathfinding()) {
				oStepTarget.m_fPerformerVelocity = oPerformer.m_oPathfinding.getSpeed();
			}

			// this can get out of sync with the actual target if just moving the mouse set the GameEntity position so this guarantees both are in the same place
			oStepTarget.setMousePosition(this.m_vStepTargetMousePosition);
			oStepTarget.m_aoIndividualTargets[0].setSnapBorderPositionTo(this.m_vSnapBorderPosition);

			// The performer's preview position is saved, set to zero while the click and next
			// steps are computed, and then put back, so replay leaves it as it was.
			Vector2 vPreviewPosition = oPerformer.m_vPreviewPosition;
			// Pathfinding is recalculated only when the StepTarget asks for it and the performer
			// is not itself the first target.
			if (oStepTarget.needsToRecalculatePathfinding() && oStepTarget.m_oPerformer != oStepTarget.m_aoIndividualTargets[0].m_aoTargets[0]) {
				PathfindingManager.Instance.calculatePath();
			}
			oPerformer.m_vPreviewPosition = Vector2.zero;
			Target.ForbiddenClick = false;

			oStepTarget.checkClick();
			oStepTarget.calculateNextSteps();

			// When a path interpolator exists and pathfinding is on, the performer's navmesh
			// position is moved to the end point of the path.
			if(oStepTarget.m_oPathInterpolator != null && oStepTarget.m_bPathfinding) {
				oStepTarget.setNavmesh(true);
				oStepTarget.m_oPerformer.m_oCombat.setNavmeshPosition(oStepTarget.m_oPathInterpolator.endPoint);
			}
			oPerformer.m_vPreviewPosition = vPreviewPosition;

			return true;
		}

		private bool isSimulatingCampfire() {
			return CombatReplayManager.Instance.IsSimulatingCampfire;
		}
	}
}
