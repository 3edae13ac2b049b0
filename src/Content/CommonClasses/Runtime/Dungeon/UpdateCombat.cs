using UnityEngine;

public class UpdateCombat : Behavior
{

	[SerializeField] private GameObject m_oOnStartCombatNotBossEvents;

	public override void activate()
	{
		base.activate();
		SceneSingleton<PathfindingManager>.Instance.resetPaths();
		if(!SceneSingleton<GameplayManager>.Instance.isInBossScene())
		{
			HOCUtils.playHOCEvents(m_oOnStartCombatNotBossEvents);
		}
	}

	public override void update()
	{
		StateMachineSingleton<CombatManager>.Instance.updateCombat();
		StateMachineSingleton<CombatManager>.Instance.updateEntities();
		SceneSingleton<PreviewManager>.Instance.update();
		SceneSingleton<Raycast>.Instance.update();
	}
}
