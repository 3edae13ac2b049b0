/*
 * A replay step that sets the current team's selected actor to an entity stored by its index in
 * the combat manager's entity list.
 */
using UnityEngine;

namespace RiftAnalytics {
	[System.Serializable]
	public class SelectEntity : Action {
		[SerializeField]
		private int m_iEntityIndex;

		public SelectEntity(GameEntity _oEntity) {
			// The index stays -1 when the entity is null or not in the list, and replay then
			// passes null to setSelectedActor.
			this.m_iEntityIndex = -1;
			GameEntity[] asEntities = CombatManager.Instance.getAllEntities().ToArray();

			for (int i = 0; i < asEntities.Length; ++i) {
				if (_oEntity == asEntities[i]) {
					this.m_iEntityIndex = i;
					break;
				}
			} // for
		} // constructor

		public SelectEntity() {} // constructor
	
		public override bool doAction() {
			base.doAction();

			GameEntity oEntity = this.m_iEntityIndex == -1 ? null : CombatManager.Instance.getAllEntities()[this.m_iEntityIndex];
			CombatManager.Instance.getCurrentTeam().setSelectedActor(oEntity);
			
			return true;
		}
	}
}
