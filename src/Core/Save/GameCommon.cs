/*
 * Holds the progression side of the game and the live objects it needs. Equipped crystal runes and
 * thread clones are rebuilt from the progression save, and their effects are flattened into one
 * modifier list that every total below reads. Each method here that adds or removes a rune or
 * thread calls setGenericModifiers, so that list stays in step with them; until
 * initProgressionSystems has run, the totals see only whatever was added so far. Item clones live
 * under this object and are tracked through ItemData in a run inventory. Formation, crystal
 * experience, rune slots, jewels and unlocks read and write the progression save, while
 * startNewRun builds and writes a fresh run save.
 */
using System.Collections.Generic;
using UnityEngine;

// Meta-progression hub (crystal, runes, jewels, unlocks, threads, formation) and the run's item instances
public class GameCommon : SceneSingleton<GameCommon>
{
    /// <summary>
    /// Static, so it is shared by every caller and is never reassigned by this class; startNewRun
    /// adds the starting materials to it.
    /// </summary>
    public static RunState CurrentRun = new RunState();

    /// <summary>
    /// Filled lazily by the CrystalData property when left null.
    /// </summary>
    [SerializeField] private CrystalData m_oCrystalData;
    [SerializeField] private ActivePassiveSkill[] m_aoInitialJewelSkills = new ActivePassiveSkill[0];
    /// <summary>
    /// Default jewels always count as equipped; unlockable ones count only once the ID of their
    /// first skill is in the progression save.
    /// </summary>
    [SerializeField] private ActivePassiveSkill[] m_aoDefaultJewelSkills = new ActivePassiveSkill[0];
    [SerializeField] private ActivePassiveSkill[] m_aoUnlockableJewelSkills = new ActivePassiveSkill[0];
    [SerializeField] private EntityKnowledgeController m_oEntityKnowledgeController = new EntityKnowledgeController();
    /// <summary>
    /// SerializeReference lets this field hold any ImpassModifier subclass;
    /// getAdventurersBoundModifier returns it as is.
    /// </summary>
    [SerializeReference] private ImpassModifier m_oAdventurersBoundModifier;
    [SerializeField] private int m_iPick3EquipmentCount = 3;
    [SerializeField] private int m_iPick3SkillsCount = 3;
    [SerializeField] private int m_iAyanurCraftsUnlockPrice = 100;
    [SerializeField] private float m_fDifficultyIncreaseInAnomalousNodes = 0.25f;
    /// <summary>
    /// Fixed formation slots in party order: setPosition gives slot N to the N-th non-follower
    /// character and falls back to a random spot when N is past the end of this list.
    /// </summary>
    [SerializeField] private List<Vector2> m_avFormationPositions = new List<Vector2>();
    /// <summary>
    /// Leaders are placed within this radius; followers use twice the minimum distance around their
    /// leader. The minimum distance is also the spacing at which the random search stops early.
    /// </summary>
    [SerializeField] private float m_fFormationRadius = 3f;
    [SerializeField] private float m_fFormationMinDistance = 1f;
    public Transform m_oFormationRotation;
    public int _iIndex;

    /// <summary>
    /// Flat list of the ImpassEffect modifiers from equipped runes and thread clones, rebuilt from
    /// scratch by setGenericModifiers; modifiers that are not effects are left out.
    /// </summary>
    public List<ImpassEffect> m_oGenericModifiers = new List<ImpassEffect>();
    /// <summary>
    /// Rune objects come from the content manager and are not instantiated here; only threads and
    /// items are cloned and destroyed by this class.
    /// </summary>
    private List<CrystalRune> m_aoEquippedRunes = new List<CrystalRune>();
    /// <summary>
    /// Clones of thread prefabs parented to this object, destroyed when removed or rebuilt.
    /// </summary>
    private List<AyanurCraft> m_aoThreadInstances = new List<AyanurCraft>();
    /// <summary>
    /// Run inventory: each ItemData pairs saved data with its live Item clone.
    /// </summary>
    private List<ItemData> m_aoInventory = new List<ItemData>();
    /// <summary>
    /// Unlocks already written to the save during this run; getUnlockedsOnThisRun can still list
    /// them after saving takes them out of the pending set.
    /// </summary>
    private List<Unlockable> m_aoUnlocksSavedThisRun = new List<Unlockable>();
    /// <summary>
    /// Cached by getHubScreenState on first successful lookup.
    /// </summary>
    private HubScreenState m_oHubScreenState;

