/*
 * Hands this game object to the dialogue manager to show its options and polls every update until
 * one is selected. After that it either clears the popup container or hides the dialogue. While
 * active it listens for language changes and asks the manager to re-translate the shown options.
 */
using UnityEngine;

public class DialogueShowOptions : Behavior {
	//-------------------------------------------------------------------
	// Members
	//-------------------------------------------------------------------
	[SerializeField]
	private bool m_bClearOrHideDialogueOnOptionSelected = false;

	//-------------------------------------------------------------------
	// Behavior
	//-------------------------------------------------------------------
	public override void activate()
	{
		base.activate();
		SceneSingleton<DialogueManager>.Instance.showOptions(gameObject);
	
		I2.Loc.LocalizationManager.OnLocalizeEvent += updateOptionsTranslation;
	}

	public override void deactivate()
	{
		base.deactivate();
		// Unsubscribing here and again in OnDestroy keeps a destroyed behavior off the static
		// localization event; removing a handler that is not attached does nothing.
		I2.Loc.LocalizationManager.OnLocalizeEvent -= updateOptionsTranslation;
	}

	public void OnDestroy() {
		I2.Loc.LocalizationManager.OnLocalizeEvent -= updateOptionsTranslation;
	}

	//-------------------------------------------------------------------
	public override void update()
	{
		base.update();
		if(SceneSingleton<DialogueManager>.Instance.updateOptions()){
			m_bFinished = true;
			if(m_bClearOrHideDialogueOnOptionSelected){
				Utils.destroyChildren(SceneSingleton<DialogueManager>.Instance.m_oDialoguePopupsContainer);
			}
			else{
				SceneSingleton<DialogueManager>.Instance.showDialogue(false, eLayerDepth.Default);
			}
		}
	}

	private void updateOptionsTranslation() {
		SceneSingleton<DialogueManager>.Instance.updateOptionsTranslation();
	}
}
