/*
 * When played, hides the dialogue at the default layer depth, but only if m_bHideDialogue is set.
 */
using UnityEngine;

public class DialogueCleanTexts : TimedEvent
{
    public bool m_bHideDialogue;

    public override void play()
    {
        base.play();

        if (m_bHideDialogue)
        {
            SceneSingleton<DialogueManager>.Instance.showDialogue(false, eLayerDepth.Default);
        }
    }
}
