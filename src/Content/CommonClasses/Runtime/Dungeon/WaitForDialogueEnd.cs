/*
 * Each update, switches to the next state as soon as no dialogue is showing.
 */
using UnityEngine;

public class WaitForDialogueEnd : Behavior
{
	[SerializeField] private State m_oNextState;

	public override void update()
	{
		base.update();
		if(!SceneSingleton<DialogueManager>.Instance.isShowingDialogue())
		{
			m_oNextState.changeToMe();
		}
	}
}
