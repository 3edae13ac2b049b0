using UnityEngine;

//class for the pick button of the items a dialogue offers to pick one of (DialoguePick)
public class PickDialogueItem : PickButton
{
    public override void mouseClick()
    {
        if (SceneSingleton<DialogueManager>.Instance.m_bInDialoguePick)
        {
            SceneSingleton<DialogueManager>.Instance.pick(m_oItemVisual.m_oItem, m_oItemVisual.m_iQuantity);
        }
    }
}