    /// <summary>
    /// Read on every access, so a replaced progression save is picked up at once.
    /// </summary>
    private static SaveDataProgression Progression { get { return DataManager.SaveDataProgression; } }
    private static ContentManager Content { get { return SceneSingleton<ContentManager>.Instance; } }

    /// <summary>
    /// Rebuilds runtime state from the progression save and can be called again: runes are cleared
    /// and old thread clones destroyed first, so nothing is doubled.
    /// </summary>
    public void initProgressionSystems()
    {
        m_aoEquippedRunes.Clear();
        foreach (string l_sID in Progression.m_asCrystalRunesEquippedIDs)
        {
            CrystalRune l_oRune = Content.getCrystalRune(l_sID);
            // Rune IDs the content no longer knows are skipped here but stay in the saved ID list.
            if (l_oRune != null)
            {
                m_aoEquippedRunes.Add(l_oRune);
            }
        }
        // Old clones are destroyed before the list is cleared; clearing alone would leave them in
        // the scene.
        foreach (AyanurCraft l_oThread in m_aoThreadInstances)
        {
            Destroy(l_oThread.gameObject);
        }
        m_aoThreadInstances.Clear();
        foreach (string l_sID in Progression.m_asAyanurCraftsBought)
        {
            // createThreadInstance ignores a null craft, so unknown IDs are skipped; each
            // successful call also rebuilds the modifier list.
            createThreadInstance(Content.getAyanurCraft(l_sID));
        }
        // Seeds a default starting party only when none was ever chosen: the crystal first, then
        // the content's initial party, in that order.
        if (Progression.m_aoInitialCharactersChosen.Count == 0)
        {
            List<GameEntity> l_aoParty = new List<GameEntity>();
            l_aoParty.Add(Content.m_oCrystal);
            l_aoParty.AddRange(Content.m_aoInitialParty);
            foreach (GameEntity l_oEntity in l_aoParty)
            {
                if (l_oEntity != null)
                {
                    PartyCharacterData l_oCharacter = PartyCharacterData.createCharacter(l_oEntity, true, false);
                    // Uses the count before adding, so formation slots are 0, 1, 2 with no gaps
                    // even when a content entry is null.
                    setPosition(l_oCharacter, Progression.m_aoInitialCharactersChosen.Count, false);
                    Progression.m_aoInitialCharactersChosen.Add(l_oCharacter);
                }
            }
        }
        // The final rebuild covers the rune list, whose changes above do not trigger one by
        // themselves.
        setGenericModifiers();
    }

    // A new run save from the hub: the chosen party, the act's starting resources (as the hub shows them), no map yet; written at once
    public void startNewRun()
    {
        // Any previous run save is replaced outright.
        DataManager.SaveDataRun = new SaveDataRun();
        DataManager.SaveDataRun.initialize();
        // The run ID is the incremented runs-played count, so the first run ever gets ID 1.
        Progression.m_iRunsPlayed++;
        DataManager.SaveDataRun.m_iRunID = Progression.m_iRunsPlayed;
        foreach (PartyCharacterData l_oCharacter in Progression.m_aoInitialCharactersChosen)
        {
            DataManager.SaveDataRun.addCharacter(l_oCharacter);
        }
        ActManager l_oActs = SceneSingleton<ActManager>.Instance;
        l_oActs.setCurrentAct(Progression.m_eCurrentAct);
        // The bonus is truncated once and added to each of the six basic resources; e.g. an act
        // start of 50 gold with modifiers summing 10.7 gives 60 gold.
        int l_iExtra = (int)getTotalModifierValue(eModifierStat.RunExtraResources);
        foreach (emItem l_eItem in new[] { emItem.Gold, emItem.Food, emItem.Booze, emItem.Wood, emItem.Herbs, emItem.Scrap })
        {
            CurrentRun.addMaterials(l_eItem, l_oActs.getInitialResources(l_eItem) + l_iExtra, false);
        }
        // Arcs queued on the gameplay manager are copied into this run's save and the queue is
        // then cleared, so each queued trigger lands in one run only.
        List<(eArc, eArcTriggerEvent)> l_aoArcs = SceneSingleton<GameplayManager>.Instance.m_aoArcsToTriggerOnStartNewRun;
        foreach ((eArc l_eArc, eArcTriggerEvent l_eEvent) in l_aoArcs)
        {
            DataManager.SaveDataRun.m_aoArcTriggersThisRun.addArcTrigger(l_eArc, l_eEvent);
        }
        l_aoArcs.Clear();
        // Set before saving; from here on getCharactersGeneric returns the run's characters
        // instead of the chosen starting party.
        DataManager.SaveDataRun.m_bRunStarted = true;
        SceneSingleton<RiftAnalytics.AnalyticsManager>.Instance.handleRiftEvent(new start_run(true));
        SceneSingleton<DataManager>.Instance.saveGame(false, true, true);
    }

