using UnityEngine;
using TMPro;
using System;

public class LootButton : MonoBehaviour, SelectableTarget
{
    //text of this button
    public TMP_Text m_oPickText;
    //color of the text of this button when not selected
    [NonSerialized]
    public Color m_oOptionColor;
    //color of the text of this button when the button is being selected
    [NonSerialized]
    public Color m_oSelectedOptionColor;
    [NonSerialized]
    public bool m_bIsLoot = true;

    public void setText(string _sPickText)
    {
        m_oPickText.text = _sPickText;
    }

    private void Update()
    {
        if (SceneSingleton<RewiredManager>.Instance.GetActionDownAnyPlayer("UINum" + 1.ToString(), true))
        {
            mouseClick();
        }
    }

    public void mouseClick()
    {
        if (m_bIsLoot)
        {
            SceneSingleton<DialogueManager>.Instance.loot();
        }
        else
        {
            SceneSingleton<DialogueManager>.Instance.showPick3(true);
        }
        Destroy(this.gameObject);
    }
    public void mouseEnter()
    {
        m_oPickText.color = m_oSelectedOptionColor;
    }
    public void mouseExit()
    {
        m_oPickText.color = m_oOptionColor;
    }
}
