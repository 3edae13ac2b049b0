/*
 * Tracks and edits the run's party, which lives in DataManager.SaveDataRun rather than in this
 * class. It removes characters and their followers, finds characters by adventurer class or by
 * follower, lists formation positions, and computes the maximum party size. Every removal also
 * updates m_asAddedCharacters, the list of instance IDs that hasPartySizeChanged and
 * clearPartySizeChanged read and reset.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Party
{
  public void removeCharacter(PartyCharacterData _oCharacter)
  {
    // Returns after logging when the character is null. Otherwise it drops the instance ID from
    // the added list, detaches followers, ends any campfire skill, removes the character from the
    // save data, and then rechecks the crystal popups.
    Deb.log("removeCharacter", eLogFlags.None, null);
    if (_oCharacter == null)
      return;
    DataManager.SaveDataRun.m_asAddedCharacters.Remove(_oCharacter.InstanceID);
    for (int index = 0; index < _oCharacter.m_aoSavedFollowers.Count; ++index)
      this.removeFollower(_oCharacter, _oCharacter.m_aoSavedFollowers[index]);
    // The campfire skill is finished before the character leaves the save data.
    if (SceneSingleton<GameplayManager>.Instance.isCamping())
      SceneSingleton<Campfire>.Instance.finishCurrentSkill();
    DataManager.SaveDataRun.removeCharacter(_oCharacter);
    SceneSingleton<ManagementUI>.Instance.checkCrystalPopupsModule();
  }

  /// <summary>
  /// Undoes a follower's membership by dropping its instance ID from the added list and removing it
  /// from the leader's follower list.
  /// </summary>
  public void removeFollower(
    PartyCharacterData _oLeaderCharacter,
    PartyCharacterData _oCompanionToRemoveCharacter)
  {
    Deb.log("removeFollower", eLogFlags.None, null);
    DataManager.SaveDataRun.m_asAddedCharacters.Remove(_oCompanionToRemoveCharacter.InstanceID);
    _oLeaderCharacter.m_aoSavedFollowers.Remove(_oCompanionToRemoveCharacter);
  }

  /// <summary>
  /// Scans the top-level characters only. The cast through UnityEngine.Object uses Unity's null
  /// test, so an entity without a hero component is skipped.
  /// </summary>
  public bool hasAdventurerClass(eAdventurerClass _eClass)
  {
    for (int index = 0; index < DataManager.SaveDataRun.m_aoCharacters.Count; ++index)
    {
      PartyCharacterData oCharacter = DataManager.SaveDataRun.m_aoCharacters[index];
      if ((bool) (Object) oCharacter.EntityPrefab.m_oHero && oCharacter.EntityPrefab.m_oHero.m_eAdventurerClass == _eClass)
        return true;
    }
    return false;
  }

  public PartyCharacterData getAdventurerPartyData(eAdventurerClass _eClass)
  {
    PartyCharacterData adventurerPartyData = null;
    SaveDataRun saveDataRun = DataManager.SaveDataRun;
    if (saveDataRun != null)
    {
      // The loop condition stops at the first match, so the earliest character of that class in
      // list order is returned, or null if none matches or no run data exists.
      for (int index = 0; adventurerPartyData == null && index < saveDataRun.m_aoCharacters.Count; ++index)
      {
        PartyCharacterData oCharacter = saveDataRun.m_aoCharacters[index];
        EHero oHero = oCharacter.EntityPrefab.m_oHero;
        if ((Object) oHero != (Object) null && oHero.m_eAdventurerClass == _eClass)
          adventurerPartyData = oCharacter;
      }
    }
    return adventurerPartyData;
  }

  /// <summary>
  /// Finds the first top-level character with a follower whose prefab ID equals the given ID.
  /// Because it compares prefab IDs rather than instance IDs, two leaders with the same follower
  /// type resolve to the earlier one.
  /// </summary>
  public PartyCharacterData getLeaderPartyData(string _sFollowerID)
  {
    PartyCharacterData leaderPartyData = null;
    SaveDataRun saveDataRun = DataManager.SaveDataRun;
    if (saveDataRun != null)
    {
      for (int index1 = 0; leaderPartyData == null && index1 < saveDataRun.m_aoCharacters.Count; ++index1)
      {
        PartyCharacterData oCharacter = saveDataRun.m_aoCharacters[index1];
        List<PartyCharacterData> aoSavedFollowers = oCharacter.m_aoSavedFollowers;
        int count = aoSavedFollowers.Count;
        int index2;
        for (index2 = 0; leaderPartyData == null && index2 < count; ++index2)
        {
          if (aoSavedFollowers[index2].ID == _sFollowerID)
            leaderPartyData = oCharacter;
        }
      }
    }
    return leaderPartyData;
  }

  /// <summary>
  /// Positions come out leader first, then that leader's followers. For example, A with followers B
  /// and C, followed by D, gives [A, B, C, D].
  /// </summary>
  public Vector2[] getTeamFormationPositions()
  {
    List<Vector2> vector2List = new List<Vector2>();
    for (int index1 = 0; index1 < DataManager.SaveDataRun.m_aoCharacters.Count; ++index1)
    {
      PartyCharacterData oCharacter = DataManager.SaveDataRun.m_aoCharacters[index1];
      vector2List.Add(oCharacter.m_vFormationPosition);
      if (!Utils.isNullOrEmpty<PartyCharacterData>(oCharacter.m_aoSavedFollowers))
      {
        for (int index2 = 0; index2 < oCharacter.m_aoSavedFollowers.Count; ++index2)
          vector2List.Add(oCharacter.m_aoSavedFollowers[index2].m_vFormationPosition);
      }
    }
    return vector2List.ToArray();
  }

  /// <summary>
  /// Starts from the base limit in CommonStats and adds every MaxPartySize modifier. In combat it
  /// reads the live allies, at the campfire the members, and otherwise the saved effects of each
  /// character. For example, a base of 4 with two allies at +1 each gives 6.
  /// </summary>
  public int MaxSize
  {
    get
    {
      int size = SceneSingleton<CommonStats>.Instance.m_iMaxCharactersIncludingCrystal;
      GameEntity[] gameEntityArray = null;
      // The combat check comes first, so while in combat the campfire members are never read.
      if (StateMachineSingleton<CombatManager>.Instance.isInCombat())
        gameEntityArray = StateMachineSingleton<CombatManager>.Instance.getAllAllies().ToArray();
      else if (SceneSingleton<Campfire>.Instance.isInCampfire())
        gameEntityArray = SceneSingleton<Campfire>.Instance.m_aoMembers.ToArray();
      if (gameEntityArray != null)
      {
        for (int index = 0; index < gameEntityArray.Length; ++index)
        {
          GameEntity gameEntity = gameEntityArray[index];
          size += gameEntity.m_oModifiers.getEffectValueAsInt(eModifierStat.MaxPartySize, false, false);
        }
      }
      else
      {
        for (int index = 0; index < DataManager.SaveDataRun.m_aoCharacters.Count; ++index)
        {
          PartyCharacterData oCharacter = DataManager.SaveDataRun.m_aoCharacters[index];
          size += oCharacter.getEffectValueAsInt(eModifierStat.MaxPartySize);
        }
      }
      return size;
    }
  }

  /// <summary>
  /// True while any added instance ID has not yet been cleared.
  /// </summary>
  public bool hasPartySizeChanged() => DataManager.SaveDataRun.m_asAddedCharacters.Count > 0;

  public void clearPartySizeChanged() => DataManager.SaveDataRun.m_asAddedCharacters.Clear();
}