    // MODIFIERS
    public void setGenericModifiers()
    {
        // Cleared first, so calling it any number of times gives the same list for the same runes
        // and threads.
        m_oGenericModifiers.Clear();
        foreach (CrystalRune l_oRune in m_aoEquippedRunes)
        {
            addEffects(m_oGenericModifiers, l_oRune.m_aoModifiers);
        }
        foreach (AyanurCraft l_oThread in m_aoThreadInstances)
        {
            addEffects(m_oGenericModifiers, l_oThread.getModifiers());
        }
    }

    /// <summary>
    /// Keeps only ImpassEffect instances, since the totals below read stat type and m_fValue from
    /// effects.
    /// </summary>
    private static void addEffects(List<ImpassEffect> _aoEffects, List<ImpassModifier> _aoModifiers)
    {
        foreach (ImpassModifier l_oModifier in _aoModifiers)
        {
            if (l_oModifier is ImpassEffect l_oEffect)
            {
                _aoEffects.Add(l_oEffect);
            }
        }
    }

    /// <summary>
    /// Sums every matching effect without checking conditions; e.g. two runes giving 0.1 and 0.15
    /// of the same stat return 0.25. No match returns 0.
    /// </summary>
    public float getTotalModifierValue(eModifierStat _eStat)
    {
        float l_fValue = 0f;
        foreach (ImpassEffect l_oEffect in m_oGenericModifiers)
        {
            if (l_oEffect.isStatType(_eStat))
            {
                l_fValue += l_oEffect.m_fValue;
            }
        }
        return l_fValue;
    }

    /// <summary>
    /// Checks stat type only, so an effect with a value of 0 still counts.
    /// </summary>
    public bool hasModifierOfType(eModifierStat _eStat)
    {
        return m_oGenericModifiers.Exists(t => t.isStatType(_eStat));
    }

    /// <summary>
    /// Same sum as getTotalModifierValue, limited to EquipmentRarity100 effects tied to the given
    /// tier.
    /// </summary>
    public float getTotalEquipmentRarityValue(eEquipmentTier _eTier)
    {
        float l_fValue = 0f;
        foreach (ImpassEffect l_oEffect in m_oGenericModifiers)
        {
            if (l_oEffect.isStatType(eModifierStat.EquipmentRarity100) && l_oEffect.m_eEquipmentTier == _eTier)
            {
                l_fValue += l_oEffect.m_fValue;
            }
        }
        return l_fValue;
    }

    /// <summary>
    /// All rune modifiers in a new list, including those that are not effects; thread modifiers are
    /// not part of it.
    /// </summary>
    public List<ImpassModifier> getAllCrystalModifiersAvailable()
    {
        List<ImpassModifier> l_aoModifiers = new List<ImpassModifier>();
        foreach (CrystalRune l_oRune in m_aoEquippedRunes)
        {
            l_aoModifiers.AddRange(l_oRune.m_aoModifiers);
        }
        return l_aoModifiers;
    }

    // The threads' conditions are checked for the owner asking
    public float getThreadEffectValue(eModifierStat _eStat, GameObject _oOwner)
    {
        // Unlike getTotalModifierValue, this reads only threads and honours each effect's
        // condition.
        float l_fValue = 0f;
        foreach (AyanurCraft l_oThread in m_aoThreadInstances)
        {
            foreach (ImpassModifier l_oModifier in l_oThread.getModifiers())
            {
                if (!(l_oModifier is ImpassEffect l_oEffect) || !l_oEffect.isStatType(_eStat))
                {
                    continue;
                }
                // The condition is initialized for the asking owner before being tested; with a
                // null owner initialize is skipped and conditionsMet is still called.
                if (l_oEffect.m_oCondition != null && _oOwner != null)
                {
                    l_oEffect.m_oCondition.initialize(_oOwner);
                }
                // Effects with no condition always count.
                if (l_oEffect.m_oCondition == null || l_oEffect.conditionsMet())
                {
                    l_fValue += l_oEffect.m_fValue;
                }
            }
        }
        return l_fValue;
    }

    // Crystal-bound effects scale with the adventurers still in the party
    public float getBoundToPartyMultiplier()
    {
        // E.g. a run holding the crystal and three adventurers gives 3.
        return getAdventurersCountWithoutCrystal();
    }

