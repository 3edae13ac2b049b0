/*
 * Builds the crystal's knowledge summary. It fetches the entity's knowledge entries, sorts each
 * into one of four lists by its knowledge level, and counts completed entries to build a label of
 * the form "count (level)". The four lists feed the knowledge grids and the label feeds the level
 * field.
 */
using System.Collections.Generic;
using UnityEngine;

public struct CompendiumCrystalKnowledgeSetupData {
    public string m_sKnowledgeLevel;

	public List<CompendiumKnowledgeElementSetupData> m_aoApprenticeKnowledge;
	public List<CompendiumKnowledgeElementSetupData> m_aoProficientKnowledge;
	public List<CompendiumKnowledgeElementSetupData> m_aoExpertKnowledge;
	public List<CompendiumKnowledgeElementSetupData> m_aoMasterKnowledge;

    public CompendiumCrystalKnowledgeSetupData(GameEntity _oEntity) {
		m_aoApprenticeKnowledge = new List<CompendiumKnowledgeElementSetupData>();
		m_aoProficientKnowledge = new List<CompendiumKnowledgeElementSetupData>();
		m_aoExpertKnowledge = new List<CompendiumKnowledgeElementSetupData>();
		m_aoMasterKnowledge = new List<CompendiumKnowledgeElementSetupData>();

		// Counts completed entries across every level, so the count is not tied to any single
		// list.
		int iCompletedKnowledgeCount = 0;
		EntityKnowledge[] aoEntityKnowledge = SceneSingleton<GameCommon>.Instance.EntityKnowledgeController.getEntityKnowledge(_oEntity, true);
        foreach (EntityKnowledge oEntityOwnedKnowledge in aoEntityKnowledge) {
			switch (oEntityOwnedKnowledge.KnowledgeLevel) {
				case eKnowledge.Apprentice: {
					m_aoApprenticeKnowledge.Add(new CompendiumKnowledgeElementSetupData(_oEntity, oEntityOwnedKnowledge));
				}
				break;

				case eKnowledge.Proficient: {
					m_aoProficientKnowledge.Add(new CompendiumKnowledgeElementSetupData(_oEntity, oEntityOwnedKnowledge));
				}
				break;

                case eKnowledge.Master: {
					m_aoMasterKnowledge.Add(new CompendiumKnowledgeElementSetupData(_oEntity, oEntityOwnedKnowledge));
                }
                break;

                case eKnowledge.Expert: {
					m_aoExpertKnowledge.Add(new CompendiumKnowledgeElementSetupData(_oEntity, oEntityOwnedKnowledge));
                }
                break;
            }

			// Completion is checked for every entry, including one whose level matches none of the
			// four cases and so goes into no list.
			if (oEntityOwnedKnowledge.isCompleted(_oEntity)) {
				iCompletedKnowledgeCount++;
			}
        }

		// The count picks the entry whose level string fills the brackets. With 3 completed
		// entries the index is 2. With 0 completed, Max turns -1 into 0, so the first entry's
		// level string is used.
		m_sKnowledgeLevel = string.Format("{0} ({1})", iCompletedKnowledgeCount, aoEntityKnowledge[Mathf.Max(0, iCompletedKnowledgeCount - 1)].KnowledgeLevelString);
    }
}
