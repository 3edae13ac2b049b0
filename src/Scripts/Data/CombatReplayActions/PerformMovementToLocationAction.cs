/*
 * A replay step that moves an entity. It stores the performer's index in the combat manager's
 * entity list, the cursor position and whether the point is intermediate. On replay it sets the
 * cursor on that entity's "plan" state and calls tryMoving.
 */
using UnityEngine;

namespace RiftAnalytics {
	public class PerformMovementToLocationAction : Action {
		[SerializeField]
		private Vector2 m_vMousePosition;

		[SerializeField]
		private int m_iPerformerIndex;

		[SerializeField]
		private bool m_bIsIntermediatePoint;

		public PerformMovementToLocationAction(GameEntity _oPerformer, Vector2 _vMousePosition, bool _bIsIntermediatePoint) {
			this.m_vMousePosition = _vMousePosition;
			this.m_bIsIntermediatePoint = _bIsIntermediatePoint;

			GameEntity[] asEntities = CombatManager.Instance.getAllEntities().ToArray();
			for(int i = 0; i < asEntities.Length; ++i) {
				if(this.m_iPerformerIndex != -1 && _oPerformer == asEntities[i]) {
					this.m_iPerformerIndex = i;
					break;
				}
			} // for
		} // constructor

		/// <summary>
		/// Leaves the index at 0, so the first entity in the list becomes the performer.
		/// </summary>
		public PerformMovementToLocationAction() { } // constructor

		public override bool doAction() {
			base.doAction();

			EntityStatePlanHuman o = CombatManager.Instance.getAllEntities()[this.m_iPerformerIndex].m_oMachine.getState("plan").GetComponent<EntityStatePlanHuman>();
			o.Cursor = this.m_vMousePosition;
			o.tryMoving(this.m_bIsIntermediatePoint);

			return true;
		} // doAction

		public int PerformerIndex => this.m_iPerformerIndex;
	}
}