    public ImpassModifier getAdventurersBoundModifier()
    {
        return m_oAdventurersBoundModifier;
    }

    /// <summary>
    /// Asks each active scene entity that has both a character and modifiers to reinitialize its
    /// crystal-bound modifiers; the rest are skipped.
    /// </summary>
    public void recalculateCrystalBoundModifiers()
    {
        foreach (GameEntity l_oEntity in FindObjectsOfType<GameEntity>())
        {
            if (l_oEntity.m_oCharacter != null && l_oEntity.m_oModifiers != null)
            {
                l_oEntity.m_oModifiers.initializeCrystalBoundModifiers();
            }
        }
    }

    public int getPick3EquipmentCount()
    {
        return m_iPick3EquipmentCount;
    }

    public int getPick3SkillsCount()
    {
        return m_iPick3SkillsCount;
    }

    public float DifficultyIncreaseInAnomalousNodes { get { return m_fDifficultyIncreaseInAnomalousNodes; } }

    public EntityKnowledgeController EntityKnowledgeController { get { return m_oEntityKnowledgeController; } }

    // PARTY AND CLASSES
    public bool isClassUnlock(eAdventurerClass _eClass, bool _bIncludeChosenParty = false)
    {
        // With _bIncludeChosenParty, classes of the chosen starting party count as unlocked even
        // when the save does not list them.
        return Progression.m_aeClassesUnlocked.Contains(_eClass) || (_bIncludeChosenParty && getChosenPartyClasses().Contains(_eClass));
    }

    public bool isAnyAdditionalClassUnlocked()
    {
        List<eAdventurerClass> l_aeChosen = getChosenPartyClasses();
        // True when the save lists any class that no chosen member has; e.g. unlocked {A, B} with
        // a party of {A} gives true.
        return Progression.m_aeClassesUnlocked.Exists(t => !l_aeChosen.Contains(t));
    }

    public List<eAdventurerClass> getChosenPartyClasses()
    {
        // Members without a hero add nothing; a class shared by two members appears twice.
        List<eAdventurerClass> l_aeClasses = new List<eAdventurerClass>();
        foreach (PartyCharacterData l_oCharacter in Progression.m_aoInitialCharactersChosen)
        {
            GameEntity l_oEntity = l_oCharacter.EntityPrefab;
            if (l_oEntity != null && l_oEntity.m_oHero != null)
            {
                l_aeClasses.Add(l_oEntity.m_oHero.m_eAdventurerClass);
            }
        }
        return l_aeClasses;
    }

    public int getAdventurersCountWithoutCrystal()
    {
        // Reads the run save even before the run is started; the crystal is left out through
        // isCrystal.
        return DataManager.SaveDataRun.m_aoCharacters.FindAll(t => !t.isCrystal()).Count;
    }

    public List<PartyCharacterData> getCharactersGeneric()
    {
        // Until the run save is flagged started, the chosen starting party is returned; either way
        // the live list is returned, not a copy.
        return DataManager.SaveDataRun.m_bRunStarted ? DataManager.SaveDataRun.m_aoCharacters : Progression.m_aoInitialCharactersChosen;
    }

    /// <summary>
    /// Finds the active scene entity whose character holds the reward's ID among its earned or
    /// initial rewards; the first one found wins, and no match gives null.
    /// </summary>
    public GameEntity getEntityOwnerFromReward(ILevelUpReward _oReward)
    {
        if (_oReward == null)
        {
            return null;
        }
        string l_sID = _oReward.getID();
        foreach (GameEntity l_oEntity in FindObjectsOfType<GameEntity>())
        {
            PartyCharacterData l_oCharacter = l_oEntity.m_oCharacter;
            if (l_oCharacter != null && (l_oCharacter.m_asLevelUpRewardsObtained.Contains(l_sID) || l_oCharacter.m_asInitialRewards.Contains(l_sID)))
            {
                return l_oEntity;
            }
        }
        return null;
    }

    public HubScreenState getHubScreenState()
    {
        if (m_oHubScreenState == null)
        {
            // FindObjectOfType(true) also finds an inactive hub screen; a null result is not
            // cached, so the next call searches again.
            m_oHubScreenState = FindObjectOfType<HubScreenState>(true);
        }
        return m_oHubScreenState;
    }

    // FORMATION
    public void setSavedFormationPosition(int _iIndex, Vector2 _vPosition)
    {
        // Out-of-range indices are ignored.
        if (_iIndex >= 0 && _iIndex < Progression.m_aoInitialCharactersChosen.Count)
        {
            Progression.m_aoInitialCharactersChosen[_iIndex].m_vFormationPosition = _vPosition;
        }
    }

