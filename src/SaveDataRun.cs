/*
 * Holds the state of one run as serializable fields: resources, map progress, party, inventory,
 * death wards, saved random generators and per-run tallies of kills, quests, skills and loot.
 * Before writing, prepareSave stamps the current version, snapshots the random generators and
 * copies map info from the map manager. After reading, load hands inventory and party items to
 * GameCommon, restores the random generators and turns the generic death-ward counter into ward
 * entries. During play, the add/get/has methods use the dictionaries as counters or seen-flags
 * keyed by IDs, and the death-ward methods consume entries from a single list. ItemData,
 * MapNodeIDAndSceneName, SkillUses and DeathWardsUses are the serializable records kept in these
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;

[Serializable]
public class SaveDataRun : AutoSerializableData, ISave
{
    //UPDATE VERSION INFO
    public string m_sVersion;

    public float m_fTimePlayedThisRun = 0;
    public bool m_bRunStarted;

    //CYCLE
    public eTimeOfDay m_eTimeOfDay = eTimeOfDay.Morning;
    public int m_iDay = 1;

    //RESOURCES
    public int m_iEarthglassPieces;
    public int m_iStrandsOfTime;
    public int m_iGold;
    public int m_iFood;
    public int m_iBooze;
    public int m_iWood;
    public int m_iHerbs;
    public int m_iScrap;

    //ACCUMULATED RESOURCES
    public float m_fAccumulatedGold;
    public float m_fAccumulatedFood;
    public float m_fAccumulatedBooze;
    public float m_fAccumulatedWood;
    public float m_fAccumulatedHerbs;
    public float m_fAccumulatedScrap;
    public float m_fAccumulatedStrandsOfTime;
    public float m_fAccumulatedEarthglassPieces;

    // TUTORIALS
    public bool m_bSceneTutorial;
    public bool m_bCampfireTutorial;

    // JEWELS
    public List<eJewel> m_aeJewelsObtained = new List<eJewel>();

    public int m_iNodeLeftToRecruit;

    //Rewards
    public List<ItemData> m_asInventory = new List<ItemData>();
    public int m_iRuneOfReplacementUses;
    public int m_iNodesPassed;

    //Special Node
    public bool m_bPartyStopped;
    public Vector2 m_vSpecialNodePosition;
    public eArc m_eSpecialNodeArc;

    // Map
    public int m_iMapSeed = -1;
    public int m_iCurrentNodeIndex = -1;
    public int m_iNextNodeIndex = -1;
    public List<int> m_aiPassedNodesIndexes = new List<int>();
    public eMapPart m_eMapPart = eMapPart.First;
    public bool m_bInSpecialNode;
    public List<MapNodeIDAndSceneName> m_asAssignedScenesMapNode = new List<MapNodeIDAndSceneName>();
    public bool m_bInMapOrNode = true;
    public bool m_bMapGenerated;
    public int m_iNewRecruitAdded;
    public int m_iExtraAPs;

    /// <summary>
    /// Only resets the controlled-random pick counts; every other field keeps its current value.
    /// </summary>
    public void initialize()
    {
        initControlledRandomDictionary();
    }

    public void initControlledRandomDictionary()
    {
        // Assigns a fresh empty dictionary, so every count read through getLootPicked goes back to
        // zero.
        m_dControlledRandomAmount = new Dictionary<string, int>();
    }

    // Load Map Info
    public List<SavedMapInfo> m_aoSavedMapInfo = new List<SavedMapInfo>();

    //Party
    public List<string> m_asAddedCharacters = new List<string>();
    public List<PartyCharacterData> m_aoCharacters = new List<PartyCharacterData>();
    public ArcTriggers m_aoArcTriggersThisRun = new ArcTriggers();

    // Last Scene
    public string m_sCampfireScene;

    // Death Wards Left
    public List<DeathWardsUses> m_aoDeathWardsLeft = new List<DeathWardsUses>();
    /// <summary>
    /// Generic ward counter that load converts into Heroes-type entries of m_aoDeathWardsLeft
    /// before resetting it to zero.
    /// </summary>
    public int m_iGenericDeathWardLeft;
    public List<SkillUses> m_aoSkillsUsed = new List<SkillUses>();

    // Randoms
    public SavedRandom m_oRunRandom;
    public SavedRandom m_oNodeRandom;
    public SavedRandom m_oSceneRandom;
    public SavedRandom m_oMapRandom;

    //UNLOCKS & DATABASE
    public Dictionary<string, bool> m_dEntitySeen = new Dictionary<string, bool>(); //IIdentifiable (GameEntity)
    public Dictionary<string, int> m_dEnemyKilled = new Dictionary<string, int>();//IIdentifiable (GameEntity)
    public int m_iEnemiesKilled;
    public Dictionary<string, bool> m_dSkillSeen = new Dictionary<string, bool>();//Abilities (ILevelUpReward)
    public Dictionary<string, bool> m_dItemEquipped = new Dictionary<string, bool>();//Items or Artifacts

    /// <summary>
    /// Keyed by the pair (skill ID, entity ID) as built in addSkillExecutedByEntity; the element
    /// names differ between the declared type and the initializer, but tuple element names do not
    /// affect key equality.
    /// </summary>
    public Dictionary<(string assetID, string instanceID), int> m_dSkillExecutedByEntity = new Dictionary<(string skillID, string entityID), int>();//GameEntity
    /// <summary>
    /// Counts how many times each loot kind or item has been picked, keyed by the strings getKey
    /// builds.
    /// </summary>
    public Dictionary<string, int> m_dControlledRandomAmount = new Dictionary<string, int>();//Lootable
    public Dictionary<string, int> m_dQuestCompleted = new Dictionary<string, int>();//QuestSO

    public Dictionary<string, float> m_dAdventurerPointsGained = new Dictionary<string, float>();//GameEntity

    public List<string> m_asEnemiesKilled = new List<string>();//GameEntity
    public List<SavedEndRunMapNode> m_aoVisitedMapNodes = new List<SavedEndRunMapNode>();//MapNode
    public List<SavedEndRunMap> m_aoVisitedMaps = new List<SavedEndRunMap>();//Map

    //END RUN INFO
    public int m_iNodesCompleted;

    //CONTROLLED LOOT
    public Dictionary<int, SpecialLootTypeList> m_dNodeToSpecialLoot = new Dictionary<int, SpecialLootTypeList>();
    public Dictionary<int, SpecialLootTypeList> m_dNodeToExtraSpecialLoot = new Dictionary<int, SpecialLootTypeList>();

    public List<string> m_asSpecialLootCharactersToGetFromHeroSkill = new List<string>();
    public List<string> m_asSpecialLootCharactersToGetFromHeroStat = new List<string>();

    public int m_iRunID;

    public SaveDataRun() { }

    /// <summary>
    /// Deserialization constructor that passes the serialized data to the base class.
    /// </summary>
    public SaveDataRun(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt) { }

    /// <summary>Version associated with the save file</summary>
    public string Version { get { return m_sVersion; } set { m_sVersion = value; } }

    [Serializable]
    public class SpecialLootTypeList
    {
        public List<eNodePrize> m_aeSpecialLootTypes = new List<eNodePrize>();

        public SpecialLootTypeList() { }

        /// <summary>
        /// Copies the array into a new list, so later changes to the array do not reach the list.
        /// </summary>
        public SpecialLootTypeList(eNodePrize[] _aeSpecialLootTypes)
        {
            m_aeSpecialLootTypes = new List<eNodePrize>(_aeSpecialLootTypes);
        }
    }

    //Load Loot
    public void load()
    {
        // Inventory items go to GameCommon first, then each character's initial gear through the
        // same call, then equipped gear through loadItem; empty slots are skipped.
        for (int i = 0; i < m_asInventory.Count; i++)
        {
            SceneSingleton<GameCommon>.Instance.saveItemsInInventory(m_asInventory[i], true);
        }

        for (int i = 0; i < m_aoCharacters.Count; i++)
        {
            if (m_aoCharacters[i].m_oInitialWeapon != null)
            {
                SceneSingleton<GameCommon>.Instance.saveItemsInInventory(m_aoCharacters[i].m_oInitialWeapon, true);
            }
            if (m_aoCharacters[i].m_oInitialRobes != null)
            {
                SceneSingleton<GameCommon>.Instance.saveItemsInInventory(m_aoCharacters[i].m_oInitialRobes, true);
            }
            if (m_aoCharacters[i].m_oInitialArtifact != null)
            {
                SceneSingleton<GameCommon>.Instance.saveItemsInInventory(m_aoCharacters[i].m_oInitialArtifact, true);
            }

            if (m_aoCharacters[i].m_oWeapon != null)
            {
                SceneSingleton<GameCommon>.Instance.loadItem(m_aoCharacters[i].m_oWeapon, true);
            }
            if (m_aoCharacters[i].m_oRobes != null)
            {
                SceneSingleton<GameCommon>.Instance.loadItem(m_aoCharacters[i].m_oRobes, true);
            }
            if (m_aoCharacters[i].m_oArtifact != null)
            {
                SceneSingleton<GameCommon>.Instance.loadItem(m_aoCharacters[i].m_oArtifact, true);
            }
        }

        SceneSingleton<GameplayManager>.Instance.initSessionID(false);

        // Restores the saved generators; see loadRandoms for which ones it covers.
        loadRandoms();

        // A null list is replaced and logged rather than thrown, so loading goes on and later code
        // can add to the list.
        if (m_aiPassedNodesIndexes == null)
        {
            m_aiPassedNodesIndexes = new List<int>();
            Debug.LogException(new Exception("Passed node index is null for some reason."));
        }

        // Each generic ward becomes one Heroes-type entry, so a counter of 2 adds two entries.
        // Zeroing the counter afterwards keeps a second call of load from adding them again.
        for (int i = 0; i < m_iGenericDeathWardLeft; i++)
        {
            m_aoDeathWardsLeft.Add(new DeathWardsUses(DeathWardsUses.eDeathWardType.Heroes));
        }
        m_iGenericDeathWardLeft = 0;
    }

    //Prepare save
    public void prepareSave()
    {
        m_sVersion = SceneSingleton<DataManager>.Instance.CurrentVersion;

        saveRandoms();

        // Cleared unconditionally so a save taken with no generated map carries no stale map info.
        // When a map exists, the list holds spawned entries first, then those left to show.
        m_aoSavedMapInfo.Clear();
        if (m_bMapGenerated == true)
        {
            MapManager oMapManager = StateMachineSingleton<MapManager>.Instance;
            MapInfoData[] aoMapInfoOnMap = oMapManager.MapInfoController.MapInfoDataSpawned;
            MapInfoData[] aoMapInfoLeftToGet = oMapManager.MapInfoController.MapInfoDataLeftToShow;
            m_aoSavedMapInfo.Clear();
            for (int i = 0; i < aoMapInfoOnMap.Length; i++)
            {
                m_aoSavedMapInfo.Add(new SavedMapInfo(aoMapInfoOnMap[i]));
            }
            for (int i = 0; i < aoMapInfoLeftToGet.Length; i++)
            {
                m_aoSavedMapInfo.Add(new SavedMapInfo(aoMapInfoLeftToGet[i]));
            }
        }
    }

    //CONTROLLED RANDOM
    public void addLootPicked<T>(T _oType) where T : Enum
    {
        // The key comes from the enum type and value, so each loot kind has its own count.
        string sKey = getKey(_oType);
        addToPicked(sKey);
    }

    public void addItemPicked(Item _oItem)
    {
        string sKey = getKey(_oItem);
        addToPicked(sKey);
    }

    /// <summary>
    /// Writes to the dictionary of the save exposed by DataManager.SaveDataRun, not to this
    /// instance's field, so counts land there whichever instance the call is made on. The first
    /// pick of a key stores 1, and later picks add 1.
    /// </summary>
    private void addToPicked(string _sKey)
    {
        if (DataManager.SaveDataRun.m_dControlledRandomAmount.ContainsKey(_sKey) == true)
        {
            DataManager.SaveDataRun.m_dControlledRandomAmount[_sKey]++;
        }
        else
        {
            DataManager.SaveDataRun.m_dControlledRandomAmount.Add(_sKey, 1);
        }
    }

    /// <summary>
    /// TryGetValue leaves iValue at 0 on a miss, so a key never picked reads as zero. Like
    /// addToPicked, it reads from DataManager.SaveDataRun.
    /// </summary>
    public int getLootPicked(string _sKey)
    {
        int iValue = 0;
        DataManager.SaveDataRun.m_dControlledRandomAmount.TryGetValue(_sKey, out iValue);

        return iValue;
    }

    /// <summary>
    /// The key is the runtime type name, an underscore and the item ID, so two item classes that
    /// share an ID get separate counts.
    /// </summary>
    private string getKey(Item _oItem)
    {
        return string.Format("{0}_{1}", _oItem.GetType(), _oItem.ID);
    }

    /// <summary>
    /// Joins the enum type's name and the value's name. For example, value A of an enum E yields
    /// "E_A", with a namespace prefix if E is declared in one.
    /// </summary>
    private string getKey<T>(T _oType) where T : Enum
    {
        return string.Format("{0}_{1}", typeof(T).ToString(), _oType.ToString());
    }


    /// <summary>
    /// Seen flags are only ever added as true, and a second call for the same ID changes nothing.
    /// </summary>
    public void addEntitySeen(GameEntity _oEntity)
    {
        string sID = _oEntity.ID;
        if (!m_dEntitySeen.ContainsKey(sID))
        {
            m_dEntitySeen.Add(sID, true);
        }

    }
    /// <summary>
    /// Counts completions per quest ID: the first completion stores 1, and each later one adds 1.
    /// </summary>
    public void addQuestCompleted(QuestSO _oQuest)
    {
        string sID = _oQuest.ID;
        if (!m_dQuestCompleted.ContainsKey(sID))
        {
            m_dQuestCompleted.Add(sID, 1);
        }
        else
        {
            m_dQuestCompleted[sID]++;
        }
    }
    public void addSkillExecutedByEntity(Skill _oSkill, GameEntity _oEntity)
    {
        string sSkillID = _oSkill.ID;
        string sEntityID = _oEntity.ID;
        if (!m_dSkillExecutedByEntity.ContainsKey((sSkillID, sEntityID)))
        {
            m_dSkillExecutedByEntity.Add((sSkillID, sEntityID), 1);
        }
        else
        {
            m_dSkillExecutedByEntity[(sSkillID, sEntityID)]++;
        }
    }
    /// <summary>
    /// The per-ID dictionary grows by _iEnemyCount, but each call adds one list entry and one to
    /// the total. A call with 3 adds 3 to the dictionary, one entry to m_asEnemiesKilled and 1 to
    /// m_iEnemiesKilled.
    /// </summary>
    public void addEnemyKilled(GameEntity _oEntity, int _iEnemyCount = 1)
    {
        string sID = _oEntity.ID;

        if (!m_dEnemyKilled.ContainsKey(sID))
        {
            m_dEnemyKilled.Add(sID, _iEnemyCount);
        }
        else
        {
            m_dEnemyKilled[sID] += _iEnemyCount;
        }
        m_asEnemiesKilled.Add(sID);

        m_iEnemiesKilled++;
    }
    public void addSkillSeen(ILevelUpReward _oSkill)
    {
        // The skill must also be IIdentifiable; otherwise the as-cast yields null and reading ID
        // throws a NullReferenceException.
        string sID = (_oSkill as IIdentifiable).ID;
        if (!m_dSkillSeen.ContainsKey(sID))
        {
            m_dSkillSeen.Add(sID, true);
        }
    }

    public void addEquippedItem(Item _oItem)
    {
        string sID = _oItem.ID;
        if (!m_dItemEquipped.ContainsKey(sID))
        {
            m_dItemEquipped.Add(sID, true);
        }
    }
    /// <summary>
    /// Sums points per entity ID; the first call stores the value as given.
    /// </summary>
    public void addAdventurersPointsGained(GameEntity _oEntity, float _fValue)
    {
        string sID = _oEntity.ID;

        if (m_dAdventurerPointsGained.ContainsKey(sID))
        {
            m_dAdventurerPointsGained[sID] += _fValue;
        }
        else
        {
            m_dAdventurerPointsGained.Add(sID, _fValue);
        }
    }
    /// <summary>
    /// Returns 0 for a quest that was never completed.
    /// </summary>
    public int getNumberOfQuestCompleted(QuestSO _oQuest)
    {
        string sID = _oQuest.ID;
        if (!m_dQuestCompleted.ContainsKey(sID))
        {
            return 0;
        }
        return m_dQuestCompleted[sID];
    }
    public int getNumberOfEnemyKilled(GameEntity _oEntity)
    {
        string sID = _oEntity.ID;
        if (!m_dEnemyKilled.ContainsKey(sID))
        {
            return 0;
        }
        return m_dEnemyKilled[sID];
    }

    /// <summary>
    /// Returns false when the ID is absent, otherwise the stored flag, which addEntitySeen only
    /// ever sets to true.
    /// </summary>
    public bool hasEntityBeenSeen(GameEntity _oEntity)
    {
        string sID = _oEntity.ID;
        if (!m_dEntitySeen.ContainsKey(sID))
        {
            return false;
        }
        return m_dEntitySeen[sID];
    }
    public bool hasSkillBeenSeen(ILevelUpReward _oSkill)
    {
        string sID = (_oSkill as IIdentifiable).ID;
        if (!m_dSkillSeen.ContainsKey(sID))
        {
            return false;
        }
        return m_dSkillSeen[sID];
    }
    public bool hasItemBeenEquipped(Item _oItem)
    {
        string sID = _oItem.ID;
        if (!m_dItemEquipped.ContainsKey(sID))
        {
            return false;
        }
        return m_dItemEquipped[sID];
    }

    /// <summary>
    /// Uses the same (skill ID, entity ID) key as addSkillExecutedByEntity and returns 0 for a pair
    /// never executed.
    /// </summary>
    public int getSkillExecutedByEntity(Skill _oSkill, GameEntity _oEntity)
    {
        string sSkillID = _oSkill.ID;
        string sEntityID = _oEntity.ID;
        if (!m_dSkillExecutedByEntity.ContainsKey((sSkillID, sEntityID)))
        {
            return 0;
        }
        return m_dSkillExecutedByEntity[(sSkillID, sEntityID)];
    }

    // Death Wards    
    public void removeDeathWard(PartyCharacterData _oCharacter = null)
    {
        if (_oCharacter != null)
        {
            for (int i = 0; i < m_aoDeathWardsLeft.Count; i++)
            {
                DeathWardsUses oWardUses = m_aoDeathWardsLeft[i];
                if (oWardUses.m_eDeathWardType == DeathWardsUses.eDeathWardType.ID)
                {
                    if (_oCharacter.InstanceID == oWardUses.m_sCharacterInstanceID || _oCharacter.EntityPrefab.ID == oWardUses.m_sCharacterGeneralID)
                    {
                        m_aoDeathWardsLeft.RemoveAt(i);
                        return;
                    }
                }
                else if (oWardUses.m_eDeathWardType == DeathWardsUses.eDeathWardType.Heroes)
                {
                    if (_oCharacter.EntityPrefab.m_oHero != null)
                    {
                        m_aoDeathWardsLeft.RemoveAt(i);
                        return;
                    }
                }
            }
        }

        for (int i = 0; i < m_aoDeathWardsLeft.Count; i++)
        {
            if (m_aoDeathWardsLeft[i].m_eDeathWardType == DeathWardsUses.eDeathWardType.Party)
            {
                m_aoDeathWardsLeft.RemoveAt(i);
                return;
            }
        }
    }

    /// <summary>
    /// Returns true when the character has a fitting ID or Heroes ward; otherwise it checks for any
    /// Party ward left. With no character, only Party wards count, which matches what
    /// removeDeathWard can consume without one.
    /// </summary>
    public bool hasDeathWardUsesLeft(PartyCharacterData _oCharacter = null)
    {
        if (_oCharacter != null && getSpecificDeathWardUsesLeft(_oCharacter) > 0)
        {
            return true;
        }

        return getGenericDeathWardUsesLeft() > 0;
    }

    /// <summary>
    /// Counts only Party entries, the ones usable by anyone.
    /// </summary>
    private int getGenericDeathWardUsesLeft()
    {
        int iReturnValue = 0;
        foreach (var item in m_aoDeathWardsLeft)
        {
            if (item.m_eDeathWardType == DeathWardsUses.eDeathWardType.Party)
            {
                iReturnValue++;
            }
        }

        return iReturnValue;
    }

    /// <summary>
    /// Uses the same matching rules as removeDeathWard, so a positive count means a call with this
    /// character removes a specific ward rather than a Party one.
    /// </summary>
    private int getSpecificDeathWardUsesLeft(PartyCharacterData _oCharacter)
    {
        int iReturnValue = 0;
        foreach (var item in m_aoDeathWardsLeft)
        {
            if (item.m_eDeathWardType == DeathWardsUses.eDeathWardType.ID)
            {
                if (_oCharacter.InstanceID == item.m_sCharacterInstanceID || _oCharacter.EntityPrefab.ID == item.m_sCharacterGeneralID)
                {
                    iReturnValue++;
                }
            }
            else if (item.m_eDeathWardType == DeathWardsUses.eDeathWardType.Heroes)
            {
                if (_oCharacter.EntityPrefab.m_oHero != null)
                {
                    iReturnValue++;
                }
            }
        }
        return iReturnValue;
    }


    // Characters
    public void addCharacter(PartyCharacterData _oData)
    {
        m_aoCharacters.Add(_oData);

        if (!_oData.isCrystal())
        {
            m_asSpecialLootCharactersToGetFromHeroSkill.Add(_oData.InstanceID);
            m_asSpecialLootCharactersToGetFromHeroStat.Add(_oData.InstanceID);
        }
    }

    /// <summary>
    /// Takes the character out of the party and out of both special-loot lists, by instance ID, so
    /// the three stay in step.
    /// </summary>
    public void removeCharacter(PartyCharacterData _oData)
    {
        Utils.remove(m_aoCharacters, _oData);

        Utils.remove(m_asSpecialLootCharactersToGetFromHeroSkill, _oData.InstanceID);
        Utils.remove(m_asSpecialLootCharactersToGetFromHeroStat, _oData.InstanceID);
    }

    /// <summary>
    /// Empties the party and both special-loot lists together, keeping them consistent.
    /// </summary>
    public void clearCharacters()
    {
        m_aoCharacters.Clear();
        m_asSpecialLootCharactersToGetFromHeroSkill.Clear();
        m_asSpecialLootCharactersToGetFromHeroStat.Clear();
    }

    // random
    public void loadRandoms()
    {
        if (m_oRunRandom != null)
        {
            RandomUtils.loadRandom(m_oRunRandom);
        }

        if (m_oNodeRandom != null)
        {
            RandomUtils.loadRandom(m_oNodeRandom);
        }
        if (m_oMapRandom != null)
        {
            RandomUtils.loadRandom(m_oMapRandom);
        }
    }

    /// <summary>
    /// For each named generator, stores a snapshot when RandomUtils has one and null otherwise,
    /// overwriting the previously saved values.
    /// </summary>
    public void saveRandoms()
    {
        m_oRunRandom = RandomUtils.getUPRandom("RUN") != null ? new SavedRandom("RUN", RandomUtils.getUPRandom("RUN")) : null;
        m_oNodeRandom = RandomUtils.getUPRandom("NODE") != null ? new SavedRandom("NODE", RandomUtils.getUPRandom("NODE")) : null;
        m_oSceneRandom = RandomUtils.getUPRandom("SCENE") != null ? new SavedRandom("SCENE", RandomUtils.getUPRandom("SCENE")) : null;
        m_oMapRandom = RandomUtils.getUPRandom("MAP") != null ? new SavedRandom("MAP", RandomUtils.getUPRandom("MAP")) : null;
    }

    /// <summary>
    /// With _bInstantiate, the item is created through GameCommon and kept in the inventory list,
    /// taking _sOverrideInstanceID as its instance ID when that string is not empty. Without it,
    /// only the pick counter changes. Either way, addItemPicked counts the pick.
    /// </summary>
    public void addItemToInventory(Item _oItem, int _iAmount, bool _bInstantiate, string _sOverrideInstanceID = "")
    {
        if (_bInstantiate)
        {
            ItemData oItem = SceneSingleton<GameCommon>.Instance.createItemInInventory(_oItem, true, true);

            if (!Utils.isNullOrEmpty(_sOverrideInstanceID) == true)
            {
                oItem.InstanceID = _sOverrideInstanceID;
            }
            m_asInventory.Add(oItem);
        }

        addItemPicked(_oItem);
    }
}

/// <summary>
/// Serializable record of an item: its ID, instance ID, upgrade level and shop new-flag, plus a
/// live Item reference. That reference is not serialized, so it is null after loading until set.
/// </summary>
[Serializable]
public class ItemData : IIdentifiable
{
    //Identification
    public string m_sID;
    public string m_sInstanceID;
    public int m_iUpgrade;

    //Shop Use
    public bool m_bNew;

    [NonSerialized]
    private Item m_oItemReferenceFromInventory;
    public Item Item
    {
        get { return m_oItemReferenceFromInventory; }
        set { m_oItemReferenceFromInventory = value; }
    }
    public ItemData() { }

    /// <summary>
    /// If the item has no instance ID, a new GUID is created and written back to the item so both
    /// share it; otherwise the item's own instance ID is reused. The item must not be null.
    /// </summary>
    public ItemData(Item _oItem, bool _bNew)
    {
        m_oItemReferenceFromInventory = _oItem;
        if (Utils.isNullOrEmpty(m_oItemReferenceFromInventory.InstanceID))
        {
            m_sInstanceID = Guid.NewGuid().ToString();
            m_oItemReferenceFromInventory.InstanceID = m_sInstanceID;
        }
        else
        {
            m_sInstanceID = m_oItemReferenceFromInventory.InstanceID;
        }

        // Marked new only when requested and showItem returns true.
        m_bNew = _bNew && _oItem.showItem();
        m_sID = _oItem.ID;
    }

    public string ID
    {
        get { return m_sID; }
        set { m_sID = value; }
    }
    public String InstanceID
    {
        get { return m_sInstanceID; }
        set { m_sInstanceID = value; }
    }
}

/// <summary>
/// Pairs a map node ID with a scene name, for the list of scenes assigned to nodes.
/// </summary>
[Serializable]
public class MapNodeIDAndSceneName
{
    public int m_iNodeID;
    public string m_sSceneName;
    public MapNodeIDAndSceneName() { }

    public MapNodeIDAndSceneName(int _iNodeID, string _sSceneName)
    {
        m_iNodeID = _iNodeID;
        m_sSceneName = _sSceneName;
    }
}

[Serializable]
public class SkillUses
{
    public PartyCharacterData m_oCharacter;
    public int m_iUses;
    public string m_sSkillID;
    public SkillUses() { }

    /// <summary>
    /// A new record starts at one use for that character and skill.
    /// </summary>
    public SkillUses(PartyCharacterData _oCharacter, Skill _oSkill)
    {
        m_oCharacter = _oCharacter;
        m_sSkillID = _oSkill.ID;
        m_iUses = 1;
    }
}

/// <summary>
/// A death-ward entry. Party wards are consumed by any call, Heroes wards by any character whose
/// prefab has m_oHero set, and ID wards by a character matching the stored instance ID or general
/// ID.
/// </summary>
[Serializable]
public class DeathWardsUses
{
    public enum eDeathWardType
    {
        Party,
        Heroes,
        ID
    }

    /// <summary>
    /// Defaults to Heroes, the same type load uses for converted generic wards.
    /// </summary>
    public eDeathWardType m_eDeathWardType = eDeathWardType.Heroes;
    public string m_sCharacterInstanceID = "";
    public string m_sCharacterGeneralID = "";
    public string m_sDeathWardID = "";

    public DeathWardsUses() { }
    public DeathWardsUses(eDeathWardType _eDeathWardType)
    {
        m_eDeathWardType = _eDeathWardType;
    }

    /// <summary>
    /// Builds an ID ward bound to one character instance; a null character leaves the instance ID
    /// empty.
    /// </summary>
    public DeathWardsUses(PartyCharacterData _oCharacter, string sDeathWardID = "")
    {
        m_eDeathWardType = eDeathWardType.ID;
        if (_oCharacter != null)
        {
            m_sCharacterInstanceID = _oCharacter.InstanceID;
        }

        m_sDeathWardID = sDeathWardID;
    }

    /// <summary>
    /// Builds an ID ward bound to an entity type, which then matches each party character whose
    /// prefab has that ID.
    /// </summary>
    public DeathWardsUses(GameEntity _oEntity, string sDeathWardID = "")
    {
        m_eDeathWardType = eDeathWardType.ID;
        if (_oEntity != null)
        {
            m_sCharacterGeneralID = _oEntity.ID;
        }

        m_sDeathWardID = sDeathWardID;
    }
}
