/*
 * Shows a single option labelled with the inspector text when the behavior activates, then polls
 * the dialogue manager every update until it reports the option done.
 */
using UnityEngine;

public class DialogueShowOneOption : Behavior {
	//-------------------------------------------------------------------
	// Members
	//-------------------------------------------------------------------
	[SerializeField][TextArea]
	private string m_sText = "Continue...";
	public bool m_bDontHideDialogue = false;

	//-------------------------------------------------------------------
	// Behavior
	//-------------------------------------------------------------------
	public override void activate()
	{
		base.activate();
		SceneSingleton<DialogueManager>.Instance.showOneOption(m_sText);
	}
	//-------------------------------------------------------------------
	public override void update()
	{
		base.update();
		// Once it reports done the behavior finishes, and the dialogue box is hidden unless
		// m_bDontHideDialogue is set.
		if(SceneSingleton<DialogueManager>.Instance.updateOneOption()){
			m_bFinished = true;
			if(!m_bDontHideDialogue) {
				SceneSingleton<DialogueManager>.Instance.showDialogue(false, eLayerDepth.Default);
			}
		}
	}
}
