/*
 * Scene registry of the game's content assets, with lookups by ID or name. Entities, items, runes
 * and crafts resolve to the first list entry with a matching ID; materials and textures match by
 * object name. getReward gathers every reward root it can reach (registered rewards, crystal
 * runes, jewel skills and each entity's skill lists) and walks each root's upgrade and
 * previous-version chains for the ID. getRandomEquipment filters items by tier, exclusions and
 * character, then passes the candidates and _sRandom to RandomUtils.
 */
using System.Collections.Generic;
using UnityEngine;

public class ContentManager : SceneSingleton<ContentManager>
{
    public GameEntity m_oCrystal;
    public List<GameEntity> m_aoInitialParty = new List<GameEntity>();
    public List<GameEntity> m_aoAllAdventurers = new List<GameEntity>();
    public List<GameEntity> m_aoAllEnemies = new List<GameEntity>();
    public List<GameEntity> m_aoAllGameEntities = new List<GameEntity>();
    public List<Item> m_aoAllItems = new List<Item>();
    public List<Unlockable> m_aoAllUnlocks = new List<Unlockable>();
    public List<CrystalRune> m_aoAllCrystalRunes = new List<CrystalRune>();
    public List<AyanurCraft> m_aoAllAyanurCrafts = new List<AyanurCraft>();
    public List<MonoBehaviour> m_aoAllRewards = new List<MonoBehaviour>();
    public List<Material> m_aoAllMaterials = new List<Material>();
    public List<Texture> m_aoAllBackedTextures = new List<Texture>();

    public GameEntity getEntity(string _sID)
    {
        if (m_oCrystal != null && m_oCrystal.ID == _sID)
        {
            return m_oCrystal;
        }
        // The crystal is checked first, then general entities, adventurers and enemies in that
        // order; the first match wins, and null comes back if none match.
        return find(m_aoAllGameEntities, _sID) ?? find(m_aoAllAdventurers, _sID) ?? find(m_aoAllEnemies, _sID);
    }

    public Item getItem(string _sID)
    {
        return find(m_aoAllItems, _sID);
    }

    public CrystalRune getCrystalRune(string _sID)
    {
        return find(m_aoAllCrystalRunes, _sID);
    }

    public AyanurCraft getAyanurCraft(string _sID)
    {
        return find(m_aoAllAyanurCrafts, _sID);
    }

    public List<AyanurCraft> getAllAyanurCrafts()
    {
        // Returns the live list, so changes made by the caller change the registry.
        return m_aoAllAyanurCrafts;
    }

    public Unlockable[] getAllUnlocks(eUnlock _eUnlock)
    {
        // A new array is built on each call; null entries are skipped.
        return m_aoAllUnlocks.FindAll(t => t != null && t.m_eUnlock == _eUnlock).ToArray();
    }

    public Material getMaterial(string _sName)
    {
        return m_aoAllMaterials.Find(t => t != null && t.name == _sName);
    }

    public Texture getBackedTexture(string _sName)
    {
        return m_aoAllBackedTextures.Find(t => t != null && t.name == _sName);
    }

