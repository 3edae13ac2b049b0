/*
 * Decides which node prizes each map node offers and builds the Loot a player receives. Prize
 * rolls are stored in the run's save data, keyed by the node's index in the map. Later queries for
 * that node reuse the stored result instead of rolling again, and extra prizes live in a second
 * map beside it. Loot is built from item spawners, then from configured loot packs filtered by
 * flags, biome and condition, then from items dropped in combat. Resource types are also mapped to
 * their items and sprites, and prizes to localization keys.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

public class LootManager : SceneSingleton<LootManager>
{
    [Title("Vector resource packs")]
    public Vector2 m_vResourcesVLow = new Vector2(0, 1);
    public Vector2 m_vResourcesLow = new Vector2(1, 2);
    public Vector2 m_vResourcesMid = new Vector2(2, 3);
    public Vector2 m_vResourcesHigh = new Vector2(4, 5);
    public Vector2 m_vResourcesVHigh = new Vector2(6, 7);

    [Title("Item Defnitions for Drops")]
    public Item m_oFoodItem;
    public Item m_oBoozeItem;
    public Item m_oWoodItem;
    public Item m_oHerbsItem;
    public Item m_oScrapItem;
    public Item m_oGoldItem;
    public Item m_oEarthglassPiecesItem;
    public Item m_oStrandsOfTime;
    public Item m_oNodeInfoItem;
    public Item m_oNodeHiddenItem;
    public Item m_oNodeShortcutItem;
    public Adventurer m_oRecruitItem;

    [Header("Resource per node")]
    public List<LootPack> m_aoLootPacks = new List<LootPack>();

    /// <summary>
    /// Rolls every node prize, either freely or limited to one group's options.
    /// </summary>
    [SerializeReference]
    private ControlledRandomLoot<eNodePrize> m_oSpecialLootPrizes;

    [SerializeField]
    private SpecialLootToIcon[] m_aoSpecialLootIcons;

    /// <summary>
    /// Each entry of a boss or mini-boss group yields one prize, so the array length sets how many
    /// prizes such a node gets.
    /// </summary>
    [SerializeField]
    private Prizes<eNodePrize>[] m_aoPrizesBoss;
    [SerializeField]
    private Prizes<eNodePrize>[] m_aoPrizesMiniBoss;


    #region Probability tables

    [Space(10)]
    [Header("Probability tables")]
    public EquipmentProbabilityTable m_oEquipmentProbabilityTable;

    #endregion

    [Header("Item spawmners")]
    public List<ItemSpawner> m_oSpecialLootEquipmentSpawner;


    public bool isHero(eNodePrize _eSpecialLootType)
    {
        switch (_eSpecialLootType)
        {
            case eNodePrize.NewHeroSkill:
            case eNodePrize.UpgradeHeroSkill:
            case eNodePrize.UpgradeHeroStat: return true;
        }
        return false;
    }

    public bool isCrystal(eNodePrize _eSpecialLootType)
    {
        return _eSpecialLootType == eNodePrize.NewCrystalSkill;
    }

    #region Prize Picker

    public eNodePrize[] getNodePrizeType(MapNode _oMapNode)
    {
        List<eNodePrize> list = new List<eNodePrize>();

        // Special Loot check:
        this.getNodeKey(_oMapNode, out int iNodeKey, out eMapNodeType eMapNodeType);
        // The first query for a node rolls and stores its prizes. Every later query, including
        // after save data reloads, returns the stored list minus anything removed when obtained.
        if (!DataManager.SaveDataRun.m_dNodeToSpecialLoot.ContainsKey(iNodeKey))
        {
            eNodePrize[] aeSpecialLootType = null;
            switch (eMapNodeType)
            {
                case eMapNodeType.Combat_First_Boss:
                case eMapNodeType.Combat_Second_Boss:
                case eMapNodeType.Final_Boss:
                    aeSpecialLootType = this.getNodePrizeTypeFromGroup(this.m_aoPrizesBoss);
                    break;
                case eMapNodeType.Combat_Mini_Boss:
                    aeSpecialLootType = this.getNodePrizeTypeFromGroup(this.m_aoPrizesMiniBoss);
                    break;
                default:
                    // Nodes that are not bosses or mini-bosses get exactly one freely rolled
                    // prize.
                    aeSpecialLootType = new eNodePrize[] { this.getNodePrizeTypeGeneric() };
                    break;
            }
            DataManager.SaveDataRun.m_dNodeToSpecialLoot.Add(iNodeKey, new SaveDataRun.SpecialLootTypeList(aeSpecialLootType));
        }
        list.AddRange(DataManager.SaveDataRun.m_dNodeToSpecialLoot[iNodeKey].m_aeSpecialLootTypes);

        // Extra prizes come after the base prizes in the returned array.
        if (DataManager.SaveDataRun.m_dNodeToExtraSpecialLoot.ContainsKey(iNodeKey))
        {
            list.AddRange(DataManager.SaveDataRun.m_dNodeToExtraSpecialLoot[iNodeKey].m_aeSpecialLootTypes);
        }
        return list.ToArray();
    }

    public eNodePrize[] getExtraNodePrizeType(MapNode _oMapNode)
    {
        this.getNodeKey(_oMapNode, out int iNodeKey, out eMapNodeType eMapNodeType);
        
        if (DataManager.SaveDataRun.m_dNodeToExtraSpecialLoot.ContainsKey(iNodeKey))
        {
            // Returns a new array, so the caller cannot change the stored list through it.
            return DataManager.SaveDataRun.m_dNodeToExtraSpecialLoot[iNodeKey].m_aeSpecialLootTypes.ToArray();
        }
        return new eNodePrize[0];
    }

    public void addExtraNodePrize(MapNode _oMapNode)
    {
        // Each call rolls one more generic prize and appends it to the node's extras, so repeated
        // calls pile up extras.
        eNodePrize[] aeSpecialLootType = new eNodePrize[] { this.getNodePrizeTypeGeneric() };

        // Special Loot check:
        this.getNodeKey(_oMapNode, out int iNodeKey, out eMapNodeType eMapNodeType);
        if (DataManager.SaveDataRun.m_dNodeToExtraSpecialLoot.ContainsKey(iNodeKey))
        {
            DataManager.SaveDataRun.m_dNodeToExtraSpecialLoot[iNodeKey].m_aeSpecialLootTypes.AddRange(aeSpecialLootType);
        }
        else
        {
            DataManager.SaveDataRun.m_dNodeToExtraSpecialLoot.Add(iNodeKey, new SaveDataRun.SpecialLootTypeList(aeSpecialLootType));
        }
    }

    private void getNodeKey(MapNode _oMapNode, out int _iNodeKey, out eMapNodeType _eMapNodeType)
    {
        // The node's index in the map is the only key; the node type is returned but plays no part
        // in the key.
        _iNodeKey = _oMapNode.m_iIndexInMap;
        _eMapNodeType = _oMapNode.MapNodeType;
    }

    /// <summary>
    /// Only the regular, optional, mini-boss, first-boss and second-boss combat node types return
    /// true.
    /// </summary>
    public bool hasSpecialLoot(eMapNodeType _eNodeType)
    {
        switch (_eNodeType)
        {
            case eMapNodeType.Combat:
            case eMapNodeType.Optional_Combat:
            case eMapNodeType.Combat_Mini_Boss:
            case eMapNodeType.Combat_First_Boss:
            case eMapNodeType.Combat_Second_Boss:
                return true;
        }
        return false;
    }

    private eNodePrize[] getNodePrizeTypeFromGroup(Prizes<eNodePrize>[] _aoPrizes)
    {
        List<eNodePrize> aeSpecialLootType = new List<eNodePrize>();
        for (int i = 0; i < _aoPrizes.Length; i++)
        {
            // Each draw is limited to the options of its own group entry. A boss group of two
            // entries gives two prizes, one from each entry's options.
            eNodePrize eSpecialLootType = this.m_oSpecialLootPrizes.getLoot(_aoPrizes[i].getOptions());
            aeSpecialLootType.Add(eSpecialLootType);
        }
        return aeSpecialLootType.ToArray();
    }

    private eNodePrize getNodePrizeTypeGeneric()
    {
        return this.m_oSpecialLootPrizes.getLoot();
       
    }

    public void setNodePrizeAsObtained(eNodePrize _eSpecialLootType)
    {
        // Works on the node MapManager reports as current, not on a passed-in node.
        int iNodeKey = StateMachineSingleton<MapManager>.Instance.CurrentNode.m_iIndexInMap;
        if (DataManager.SaveDataRun.m_dNodeToSpecialLoot.ContainsKey(iNodeKey))
        {
            DataManager.SaveDataRun.m_dNodeToSpecialLoot[iNodeKey].m_aeSpecialLootTypes.Remove(_eSpecialLootType);
        }
        else
        {
            // Creating the entry marks the node as already rolled, so a later getNodePrizeType
            // call for it adds no base prizes from the rolling switch.
            DataManager.SaveDataRun.m_dNodeToSpecialLoot.Add(iNodeKey, new SaveDataRun.SpecialLootTypeList((eNodePrize[])null));
        }
    }

    public Sprite getNodePrizeIcon(eNodePrize _eType, eSize _eSize)
    {
        // Linear search; the first icon entry whose type matches wins.
        for (int i = 0; i < this.m_aoSpecialLootIcons.Length; i++)
        {
            if (_eType == this.m_aoSpecialLootIcons[i].m_eType)
            {
                return this.m_aoSpecialLootIcons[i].getIcon(_eSize);
            }
        }
        // An unmatched type is logged and falls back to the first configured icon.
        Deb.logError("Sprite for " + _eType.ToString() + " NOT found.");
        return this.m_aoSpecialLootIcons[0].getIcon(_eSize);
    }

    public static string getNodePrizeNameKey(eNodePrize _eType)
    {
        // For example, NewHeroSkill gives "newheroskill_name".
        return LootManager.getNodePrizeKey(_eType) + "_name";
    }
    public static string getNodePrizeDescriptionKey(eNodePrize _eType)
    {
        return LootManager.getNodePrizeKey(_eType) + "_description";
    }
    private static string getNodePrizeKey(eNodePrize _eType)
    {
        switch (_eType)
        {
            case eNodePrize.NewHeroSkill: return "newheroskill";
            case eNodePrize.NewCrystalSkill: return "newcrystalskill";
            case eNodePrize.EquipmentCache: return "equipmentcache";
            case eNodePrize.UpgradeHeroStat: return "herostat";
            case eNodePrize.ResourcesChest: return "";
            case eNodePrize.EarthglassPiecesChest: return "";
            case eNodePrize.UpgradeHeroSkill: return "upgradeheroskill";
            case eNodePrize.UpgradeCrystalSkill: return "upgradeheroskill";
        }
        return "";
    }
    #endregion

    /// <summary>
    /// Spawner-only loot. Resources are added with whatever quantity the spawner returns, zero
    /// included, unlike the overload below.
    /// </summary>
    public Loot getLoot(List<ItemSpawner> _oSpawner)
    {
        Loot oLoot = new Loot();

        // Runs before any spawner in this pass draws an item.
        ItemSpawner.cleanUsedItems();
        for (int i = 0; i < _oSpawner.Count; ++i)
        {
            Item oItem = _oSpawner[i].getItem();
            if (oItem != null)
            {
                if (oItem.isResource())
                {
                    oLoot.addResources(oItem.m_iType, _oSpawner[i].getQuantity());
                }
                else
                {
                    this.addItemToLoot(oLoot, oItem);
                }
            }
        }
        return oLoot;
    }

    public Loot getLoot(List<ItemSpawner> _oSpawner, eLootPack _eLootPack)
    {
        Loot oLoot = new Loot();

        ItemSpawner.cleanUsedItems();
        for (int i = 0; i < _oSpawner.Count; ++i)
        {
            Item oItem = _oSpawner[i].getItem();
            if(oItem != null)
            {
                if (oItem.isResource())
                {
                    int iResourcesToDrop = _oSpawner[i].getQuantity();
                    // Resource drops of zero or less are skipped, so they never show up in the
                    // Loot.
                    if (iResourcesToDrop > 0)
                    {
                        oLoot.addResources(oItem.m_iType, iResourcesToDrop);
                    }
                }
                else
                {
                    this.addItemToLoot(oLoot, oItem);
                }
            }
        }

        for (int i = 0; i < this.m_aoLootPacks.Count; i++)
        {
            // A pack applies when every flag it carries is also in the requested set.
            if(_eLootPack.HasFlag(this.m_aoLootPacks[i].m_eLootPack))
            {
                // The biome test applies only when both the request and the pack carry the Biome
                // flag. Then the current map's biome must equal the pack's biome; otherwise the
                // biome is ignored.
                if (!_eLootPack.HasFlag(eLootPack.Biome) || !this.m_aoLootPacks[i].m_eLootPack.HasFlag(eLootPack.Biome) || NodeInfo.NodeInfoMap.m_oBiome == this.m_aoLootPacks[i].m_eBiome)
                {
                    if (this.m_aoLootPacks[i].isConditionMet())
                    {
                        for (int j = 0; j < this.m_aoLootPacks[i].m_aoItemSpawners.Count; j++)
                        {
                            Item oItem = this.m_aoLootPacks[i].m_aoItemSpawners[j].getItem();
                            if (oItem != null)
                            {
                                if (oItem.isResource())
                                {
                                    int iResourcesToDrop = this.m_aoLootPacks[i].m_aoItemSpawners[j].getQuantity();
                                    if (iResourcesToDrop > 0)
                                    {
                                        oLoot.addResources(oItem.m_iType, iResourcesToDrop);
                                    }
                                }
                                else
                                {
                                    this.addItemToLoot(oLoot, oItem);
                                }
                            }
                        }
                    }
                }
            }
        }

        // Combat loot adds the items CombatManager gathered in its end-of-combat loot. An
        // anomalous node also gets one extra item from the equipment table.
        if (_eLootPack.HasFlag(eLootPack.Combat))
        {
            for (int i = 0; i < StateMachineSingleton<CombatManager>.Instance.m_oEndCombatLoot.m_aoLootedItems.Count; i++)
            {
                this.addItemToLoot(oLoot, StateMachineSingleton<CombatManager>.Instance.m_oEndCombatLoot.m_aoLootedItems[i]);
            }
            if (SceneSingleton<ActManager>.Instance.isAnomalousNode())
            {
                this.addItemToLoot(oLoot, this.m_oEquipmentProbabilityTable.getItem(0.0f));
            }
        }

        return oLoot;
    }

    #region Getters

    /// <summary>
    /// Returns null for item types that have no resource mapping here; getResourceItem below
    /// follows the same mapping.
    /// </summary>
    public Sprite getResourceSprite(emItem _eItemType)
    {
        switch (_eItemType)
        {
            case emItem.Gold: return this.m_oGoldItem.getSprite();
            case emItem.Food: return this.m_oFoodItem.getSprite();
            case emItem.Booze: return this.m_oBoozeItem.getSprite();
            case emItem.Wood: return this.m_oWoodItem.getSprite();
            case emItem.Herbs: return this.m_oHerbsItem.getSprite();
            case emItem.Scrap: return this.m_oScrapItem.getSprite();
            case emItem.EarthglassPieces: return this.m_oEarthglassPiecesItem.getSprite();
            case emItem.StrandsOfTime: return this.m_oStrandsOfTime.getSprite();
        }

        return null;
    }

    public Item getResourceItem(emItem _eItemType)
    {
        switch (_eItemType)
        {
            case emItem.Gold: return this.m_oGoldItem;
            case emItem.Food: return this.m_oFoodItem;
            case emItem.Booze: return this.m_oBoozeItem;
            case emItem.Wood: return this.m_oWoodItem;
            case emItem.Herbs: return this.m_oHerbsItem;
            case emItem.Scrap: return this.m_oScrapItem;
            case emItem.EarthglassPieces: return this.m_oEarthglassPiecesItem;
            case emItem.StrandsOfTime: return this.m_oStrandsOfTime;
        }
        return null;
    }

    #endregion

    private void addItemToLoot(Loot _oLoot, Item _oItem)
    {
        // A character reward gets its game character created, and the run's new-recruit count goes
        // up by one, before it is added to the loot.
        if (_oItem.isCharacter())
        {
            (_oItem as Adventurer).createGameCharacter();
            ++DataManager.SaveDataRun.m_iNewRecruitAdded;
        }

        _oLoot.addItem(_oItem);
    }
}
