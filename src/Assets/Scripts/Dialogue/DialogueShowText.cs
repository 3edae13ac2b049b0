/*
 * Shows a text line in the dialogue box when its timed event plays, after I2 Localization fills in
 * its parameters.
 */
using UnityEngine;

public class DialogueShowText : TimedEvent {
	//-------------------------------------------------------------------
	// Members
	//-------------------------------------------------------------------
	[SerializeField][TextArea]
	private string m_sText;

	//-------------------------------------------------------------------
	// TimedEvent
	//-------------------------------------------------------------------
	public override void play()
	{
		base.play();

		// Passed by ref, so the processed text is written back into the field.
		I2.Loc.LocalizationManager.ApplyLocalizationParams(ref m_sText, true);

		SceneSingleton<DialogueManager>.Instance.showText(m_sText);
	}
}
