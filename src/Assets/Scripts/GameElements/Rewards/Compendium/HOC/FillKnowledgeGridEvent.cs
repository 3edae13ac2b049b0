/*
 * A timed event that, when played, fills the knowledge grid with the data given to setup. It uses
 * the list's Count as the visible cell count, so every cell past the data is made invisible. setup
 * must run before play.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FillKnowledgeGridEvent : TimedEvent
{

    [SerializeField]
    private KnowledgeGridComponent m_oKnowledgeGridComponent;

    private List<CompendiumKnowledgeElementSetupData> m_aoKnowledgeData;

    public void setup(List<CompendiumKnowledgeElementSetupData> _aoKnowledges)
    {
        m_aoKnowledgeData = _aoKnowledges;
    }

    public override void play()
    {
        base.play();
        m_oKnowledgeGridComponent.setup(m_aoKnowledgeData, m_aoKnowledgeData.Count);
    }
}