    public void setSavedFormationPositionFollower(int _iLeaderIndex, Vector2 _vPosition)
    {
        // Only the first saved follower of the leader is written; an out-of-range index or a
        // leader with no followers does nothing.
        if (_iLeaderIndex >= 0 && _iLeaderIndex < Progression.m_aoInitialCharactersChosen.Count && Progression.m_aoInitialCharactersChosen[_iLeaderIndex].hasFollowers())
        {
            Progression.m_aoInitialCharactersChosen[_iLeaderIndex].m_aoSavedFollowers[0].m_vFormationPosition = _vPosition;
        }
    }

    public void setPosition(PartyCharacterData _oCharacter, int _iFormationPosition, bool _bIsFollower)
    {
        // Leaders with a slot in range take it directly; followers, and leaders with a negative or
        // too large index, get a random free spot instead.
        if (!_bIsFollower && _iFormationPosition >= 0 && _iFormationPosition < m_avFormationPositions.Count)
        {
            _oCharacter.m_vFormationPosition = m_avFormationPositions[_iFormationPosition];
            return;
        }
        List<PartyCharacterData> l_aoOthers = new List<PartyCharacterData>(getCharactersGeneric());
        Vector2 l_vCenter = default;
        // Followers centre on their leader's position; a character listed by no one keeps the
        // default centre (0, 0), and if several leaders list it the last one wins.
        foreach (PartyCharacterData l_oLeader in l_aoOthers)
        {
            if (l_oLeader.m_aoSavedFollowers.Contains(_oCharacter))
            {
                l_vCenter = l_oLeader.m_vFormationPosition;
            }
        }
        setRandomPosition(l_aoOthers.ToArray(), _oCharacter, _bIsFollower, l_vCenter);
    }

    // A free spot in the formation ring (around the leader for followers), away from the other members
    public void setRandomPosition(PartyCharacterData[] _aoOthers, PartyCharacterData _oCharacter, bool _bIsFollower, Vector2 _vCenter = default)
    {
        // E.g. with the default values, followers search within 2 units of the leader and leaders
        // within 3 units of the centre.
        float l_fRadius = _bIsFollower ? m_fFormationMinDistance * 2f : m_fFormationRadius;
        Vector2 l_vBest = _vCenter;
        float l_fBestDistance = -1f;
        // Up to 20 random tries: the first candidate at least the minimum distance from everyone
        // is taken at once, otherwise the try farthest from its nearest neighbour is kept.
        for (int i = 0; i < 20; i++)
        {
            Vector2 l_vCandidate = _vCenter + Random.insideUnitCircle * l_fRadius;
            // With no other members this stays at MaxValue, so the first candidate is accepted at
            // once.
            float l_fClosest = float.MaxValue;
            foreach (PartyCharacterData l_oOther in _aoOthers)
            {
                // The character itself, including its own entry as someone's follower, is skipped
                // so its old position does not push it away.
                if (l_oOther != null && l_oOther != _oCharacter)
                {
                    l_fClosest = Mathf.Min(l_fClosest, Vector2.Distance(l_oOther.m_vFormationPosition, l_vCandidate));
                    foreach (PartyCharacterData l_oFollower in l_oOther.m_aoSavedFollowers)
                    {
                        if (l_oFollower != _oCharacter)
                        {
                            l_fClosest = Mathf.Min(l_fClosest, Vector2.Distance(l_oFollower.m_vFormationPosition, l_vCandidate));
                        }
                    }
                }
            }
            // Strictly greater keeps the earlier candidate on a tie; the -1 start makes the first
            // candidate the best so far.
            if (l_fClosest > l_fBestDistance)
            {
                l_fBestDistance = l_fClosest;
                l_vBest = l_vCandidate;
            }
            if (l_fClosest >= m_fFormationMinDistance)
            {
                break;
            }
        }
        _oCharacter.m_vFormationPosition = l_vBest;
    }

    // INVENTORY: every item instance of the run (inventory, initial and equipped), with its saved ItemData
    public ItemData createItemInInventory(Item _oItem, bool _bFromRun, bool _bNew = false)
    {
        // A null item gives null and nothing is created.
        if (_oItem == null)
        {
            return null;
        }
        Item l_oInstance = Instantiate(_oItem, transform);
        // The ID is set explicitly on the clone rather than left to what Instantiate copies.
        l_oInstance.ID = _oItem.ID;
        ItemData l_oData = new ItemData(l_oInstance, _bNew);
        // Items not from the run still get a clone and an ItemData but are not tracked, so
        // clearInventory never destroys them.
        if (_bFromRun)
        {
            m_aoInventory.Add(l_oData);
        }
        return l_oData;
    }

