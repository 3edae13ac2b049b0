/*
 * Holds the progression that lasts across runs: run counters, unlocked acts and classes, crystal
 * progress, bought crafts, tutorial and cinematic flags, and lifetime tallies of entities seen,
 * enemies killed and quests completed, keyed by ID. The three lookup methods read those tallies
 * and, when asked, add the current run's tallies from DataManager.SaveDataRun. This gives a
 * lifetime figure without the run first being merged into this save. changeInitialCharacter swaps
 * one hero of the chosen starting party in place.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SaveDataProgression : AutoSerializableData, ISave
{
    public string m_sVersion;
    public float m_fTotalTimePlayed;

    // RUNS
    public int m_iRunsPlayed;
    public int m_iRunsCompleted;
    public int m_iRunsPlayedSinceLastAdventurerUnlocked;
    public int m_iRunsPlayedSinceKarantosDefeatedFirstTime;
    /// <summary>
    /// A fresh save starts in the first act, and the first act is already in the unlocked list.
    /// </summary>
    public eActs m_eCurrentAct = eActs.First;
    public List<eActs> m_aeActsUnlocked = new List<eActs>() { eActs.First };
    public ArcTriggers m_aoArcTriggersTotal = new ArcTriggers();

    // PARTY
    public List<PartyCharacterData> m_aoInitialCharactersChosen = new List<PartyCharacterData>();
    public List<eAdventurerClass> m_aeClassesUnlocked = new List<eAdventurerClass>();

    // CRYSTAL
    public int m_iCrystalExp;
    public int m_iCrystalLevel;
    public List<string> m_asCrystalRunesEquippedIDs = new List<string>();
    public List<string> m_asJewelSkillUnlockedIDs = new List<string>();
    public List<string> m_asJewelSkillForFirstUse = new List<string>();

    // UNLOCKS
    public List<string> m_asUnlocks = new List<string>();
    public bool m_bCompendiumUnlocked;

    // AYANUR CRAFTS
    public int m_iStrandsOfTime;
    public bool m_bHasAyanurCraftsBeenBought;
    public List<string> m_asAyanurCraftsBought = new List<string>();

    // TUTORIAL & CINEMATICS
    public bool m_bTutorialActive = true;
    public List<string> m_asCinematicsInGameDone = new List<string>();
    public Dictionary<eCinematic, int> m_dCinematicTypePlayed = new Dictionary<eCinematic, int>();

    // DATABASE
    public Dictionary<string, bool> m_dEntitySeen = new Dictionary<string, bool>();
    public Dictionary<string, int> m_dEnemyKilled = new Dictionary<string, int>();
    public Dictionary<string, int> m_dQuestCompleted = new Dictionary<string, int>();

    public string Version { get { return m_sVersion; } set { m_sVersion = value; } }

    public int getStrandsOfTime()
    {
        return m_iStrandsOfTime;
    }

    public bool hasEntityBeenSeen(GameEntity _oEntity, bool _bIncludeCurrentRun = false)
    {
        bool l_bSeen;
        m_dEntitySeen.TryGetValue(_oEntity.ID, out l_bSeen);
        // The current run is consulted only when the lifetime entry is false and the caller opted
        // in, because || stops at the first true.
        return l_bSeen || (_bIncludeCurrentRun && DataManager.SaveDataRun.hasEntityBeenSeen(_oEntity));
    }

    public int getNumberOfEnemyKilled(GameEntity _oEntity, bool _bIncludeCurrentRun = false)
    {
        int l_iKilled;
        m_dEnemyKilled.TryGetValue(_oEntity.ID, out l_iKilled);
        // For example, 4 lifetime kills with _bIncludeCurrentRun and 2 kills this run returns 6.
        // Without the flag it returns 4.
        return l_iKilled + (_bIncludeCurrentRun ? DataManager.SaveDataRun.getNumberOfEnemyKilled(_oEntity) : 0);
    }

    /// <summary>
    /// The flag is inverted compared with the two getters above: the current run is included by
    /// default and left out only when _bIgnoreCurrentRun is true.
    /// </summary>
    public int getNumberOfQuestCompleted(QuestSO _oQuest, bool _bIgnoreCurrentRun = false)
    {
        int l_iCompleted;
        m_dQuestCompleted.TryGetValue(_oQuest.ID, out l_iCompleted);
        return l_iCompleted + (_bIgnoreCurrentRun ? 0 : DataManager.SaveDataRun.getNumberOfQuestCompleted(_oQuest));
    }

    public void changeInitialCharacter(GameEntity _oPrevious, GameEntity _oNew)
    {
        // Only the first entry whose ID matches _oPrevious is replaced, and the method returns
        // straight after. If no entry matches, the list is left unchanged.
        for (int i = 0; i < m_aoInitialCharactersChosen.Count; i++)
        {
            PartyCharacterData l_oPrevious = m_aoInitialCharactersChosen[i];
            if (l_oPrevious.ID != _oPrevious.ID)
            {
                continue;
            }
            // _oNew's existing character data is reused when present; otherwise new data is
            // created for it.
            PartyCharacterData l_oNew = _oNew.m_oCharacter != null ? _oNew.m_oCharacter : PartyCharacterData.createCharacter(_oNew, true, false);
            l_oNew.m_bIsFromInitialParty = true;
            // The new hero takes the old entry's formation position, so the party keeps its slot
            // layout.
            l_oNew.m_vFormationPosition = l_oPrevious.m_vFormationPosition;
            m_aoInitialCharactersChosen[i] = l_oNew;
            return;
        }
    }
}
