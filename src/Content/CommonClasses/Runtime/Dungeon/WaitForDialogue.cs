/*
 * Each update, switches to the next state once a dialogue is showing but DialogueManager does not
 * report being in dialogue.
 */
using UnityEngine;

public class WaitForDialogue : Behavior
{
	[SerializeField] private State m_oNextState;

	public override void update()
	{
		base.update();
		if(SceneSingleton<DialogueManager>.Instance.isShowingDialogue() && !SceneSingleton<DialogueManager>.Instance.m_bInDialogue)
		{
			m_oNextState.changeToMe();
		}
	}
}