    public void saveItemsInInventory(ItemData _oData, bool _bFromRun)
    {
        // Rebuilds the live item for saved data: clones the content prefab, restores both IDs and
        // attaches the clone. An ID missing from the content logs a warning and leaves the data
        // without an item.
        Item l_oPrefab = Content.getItem(_oData.ID);
        if (l_oPrefab == null)
        {
            Debug.LogWarning("Item " + _oData.ID + " is not in the content");
            return;
        }
        Item l_oInstance = Instantiate(l_oPrefab, transform);
        l_oInstance.ID = _oData.ID;
        l_oInstance.InstanceID = _oData.InstanceID;
        _oData.Item = l_oInstance;
        // Checked by instance ID, so loading the same saved item twice does not add a second
        // entry.
        if (_bFromRun && getItemDataFromInventory(_oData.InstanceID) == null)
        {
            m_aoInventory.Add(_oData);
        }
    }

    public void loadItem(ItemData _oData, bool _bFromRun)
    {
        // Reuses the live item of an inventory entry with the same instance ID, so two ItemData
        // objects can end up sharing one Item; otherwise a new clone is made.
        ItemData l_oLoaded = getItemDataFromInventory(_oData.InstanceID);
        if (l_oLoaded != null)
        {
            _oData.Item = l_oLoaded.Item;
        }
        else
        {
            saveItemsInInventory(_oData, _bFromRun);
        }
    }

    public ItemData getItemDataFromInventory(string _sInstanceID)
    {
        // A null or empty instance ID never matches; otherwise the first entry with that ID.
        return Utils.isNullOrEmpty(_sInstanceID) ? null : m_aoInventory.Find(t => t.InstanceID == _sInstanceID);
    }

    public List<ItemData> getAllItemData()
    {
        // The live list, so changes made by the caller change the inventory.
        return m_aoInventory;
    }

    public void removeItemData(ItemData _oData)
    {
        // Only drops the tracking entry; the Item clone is not destroyed here.
        m_aoInventory.Remove(_oData);
    }

    public void clearInventory()
    {
        // Destroys each live clone before clearing, so none stay under this object once the list
        // forgets them.
        foreach (ItemData l_oData in m_aoInventory)
        {
            if (l_oData.Item != null)
            {
                Destroy(l_oData.Item.gameObject);
            }
        }
        m_aoInventory.Clear();
    }

    public List<Item> getInventory()
    {
        // Entries whose item failed to load are left out.
        List<Item> l_aoItems = new List<Item>();
        foreach (ItemData l_oData in m_aoInventory)
        {
            if (l_oData.Item != null)
            {
                l_aoItems.Add(l_oData.Item);
            }
        }
        return l_aoItems;
    }

    public void removeNewItem(string _sInstanceID)
    {
        // Clears the new flag; unknown IDs are ignored.
        ItemData l_oData = getItemDataFromInventory(_sInstanceID);
        if (l_oData != null)
        {
            l_oData.m_bNew = false;
        }
    }

    public List<Item> getAllNewItems()
    {
        // Only flagged entries that have a live clone; anyNewItem, by contrast, also counts
        // flagged entries without one.
        return m_aoInventory.FindAll(t => t.m_bNew && t.Item != null).ConvertAll(t => t.Item);
    }

    public bool anyNewItem()
    {
        return m_aoInventory.Exists(t => t.m_bNew);
    }

    // CRYSTAL
    public CrystalData CrystalData
    {
        // Falls back to a scene search that includes inactive objects and caches what it finds.
        get
        {
            if (m_oCrystalData == null)
            {
                m_oCrystalData = FindObjectOfType<CrystalData>(true);
            }
            return m_oCrystalData;
        }
    }

    public int CrystalMaxLevel { get { return CrystalData.MaxLevel; } }

    /// <summary>
    /// Experience needed to go from the current level to the next.
    /// </summary>
    public int CrystalNextLevelExp { get { return CrystalData.getExperienceToLevel(Progression.m_iCrystalLevel); } }

    public bool isCrystalMaxLevel()
    {
        return Progression.m_iCrystalLevel >= CrystalMaxLevel;
    }

