/*
 * Stores a serializable snapshot of one party adventurer. It holds identity, class, a health
 * fraction, blight as corruption, an optional leader ID, three equipment slots, and the distinct
 * IDs of the skills or passives behind the character's saved status, effects and on-event entries.
 * The PartyCharacterData constructor assigns every field first, then fills the slots and the skill
 * list through two helper methods. Read-only properties expose the values.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public struct AdventurerStat
{
    [SerializeField]
    string m_sInstanceID;
    [SerializeField]
    string m_sClassID;
    [SerializeField]
    float m_fHealth;
    [SerializeField]
    int m_iArmor;
    [SerializeField]
    string m_iLeaderID;
    [SerializeField]
    string[] m_aiEquippedItemsID;
    [SerializeField]
    string[] m_aiEquippedInstanceID;
    [SerializeField]
    string m_sName;
    [SerializeField]
    float m_fExperience;
    [SerializeField]
    float m_fCorruption;
    [SerializeField]
    string[] m_asSkillsIDThatImplementAdventurerModifiers;

    /// <summary>
    /// Sets only health and armor. Strings start empty and arrays start at length zero rather than
    /// null.
    /// </summary>
    public AdventurerStat(float _fHealth, float _fMaxHealth, int _iArmor) {
        m_fHealth = _fHealth;
        m_iArmor = _iArmor;
        m_fCorruption = 0;
        m_fExperience = 0;
        m_sInstanceID = "";
        m_sClassID = "";
        m_iLeaderID = "";
        m_aiEquippedItemsID = new string[0];
        m_aiEquippedInstanceID = new string[0];
        m_sName = "";
        m_asSkillsIDThatImplementAdventurerModifiers = new string[0];
    }

    public AdventurerStat(PartyCharacterData _oCharacter, string _sLeaderID = "") {
        m_iArmor = 0;
        m_iLeaderID = _sLeaderID;

        // Health is taken from the character's percentage of life, not an absolute value.
        // Experience and armor are always 0 from this constructor.
        m_fHealth = _oCharacter.m_fPercentageLife;
        m_fExperience = 0;
        m_fCorruption = _oCharacter.m_fBlight;
        m_sInstanceID = _oCharacter.InstanceID;
        m_sClassID = _oCharacter.ID;
        m_sName = _oCharacter.getName();

        // Slot 0 holds the weapon, slot 1 the robes and slot 2 the artifact. A slot with no item,
        // or with an item whose ID is empty, stays null.
        m_aiEquippedItemsID = new string[3];
        m_aiEquippedInstanceID = new string[3];

        // A placeholder so every field is assigned before the instance methods below run.
        // setSkillsModifiers replaces it with a real array.
        m_asSkillsIDThatImplementAdventurerModifiers = null;

        getEquippedItems(_oCharacter);
        setSkillsModifiers(_oCharacter);

    }

    /// <summary>
    /// Gathers source IDs from status, then effects, then on-event entries, passing each one to
    /// Utils.addIfNotContains against the shared list. If all three lists are empty, the result is
    /// an empty array.
    /// </summary>
    void setSkillsModifiers(PartyCharacterData _oCharacter) {
        System.Collections.Generic.List<string> arr = new System.Collections.Generic.List<string>();
        for (int i = 0; i < _oCharacter.m_aoSavedStatus.Count; ++i) {
            string currentSkillIDThatImplementsAdventureModifiers = _oCharacter.m_aoSavedStatus[i].m_sSkillOrPassiveFromID;
            Utils.addIfNotContains(arr, currentSkillIDThatImplementsAdventureModifiers);
        }

        for (int i = 0; i < _oCharacter.m_aoSavedEffects.Count; ++i) {
            string currentSkillIDThatImplementsAdventureModifiers = _oCharacter.m_aoSavedEffects[i].m_sSkillOrPassiveFromID;
            Utils.addIfNotContains(arr, currentSkillIDThatImplementsAdventureModifiers);
        }

        for (int i = 0; i < _oCharacter.m_aoSavedOnEvents.Count; ++i) {
            string currentSkillIDThatImplementsAdventureModifiers = _oCharacter.m_aoSavedOnEvents[i].m_sSkillOrPassiveFromID;
            Utils.addIfNotContains(arr, currentSkillIDThatImplementsAdventureModifiers);
        }

        m_asSkillsIDThatImplementAdventurerModifiers = arr.ToArray();
    }

    /// <summary>
    /// The three slot checks are identical except for the item kind and the index they write to.
    /// </summary>
    void getEquippedItems(PartyCharacterData _oEntity) {

        Item item = _oEntity.getEquipedItem(emItem.Weapon);
        if (item != null) {
            string id = item.ID;
            if (id != "") {
                m_aiEquippedItemsID[0] = id;
                m_aiEquippedInstanceID[0] = item.InstanceID;
            }
        }

        item = _oEntity.getEquipedItem(emItem.Robes);
        if (item != null) {
            string id = item.ID;
            if (id != "") {
                m_aiEquippedItemsID[1] = id;
                m_aiEquippedInstanceID[1] = item.InstanceID;
            }
        }

        item = _oEntity.getEquipedItem(emItem.Artifact);
        if (item != null) {
            string id = item.ID;
            if (id != "") {
                m_aiEquippedItemsID[2] = id;
                m_aiEquippedInstanceID[2] = item.InstanceID;
            }
        }
    }

    /// <summary>
    /// The adventurer counts as a follower when Utils.isNullOrEmpty rejects its leader ID. The
    /// PartyCharacterData constructor defaults that ID to empty.
    /// </summary>
    public bool isFollower() {
        return !Utils.isNullOrEmpty(m_iLeaderID);
    }

    public float Health
    {
        get {
            return m_fHealth;
        }
    }

    public int Armor
    {
        get {
            return m_iArmor;
        }
    }

    public string InstanceID
    {
        get {
            return m_sInstanceID;
        }
    }

    public string ClassID
    {
        get {
            return m_sClassID;
        }
    }

    public string LeaderID
    {
        get {
            return m_iLeaderID;
        }
    }

    /// <summary>
    /// Returns the stored array itself, so writes through it change this snapshot and every struct
    /// copy that shares the array.
    /// </summary>
    public string[] EquippedItemsID
    {
        get {
            return m_aiEquippedItemsID;
        }
    }

    public string[] EquippedItemsInstanceID
    {
        get {
            return m_aiEquippedInstanceID;
        }
    }

    public float Experience
    {
        get {
            return m_fExperience;
        }
    }

    public float Corruption
    {
        get {
            return m_fCorruption;
        }
    }

    public string Name {
        get {
            return m_sName;
        }
    }

    public string[] SkillsIDThatImplementAdventurerModifiers {
        get { return m_asSkillsIDThatImplementAdventurerModifiers; }
    }
}
