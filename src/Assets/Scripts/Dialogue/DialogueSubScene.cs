/*
 * Switches to another sub-scene behind a fade. activate hides the dialogue and starts fading to
 * black. update waits for the fade, then tears down the current sub-scene, cleans the combat node,
 * prepares the new one and fades back in.
 */
using UnityEngine;

public class DialogueSubScene : Behavior {
	public SubScene m_oSubScene = null;
	public float m_FadeTime = 0.4f;
	//-------------------------------------------------------------------
	public override void activate()
	{
		StateMachineSingleton<FadeManager>.Instance.setCurrentBehindUI();
		StateMachineSingleton<FadeManager>.Instance.FadeToBlack(m_FadeTime);

		SceneSingleton<DialogueManager>.Instance.showDialogue(false, eLayerDepth.Default);

		base.activate();
	}
	//-------------------------------------------------------------------
	public override void update()
	{
		base.update();
		
		// Swapping only once the fade has finished keeps the change behind a black screen.
		if(StateMachineSingleton<FadeManager>.Instance.IsFadeFinished())
		{	
			SubScene.m_oCurrent.deactivate();
			StateMachineSingleton<CombatManager>.Instance.cleanNode(true);

			StateMachineSingleton<CombatManager>.Instance.prepareSubscene(m_oSubScene);

			StateMachineSingleton<FadeManager>.Instance.FadeFromBlack(m_FadeTime);
			StateMachineSingleton<FadeManager>.Instance.setCurrentOverlay();
			m_bFinished = true;
		}
	}
}