    /// <summary>
    /// Levels up at most once per call, keeping the leftover even when it would cover another
    /// level. E.g. level 2 needing 100 with 90 stored, adding 150 gives 240, then level 3 with 140
    /// left. On reaching max level the experience is reset to 0, and any later call returns false
    /// without adding.
    /// </summary>
    public bool addCrystalExp(int _iAmount)
    {
        if (isCrystalMaxLevel())
        {
            return false;
        }
        Progression.m_iCrystalExp += _iAmount;
        if (Progression.m_iCrystalExp < CrystalNextLevelExp)
        {
            return false;
        }
        Progression.m_iCrystalExp -= CrystalNextLevelExp;
        Progression.m_iCrystalLevel++;
        if (isCrystalMaxLevel())
        {
            Progression.m_iCrystalExp = 0;
        }
        return true;
    }

    /// <summary>
    /// The requirement of every level still ahead, minus what is already stored, never below 0;
    /// e.g. level 3 of max 5 with costs 100 and 150 and 40 stored gives 210.
    /// </summary>
    public int getCrystalToMaxLevel()
    {
        int l_iExp = -Progression.m_iCrystalExp;
        for (int l_iLevel = Progression.m_iCrystalLevel; l_iLevel < CrystalMaxLevel; l_iLevel++)
        {
            l_iExp += CrystalData.getExperienceToLevel(l_iLevel);
        }
        return Mathf.Max(0, l_iExp);
    }

    // RUNES: one slot per crystal level, alternating circle and square, plus the slot modifiers
    public int getTotalCrystalRunesCircle()
    {
        // Odd levels add a circle slot: level 1 gives 1, level 2 gives 1, level 3 gives 2; the
        // modifier bonus is truncated to int.
        return (Progression.m_iCrystalLevel + 1) / 2 + (int)getTotalModifierValue(eModifierStat.CrystalRuneCircle);
    }

    public int getTotalCrystalRunesSquare()
    {
        // Even levels add a square slot: level 1 gives 0, 2 gives 1, 3 gives 1, so for a
        // non-negative level circle plus square equals the level before modifiers.
        return Progression.m_iCrystalLevel / 2 + (int)getTotalModifierValue(eModifierStat.CrystalRuneSquare);
    }

    public List<CrystalRune> getAllEquippedRunes()
    {
        return m_aoEquippedRunes;
    }

    public bool hasEquippedRune(CrystalRune _oRune)
    {
        // Matches by ID, so a different object with the same ID counts as equipped.
        return _oRune != null && m_aoEquippedRunes.Exists(t => t.ID == _oRune.ID);
    }

    public void addEquippedRune(CrystalRune _oRune)
    {
        // Refused when already equipped by ID, so this method adds each rune ID to the save at
        // most once.
        if (_oRune == null || hasEquippedRune(_oRune))
        {
            return;
        }
        m_aoEquippedRunes.Add(_oRune);
        Progression.m_asCrystalRunesEquippedIDs.Add(_oRune.ID);
        setGenericModifiers();
    }

    public void removeEquippedRune(CrystalRune _oRune)
    {
        if (_oRune == null)
        {
            return;
        }
        // RemoveAll drops every equipped entry with the ID, while Remove on the saved IDs drops
        // only the first occurrence.
        m_aoEquippedRunes.RemoveAll(t => t.ID == _oRune.ID);
        Progression.m_asCrystalRunesEquippedIDs.Remove(_oRune.ID);
        setGenericModifiers();
    }

    public int getNumberOfRunesEquippedFromBranch(eEarthglassSkillBranch _eBranch)
    {
        return m_aoEquippedRunes.FindAll(t => t.Branch == _eBranch).Count;
    }

    public int getNumberOfRunesEquippedFromType(eEarthglassSkillType _eType)
    {
        return m_aoEquippedRunes.FindAll(t => t.Type == _eType).Count;
    }

    // JEWELS
    public ActivePassiveSkill[] InitialJewelSkill { get { return m_aoInitialJewelSkills; } }
    public ActivePassiveSkill[] DefaultJewelSkills { get { return m_aoDefaultJewelSkills; } }
    public ActivePassiveSkill[] UnlockableJewelSkills { get { return m_aoUnlockableJewelSkills; } }

    /// <summary>
    /// Lists only the first skill of each unlocked jewel, while EquippedJewelSkills lists all of
    /// its skills.
    /// </summary>
    public List<ILevelUpReward> UnlockedJewelSkills
    {
        get
        {
            List<ILevelUpReward> l_aoSkills = new List<ILevelUpReward>();
            foreach (ActivePassiveSkill l_oJewel in m_aoUnlockableJewelSkills)
            {
                if (isJewelUnlocked(l_oJewel))
                {
                    l_aoSkills.Add(l_oJewel.Skills[0]);
                }
            }
            return l_aoSkills;
        }
    }

