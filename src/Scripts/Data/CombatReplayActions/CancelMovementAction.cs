/*
 * A replay step that cancels the custom path held by the selected actor's "plan" state component.
 */
namespace RiftAnalytics {
	public class CancelMovementAction : Action {
		public CancelMovementAction() {}

		public override bool doAction() {
			base.doAction();

			CombatManager.Instance.getCurrentTeam().getSelectedActor().m_oMachine.getState("plan").GetComponent<EntityStatePlanHuman>().cancelCustomPath();

			return true;
		}
	}
}
