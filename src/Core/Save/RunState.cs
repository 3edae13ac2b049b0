/*
 * Gives the current run's resources, inventory, party, skill uses and progress, reading and
 * writing the run save held by DataManager and the item lists held by GameCommon. Eight resource
 * kinds live as plain counters on the run save, and any other item type is counted through
 * inventory entries. addItem and removeItem route each item by its kind: resource counters, the
 * compendium flag, new party characters, or inventory entries that get unequipped before removal.
 * The rest of the class builds on these two paths, such as the random equipment pick and its loss,
 * per-character skill counts and the progression-based difficulty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// The run in course (GameCommon.CurrentRun): resources, inventory and party over DataManager.SaveDataRun
public class RunState
{
    public Party m_oParty = new Party();
    /// <summary>
    /// Set by selectRandomEquipment and removed from the run by loseSelectedEquipment. It stays
    /// null when there was nothing to pick.
    /// </summary>
    public Item m_oSelectedEquipment;
    /// <summary>
    /// Kept on this object and not on the run save, and only consumeReroll raises it.
    /// </summary>
    public int m_iRerollsUsed;

    /// <summary>
    /// Read anew on each access, so it follows whichever SaveDataRun DataManager holds at that
    /// moment.
    /// </summary>
    private static SaveDataRun Run { get { return DataManager.SaveDataRun; } }
    private static GameCommon Common { get { return SceneSingleton<GameCommon>.Instance; } }

    // RESOURCES
    public int getMaterialQuantity(emItem _eItem)
    {
        // The eight resource kinds return their counter directly. Any other type falls through and
        // counts matching inventory entries one by one, so three copies of the same item give 3.
        switch (_eItem)
        {
            case emItem.Gold: return Run.m_iGold;
            case emItem.Food: return Run.m_iFood;
            case emItem.Booze: return Run.m_iBooze;
            case emItem.Wood: return Run.m_iWood;
            case emItem.Herbs: return Run.m_iHerbs;
            case emItem.Scrap: return Run.m_iScrap;
            case emItem.EarthglassPieces: return Run.m_iEarthglassPieces;
            case emItem.StrandsOfTime: return Run.m_iStrandsOfTime;
        }
        int l_iCount = 0;
        foreach (Item l_oItem in Common.getInventory())
        {
            if (l_oItem.m_iType == _eItem)
            {
                l_iCount++;
            }
        }
        return l_iCount;
    }

    public int getResourceAmount(emItem _eItem)
    {
        // Same result as getMaterialQuantity.
        return getMaterialQuantity(_eItem);
    }

    public bool hasEnoughMaterials(emItem _eItem, int _iAmount)
    {
        // The test is inclusive: 5 gold checked against an amount of 5 gives true.
        return getMaterialQuantity(_eItem) >= _iAmount;
    }

    // _bAccumulate: the amount also counts as gathered in the run's totals
    public void addMaterials(emItem _eItem, int _iAmount, bool _bAccumulate = true)
    {
        SaveDataRun l_oRun = Run;
        // The accumulated totals are floats and rise by the same amount as the counter. With
        // _bAccumulate false, only the current counter moves.
        switch (_eItem)
        {
            case emItem.Gold: l_oRun.m_iGold += _iAmount; if (_bAccumulate) l_oRun.m_fAccumulatedGold += _iAmount; break;
            case emItem.Food: l_oRun.m_iFood += _iAmount; if (_bAccumulate) l_oRun.m_fAccumulatedFood += _iAmount; break;
            case emItem.Booze: l_oRun.m_iBooze += _iAmount; if (_bAccumulate) l_oRun.m_fAccumulatedBooze += _iAmount; break;
            case emItem.Wood: l_oRun.m_iWood += _iAmount; if (_bAccumulate) l_oRun.m_fAccumulatedWood += _iAmount; break;
            case emItem.Herbs: l_oRun.m_iHerbs += _iAmount; if (_bAccumulate) l_oRun.m_fAccumulatedHerbs += _iAmount; break;
            case emItem.Scrap: l_oRun.m_iScrap += _iAmount; if (_bAccumulate) l_oRun.m_fAccumulatedScrap += _iAmount; break;
            case emItem.EarthglassPieces: l_oRun.m_iEarthglassPieces += _iAmount; if (_bAccumulate) l_oRun.m_fAccumulatedEarthglassPieces += _iAmount; break;
            case emItem.StrandsOfTime: l_oRun.m_iStrandsOfTime += _iAmount; if (_bAccumulate) l_oRun.m_fAccumulatedStrandsOfTime += _iAmount; break;
            default:
                // For non-resource types, the first item definition of that type in
                // ContentManager's full list is handed to addItem with the quantity. If no
                // definition has that type, nothing is added.
                Item l_oItem = SceneSingleton<ContentManager>.Instance.m_aoAllItems.Find(t => t != null && t.m_iType == _eItem);
                if (l_oItem != null)
                {
                    addItem(l_oItem, _iAmount);
                }
                break;
        }
    }

    public void consumeMaterials(emItem _eItem, int _iAmount)
    {
        SaveDataRun l_oRun = Run;
        switch (_eItem)
        {
            // Counters are clamped at zero: 3 gold minus 5 leaves 0, not -2.
            case emItem.Gold: l_oRun.m_iGold = Mathf.Max(0, l_oRun.m_iGold - _iAmount); break;
            case emItem.Food: l_oRun.m_iFood = Mathf.Max(0, l_oRun.m_iFood - _iAmount); break;
            case emItem.Booze: l_oRun.m_iBooze = Mathf.Max(0, l_oRun.m_iBooze - _iAmount); break;
            case emItem.Wood: l_oRun.m_iWood = Mathf.Max(0, l_oRun.m_iWood - _iAmount); break;
            case emItem.Herbs: l_oRun.m_iHerbs = Mathf.Max(0, l_oRun.m_iHerbs - _iAmount); break;
            case emItem.Scrap: l_oRun.m_iScrap = Mathf.Max(0, l_oRun.m_iScrap - _iAmount); break;
            case emItem.EarthglassPieces: l_oRun.m_iEarthglassPieces = Mathf.Max(0, l_oRun.m_iEarthglassPieces - _iAmount); break;
            case emItem.StrandsOfTime: l_oRun.m_iStrandsOfTime = Mathf.Max(0, l_oRun.m_iStrandsOfTime - _iAmount); break;
            default:
                // Removes one matching inventory item per pass and returns early when none is
                // left. Asking for 3 when only 2 match removes those 2.
                for (int i = 0; i < _iAmount; i++)
                {
                    // The inventory is searched again on each pass because removeItem changes it.
                    Item l_oItem = Common.getInventory().Find(t => t.m_iType == _eItem);
                    if (l_oItem == null)
                    {
                        return;
                    }
                    removeItem(l_oItem);
                }
                break;
        }
    }

    public void consumeReroll()
    {
        m_iRerollsUsed++;
    }

    // ITEMS
    public void addItem(Item _oItem, int _iQuantity = 1)
    {
        if (_oItem == null)
        {
            return;
        }
        // Resources become counters, and addMaterials' default counts them toward the run's
        // gathered totals.
        if (_oItem.isResource())
        {
            addMaterials(_oItem.m_iType, _iQuantity);
            return;
        }
        // A compendium item only sets the progression flag and never reaches the inventory.
        if (_oItem.isCompendium())
        {
            DataManager.SaveDataProgression.m_bCompendiumUnlocked = true;
            return;
        }
        Adventurer l_oAdventurer = _oItem as Adventurer;
        if (l_oAdventurer != null)
        {
            // An adventurer reuses its saved character or creates a new one, and joins the run's
            // characters and the added-characters list by InstanceID. _iQuantity is not used on
            // this path. Its class is recorded as unlocked once, and only when its entity has a
            // hero.
            PartyCharacterData l_oCharacter = l_oAdventurer.m_oSavedChar ?? l_oAdventurer.createGameCharacter();
            Run.addCharacter(l_oCharacter);
            Run.m_asAddedCharacters.Add(l_oCharacter.InstanceID);
            if (l_oAdventurer.m_oEntity != null && l_oAdventurer.m_oEntity.m_oHero != null && !DataManager.SaveDataProgression.m_aeClassesUnlocked.Contains(l_oAdventurer.getAdventurerClass()))
            {
                DataManager.SaveDataProgression.m_aeClassesUnlocked.Add(l_oAdventurer.getAdventurerClass());
            }
            return;
        }
        // Other items become _iQuantity separate inventory entries, each added with a quantity of
        // 1.
        for (int i = 0; i < _iQuantity; i++)
        {
            Run.addItemToInventory(_oItem, 1, true);
        }
    }

    public void removeItem(Item _oItem, int _iQuantity = 1)
    {
        if (_oItem == null)
        {
            return;
        }
        if (_oItem.isResource())
        {
            consumeMaterials(_oItem.m_iType, _iQuantity);
            return;
        }
        for (int i = 0; i < _iQuantity; i++)
        {
            // Each copy is looked up by instance ID in the inventory, falling back to the first
            // item data with the same definition ID. When neither exists, removal stops.
            ItemData l_oData = Common.getItemDataFromInventory(_oItem.InstanceID) ?? Common.getAllItemData().Find(t => t.ID == _oItem.ID);
            if (l_oData == null)
            {
                return;
            }
            // The equipping character, if any, drops that equipment type before the data is
            // removed.
            PartyCharacterData l_oEquipper = l_oData.Item != null ? getItemEquipper(l_oData.Item) : null;
            if (l_oEquipper != null)
            {
                l_oEquipper.unEquipType(l_oData.Item.m_iType);
            }
            Common.removeItemData(l_oData);
            // Removes every run inventory entry with this InstanceID, not just one.
            Run.m_asInventory.RemoveAll(t => t.InstanceID == l_oData.InstanceID);
        }
    }

    public int getTimesUpgraded(Item _oItem)
    {
        ItemData l_oData = Common.getItemDataFromInventory(_oItem.InstanceID);
        // Gives 0 for an item that is not in the inventory.
        return l_oData != null ? l_oData.m_iUpgrade : 0;
    }

    public PartyCharacterData getItemEquipper(Item _oItem)
    {
        // Gives the first character holding the item, or null when no character has it equipped.
        foreach (PartyCharacterData l_oCharacter in Run.m_aoCharacters)
        {
            if (l_oCharacter.hasItemEquipped(_oItem))
            {
                return l_oCharacter;
            }
        }
        return null;
    }

    public List<Item> getNonBasicItems()
    {
        return Common.getInventory().FindAll(t => !t.m_bBasicEquipment);
    }

    public List<Item> getNonBasicEquipmentsEquippedOrAll()
    {
        // Gives all non-basic equipment whether equipped or not. selectRandomEquipment narrows the
        // list further when asked.
        return Common.getInventory().FindAll(t => !t.m_bBasicEquipment && t.isEquipment());
    }

    public List<Item> getUnequippedItems(Item _oCurrentItem = null)
    {
        // Excludes _oCurrentItem by reference and every item some character has equipped.
        return Common.getInventory().FindAll(t => t != _oCurrentItem && getItemEquipper(t) == null);
    }

    public bool isItemUsable(Item _oItem)
    {
        Adventurer l_oAdventurer = _oItem as Adventurer;
        if (l_oAdventurer != null)
        {
            // An adventurer is usable only if its entity has a hero and its class is unlocked.
            return l_oAdventurer.m_oEntity != null && l_oAdventurer.m_oEntity.m_oHero != null && Common.isClassUnlock(l_oAdventurer.getAdventurerClass(), false);
        }
        Equipment l_oEquipment = _oItem as Equipment;
        // With no characters in the run, equipment falls through to true, as do all other item
        // kinds.
        if (l_oEquipment != null && !Utils.isNullOrEmpty(Run.m_aoCharacters))
        {
            // Crystal and follower characters do not count as possible wearers.
            return Run.m_aoCharacters.Exists(t => !t.isCrystal() && !t.isFollower() && t.canEquip(l_oEquipment));
        }
        return true;
    }

    public void selectRandomEquipment(bool _bOnlyEquipped = false)
    {
        List<Item> l_aoCandidates = getNonBasicEquipmentsEquippedOrAll();
        if (_bOnlyEquipped)
        {
            l_aoCandidates = l_aoCandidates.FindAll(t => getItemEquipper(t) != null);
        }
        // An empty candidate list leaves no selection. Otherwise the pick draws from the random
        // source tagged "RUN".
        m_oSelectedEquipment = l_aoCandidates.Count == 0 ? null : RandomUtils.getRandomElement(l_aoCandidates, "RUN", "[RunState] Select random equipment");
    }

    public void loseSelectedEquipment()
    {
        // With no selection, removeItem gets null and removes nothing.
        removeItem(m_oSelectedEquipment);
        m_oSelectedEquipment = null;
    }

    // SKILL USES
    public int checkRunUses(Skill _oSkill, PartyCharacterData _oCharacter)
    {
        SkillUses l_oUses = findSkillUses(_oSkill, _oCharacter);
        // Gives 0 when this skill and character pair has no record yet.
        return l_oUses != null ? l_oUses.m_iUses : 0;
    }

    public void addSkillUses(Skill _oSkill, PartyCharacterData _oCharacter)
    {
        SkillUses l_oUses = findSkillUses(_oSkill, _oCharacter);
        if (l_oUses != null)
        {
            l_oUses.m_iUses++;
        }
        else
        {
            // A first use adds a new record instead of incrementing, so its starting count comes
            // from the SkillUses constructor.
            Run.m_aoSkillsUsed.Add(new SkillUses(_oCharacter, _oSkill));
        }
    }

    private SkillUses findSkillUses(Skill _oSkill, PartyCharacterData _oCharacter)
    {
        // Records match on skill ID and character InstanceID. A null character only matches
        // records stored without a character.
        string l_sCharacter = _oCharacter != null ? _oCharacter.InstanceID : null;
        return Run.m_aoSkillsUsed.Find(t => t.m_sSkillID == _oSkill.ID && (t.m_oCharacter != null ? t.m_oCharacter.InstanceID : null) == l_sCharacter);
    }

    // PROGRESSION: 0 at the start of the run, 1 at the end of its last map part
    public float getProgression()
    {
        // The result is (log2 of the map part's enum value + fraction of nodes passed) / number of
        // map parts. For example, with 3 parts, a part valued 2 and 5 of 10 nodes passed: (1 +
        // 0.5) / 3 = 0.5. A part valued 0 gives log2 = -infinity, which clamps to 0.
        int l_iParts = Enum.GetValues(typeof(eMapPart)).Length;
        MapManager l_oMap = UnityEngine.Object.FindObjectOfType<MapManager>();
        int l_iNodes = l_oMap != null && l_oMap.MapNodes != null ? l_oMap.MapNodes.Count : 0;
        // With no MapManager or no nodes, the fraction within the part is 0.
        float l_fInPart = l_iNodes > 0 ? Mathf.Clamp01(Run.m_aiPassedNodesIndexes.Count / (float)l_iNodes) : 0f;
        return Mathf.Clamp01((Mathf.Log((int)Run.m_eMapPart, 2) + l_fInPart) / l_iParts);
    }

    public float getDifficulty()
    {
        // ActManager maps the current progression value to a difficulty.
        return SceneSingleton<ActManager>.Instance.getDifficulty(getProgression());
    }
}
