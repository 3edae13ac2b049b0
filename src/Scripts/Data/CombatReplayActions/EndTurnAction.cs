/*
 * A replay step that presses end turn; unlike the others, it does not call base.doAction.
 */
namespace RiftAnalytics {
	[System.Serializable]
	public class EndTurnAction : Action {
		public override bool doAction() {
			CombatManager.Instance.endTurnPressed();
			return true;
		}
	}
}
