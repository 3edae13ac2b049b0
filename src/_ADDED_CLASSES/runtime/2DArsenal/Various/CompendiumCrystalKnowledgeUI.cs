/*
 * Shows the crystal's knowledge. It writes the prebuilt level label, gives each of the four level
 * lists to its own grid-fill event, then resets the tab strip.
 */
using System;
using TMPro;
using UnityEngine;

[Serializable]
public class CompendiumCrystalKnowledgeUI {
    [SerializeField]
    private TextMeshProUGUI m_oKnowledgeLevelField;

    [SerializeField]
    private ButtonToggleStripComponent m_oKnowledgeTabs;

    [SerializeField]
    private FillKnowledgeGridEvent m_oFillApprenticeKnowledgeGridEvent;
    [SerializeField]
    private FillKnowledgeGridEvent m_oFillProficientKnowledgeGridEvent;
    [SerializeField]
    private FillKnowledgeGridEvent m_oFillExpertKnowledgeGridEvent;
    [SerializeField]
    private FillKnowledgeGridEvent m_oFillMasterKnowledgeGridEvent;


    /// <summary>
    /// The setup record is taken by readonly reference, so the struct holding the label and four
    /// list references is not copied.
    /// </summary>
    public void setup(in CompendiumCrystalKnowledgeSetupData _oSetupData) {
        m_oKnowledgeLevelField.text = _oSetupData.m_sKnowledgeLevel;
        
        m_oFillApprenticeKnowledgeGridEvent.setup(_oSetupData.m_aoApprenticeKnowledge);
        m_oFillProficientKnowledgeGridEvent.setup(_oSetupData.m_aoProficientKnowledge);
        m_oFillExpertKnowledgeGridEvent.setup(_oSetupData.m_aoExpertKnowledge);
        m_oFillMasterKnowledgeGridEvent.setup(_oSetupData.m_aoMasterKnowledge);

        // The tabs are cleared only after all four grids have their new lists, so each setup
        // leaves the tab strip reset.
        clear();
    }

    public void clear() {
        m_oKnowledgeTabs.clear();
    }
}
