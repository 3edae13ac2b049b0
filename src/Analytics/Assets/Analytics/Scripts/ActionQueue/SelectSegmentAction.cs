/*
 * Records a path-segment pick as a cursor position and the step target's position among its
 * skill's step targets. Replays the pick by moving the pathfinding intermediate point to the
 * segment closest to the cursor and then recomputing the path.
 */
using UnityEngine;

namespace RiftAnalytics
{

	public class SelectSegmentAction : Action
	{
		[SerializeField] Vector2 m_vCursorPosition;
		[SerializeField] int m_iStepTargetIndex;


		public SelectSegmentAction(Vector2 _vCursorPosition, StepTarget _oStepTarget) : base()
		{
			m_vCursorPosition = _vCursorPosition;

			// Stores a position rather than the object reference, so the step target can be looked
			// up again on whichever skill is active at replay.
			m_iStepTargetIndex = Utils.indexOf(_oStepTarget.m_oSkill.GetComponentsInChildren<StepTarget>(), _oStepTarget);
		}

		public SelectSegmentAction() { }

		public override bool doAction()
		{
			base.doAction();

			StepTarget l_oStepTarget = StateMachineSingleton<CombatManager>.Instance.getCurrentTeam().getSelectedActor().m_oSkills.m_oActiveSkill.GetComponentsInChildren<StepTarget>()[m_iStepTargetIndex];
			// The previous path is stored before the closest segment is chosen and the path is
			// recalculated.
			SceneSingleton<PathfindingManager>.Instance.IntermediatePoint.storePreviousPath();
			SceneSingleton<PathfindingManager>.Instance.IntermediatePoint.getCustomIntermediatePointClosestSegment(m_vCursorPosition);
			SceneSingleton<PathfindingManager>.Instance.calculatePath();

			return true;
		}
	}
}