    // Rewards are the registered ones, the crystal runes, the jewels and every skill the entities carry, with their versions
    public ILevelUpReward getReward(string _sID)
    {
        // The root list is rebuilt on every call, so each lookup scans all registered content.
        List<ILevelUpReward> l_aoRoots = new List<ILevelUpReward>();
        foreach (MonoBehaviour l_oReward in m_aoAllRewards)
        {
            // A registered reward that does not implement ILevelUpReward becomes null here and is
            // filtered out below.
            l_aoRoots.Add(l_oReward as ILevelUpReward);
        }
        l_aoRoots.AddRange(m_aoAllCrystalRunes);
        GameCommon l_oCommon = SceneSingleton<GameCommon>.Instance;
        if (l_oCommon != null)
        {
            // The initial, default and unlockable jewel groups are merged so that every skill they
            // hold becomes a root.
            List<ActivePassiveSkill> l_aoJewels = new List<ActivePassiveSkill>(l_oCommon.InitialJewelSkill);
            l_aoJewels.AddRange(l_oCommon.DefaultJewelSkills);
            l_aoJewels.AddRange(l_oCommon.UnlockableJewelSkills);
            foreach (ActivePassiveSkill l_oJewel in l_aoJewels)
            {
                l_aoRoots.AddRange(l_oJewel.Skills);
            }
        }
        List<GameEntity> l_aoEntities = new List<GameEntity>(m_aoAllGameEntities);
        l_aoEntities.AddRange(m_aoAllAdventurers);
        l_aoEntities.AddRange(m_aoAllEnemies);
        // The crystal joins the scan; if it is null, the loop's null check skips it.
        l_aoEntities.Add(m_oCrystal);
        foreach (GameEntity l_oEntity in l_aoEntities)
        {
            if (l_oEntity == null || l_oEntity.m_oSkills == null)
            {
                continue;
            }
            addRewards(l_aoRoots, l_oEntity.m_oSkills.m_aoInitialSkills);
            addRewards(l_aoRoots, l_oEntity.m_oSkills.m_aoInitialPassiveSkills);
            addRewards(l_aoRoots, l_oEntity.m_oSkills.m_aoLevelUpRewards);
        }
        // For each root, the upgrade chain is searched first and then the previous chain, both
        // starting at the root itself; the first root in list order to reach the ID wins. Example:
        // root B with upgrade C and previous version A finds C going up and A going down.
        foreach (ILevelUpReward l_oRoot in l_aoRoots.FindAll(t => t != null))
        {
            for (ILevelUpReward l_oReward = l_oRoot; l_oReward != null; l_oReward = l_oReward.getUpgradedVersion())
            {
                if (l_oReward.getID() == _sID)
                {
                    return l_oReward;
                }
            }
            for (ILevelUpReward l_oReward = l_oRoot; l_oReward != null; l_oReward = l_oReward.getPreviousVersion())
            {
                if (l_oReward.getID() == _sID)
                {
                    return l_oReward;
                }
            }
        }
        return null;
    }

    private static void addRewards(List<ILevelUpReward> _aoRewards, LevelUpManager.LevelUpRewardList _oList)
    {
        if (_oList != null)
        {
            _aoRewards.AddRange(_oList.getRewards());
        }
    }

    public Item getRandomEquipment(bool _bEquippableByCharacter, PartyCharacterData _oCharacter, string _sRandom, List<Item> _aoExcluded, eEquipmentTier _eTier)
    {
        List<Item> l_aoCandidates = new List<Item>();
        foreach (Item l_oItem in m_aoAllItems)
        {
            Equipment l_oEquipment = l_oItem as Equipment;
            // Only non-basic Equipment of exactly the requested tier is eligible.
            if (l_oEquipment == null || l_oEquipment.m_bBasicEquipment || l_oEquipment.m_iTier != _eTier)
            {
                continue;
            }
            // Exclusion is by ID, so another instance of an excluded item is excluded too.
            if (_aoExcluded != null && _aoExcluded.Exists(t => t != null && t.ID == l_oItem.ID))
            {
                continue;
            }
            // The character filter applies only when it is requested and a character is given;
            // otherwise gear for any character qualifies.
            if (_bEquippableByCharacter && _oCharacter != null && !_oCharacter.canEquip(l_oItem))
            {
                continue;
            }
            l_aoCandidates.Add(l_oItem);
        }
        // An empty candidate list returns null without calling the random helper.
        return l_aoCandidates.Count == 0 ? null : RandomUtils.getRandomElement(l_aoCandidates, _sRandom, "[ContentManager] Random equipment");
    }

    private static T find<T>(List<T> _aoList, string _sID) where T : Component, IIdentifiable
    {
        // Null entries, including destroyed objects, are skipped; the first entry with a matching
        // ID is returned.
        return _aoList.Find(t => t != null && t.ID == _sID);
    }
}