    private static bool isJewelUnlocked(ActivePassiveSkill _oJewel)
    {
        // A jewel counts as unlocked when its first skill's ID is saved; a jewel with no skills
        // never does.
        return _oJewel.Skills.Length > 0 && Progression.m_asJewelSkillUnlockedIDs.Contains(_oJewel.Skills[0].getID());
    }

    /// <summary>
    /// Default jewels come first with all their skills, then all skills of each unlocked jewel.
    /// </summary>
    public List<ILevelUpReward> EquippedJewelSkills
    {
        get
        {
            List<ILevelUpReward> l_aoSkills = new List<ILevelUpReward>();
            foreach (ActivePassiveSkill l_oJewel in m_aoDefaultJewelSkills)
            {
                l_aoSkills.AddRange(l_oJewel.Skills);
            }
            foreach (ActivePassiveSkill l_oJewel in m_aoUnlockableJewelSkills)
            {
                if (isJewelUnlocked(l_oJewel))
                {
                    l_aoSkills.AddRange(l_oJewel.Skills);
                }
            }
            return l_aoSkills;
        }
    }

    // UNLOCKS
    public List<Unlockable> getObtainedUnlocks()
    {
        // Content unlocks whose ID is in the save; null content entries are skipped.
        return Content.m_aoAllUnlocks.FindAll(t => t != null && Progression.m_asUnlocks.Contains(t.ID));
    }

    public List<Unlockable> getUnlockedsOnThisRun(bool _bIncludeSaved = false)
    {
        // Pending unlocks: not yet in the save but reporting isUnlocked. With _bIncludeSaved,
        // those already saved this run are put at the front.
        List<Unlockable> l_aoUnlocks = Content.m_aoAllUnlocks.FindAll(t => t != null && !Progression.m_asUnlocks.Contains(t.ID) && t.isUnlocked());
        if (_bIncludeSaved)
        {
            l_aoUnlocks.InsertRange(0, m_aoUnlocksSavedThisRun);
        }
        return l_aoUnlocks;
    }

    public bool hasUnlockeds()
    {
        return getUnlockedsOnThisRun().Count > 0;
    }

    public void saveUnlockeds()
    {
        // Moves each pending unlock into the save and the saved-this-run list, then writes the
        // save; afterwards hasUnlockeds is false until something new unlocks.
        foreach (Unlockable l_oUnlock in getUnlockedsOnThisRun())
        {
            Progression.m_asUnlocks.Add(l_oUnlock.ID);
            m_aoUnlocksSavedThisRun.Add(l_oUnlock);
        }
        SceneSingleton<DataManager>.Instance.saveGame(false, true, false);
    }

    public bool isActUnlocked(eActs _eAct)
    {
        return Progression.m_aeActsUnlocked.Contains(_eAct);
    }

    public bool isCompendiumUnlocked()
    {
        return Progression.m_bCompendiumUnlocked;
    }

    // AYANUR CRAFTS (threads)
    // Offered (its button, the strands counter) once strands of time have been gathered; the unlock itself is bought
    public bool areAyanurCraftsUnlocked()
    {
        return Progression.m_bHasAyanurCraftsBeenBought || Progression.getStrandsOfTime() > 0;
    }

    public int getAyanurCraftsUnlockPrice()
    {
        return m_iAyanurCraftsUnlockPrice;
    }

    public void createThreadInstance(AyanurCraft _oCraft)
    {
        // Clones the craft under this object, copies its ID and rebuilds the modifiers at once; a
        // null craft does nothing.
        if (_oCraft == null)
        {
            return;
        }
        AyanurCraft l_oInstance = Instantiate(_oCraft, transform);
        l_oInstance.ID = _oCraft.ID;
        m_aoThreadInstances.Add(l_oInstance);
        setGenericModifiers();
    }

    public void removeThreadInstance(string _sID)
    {
        // Iterates a FindAll copy so removing from the list does not break the loop; every clone
        // with the ID is removed and destroyed, and modifiers are rebuilt even when none matched.
        foreach (AyanurCraft l_oThread in m_aoThreadInstances.FindAll(t => t.ID == _sID))
        {
            m_aoThreadInstances.Remove(l_oThread);
            Destroy(l_oThread.gameObject);
        }
        setGenericModifiers();
    }

    public bool hasEquippedThread(AyanurCraft _oCraft)
    {
        // Compared by ID against the live clones.
        return _oCraft != null && m_aoThreadInstances.Exists(t => t.ID == _oCraft.ID);
    }
}
