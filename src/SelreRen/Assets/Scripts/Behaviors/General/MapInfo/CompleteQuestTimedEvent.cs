/*
 * When played, records the configured quest as completed in the current run's save data.
 */
using UnityEngine;

public class CompleteQuestTimedEvent : TimedEvent
{
	[SerializeField]
	private QuestSO m_oQuest = null;

	public override void play()
	{
		base.play();
		DataManager.SaveDataRun.addQuestCompleted(m_oQuest);
	}
}
