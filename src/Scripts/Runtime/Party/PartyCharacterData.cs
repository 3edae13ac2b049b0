/*
 * Stores one party member's saved state: entity ID, life, blight, hunger and illness levels,
 * equipped items, saved modifiers, reward IDs and followers. The static factory fills a new
 * instance from a GameEntity, equipping the hero's starting items and seeding the reward lists.
 * Rewards are kept only as ID strings and resolved through ContentManager when read, so the lists
 * serialize as plain strings. The prefab reference is not serialized; it is looked up again from
 * m_sID on first access after loading.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PartyCharacterData : IIdentifiable
{
  public string m_sID;
  public string m_sInstanceID;
  public bool m_bAddedNew;
  public bool m_bIsFromInitialParty;
  public string m_sKey;
  /// <summary>
  /// A fraction where 1 is full life; getLifeText scales it by 100 for display.
  /// </summary>
  public float m_fPercentageLife;
  /// <summary>
  /// Compared against the CommonStats thresholds in getCorruptionStatus and shown out of 100 by
  /// getCorruptionText.
  /// </summary>
  public float m_fBlight;
  public eStatusHunger m_eStatusHunger;
  public eStatusIllness m_eStatusIllness;
  public Vector2 m_vFormationPosition;
  public ItemData m_oWeapon;
  public ItemData m_oRobes;
  public ItemData m_oArtifact;
  /// <summary>
  /// Starting items are kept apart from the equipped slots so unEquipType can fall back to them.
  /// </summary>
  public ItemData m_oInitialWeapon;
  public ItemData m_oInitialRobes;
  public ItemData m_oInitialArtifact;
  public List<ImpassStatus> m_aoSavedStatus = new List<ImpassStatus>();
  public List<ImpassEffect> m_aoSavedEffects = new List<ImpassEffect>();
  public List<ImpassOnEventSkill> m_aoSavedOnEvents = new List<ImpassOnEventSkill>();
  public List<string> m_asLevelUpRewardsObtained = new List<string>();
  public List<string> m_asInitialRewards = new List<string>();
  public List<string> m_asAvailableLevelUpRewards = new List<string>();
  /// <summary>
  /// Followers are full PartyCharacterData instances, created recursively and flagged with
  /// m_bIsFollower.
  /// </summary>
  public List<PartyCharacterData> m_aoSavedFollowers = new List<PartyCharacterData>();
  public bool m_bIsFollower;
  public VisualEntity.SaveData m_oAvatarSaveData;
  /// <summary>
  /// Not serialized, so after loading it is null until EntityPrefab fetches it again by m_sID.
  /// </summary>
  [NonSerialized]
  private GameEntity m_oEntityPrefab;

  public GameEntity EntityPrefab
  {
    get
    {
      // Caches the ContentManager lookup on first read. It depends on m_sID being set first.
      return this.m_oEntityPrefab ?? (this.m_oEntityPrefab = SceneSingleton<ContentManager>.Instance.getEntity(this.m_sID));
    }
  }

  public static PartyCharacterData createCharacter(
    GameEntity _oEntity,
    bool _bIsFromInitialParty,
    bool _bFromRun,
    bool _bInitiateFollowers = true)
  {
    PartyCharacterData partyCharacterData = new PartyCharacterData();
    partyCharacterData.initializeCharacterFromEntity(_oEntity, _bIsFromInitialParty, _bFromRun, _bInitiateFollowers);
    return partyCharacterData;
  }

  /// <summary>
  /// m_sID is assigned before any EntityPrefab access, because the property resolves the prefab
  /// from that ID and caches the result.
  /// </summary>
  private void initializeCharacterFromEntity(
    GameEntity _oEntity,
    bool _bIsFromInitialParty,
    bool _bFromRun = true,
    bool _bInitiateFollowers = true)
  {
    this.m_bIsFromInitialParty = _bIsFromInitialParty;
    this.m_sID = _oEntity.ID;
    this.m_sKey = this.EntityPrefab.getKeyName(this.m_bIsFromInitialParty);
    this.m_fPercentageLife = 1f;
    // Blight is copied from the passed entity, while the starting items come from the cached
    // prefab's hero data. Non-hero entities get neither.
    if ((UnityEngine.Object) this.EntityPrefab.m_oHero != (UnityEngine.Object) null)
    {
      this.m_fBlight = _oEntity.m_oHero.m_fBlight;
      this.m_oInitialWeapon = SceneSingleton<GameCommon>.Instance.createItemInInventory(this.EntityPrefab.m_oHero.m_oInitialWeapon, _bFromRun);
      this.m_oInitialRobes = SceneSingleton<GameCommon>.Instance.createItemInInventory(this.EntityPrefab.m_oHero.m_oInitialRobes, _bFromRun);
      this.m_oInitialArtifact = SceneSingleton<GameCommon>.Instance.createItemInInventory(this.EntityPrefab.m_oHero.m_oInitialArtifact, _bFromRun);
      if (this.m_oInitialWeapon != null)
        this.equipItem(this.m_oInitialWeapon);
      if (this.m_oInitialRobes != null)
        this.equipItem(this.m_oInitialRobes);
      if (this.m_oInitialArtifact != null)
        this.equipItem(this.m_oInitialArtifact);
    }
    this.addInitialRewards(_oEntity.m_oSkills.m_aoInitialSkills.getRewards());
    this.addInitialRewards(_oEntity.m_oSkills.m_aoInitialPassiveSkills.getRewards());
    // Crystals take their level-up pool from the globally equipped jewel skills instead of their
    // own reward list.
    if (_oEntity.isCrystal())
      this.addAvailableRewards(SceneSingleton<GameCommon>.Instance.EquippedJewelSkills);
    else
      this.addAvailableRewards(_oEntity.m_oSkills.m_aoLevelUpRewards.getRewards());
    if (!_bInitiateFollowers)
      return;
    // Each follower is built through createCharacter with followers enabled by default, so a
    // follower's own followers are created too. The flag is set after creation.
    for (int index = 0; index < this.EntityPrefab.m_aoFollowersPrefabs.Count; ++index)
    {
      PartyCharacterData partyCharacterData = PartyCharacterData.createCharacter(this.EntityPrefab.m_aoFollowersPrefabs[index], _bIsFromInitialParty, _bFromRun);
      this.m_aoSavedFollowers.Add(partyCharacterData);
      partyCharacterData.m_bIsFollower = true;
    }
  }

  public void addInitialReward(ILevelUpReward _oRewardToAdd) => this.m_asInitialRewards.Add(_oRewardToAdd.getID());

  public void addInitialRewards(List<ILevelUpReward> _aoListToAdd)
  {
    for (int index = 0; index < _aoListToAdd.Count; ++index)
      this.m_asInitialRewards.Add(_aoListToAdd[index].getID());
  }

  /// <summary>
  /// Heroic-rarity rewards are filtered out, so they never enter the available pool through this
  /// path.
  /// </summary>
  private void addAvailableRewards(List<ILevelUpReward> _aoListToAdd)
  {
    for (int index = 0; index < _aoListToAdd.Count; ++index)
    {
      if (_aoListToAdd[index].getRarity() != eSkillRarity.Heroic)
        this.m_asAvailableLevelUpRewards.Add(_aoListToAdd[index].getID());
    }
  }

  public void addObtainedRewards(List<ILevelUpReward> _aoListToAdd)
  {
    for (int index = 0; index < _aoListToAdd.Count; ++index)
      this.m_asLevelUpRewardsObtained.Add(_aoListToAdd[index].getID());
  }

  /// <summary>
  /// Records the ID as obtained, then strips it and its whole version chain from the available pool
  /// through removeReward.
  /// </summary>
  public void addObtainedReward(ILevelUpReward _oReward)
  {
    this.m_asLevelUpRewardsObtained.Add(_oReward.getID());
    this.removeReward(_oReward);
  }

  /// <summary>
  /// Removes only the first matching ID, so duplicates beyond the first remain.
  /// </summary>
  public void removeFromInitialRewards(ILevelUpReward _oToRemove)
  {
    for (int index = 0; index < this.m_asInitialRewards.Count; ++index)
    {
      if (this.m_asInitialRewards[index] == _oToRemove.getID())
      {
        this.m_asInitialRewards.RemoveAt(index);
        break;
      }
    }
  }

  public void removeFromObtainedRewards(ILevelUpReward _oToRemove)
  {
    for (int index = 0; index < this.m_asLevelUpRewardsObtained.Count; ++index)
    {
      if (this.m_asLevelUpRewardsObtained[index] == _oToRemove.getID())
      {
        this.m_asLevelUpRewardsObtained.RemoveAt(index);
        break;
      }
    }
  }

  public List<ILevelUpReward> getInitialRewards()
  {
    List<ILevelUpReward> initialRewards = new List<ILevelUpReward>();
    for (int index = 0; index < this.m_asInitialRewards.Count; ++index)
      initialRewards.Add(SceneSingleton<ContentManager>.Instance.getReward(this.m_asInitialRewards[index]));
    return initialRewards;
  }

  public List<ILevelUpReward> getAvailableRewards()
  {
    List<ILevelUpReward> availableRewards = new List<ILevelUpReward>();
    // Skips any ID that equals the lowest version of an initial jewel skill, so those are not
    // offered again.
    foreach (string asAvailableLevelUpReward in this.m_asAvailableLevelUpRewards)
    {
      if (!this.isInInitialJewelSkill(asAvailableLevelUpReward))
        availableRewards.Add(SceneSingleton<ContentManager>.Instance.getReward(asAvailableLevelUpReward));
    }
    return availableRewards;
  }

  private bool isInInitialJewelSkill(string _sID)
  {
    foreach (ActivePassiveSkill oSkill in SceneSingleton<GameCommon>.Instance.InitialJewelSkill)
    {
      if (oSkill.LowestVersionSkill.getID() == _sID)
        return true;
    }
    return false;
  }

  public List<ILevelUpReward> getObtainedRewards()
  {
    List<ILevelUpReward> obtainedRewards = new List<ILevelUpReward>();
    for (int index = 0; index < this.m_asLevelUpRewardsObtained.Count; ++index)
      obtainedRewards.Add(SceneSingleton<ContentManager>.Instance.getReward(this.m_asLevelUpRewardsObtained[index]));
    return obtainedRewards;
  }

  /// <summary>
  /// The prefab is cloned under _oTransform and linked back to this data before its components are
  /// initialized, so that initialization already has the character attached.
  /// </summary>
  public GameEntity instantiateEntity(Transform _oTransform)
  {
    GameEntity gameEntity = UnityEngine.Object.Instantiate<GameEntity>(this.EntityPrefab, _oTransform);
    gameEntity.name = this.m_sKey;
    gameEntity.m_oCharacter = this;
    gameEntity.initializeEntityComponents();
    gameEntity.setIsPrimaryHero(this.m_bIsFromInitialParty);
    return gameEntity;
  }

  public bool isCrystal() => this.EntityPrefab.isCrystal();

  public bool hasFollowers() => !Utils.isNullOrEmpty<PartyCharacterData>(this.m_aoSavedFollowers);

  public bool isFollower() => this.m_bIsFollower;

  /// <summary>
  /// If the reward upgrades one of the initial rewards, it replaces that entry in place and is not
  /// added to the obtained list.
  /// </summary>
  public void addReward(ILevelUpReward _oReward)
  {
    if (this.checkInitialSkillAdded(_oReward))
      return;
    this.addObtainedReward(_oReward);
    this.removeReward(_oReward);
  }

  /// <summary>
  /// For example, with chain B1→B2→B3, removing B2 drops B2, B1 and B3 from the available list, and
  /// drops B1 from the obtained list as well.
  /// </summary>
  private void removeReward(ILevelUpReward _oRew)
  {
    Utils.remove<string>(this.m_asAvailableLevelUpRewards, _oRew.getID());
    this.removePrevious(_oRew);
    this.removeUpgrades(_oRew);
  }

  /// <summary>
  /// Walks down the previous-version chain recursively, clearing each older version from both the
  /// available and the obtained lists.
  /// </summary>
  private void removePrevious(ILevelUpReward _oRew)
  {
    if (_oRew.getPreviousVersion() == null)
      return;
    string id = _oRew.getPreviousVersion().getID();
    Utils.remove<string>(this.m_asAvailableLevelUpRewards, id);
    Utils.remove<string>(this.m_asLevelUpRewardsObtained, id);
    this.removePrevious(_oRew.getPreviousVersion());
  }

  /// <summary>
  /// Walks up the upgrade chain, clearing later versions from the available list only. Obtained
  /// entries are left untouched.
  /// </summary>
  private void removeUpgrades(ILevelUpReward _oRew)
  {
    if (_oRew.getUpgradedVersion() == null)
      return;
    Utils.remove<string>(this.m_asAvailableLevelUpRewards, _oRew.getUpgradedVersion().getID());
    this.removeUpgrades(_oRew.getUpgradedVersion());
  }

  /// <summary>
  /// Depends on getInitialRewards returning entries at the same indices as m_asInitialRewards.
  /// Example: initial [A1, B1] and reward A2 whose previous version is A1 turns index 0 into A2 and
  /// returns true.
  /// </summary>
  private bool checkInitialSkillAdded(ILevelUpReward _oReward)
  {
    ILevelUpReward previousVersion = _oReward.getPreviousVersion();
    List<ILevelUpReward> initialRewards = this.getInitialRewards();
    for (int index = 0; index < initialRewards.Count; ++index)
    {
      if (previousVersion != null && previousVersion.getID() == initialRewards[index].getID())
      {
        this.m_asInitialRewards[index] = _oReward.getID();
        return true;
      }
    }
    return false;
  }

  public bool canEquip(Item _oItem)
  {
    if (this.canEquipItems() && (UnityEngine.Object) _oItem != (UnityEngine.Object) null && _oItem is Equipment equipment)
    {
      eAdventurerClass iRestriction = equipment.m_iRestriction;
      // A restriction of 0 allows any class. Otherwise the restriction flags must include the
      // hero's adventurer class, and characters without hero data fail.
      return (uint) iRestriction == 0U || (UnityEngine.Object) this.m_oEntityPrefab.m_oHero != (UnityEngine.Object) null && iRestriction.HasFlag(this.m_oEntityPrefab.m_oHero.m_eAdventurerClass);
    }
    return false;
  }

  /// <summary>
  /// Followers and crystals can never equip items.
  /// </summary>
  private bool canEquipItems() => !this.isFollower() && !this.isCrystal();

  public void unEquipType(emItem _eEquipmentType)
  {
    // Weapon and robes revert only when a starting item exists. The artifact branch always calls
    // equipItem, and when m_oInitialArtifact is null it takes the null path that empties the
    // artifact slot.
    if (_eEquipmentType == emItem.Weapon && this.m_oInitialWeapon != null)
      this.equipItem(this.m_oInitialWeapon);
    else if (_eEquipmentType == emItem.Robes && this.m_oInitialRobes != null)
      this.equipItem(this.m_oInitialRobes);
    else if (_eEquipmentType == emItem.Artifact)
      this.equipItem(this.m_oInitialArtifact);
    SceneSingleton<SoundManager>.Instance.m_oUnEquipSound.play();
  }

  public void equipRandomItems()
  {
  }

  /// <summary>
  /// Resolves the inventory's ItemData by instance ID and equips it as a manual action, so the
  /// equip sound plays. Unknown items are ignored.
  /// </summary>
  public void equipItem(Item _oItem)
  {
    if ((UnityEngine.Object) _oItem == (UnityEngine.Object) null)
      return;
    ItemData itemDataFromInventory = SceneSingleton<GameCommon>.Instance.getItemDataFromInventory(_oItem.InstanceID);
    if (itemDataFromInventory == null)
      return;
    this.equipItem(itemDataFromInventory, true);
  }

  public void equipItem(ItemData _oItemData, bool _bManualEquipping = false)
  {
    // Null data has no type to read, so it is treated as clearing the artifact slot.
    emItem eItemType = _oItemData == null ? emItem.Artifact : _oItemData.Item.m_iType;
    switch (eItemType)
    {
      case emItem.Weapon:
        this.m_oWeapon = _oItemData;
        break;
      case emItem.Robes:
        this.m_oRobes = _oItemData;
        break;
      case emItem.Artifact:
        this.m_oArtifact = _oItemData;
        break;
    }
    if (_oItemData != null)
    {
      GameUtils.equipItemFromCharacter(this, _oItemData);
      // Sounds play only for manual equipping. Automatic equips made during initialization stay
      // silent.
      if (!_bManualEquipping)
        return;
      SceneSingleton<SoundManager>.Instance.m_oEquipSound.play();
    }
    else
    {
      GameUtils.unequipItemFromCharacter(this, eItemType);
      if (!_bManualEquipping)
        return;
      SceneSingleton<SoundManager>.Instance.m_oUnEquipSound.play();
    }
  }

  public Item getEquipedItem(emItem _iType)
  {
    ItemData equipedItemInstance = this.getEquipedItemInstance(_iType);
    return equipedItemInstance != null ? equipedItemInstance.Item : null;
  }

  /// <summary>
  /// Checks only the slot that matches the item's type. hasItemEquipped compares against all three
  /// slots instead.
  /// </summary>
  public bool isEquipped(Item _oItem)
  {
    // An item without an instance ID can never match an equipped instance.
    if (Utils.isNullOrEmpty(_oItem.InstanceID))
      return false;
    ItemData equipedItemInstance = this.getEquipedItemInstance(_oItem.m_iType);
    return equipedItemInstance != null && _oItem.InstanceID == equipedItemInstance.InstanceID;
  }

  public ItemData getEquipedItemInstance(emItem _iType)
  {
    switch (_iType)
    {
      case emItem.Weapon:
        return this.m_oWeapon;
      case emItem.Robes:
        return this.m_oRobes;
      case emItem.Artifact:
        return this.m_oArtifact;
      default:
        return null;
    }
  }

  public bool hasItemEquipped(Item _oItem)
  {
    if (this.m_oWeapon != null && !Utils.isNullOrEmpty(this.m_oWeapon.InstanceID) && this.m_oWeapon.InstanceID == _oItem.InstanceID)
      return true;
    if (this.m_oRobes != null && !Utils.isNullOrEmpty(this.m_oRobes.InstanceID) && this.m_oRobes.InstanceID == _oItem.InstanceID)
      return true;
    return this.m_oArtifact != null && !Utils.isNullOrEmpty(this.m_oArtifact.InstanceID) && this.m_oArtifact.InstanceID == _oItem.InstanceID;
  }

  /// <summary>
  /// MemberwiseClone copies fields only, so the copy shares the same lists, ItemData objects and
  /// follower instances as the original.
  /// </summary>
  public PartyCharacterData shallowCopy() => (PartyCharacterData) this.MemberwiseClone();

  /// <summary>
  /// Returns a new list in the order effects, then on-event skills, then statuses.
  /// </summary>
  public List<ImpassModifier> getAllSavedModifiers()
  {
    List<ImpassModifier> allSavedModifiers = new List<ImpassModifier>();
    allSavedModifiers.AddRange(this.m_aoSavedEffects);
    allSavedModifiers.AddRange(this.m_aoSavedOnEvents);
    allSavedModifiers.AddRange(this.m_aoSavedStatus);
    return allSavedModifiers;
  }

  /// <summary>
  /// The cast truncates toward zero, so 2.9 becomes 2 and -1.5 becomes -1.
  /// </summary>
  public int getEffectValueAsInt(eModifierStat _eType) => (int) this.getEffectValue(_eType);

  /// <summary>
  /// Sums only passive effects for the stat. An empty list or no match gives 0.
  /// </summary>
  public float getEffectValue(eModifierStat _eType)
  {
    float effectValue = 0.0f;
    for (int index = 0; index < this.m_aoSavedEffects.Count; ++index)
    {
      if (this.m_aoSavedEffects[index].m_eModifierType == eModifierType.Passive && this.m_aoSavedEffects[index].m_eStat == _eType)
        effectValue += this.m_aoSavedEffects[index].m_fValue;
    }
    return effectValue;
  }

  public float getEffectSkillRarityValue(eSkillRarity _eSkillRarity)
  {
    float skillRarityValue = 0.0f;
    for (int index = 0; index < this.m_aoSavedEffects.Count; ++index)
    {
      if (this.m_aoSavedEffects[index].m_eModifierType == eModifierType.Passive && this.m_aoSavedEffects[index].m_eStat == eModifierStat.SkillRarityProbability100 && this.m_aoSavedEffects[index].m_eSkillRarity == _eSkillRarity)
        skillRarityValue += this.m_aoSavedEffects[index].m_fValue;
    }
    return skillRarityValue;
  }

  public void addStatus(ImpassStatus _oStatus) => this.m_aoSavedStatus.Add(_oStatus);

  public void addEffect(ImpassEffect _oModifier) => this.m_aoSavedEffects.Add(_oModifier);

  public void addOnEventSkill(ImpassOnEventSkill _oOES) => this.m_aoSavedOnEvents.Add(_oOES);

  /// <summary>
  /// Removes every saved entry with the same m_sID from the list that matches the modifier's
  /// runtime type. Any other modifier type does nothing.
  /// </summary>
  public void deleteSavedEntityEffectIfAny(ImpassModifier _oE)
  {
    if (_oE is ImpassStatus)
      this.m_aoSavedStatus.RemoveAll(t => t.m_sID == _oE.m_sID);
    else if (_oE is ImpassEffect)
      this.m_aoSavedEffects.RemoveAll(t => t.m_sID == _oE.m_sID);
    else
    {
      if (!(_oE is ImpassOnEventSkill))
        return;
      this.m_aoSavedOnEvents.RemoveAll(t => t.m_sID == _oE.m_sID);
    }
  }

  public bool isHungry() => this.m_eStatusHunger != eStatusHunger.OK;

  /// <summary>
  /// Steps OK→HUNGRY→STARVING and stays at STARVING when already there.
  /// </summary>
  public void increaseHunger()
  {
    if (this.m_eStatusHunger == eStatusHunger.OK)
      this.m_eStatusHunger = eStatusHunger.HUNGRY;
    else if (this.m_eStatusHunger == eStatusHunger.HUNGRY)
      this.m_eStatusHunger = eStatusHunger.STARVING;
  }

  public void decreaseHunger()
  {
    if (this.m_eStatusHunger == eStatusHunger.HUNGRY)
      this.m_eStatusHunger = eStatusHunger.OK;
    else if (this.m_eStatusHunger == eStatusHunger.STARVING)
      this.m_eStatusHunger = eStatusHunger.HUNGRY;
  }

  /// <summary>
  /// Thresholds are tested from the highest down, so the most severe matching status wins. Blight
  /// below the lowest threshold gives Burning.
  /// </summary>
  public eStatus getCorruptionStatus()
  {
    if (this.m_fBlight >= SceneSingleton<CommonStats>.Instance.MinToStatusInsane)
      return eStatus.Fractured;
    if (this.m_fBlight >= SceneSingleton<CommonStats>.Instance.MinToStatusMad)
      return eStatus.Deranged;
    return this.m_fBlight >= SceneSingleton<CommonStats>.Instance.MinToStatusTainted ? eStatus.Tainted : eStatus.Burning;
  }

  /// <summary>
  /// Steps OK→SICK→ILL→DELIRIUM. decreaseIllness walks the same ladder back down and stops at OK.
  /// </summary>
  public void increaseIllness()
  {
    if (this.m_eStatusIllness == eStatusIllness.OK)
      this.m_eStatusIllness = eStatusIllness.SICK;
    else if (this.m_eStatusIllness == eStatusIllness.SICK)
      this.m_eStatusIllness = eStatusIllness.ILL;
    else if (this.m_eStatusIllness == eStatusIllness.ILL)
      this.m_eStatusIllness = eStatusIllness.DELIRIUM;
  }

  public void decreaseIllness()
  {
    if (this.m_eStatusIllness == eStatusIllness.SICK)
      this.m_eStatusIllness = eStatusIllness.OK;
    else if (this.m_eStatusIllness == eStatusIllness.ILL)
      this.m_eStatusIllness = eStatusIllness.SICK;
    else if (this.m_eStatusIllness == eStatusIllness.DELIRIUM)
      this.m_eStatusIllness = eStatusIllness.ILL;
  }

  /// <summary>
  /// Rounds up, so 0.423 becomes 42.3 and then "43".
  /// </summary>
  public string getLifeText() => Mathf.CeilToInt(this.m_fPercentageLife * 100f).ToString();

  /// <summary>
  /// Rounds blight up, so 37.2 gives "38/100".
  /// </summary>
  public string getCorruptionText() => Mathf.CeilToInt(this.m_fBlight).ToString() + "/100";

  /// <summary>
  /// Generates a GUID the first time it is read while empty and keeps it from then on, so the same
  /// instance always reports the same ID.
  /// </summary>
  public string InstanceID
  {
    get
    {
      if (!Utils.isNullOrEmpty(this.m_sInstanceID))
        return this.m_sInstanceID;
      return this.m_sInstanceID = Guid.NewGuid().ToString();
    }
    set => this.m_sInstanceID = value;
  }

  public string ID
  {
    get => this.EntityPrefab.ID;
    set
    {
    }
  }

  /// <summary>
  /// Rebuilds the key from the prefab if it is missing and returns an empty string if there is
  /// still none. Initial-party members are translated from the "UI" dictionary and all others from
  /// "other".
  /// </summary>
  public string getName()
  {
    if (Utils.isNullOrEmpty(this.m_sKey))
    {
      this.m_sKey = this.EntityPrefab.getKeyName(this.m_bIsFromInitialParty);
      if (Utils.isNullOrEmpty(this.m_sKey))
        return "";
    }
    string sDictionary = this.m_bIsFromInitialParty ? "UI" : "other";
    return Utils.getTranslation(this.m_sKey, sDictionary);
  }
}
